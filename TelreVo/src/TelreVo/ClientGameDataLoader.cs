/*
 * A Loader step that reads client-only game data, turning the progress callback into the loader's
 * progress and percent.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class ClientGameDataLoader : Loader
	{
		public ClientGameDataLoader (float max) : base(max)
		{
		}

		public override void Initialize ()
		{
			base.Initialize ();
			Message = GameData.Instance.Localization.Get(eLocalizationId.Loading_AudioResources);
			PercentUnit = 0.0f;
		}

		// Note. 앱 내부에 있는 json을 읽어들이는 작업이라 real 값을 계산하기는 힘드니 dummy로 유지.
		public override void Update ()
		{
			// The load is requested on every Update call, and progress arrives only through the
			// callback.
			GameData.Instance.LoadClientOnlyData(OnProgressUpdate);
		}

		public override void Shutdown ()
		{
		}

		private void OnProgressUpdate(float progress)
		{
			Message = GameData.Instance.Localization.Get(eLocalizationId.Loading_AudioResources);
			this.Progress = progress;
			// Progress is 0–1, so 0.4 shows as 40.
			PercentUnit = this.Progress * 100.0f;
		}
	}
}
