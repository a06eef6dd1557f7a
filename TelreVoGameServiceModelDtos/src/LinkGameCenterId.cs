/*
 * Carries a Game Center id and a password as plain strings.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class LinkGameCenterId
    {
        public string GameCenterId { get; set; }
        public string Password { get; set; }
    }
}
