/*
 * A Loader step that starts the asset bundle download and maps its progress callbacks onto the
 * base progress, message and percent fields. The first half of progress is shown as "Download" and
 * the second half as "Initializing", each scaled to 0–100 percent.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class AssetBundlesLoader : Loader
	{
		public AssetBundlesLoader (float max) : base(max)
		{
		}

		public override void Initialize ()
		{
			base.Initialize ();
			this.Message = GameData.Instance.Localization.Get(eLocalizationId.Download);
			PercentUnit = 0.0f;
			ResourcesManager.Instance.StartAssetBundleDownload(OnProgressUpdate);
		}

		public override void Update ()
		{
		}

		public override void Shutdown ()
		{
		}

		void OnProgressUpdate( LoaderEventArgs args )
		{
			if (args.State == LoaderState.Error)
			{
				switch(args.Error)
				{
				case LoaderError.NotEnoughStorage:
				{
					// A storage shortage is reported with its own warning; every other error falls
					// to the default case.
					SetErrorState( args.Error, eLocalizationId.Warning_NotEnoughStorage );
					break;
				}
				default:
					// An error reported at full progress is treated as completion, not as a
					// failure.
					if (args.Progress == 1.0f)
					{
						this.Progress = 1.0f;
					}
					else
					{
						this.SetErrorState(args.Error, eLocalizationId.General_PleaseTryAgain);
					}
					break;
				}
			}
			else
			{
				// Each half is stretched to 0–100: progress 0.25 shows 50% under Download, and
				// 0.75 shows 50% under Initializing.
				this.Progress = args.Progress;
				if (this.Progress <= 0.5f)
				{
					Message = GameData.Instance.Localization.Get(eLocalizationId.Download);
					PercentUnit = this.Progress * 100.0f * 2.0f;
				}
				else
				{
					Message = GameData.Instance.Localization.Get(eLocalizationId.Initializing);
					PercentUnit = (this.Progress - 0.5f) * 100.0f * 2.0f;
				}
			}
		}
	}
}
