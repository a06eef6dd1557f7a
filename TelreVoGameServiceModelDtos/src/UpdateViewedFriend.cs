/*
 * Request carrying three category flags and a list of friend ids to mark as viewed.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UpdateViewedFriend
    {
        public bool BestFriends { get; set; }
        public bool Follows { get; set; }
        public bool Followers { get; set; }
        public List<string> friendIdList { get; set; }
    }
}
