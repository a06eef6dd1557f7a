/*
 * Shows a non-interactive info overlay with three localized texts. While the overlay is up, global
 * input stays on but the board takes no input. FlyIn plays the text and splash animations together
 * and reports the end of the splash to the overlay. FlyOut sets IsDone and requests the next step
 * only after the splash fly-out finishes.
 */
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

/// <summary>
/// 상어 노력 성공 완료
/// </summary>
public class UITutorialStepInfo3 : UITutorialStep
{
	public override bool OnBegin()
	{
		var localization = GameData.Instance.Localization;
		infoOverlayDesc = localization.Get(eLocalizationId.WID_TUTORIAL_INFO_03);
		infoOverlayUpper = localization.Get(eLocalizationId.WID_TUTORIAL_INFO_01);
		infoOverlayMain = localization.Get(eLocalizationId.WID_TUTORIAL_INFO_02);

		Singleton<UITutorialController>.Instance.infoOverlay.SetActive(true);
		Singleton<UITutorialController>.Instance.infoOverlay.DisableBgFlyOutAnim = true;
		InputManager.Instance.Enabled = true;
		// InputManager is switched on while the board's own input is switched off, so only the
		// board ignores touches during this step.
		Stage.Current.Board.InputEnabled = false;
		Analytics.LogEvent("TUTORIAL_UITutorialStepInfo3");

		return base.OnBegin();
	}

	public override void FlyIn()
	{
		var overlay = Singleton<UITutorialController>.Instance.infoOverlay;
		overlay.FlyText(UITutorialOverlay.FlyMode.In, null, 0f, true);
		overlay.FlyInfoSplash(UITutorialOverlay.FlyMode.In, () =>
		{
			overlay.OnDoneFlyIn();
		}, 0f, true);
	}

	public override void FlyOut()
	{
		var overlay = Singleton<UITutorialController>.Instance.infoOverlay;
		overlay.FlyText(UITutorialOverlay.FlyMode.Out, null, 0f, true);
		overlay.FlyInfoSplash(UITutorialOverlay.FlyMode.Out, () =>
		{
			// IsDone is set before GetNextStep, so the step already counts as finished when the
			// controller moves on.
			IsDone = true;
			Singleton<UITutorialController>.Instance.GetNextStep();
		}, 0f, true);
	}

	protected override bool IsInteractive()
	{
		return false;
	}
}
