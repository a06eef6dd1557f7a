/*
 * Request carrying the player id of the friend to stop following.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StopFollowingFriend
    {
        public string FriendPlayerId { get; set; }
    }
}
