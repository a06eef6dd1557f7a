/*
 * Closes the tutorial. It shows the info overlay, hides the interactive overlay and its
 * description, turns off board input and the mini screen, and starts a four-second timer after
 * which the step completes. Every monster still alive gets its health set to 1, its bandaid shown,
 * and damage equal to that health under a new id. FlyOut advances once the inset has left.
 */
using System;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;
using System.Collections;

public class UITutorialStepEpilogue : UITutorialStep {
	
	public UITutorialStepEpilogue() {
		
	}
	
	public override bool OnBegin () {
		Localization loc = GameData.Instance.Localization;
		interactiveOverlayUpper = loc.Get(eLocalizationId.TID_TUTORIAL_1_3_1);
		interactiveOverlayMain = loc.Get(eLocalizationId.TID_TUTORIAL_1_3_2);
		interactiveOverlayDesc = String.Empty;
		Singleton<UITutorialController>.Instance.infoOverlay.SetActive(true);
		Singleton<UITutorialController>.Instance.interactiveOverlay.SetActive(false);
		Singleton<UITutorialController>.Instance.interactiveOverlay.textDesc.text.SetActive(false);
		
		
		Stage.Current.Board.InputEnabled = false;
		
		Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen.gameObject.SetActive(false);
		Singleton<UITutorialController>.Instance.StartCoroutine(EndTheScreen());
		
		Analytics.LogEvent("TUTORIAL_UITutorialStepEpilogue");
		
		//finish off monsters
		foreach (var monster in Stage.Current.Monsters) {
			if(!monster.IsDead) {
				DamageMetadata metadata = new DamageMetadata();
				// Each hit gets a fresh GUID string as its id, so no two hits share a metadata id.
				metadata.Id = System.Guid.NewGuid().ToString();							
				// Health is set to 1 and the same value is passed as damage, so the hit equals
				// exactly the remaining health.
				monster.Health = 1;
				monster.bandaid.SetActive(true);
				monster.OnDamage(null, monster.Health, Vector3.zero, metadata);
			}
		}
		
		return base.OnBegin ();
	}
	
	public override void FlyIn () {
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		overlay.FlyText( 
			UITutorialOverlay.FlyMode.In, 
			null, 
			0, 
			true 
		); 
		
		overlay.FlyInset( 
			UITutorialOverlay.FlyMode.In, 
			delegate() { 
				overlay.OnDoneFlyIn();
			}, 
			0, 
			true 
		);
		
	}
	
	public override void FlyOut () {
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		overlay.FlyText( 
			UITutorialOverlay.FlyMode.Out, 
			null, 
			0, 
			true 
		); 
		
		overlay.FlyInset( 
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
		return true;
	}
	#endregion
	private IEnumerator EndTheScreen()
	{
		// Four seconds after OnBegin the step marks itself complete and validates.
		yield return new WaitForSeconds(4);
		complete = true;
		ValidateStep();
	}	
}
