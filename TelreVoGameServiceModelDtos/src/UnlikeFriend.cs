/*
 * Request carrying the player id of the friend to unlike.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UnlikeFriend
    {
        public string playerId { get; set; }
    }
}
