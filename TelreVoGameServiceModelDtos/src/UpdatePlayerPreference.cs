/*
 * Request setting separate privacy levels for the player's picture and name.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UpdatePlayerPreference
    {
        public PlayerPreferenceDto.ePrivacyLevel picturePrivacy { get; set; }
        public PlayerPreferenceDto.ePrivacyLevel namePrivacy { get; set; }
    }
}
