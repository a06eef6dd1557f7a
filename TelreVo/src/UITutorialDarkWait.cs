/*
 * Holds the tutorial on a darkened background for two seconds with board input off, then marks the
 * step complete. OnBegin hides the mini screen and text animation and starts the timer coroutine
 * on the controller. FlyIn brings in only the background. FlyOut plays no exit animation; it sets
 * IsDone and requests the next step at once.
 */
using System.Collections;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UITutorialDarkWait : UITutorialStep {

	public UITutorialDarkWait() {
	}

	public override bool OnBegin ()
	{
		Stage.Current.Board.InputEnabled = false;
		
		Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen.gameObject.SetActive(false);
		Singleton<UITutorialController>.Instance.interactiveOverlay.textAnimation.gameObject.SetActive(false);
		Singleton<UITutorialController>.Instance.StartCoroutine(EndTheScreen());

		return base.OnBegin ();
	}

	public override void FlyIn () {
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		overlay.FlyBg( 
			UITutorialOverlay.FlyMode.In, 
			null, 
			0, 
			true 
		); 
	}

	public override void FlyOut() {
		IsDone = true;
		Singleton<UITutorialController>.Instance.GetNextStep();
	}

	#region implementation of UITutorialStep
	protected override bool IsInteractive ()
	{
		return true;
	}
	#endregion	

	private IEnumerator EndTheScreen()
	{
		// The wait is measured from OnBegin; only after it does ValidateStep see complete as true.
		yield return new WaitForSeconds(2);
		complete = true;
		ValidateStep();
	}
}
