/*
 * Two privacy settings, each an ePrivacyLevel. With no constructor, both default to SHOW_EVERYONE
 * (0).
 */
using System;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class PlayerPreferenceDto
	{
		//Privacy level
		public enum ePrivacyLevel : int
		{
			SHOW_EVERYONE = 0,
			SHOW_BEST_FRIEND,
			SHOW_FACEBOOK_FRIEND,
		}

		public ePrivacyLevel ProfilePicturePrivacy { get; set; }
		public ePrivacyLevel ProfileNamePrivacy { get; set; }
	}
}
