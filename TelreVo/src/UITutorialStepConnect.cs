/*
 * Teaches the basic connect move. A hand pointer sweeps again and again from the block at (4,4) to
 * slot (2,3), while the board limits which blocks can be used, and each manual pre-match counts
 * toward countNeeded. Reaching the count sets complete and isMsgDone and hides the pointer.
 * Falling short shows a message and flies the overlay out; when the message closes, the overlay
 * flies back in and the board is rebuilt on the next update. Advancing needs complete, IsDone,
 * isMsgDone and an idle board, checked from FlyOut, OnBoardIdle and the message callback.
 */
using System;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UITutorialStepConnect : UITutorialStep {
	
	const float pointerDuration = 2.5f;
	const float pointerIntervalDuration = 0.25f;
	static readonly Vector3 pointerOffset = new Vector3(0,0,-10);
	
	int completeCount;
	int countNeeded;
	bool isMsgDone;
	
	SpriteRenderer pointer;
	Block blockFrom;
	Slot slotTo;
	float pointerTime;
	Vector3 pointerScale;
	float pointerIntervalTime;
	bool isUpdate;
	bool requestFillBoard;
	bool highlightBlock;
	/// <summary>
	/// Nested slot lists: every usable slot, the subset allowed to swap, and the single free slot
	/// (4,4).
	/// </summary>
	System.Collections.Generic.List<HexCoord> enableSlot;
	System.Collections.Generic.List<HexCoord> enableSlotSwap;
	System.Collections.Generic.List<HexCoord> enableSlotSelect;
	
	public UITutorialStepConnect() {
		
		// With a count of one, the first manual pre-match completes the step.
		countNeeded = 1;
		
		enableSlot = new System.Collections.Generic.List<HexCoord>() {
			new HexCoord(1,3),
			new HexCoord(1,4),
			new HexCoord(2,2),
			new HexCoord(2,3),
			new HexCoord(3,4),
			new HexCoord(4,4),
		};
		
		enableSlotSwap = new System.Collections.Generic.List<HexCoord>() {
			new HexCoord(2,3),
			new HexCoord(3,4),
			new HexCoord(4,4),
		};
		
		enableSlotSelect = new System.Collections.Generic.List<HexCoord>() {
			new HexCoord(4,4),
		};
	}
	
	public override bool OnBegin () {
		Localization loc = GameData.Instance.Localization;
		interactiveOverlayUpper = loc.Get(eLocalizationId.TID_TUTORIAL_1_2_1);
		interactiveOverlayMain = loc.Get(eLocalizationId.TID_TUTORIAL_1_2_2);
		interactiveOverlayDesc = loc.Get(eLocalizationId.TID_TUTORIAL_1_2_3);
		
		bool didBegin = base.OnBegin();
		
		Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen.gameObject.SetActive(false);
		
		// The hand is cloned from the mini screen child whose name contains this step's
		// ToString(). Matching is turned on only during this first creation.
		if(pointer == null) {		

			Transform root = Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen;
			for (int i = 0; i < root.childCount; i++) {
				Transform child = root.GetChild (i);
				if(!child.name.Contains(ToString()))
					continue;
				pointer = ((Transform)GameObject.Instantiate(child.FindChild("Hand_tap_01"))).GetComponent<SpriteRenderer>();
				pointer.transform.parent = null;
				pointer.transform.localRotation = Quaternion.Euler(0,0,20);
				pointerScale = pointer.transform.localScale;
			}
			
			Stage.Current.Board.MatchingEnabled = true;
		}	
		
		// Block limits apply only before any match has counted. Later rebuilds pass false, so the
		// callback disables nothing and blockFrom and slotTo keep their earlier values.
		SetupBoard(completeCount == 0);
		SetMonsterAlpha();
		isUpdate = true;
		
		Analytics.LogEvent("TUTORIAL_UITutorialStepConnect");
		
		return didBegin;
	}
	
	/// <summary>
	/// Draws every monster's face in white at half alpha.
	/// </summary>
	void SetMonsterAlpha() {
		for (int i = 0; i < Stage.Current.Monsters.Count; i++) {
			var monster = Stage.Current.Monsters[i];
			var c = Color.white;
			c.a = 0.5f;
			monster.face.color = c;
		}
		
	}
	
	public override void OnEnd () {
		base.OnEnd();		
		GameObject.Destroy(pointer.gameObject);
	}

	public override void OnBoardIdle () {
		if(complete && IsDone && isMsgDone)
			Singleton<UITutorialController>.Instance.GetNextStep();
	}
	
	public override void OnUpdate(float dt) {
		
		// A refill requested by the message callback runs here, before the isUpdate check, so it
		// still happens while isUpdate is false.
		if(requestFillBoard) {
			requestFillBoard = false;
			SetupBoard(completeCount == 0);
		}
		
		if(!isUpdate)
			return;	
		
		
		if(blockFrom != null && slotTo != null) {
			if(pointerIntervalTime > 0) {
				pointerIntervalTime -= dt;
				return;
			}
			// Each sweep lasts 2.5 seconds and is clamped so its last frame uses p = 1; a 0.25
			// second pause follows.
			pointerTime += dt;
			bool doneCurve = (pointerTime >= pointerDuration);
			if(doneCurve) {
				pointerTime = pointerDuration;
				pointerIntervalTime = pointerIntervalDuration;
			}
				
			var pointerCurves = Singleton<UITutorialController>.Instance.stepConnectPointerCurve;
			float p = pointerTime / pointerDuration;
			float pos = pointerCurves.pos.Evaluate(p);
			
			float scale = pointerCurves.scale.Evaluate(p);
			float alpha = pointerCurves.alpha.Evaluate(p);
			
			// The z offset arcs from -5 at both ends to -15 midway. The hand is drawn at twice its
			// template scale.
			pointer.transform.position = Vector3.Lerp(blockFrom.Position, slotTo.Position, pos) + (0.5f + Mathf.Sin(pos * Mathf.PI)) * pointerOffset;
			pointer.transform.localScale = scale * pointerScale * 2f;
			var c  = pointer.color;
			c.a = alpha;
			pointer.color = c;
			
			
			// Once per sweep, from p = 0.18 (0.45 seconds in) and only when no drag is in
			// progress, the source block flashes white. highlightBlock resets when the sweep ends.
			if(p >= 0.18f && !highlightBlock && !Stage.Current.Board.IsDragging) {
				blockFrom.AdditiveFlash(Color.white, 1, true);
				highlightBlock = true;
			}
			
			if(doneCurve) {
				highlightBlock = false;
				pointerTime = 0;
			}
			
		}
		
		
	}
	
	public override void RegisterCallbacks() {
		base.RegisterCallbacks();
		Stage.Current.Board.GroupPreMatchedEvent += HandleGroupPreMatchedEvent;
	}
	
	public override void DeregisterCallbacks() {
		base.DeregisterCallbacks();		
		Stage.Current.Board.GroupPreMatchedEvent -= HandleGroupPreMatchedEvent;
	}

	void HandleGroupPreMatchedEvent (System.Collections.Generic.List<Group> groups)
	{
		
		// Auto-matches don't count. Each manual pre-match first turns board input off, and only
		// groups[0] is checked.
		if(groups[0].isAutoMatch)
			return;
			
		Stage.Current.Board.InputEnabled = false;
		completeCount++;
		if(completeCount >= countNeeded) {
			complete = true;
			isMsgDone = true;
			if(isUpdate) {
				isUpdate = false;
				pointer.gameObject.SetActive(false);
			}
			ValidateStep();
		} else {
			isMsgDone = false;
			string msg = GameData.Instance.Localization.Get(eLocalizationId.TID_TUTORIAL_1_2_4);
			Singleton<UITutorialController>.Instance.interactiveOverlay.SendMsg(
				msg, 
				delegate {
					isMsgDone = true;
					if(Stage.Current.Board.IsIdle && IsDone) {
						Singleton<UITutorialController>.Instance.GetNextStep();
					} else {
						FlyIn();
						requestFillBoard = true;
					}
				}
			);
			FlyOut();
			if(isUpdate) {
				isUpdate = false;
				pointer.gameObject.SetActive(false);
			}
		}		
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
				// Only a completed step is marked done here. Advancing also needs an idle board
				// and a finished message; otherwise OnBoardIdle advances later.
				if(complete) {
					IsDone = true;
					if(Stage.Current.Board.IsIdle && isMsgDone) {
						Singleton<UITutorialController>.Instance.GetNextStep();
					}
				}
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
	
	/// <summary>
	/// On first setup, blocks outside enableSlot get DisableBlock and blocks only in enableSlot get
	/// DisableSelect with its defaults. Swap slots other than (4,4) get DisableSelect(block, true,
	/// false), and (4,4) stays free. The pointer then targets (4,4) to (2,3).
	/// </summary>
	void SetupBoard(bool disableBoard) {
		SetupBoard(0, disableBoard, (Slot slot, Block block) => {
			if(disableBoard) {
				if(!enableSlot.Contains(slot.hc)) {
					DisableBlock(block);
				} else {
					if(!enableSlotSwap.Contains(slot.hc)) {
						DisableSelect(block);
					} else {
						if(!enableSlotSelect.Contains(slot.hc)) {
							DisableSelect(block, true, false);
						}					
					}				
				}
			}	
		});
		
		if(disableBoard) {
			blockFrom = Stage.Current.Board.GetSlot(4,4).block;
			slotTo = Stage.Current.Board.GetSlot(2,3);
		}
		
	}
}
