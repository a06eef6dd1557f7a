/*
 * A Loader step for language data. It waits for the current language's bundle, then initializes
 * game data; if initialization fails, it switches to English, saves the language preferences and
 * requests a reboot, and otherwise saves the language and fades in the login state. Afterwards, if
 * the preferred language differs from the current one, it reports download progress and reboots
 * once the preferred bundle is ready. It stops waiting if that bundle failed, and otherwise
 * reports full progress.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public class LanguageLoader : Loader
	{
		private bool isLanguageLoaded;

		public LanguageLoader (float max) : base(max) { }

		public override void Initialize()
		{
			base.Initialize();
			isLanguageLoaded = false;
			GameData.Instance.CheckPreferredLanguage();
		}

		public override void Update ()
		{
			if (isLanguageLoaded == false)
			{
				// Until the current language's bundle is ready, Update does nothing.
				if (ResourcesManager.Instance.IsLanguageBundleReady(GameData.Instance.currentLanguage))
				{
					isLanguageLoaded = true;
					// On failure, both language preferences are set to English, and the reboot
					// runs on the manager's next Update.
					if( GameData.Instance.Initialize() == false )
					{
						GameData.Instance.currentLanguage = eLanguages.en;
						GameData.Instance.preferredLanguage = GameData.Instance.currentLanguage;
						PlayerPreference.Set( PlayerPreference.ePreferences.language, GameData.Instance.currentLanguage.ToString() );
						PlayerPreference.Set( PlayerPreference.ePreferences.previousLanguage, GameData.Instance.currentLanguage.ToString() );
						GameStateManager.Instance.Reboot();
					}
					else
					{
						PlayerPreference.Set( PlayerPreference.ePreferences.language, GameData.Instance.currentLanguage.ToString() );
						LoginGameState.FadeIn();
					}
				}
			} else if (GameData.Instance.currentLanguage != GameData.Instance.preferredLanguage) {
				// Setting preferred equal to current makes later Updates take the final branch and
				// report full progress.
				if( ResourcesManager.Instance.IsLanguageBundleFailed( GameData.Instance.preferredLanguage ) )
				{
					// 해당하는 언어를 받지 못했으므로 초기화 시도하지 말 것.
					GameData.Instance.preferredLanguage = GameData.Instance.currentLanguage;

					return;
				}
				
				Progress = ResourcesManager.Instance.GetDownloaderProgress();
				Message = GameData.Instance.Localization.Get(eLocalizationId.Loading_AudioResources);
				PercentUnit = Progress * 100.0f;
				// When the preferred bundle is ready, the language preference is saved and a
				// reboot reloads everything under the new language.
				if (ResourcesManager.Instance.IsLanguageBundleReady(GameData.Instance.preferredLanguage))
				{
					PlayerPreference.Set(PlayerPreference.ePreferences.language, GameData.Instance.preferredLanguage.ToString());
					GameStateManager.Instance.Reboot();
				}
			} else {
				Progress = 1.0f;
				Message = GameData.Instance.Localization.Get(eLocalizationId.Loading_AudioResources);
				PercentUnit = 100f;
			}
		}

		public override void Shutdown ()
		{
		}
	}
}
