/*
 * Request carrying the sender's Facebook id and name plus the list of friend ids to update.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UpdateFbFriends
    {
        public string FacebookId { get; set; }
        public string Name { get; set; }
        public List<string> Ids { get; set; }
    }
}
