/*
 * Teaches the charged match: the player drags the block at (4,4) to (2,3) and holds it until the
 * drag group charges, and only a charged manual match sets complete. OnBegin turns off matching,
 * charging and removers, reuses the mini screen's text label, clones its hand sprite, and lets
 * SetupBoard limit which blocks can move. Each OnUpdate enters phase 2 once a hold or the move is
 * seen, refreshes the label and animates the hand. Leaving waits for an idle board, then calls
 * EnableBoard before GetNextStep.
 */
using System;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UITutorialStepCharge : UITutorialStep {

	/// <summary>
	/// One pointer sweep lasts 2.5 seconds, followed by a 0.25 second pause before the next sweep
	/// starts.
	/// </summary>
	const float pointerDuration = 2.5f;
	const float pointerIntervalDuration = 0.25f;
	/// <summary>
	/// Both offsets move the hand toward the camera on z. Phase 1 scales pointerOffset by an arc
	/// factor in OnUpdate; phase 2 uses pointerOffset2 unchanged.
	/// </summary>
	static readonly Vector3 pointerOffset = new Vector3(0,0,-10);
	static readonly Vector3 pointerOffset2 = new Vector3(0,0,-10);
	/// <summary>
	/// Places the label 30 units nearer on z than followingSlot.
	/// </summary>
	static readonly Vector3 textOffset = new Vector3(0,0,-30);

	bool isFailed;
	UITextMeshShadow extraText;
	Slot followingSlot;
	/// <summary>
	/// Set once the player starts a hold or has moved the source block onto slotTo. From then on,
	/// drags re-enable matching and blocks of other elements are passed to DisableSelect.
	/// </summary>
	bool isPhase2;
	SpriteRenderer pointer;
	Block blockFrom;
	Slot slotTo;
	float pointerTime;
	AnimationCurve pointerPosCurve;
	AnimationCurve pointerScaleCurve;
	AnimationCurve pointerAlphaCurve;
	Vector3 pointerScale;
	float pointerIntervalTime;
	/// <summary>
	/// True from the first setup in OnBegin until OnEnd. It gates OnUpdate and keeps a repeated
	/// OnBegin from rebuilding the board.
	/// </summary>
	bool isUpdate;
	bool animatePointer;
	/// <summary>
	/// The three lists nest. enableSlot holds every usable slot, enableSlotSwap is a subset of it,
	/// and enableSlotSelect holds only the dragged block's slot. SetupBoard applies tighter limits
	/// to a slot the fewer lists it is in.
	/// </summary>
	System.Collections.Generic.List<HexCoord> enableSlot;
	System.Collections.Generic.List<HexCoord> enableSlotSwap;
	System.Collections.Generic.List<HexCoord> enableSlotSelect;

	public UITutorialStepCharge() {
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
		interactiveOverlayUpper = loc.Get(eLocalizationId.TID_TUTORIAL_1_1_1);
		interactiveOverlayMain = loc.Get(eLocalizationId.TID_TUTORIAL_1_1_2);
		interactiveOverlayDesc = loc.Get(eLocalizationId.TID_TUTORIAL_1_1_3);
		failureOverlayUpper = loc.Get(eLocalizationId.TID_TUTORIAL_1_1_9);
		failureOverlayMain = loc.Get(eLocalizationId.TID_TUTORIAL_1_1_10);
		// All three stay off until a drag begins in phase 2, when OnBeginDrag turns them on again.
		Stage.Current.Board.EnableCharge = false;
		Stage.Current.Board.MatchingEnabled = false;
		Stage.Current.Board.EnableRemovers = false;
		bool didBegin = base.OnBegin();
		
		// The label is taken from the mini screen child whose name contains this step's
		// ToString(). It is moved out of that hierarchy rather than copied, scaled up 1.5 times,
		// and destroyed in OnEnd.
		if(extraText == null) {
			Transform root = Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen;
			for (int i = 0; i < root.childCount; i++) {
				Transform child = root.GetChild (i);
				if(!child.name.Contains(ToString()))
					continue;
				extraText = child.FindChild("extraText").GetComponent<UITextMeshShadow>();
				extraText.transform.parent = null;
				extraText.transform.localScale = new Vector3(1.5f, 1.5f, 1);
			}
		}
		
		// Unlike the label, the hand is instantiated from its template, so the template stays in
		// the mini screen. Its starting scale is kept as the base that the scale curve multiplies.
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
		}
		
		if(!isUpdate) {
			SetupBoard(true);
			isUpdate = true;
			animatePointer = true;
			pointer.gameObject.SetActive(true);
		}
		
		Analytics.LogEvent("TUTORIAL_UITutorialStepCharge");
		
		return didBegin;
	}
	
	/// <summary>
	/// Destroys both the moved label and the cloned hand. Unity's null check reports destroyed
	/// objects as null, so a later OnBegin finds them again.
	/// </summary>
	public override void OnEnd() {
		base.OnEnd();
		isUpdate = false;
		GameObject.Destroy(extraText.gameObject);
		GameObject.Destroy(pointer.gameObject);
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
		
		// When the inset has left, the step advances at once if the board is idle. Otherwise
		// OnBoardIdle advances later, because IsDone is set here.
		overlay.FlyInset( 
			UITutorialOverlay.FlyMode.Out, 
			delegate() {
				IsDone = true;
				if(Stage.Current.Board.IsIdle) {
					EnableBoard();
					Singleton<UITutorialController>.Instance.GetNextStep();
				}
			}, 
			0, 
			true 
		);
	}
	
	public override void OnBoardIdle () {
		if(complete && IsDone){
			EnableBoard();
			Singleton<UITutorialController>.Instance.GetNextStep();
		}
	}
	
	public override void OnUpdate(float dt) {
		if(!isUpdate)
			return;	
			
			
		if(!isPhase2) {
			// Phase 2 starts when the drag group has begun a hold, or when the source block
			// already sits in slotTo. Every enabled block whose element differs from blockFrom is
			// then passed to DisableSelect.
			if(Stage.Current.Board.dragGroup.MatchHoldDuration > 0 || slotTo.block == blockFrom) {
				isPhase2 = true;
				for (int i = 0; i < enableSlot.Count; i++) {
					var slot = Stage.Current.Board.GetSlot(enableSlot[i]);
					if(slot == null || slot.block == null)
						continue;
					if(slot.block.ElementType() != blockFrom.ElementType()) {
						DisableSelect(slot.block, true, true);
					}
				}
			}
		}
			
		if(followingSlot != null) {
			var dragGroup = Stage.Current.Board.dragGroup;
			var loc = GameData.Instance.Localization;
			string extraMsg = string.Empty;
			// The label shows the phase 2 prompt before any hold (empty in phase 1), the charged
			// text once charged, and otherwise a countdown from 0.8. For example, a hold of 0.3
			// gives 0.8 - 0.3, shown as 0.50.
			if(dragGroup.MatchHoldDuration <= 0) {
				if(isPhase2) {
					extraMsg = loc.Get(eLocalizationId.TID_TUTORIAL_1_1_5);
				}
			} else if(dragGroup.IsCharged){
				extraMsg = loc.Get(eLocalizationId.TID_TUTORIAL_1_1_12);				
			} else {
				string seconds = string.Format("{0:0.00}", 0.8f - dragGroup.MatchHoldDuration);
				extraMsg = string.Format(loc.Get(eLocalizationId.TID_TUTORIAL_1_1_8), seconds);
			}
			// SetText runs only when the message differs from the text already shown.
			if(extraText.GetText() != extraMsg) {
				extraText.SetText(extraMsg);
			}
			
		}
			
		if(blockFrom != null && slotTo != null && animatePointer) {
			// If slotTo has become locked during phase 2, the enabled slots are checked again:
			// other elements are disabled once more and same-element slots are unlocked.
			if(slotTo.isLocked && isPhase2) {
				for (int i = 0; i < enableSlot.Count; i++) {
					var slot = Stage.Current.Board.GetSlot(enableSlot[i]);
					if(slot == null || slot.block == null)
						continue;
					if(slot.block.ElementType() != blockFrom.ElementType()) {
						DisableSelect(slot.block, true, true);
					} else {
						slot.isLocked = false;
					}
				}
			}
			
			// During the pause between sweeps the hand keeps its last pose and the rest of the
			// frame is skipped.
			if(pointerIntervalTime > 0) {
				pointerIntervalTime -= dt;
				return;
			}
			pointerTime += dt;
			// Clamping to pointerDuration makes the last frame of a sweep evaluate the curves at p
			// = 1 before pointerTime resets to 0 further down.
			bool doneCurve = (pointerTime >= pointerDuration);
			if(doneCurve) {
				pointerTime = pointerDuration;
				pointerIntervalTime = pointerIntervalDuration;
			}
				
			var pointerCurves = Singleton<UITutorialController>.Instance.stepChargePointerCurve;
			float p = pointerTime / pointerDuration;
			float pos = pointerCurves.pos.Evaluate(p);
			
			float scale = pointerCurves.scale.Evaluate(p);
			float alpha = pointerCurves.alpha.Evaluate(p);
			
			// In phase 1 the z offset follows an arc: pos 0 gives 0.5 * -10 = -5, pos 0.5 gives
			// 1.5 * -10 = -15, and pos 1 returns to -5. Phase 2 holds a flat -10.
			Vector3 v = (isPhase2 ? pointerOffset2 : (0.5f + Mathf.Sin(pos * Mathf.PI)) * pointerOffset);
			pointer.transform.position = Vector3.Lerp(blockFrom.Position, slotTo.Position, pos) + v;
			pointer.transform.localScale = scale * pointerScale;
			var c  = pointer.color;
			c.a = alpha;
			pointer.color = c;
			
			if(doneCurve) {
				pointerTime = 0;
			}
		}
		
	}
	
	public override void OnFail () {
		base.OnFail();
	}
	
	/// <summary>
	/// Only drags begun in phase 2 turn matching, charging and removers back on; earlier drags
	/// leave all three off.
	/// </summary>
	public override void OnBeginDrag (Slot slot) {
		base.OnBeginDrag (slot);
		if(!isPhase2)
			return;
		Stage.Current.Board.EnableCharge = true;
		Stage.Current.Board.MatchingEnabled = true;
		Stage.Current.Board.EnableRemovers = true;
	}
	
	public override void RegisterCallbacks() {
		base.RegisterCallbacks();
		Stage.Current.Logic.GroupMatchedEvent += HandleGroupMatchedEvent;
		Stage.Current.Board.GroupPreMatchedEvent += HandleGroupPreMatchedEvent;
		Stage.Current.Board.GroupOnCheckMatchesEvent += HandleGroupOnCheckMatchesEvent;
	}
	
	public override void DeregisterCallbacks() {
		base.DeregisterCallbacks();
		Stage.Current.Logic.GroupMatchedEvent -= HandleGroupMatchedEvent;
		Stage.Current.Board.GroupPreMatchedEvent -= HandleGroupPreMatchedEvent;
		Stage.Current.Board.GroupOnCheckMatchesEvent -= HandleGroupOnCheckMatchesEvent;
	}
	
	/// <summary>
	/// Auto-matches are ignored. A manual match sets complete from WasCharged, so an uncharged
	/// match validates as incomplete, and the label and hand are hidden. The handler always returns
	/// false.
	/// </summary>
	bool HandleGroupMatchedEvent (Group group)
	{
		
		if(group.isAutoMatch)
			return false;
			
		complete = group.WasCharged;
		ValidateStep();
		extraText.SetActive(false);
		pointer.gameObject.SetActive(false);
		animatePointer = false;
		return false;
	}
	
	/// <summary>
	/// Clearing followingSlot stops the per-frame label updates in OnUpdate.
	/// </summary>
	void HandleGroupPreMatchedEvent (System.Collections.Generic.List<Group> groups)
	{
		followingSlot = null;
	}
	
	/// <summary>
	/// In phase 2, matching stays enabled only while the drag group is charged. An uncharged group
	/// is validated right away instead of being matched.
	/// </summary>
	void HandleGroupOnCheckMatchesEvent (System.Collections.Generic.List<Group> groups)
	{
		if(!isPhase2)
			return;
		if(!Stage.Current.Board.dragGroup.IsCharged)
			ValidateStep();
		Stage.Current.Board.MatchingEnabled = Stage.Current.Board.dragGroup.IsCharged;
		Stage.Current.Board.EnableRemovers = true;
	}
	
	/// <summary>
	/// Blocks outside enableSlot get DisableBlock, and blocks only in enableSlot get DisableSelect
	/// with its defaults. Swap slots other than (4,4) get DisableSelect(block, true, false), and
	/// the block at (4,4) is left free.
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
		
		SetupMonsters(0);
		extraText.SetActive(true);
		// The label is anchored over slot (3,5); setting followingSlot also turns on its per-frame
		// text updates in OnUpdate.
		followingSlot = Stage.Current.Board.GetSlot(3,5);
		extraText.transform.position = followingSlot.transform.position + textOffset;
		
		// The hand sweeps from the block at (4,4), the one block left free, to slot (2,3), one of
		// the swap slots.
		if(disableBoard) {
			blockFrom = Stage.Current.Board.GetSlot(4,4).block;
			slotTo = Stage.Current.Board.GetSlot(2,3);
		}
		
	}
	
	/// <summary>
	/// Lifts block limits on every unlocked slot that holds a block; locked or empty slots are
	/// skipped.
	/// </summary>
	void EnableBoard() {
		Slot[] slots = Stage.Current.Board.Slots;
		for (int i = 0; i < slots.Length; i++) {
			if(slots[i].isLocked || slots[i].block == null)
				continue;
			DisableBlock(slots[i].block, false);
		}
	}
}
