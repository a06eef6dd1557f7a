/*
 * User account record: login name, password hash and salt, linked player and platform ids,
 * country, and login history. Dates are strings, so their format is whatever the writer uses.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UserDto : DtoBase
    {
        /// <summary>
        /// This property has only a getter that returns "User". With no setter, neither
        /// construction nor deserialization can change it.
        /// </summary>
        public string JsonType
        {
            get
            {
                return "User";
            }
        }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public string PasswordSalt { get; set; }
        public string PlayerId { get; set; }

        public string GameCenterId { get; set; }
        public string FacebookId { get; set; }

        public string CountryCode { get; set; }

        public string JoinDate { get; set; }
        public string LastLoginDate { get; set; }
        public List<string> LoginRecords { get; set; }
        public string LastIP { get; set; }

    }
}
