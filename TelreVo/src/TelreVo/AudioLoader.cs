/*
 * A Loader step that loads audio resources and the audio preferences on each Update. If loading
 * throws, it enters the load-error state instead.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class AudioLoader : Loader
	{
		public AudioLoader (float max) : base(max)
		{
		}

		public override void Initialize ()
		{
			base.Initialize ();
			this.Message = GameData.Instance.Localization.Get(eLocalizationId.Loading_AudioResources);
			PercentUnit = 0.0f;
		}

		public override void Update ()
		{
			try
			{
				ResourcesManager.Instance.Audio.Load();
			}
			catch(System.Exception)
			{
				// The return skips loading preferences and leaves Progress unchanged.
				SetErrorState(LoaderError.LoadError, eLocalizationId.Loading_AudioResources);
				return;
			}

			AudioUtils.LoadPreferences();
			this.Progress = 1.0f;
		}

		public override void Shutdown ()
		{
		}
	}
}
