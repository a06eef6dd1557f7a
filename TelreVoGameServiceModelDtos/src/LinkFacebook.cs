/*
 * Carries a Facebook id, a name and a password as plain strings.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class LinkFacebook
    {
        public string FacebookId { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
    }
}
