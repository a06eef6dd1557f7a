/*
 * Shows the second information card with the same upper and main text as UITutorialStepInfo1,
 * which never flies the background out; only the description differs. The background fly-in
 * animation is disabled, so FlyIn moves only the text and splash. FlyOut sends the text, splash
 * and background out together and advances when the background has left.
 */
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UITutorialStepInfo2 : UITutorialStep {

	public UITutorialStepInfo2() {
	}

	public override bool OnBegin ()
	{
		Localization loc = GameData.Instance.Localization;
		infoOverlayDesc = loc.Get(eLocalizationId.TID_TUTORIAL_1_0_3);
		infoOverlayUpper = loc.Get(eLocalizationId.TID_TUTORIAL_1_0_1);
		infoOverlayMain = loc.Get(eLocalizationId.TID_TUTORIAL_1_0_2);
		Singleton<UITutorialController>.Instance.infoOverlay.DisableBgFlyInAnim = true;
		
		Stage.Current.Board.InputEnabled = false;
		
		Analytics.LogEvent("TUTORIAL_UITutorialStepInfo2");

		return base.OnBegin ();
	}
	
	public override void FlyIn () {
		var overlay = Singleton<UITutorialController>.Instance.infoOverlay;
		overlay.FlyText( 
			UITutorialOverlay.FlyMode.In, 
			null, 
			0, 
			true 
		); 
		
		overlay.FlyInfoSplash(
			UITutorialOverlay.FlyMode.In, 
			delegate() { 
				overlay.OnDoneFlyIn();
			}, 
			0, 
			true 
		);
	}
	
	public override void FlyOut () {
		var overlay = Singleton<UITutorialController>.Instance.infoOverlay;		
		overlay.FlyText( 
			UITutorialOverlay.FlyMode.Out, 
			null, 
			0, 
			true 
		); 
		
		overlay.FlyInfoSplash(
			UITutorialOverlay.FlyMode.Out, 
			null,
			0, 
			true 
		);
		
		// Only the background's callback marks the step done and requests the next one; the text
		// and splash fly-outs pass no callback.
		overlay.FlyBg( 
			UITutorialOverlay.FlyMode.Out, 
			delegate() {
				IsDone = true;
				Singleton<UITutorialController>.Instance.GetNextStep();
			}, 
			0, 
			true 
		);
	}
	
	#region implementation of UITutorialStep
	protected override bool IsInteractive ()
	{
		return false;
	}
	#endregion
}
