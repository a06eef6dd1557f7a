/*
 * Shows the first information card with board input off. OnBegin sets the info overlay text and
 * disables the background fly-out animation. FlyIn brings the background in first, and the text
 * and splash follow in its callback. FlyOut sends only the text and splash away and advances when
 * the splash has left, so the background stays in place.
 */
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UITutorialStepInfo1 : UITutorialStep {

	public UITutorialStepInfo1() {
	}

	public override bool OnBegin ()
	{
		Localization loc = GameData.Instance.Localization;
		infoOverlayDesc = loc.Get(eLocalizationId.TID_TUTORIAL_1_4);
		infoOverlayUpper = loc.Get(eLocalizationId.TID_TUTORIAL_1_0_1);
		infoOverlayMain = loc.Get(eLocalizationId.TID_TUTORIAL_1_0_2);
		Singleton<UITutorialController>.Instance.infoOverlay.DisableBgFlyOutAnim = true;
		
		Stage.Current.Board.InputEnabled = false;
		
		Analytics.LogEvent("TUTORIAL_UITutorialStepInfo1");
		
		return base.OnBegin ();
	}
	
	public override void FlyIn () {		
		var overlay = Singleton<UITutorialController>.Instance.infoOverlay;
		// The text and splash fly in only from the background's callback. This call passes 0.5 and
		// false, where the other fly calls pass 0 and true.
		overlay.FlyBg(
			UITutorialOverlay.FlyMode.In, 
			delegate{ 
				//has a bit of delay.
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
			}, 
			0.5f, 
			false 
		);
		// These run right after FlyBg starts, before its callback flies the text and splash in.
		overlay.textAnimation.gameObject.SetActive(false);
		overlay.infoSplashAnimation.gameObject.SetActive(false);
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
