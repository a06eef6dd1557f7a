/*
 * Teaches a swap whose match lands on a monster. OnBegin sets the intro texts on the first pass
 * and clones a hand pointer from the mini screen. It sets up the board at once if idle, or defers
 * the setup to OnBoardIdle through resetBoard. With restrictions on, SetupBoard disables blocks by
 * three hex lists and picks the block at (4,2) and the slot at (2,3). OnUpdate then animates the
 * pointer between them. HandleGroupPreMatchedEvent counts player matches that hit a monster;
 * reaching countNeeded sets complete. A miss sets resetBoard so the board is rebuilt on the next
 * idle. The step advances only once complete, IsDone and isMsgDone all hold.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo;
using TelreVo.Game.Shared;

/// <summary>
/// 상어 저격 튜토리얼
/// </summary>
public class UITutorialStepSnipe : UITutorialStep
{
	/// <summary>
	/// Depth offset added to the pointer, scaled by 0.5 + sin(posRate·π): -5 in z at both ends of a
	/// sweep and -15 at the middle.
	/// </summary>
	private static readonly Vector3 pointerOffset = new Vector3(0f, 0f, -10f);
	private static readonly Vector3 altTextPos = new Vector3(0f, 0f, -1000f);

	/// <summary>
	/// One pointer sweep lasts 2.5, followed by a 0.25 pause before the next sweep starts.
	/// </summary>
	private const float pointerDuration = 2.5f;
	private const float pointerIntervalDuration = 0.25f;
	private bool failed;
	private bool passed;
	private bool isMsgDone;
	/// <summary>
	/// True while FlyIn or FlyOut animates; matches made meanwhile are ignored.
	/// </summary>
	private bool isFlying;
	private int completeCount;
	private int countNeeded;
	/// <summary>
	/// Asks OnBoardIdle to rebuild the board, used when the board was busy or a swap missed.
	/// </summary>
	private bool resetBoard;
	private FluidUIPanel fluidUiPanel;
	private SpriteRenderer pointer;
	private Block blockFrom;
	private Slot slotTo;
	private float pointerTime;
	private Vector3 pointerScale;
	private float pointerIntervalTime;
	/// <summary>
	/// Gates the pointer animation in OnUpdate; cleared when the pointer is hidden after a
	/// successful snipe.
	/// </summary>
	private bool isUpdate;
	/// <summary>
	/// Keeps the block flash to once per pointer sweep; reset when a sweep finishes.
	/// </summary>
	private bool highlightBlock;
	/// <summary>
	/// Nested hex lists: enableSlot holds all six usable slots, enableSlotSwap three of them and
	/// enableSlotSelect only (4,2); SetupBoard restricts each slot by the smallest list it is in.
	/// </summary>
	private List<HexCoord> enableSlot;
	private List<HexCoord> enableSlotSwap;
	private List<HexCoord> enableSlotSelect;

	public UITutorialStepSnipe()
	{
		// With countNeeded 1, the first successful snipe completes the step.
		countNeeded = 1;
		enableSlot = new List<HexCoord>
		{
			new HexCoord(0, 3),
			new HexCoord(1, 3),
			new HexCoord(1, 4),
			new HexCoord(2, 3),
			new HexCoord(3, 3),
			new HexCoord(4, 2)
		};
		enableSlotSwap = new List<HexCoord>
		{
			new HexCoord(2, 3),
			new HexCoord(3, 3),
			new HexCoord(4, 2)
		};
		enableSlotSelect = new List<HexCoord>
		{
			new HexCoord(4, 2)
		};
	}

	public override bool OnBegin()
	{
		var localization = GameData.Instance.Localization;
		// Intro texts are set only on the first pass; later passes get the swap texts from
		// NextFlyIn.
		if (completeCount == 0)
		{
			interactiveOverlayUpper = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SNIPE_01);
			interactiveOverlayMain = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SNIPE_02);
			interactiveOverlayDesc = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SNIPE_03);
		}
		failureOverlayUpper = localization.Get(eLocalizationId.WID_TUTORIAL_ALERT_SWAP_01);
		failureOverlayMain = localization.Get(eLocalizationId.WID_TUTORIAL_ALERT_SWAP_02);

		var resule = base.OnBegin();
		Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen.gameObject.SetActive(false);
		// The pointer is cloned only once and detached from the mini screen. It is tilted 20°
		// around z, and its original scale is saved for scaling in OnUpdate.
		if (pointer == null)
		{
			var screen = Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen;
			for (int i = 0; i < screen.childCount; ++i)
			{
				Transform child = screen.GetChild(i);
				if (!child.name.Contains(ToString()))
				{
					continue;
				}
				pointer = ((Transform)Object.Instantiate(child.FindChild("Hand_tap_01"))).GetComponent<SpriteRenderer>();
				pointer.transform.parent = null;
				pointer.transform.localRotation = Quaternion.Euler(0, 0, 20);
				pointerScale = pointer.transform.localScale;
			}
		}

		// fluidUiPanel is assigned only in RegisterCallbacks, so that must have run before this
		// call.
		HandleOrientationChangedEvent(fluidUiPanel.loadedOrientation);
		if (Stage.Current.Board.IsIdle)
		{
			// The first pass uses star id 3 with the slot restrictions; later passes use star id 1
			// with no restrictions. If the board is busy, setup waits for OnBoardIdle.
			SetupBoard(completeCount == 0 ? 3 : 1, completeCount == 0);
		}
		else
		{
			resetBoard = true;
		}
		SetMonsterAlpha();
		isUpdate = true;
		Analytics.LogEvent("TUTORIAL_UITutorialStepSnipe");

		return resule;
	}

	public override void OnEnd()
	{
		base.OnEnd();
		Object.Destroy(pointer.gameObject);
	}

	public override void FlyIn()
	{
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		isFlying = true;
		overlay.FlyText(UITutorialOverlay.FlyMode.In, null, 0f, true);
		overlay.FlyInset(UITutorialOverlay.FlyMode.In, () =>
		{
			overlay.OnDoneFlyIn();
			isFlying = false;
		}, 0f, true);
	}

	public override void FlyOut()
	{
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		isFlying = true;
		overlay.FlyText(UITutorialOverlay.FlyMode.Out, null, 0f, true);
		overlay.FlyInset(UITutorialOverlay.FlyMode.Out, () =>
		{
			if (complete)
			{
				IsDone = true;
				if (Stage.Current.Board.IsIdle && isMsgDone)
				{
					Singleton<UITutorialController>.Instance.GetNextStep();
				}
			}
			isFlying = false;
		}, 0f, true);
	}

	private void NextFlyIn()
	{
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		var localization = GameData.Instance.Localization;
		interactiveOverlayUpper = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SWAP_01);
		interactiveOverlayMain = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SWAP_02);
		interactiveOverlayDesc = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SWAP_03);
		overlay.SetText(interactiveOverlayUpper, interactiveOverlayMain, interactiveOverlayDesc);
		FlyIn();
	}

	public override void OnBoardIdle()
	{
		// A failure on the first pass or a pending reset rebuilds the board and clears both flags;
		// otherwise the step advances once complete, IsDone and isMsgDone hold.
		if ((failed && completeCount == 0) || resetBoard)
		{
			failed = false;
			resetBoard = false;
			SetupBoard(completeCount == 0 ? 3 : 1, completeCount == 0);
		}
		else if (complete && IsDone && isMsgDone)
		{
			Singleton<UITutorialController>.Instance.GetNextStep();
		}
	}

	public override void OnUpdate(float dt)
	{
		if (!isUpdate)
		{
			return;
		}
		if (blockFrom != null && slotTo != null)
		{
			// During the 0.25 pause between sweeps the pointer is left where it was and only the
			// pause counts down.
			if (pointerIntervalTime > 0f)
			{
				pointerIntervalTime -= dt;
				return;
			}

			pointerTime += dt;
			// pointerTime is clamped to 2.5 on the last frame so the curves are sampled at exactly
			// rate 1 before the sweep restarts.
			bool isDone = pointerTime >= pointerDuration;
			if (isDone)
			{
				pointerTime = pointerDuration;
				pointerIntervalTime = pointerIntervalDuration;
			}

			var curve = Singleton<UITutorialController>.Instance.stepSnipPointerCurve;
			// rate runs 0 to 1 over the sweep, e.g. pointerTime 1.25 gives rate 0.5; the position,
			// scale and alpha curves are each sampled at that rate.
			float rate = pointerTime / pointerDuration;
			float posRate = curve.pos.Evaluate(rate);
			float scaleRate = curve.scale.Evaluate(rate);
			float alphaRate = curve.alpha.Evaluate(rate);
			// Position is lerped from the source block to the target slot by the position curve,
			// plus the arcing depth offset.
			pointer.transform.position = Vector3.Lerp(blockFrom.Position, slotTo.Position, posRate) + (0.5f + Mathf.Sin(posRate * Mathf.PI)) * pointerOffset;
			pointer.transform.localScale = scaleRate * pointerScale * 2f;
			var color = pointer.color;
			color.a = alphaRate;
			pointer.color = color;
			// The source block flashes once per sweep when rate reaches 0.18 (0.45 into the
			// sweep), but not while the player is dragging.
			if (rate >= 0.18f && !highlightBlock && !Stage.Current.Board.IsDragging)
			{
				blockFrom.AdditiveFlash(Color.white, 1f, true, 1);
				highlightBlock = true;
			}

			if (isDone)
			{
				pointerTime = 0f;
				highlightBlock = false;
			}
		}
	}

	public override void RegisterCallbacks()
	{
		base.RegisterCallbacks();
		// Stores the overlay's first-child panel so OnBegin can read its loaded orientation and
		// DeregisterCallbacks can unsubscribe.
		fluidUiPanel = Singleton<UITutorialController>.Instance.interactiveOverlay.transform.GetChild(0).GetComponent<FluidUIPanel>();
		fluidUiPanel.OrientationChangedEvent += HandleOrientationChangedEvent;
		Stage.Current.Board.GroupPreMatchedEvent += HandleGroupPreMatchedEvent;
	}

	public override void DeregisterCallbacks()
	{
		base.DeregisterCallbacks();
		Stage.Current.Board.GroupPreMatchedEvent -= HandleGroupPreMatchedEvent;
		fluidUiPanel.OrientationChangedEvent -= HandleOrientationChangedEvent;
	}

	private void SetMonsterAlpha()
	{
		// Resets every monster's face tint to opaque white.
		for (int m = 0; m < Stage.Current.Monsters.Count; m++)
		{
			StageMonster monster = Stage.Current.Monsters[m];
			monster.face.color = Color.white;
		}
	}

	private void HandleGroupPreMatchedEvent(List<Group> groups)
	{
		if (isFlying)
		{
			return;
		}
		// If the first group of the batch is an auto match, the whole batch is ignored; this
		// handler indexes groups[0] without a count check.
		if (groups[0].isAutoMatch)
		{
			return;
		}
		bool isDone = false;
		for (int index = 0; index < groups.Count; ++index)
		{
			if (HasSniped(groups[index]))
			{
				isDone = true;
				break;
			}
		}

		if (isDone)
		{
			// A snipe turns off board input at once, before the step completes or a message is
			// shown.
			Stage.Current.Board.InputEnabled = false;
			completeCount++;
			if (completeCount >= countNeeded)
			{
				complete = true;
				failed = false;
				resetBoard = false;
				isMsgDone = true;
				if (isUpdate)
				{
					isUpdate = false;
					pointer.gameObject.SetActive(false);
				}
				ValidateStep();
			}
			else
			{
				// Below countNeeded: the board is reset and a message is shown. When the message
				// ends, the step advances if the board is idle and IsDone is set; otherwise
				// NextFlyIn shows the swap texts.
				resetBoard = true;
				isMsgDone = false;
				string message = GameData.Instance.Localization.Get(eLocalizationId.WID_TUTORIAL_ALERT_SWAP_04);
				Singleton<UITutorialController>.Instance.interactiveOverlay.SendMsg(message, () =>
				{
					isMsgDone = true;
					if (Stage.Current.Board.IsIdle && IsDone)
					{
						Singleton<UITutorialController>.Instance.GetNextStep();
					}
					else
					{
						NextFlyIn();
					}
				});
				FlyOut();
				if (isUpdate)
				{
					isUpdate = false;
					pointer.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			// A player match that hits no monster schedules a board rebuild and still calls
			// ValidateStep.
			resetBoard = true;
			ValidateStep();
		}
	}

	private void HandleOrientationChangedEvent(DeviceOrientation orientation)
	{
		Singleton<UITutorialController>.Instance.PerformAction(() =>
		{
			// Only the message animation is moved here, 0.01 after the orientation change is
			// reported; the pointer is left alone.
			Singleton<UITutorialController>.Instance.interactiveOverlay.msgAnimation.transform.position = altTextPos;
		}, 0.01f);
	}

	private bool HasSniped(Group group)
	{
		// Checking the last touched block decides whether slap destinations count; a group with
		// the NULL id counts as touched unless it is an auto match.
		bool containsTouchBlock = group.Contains(Stage.Current.Board.lastTouchBlock);
		// DidJetDamage is cleared on every group checked, before the monster tests.
		group.DidJetDamage = false;
		if (group.id == BlockId.NULL)
		{
			containsTouchBlock = !group.isAutoMatch;
		}
		var monsters = Stage.Current.Monsters;
		bool result = false;
		for (int index = 0; index < monsters.Count; ++index)
		{
			if (HasSnipeAMonster(containsTouchBlock, monsters[index], group))
			{
				result = true;
				break;
			}
		}
		return result;
	}

	public override void OnFail()
	{
		base.OnFail();
		// failed is set after the base handling; OnBoardIdle rebuilds the board for it only while
		// completeCount is 0.
		failed = true;
	}

	private void SetupBoard(int starId, bool disableBoard)
	{
		SetupBoard(starId, disableBoard, (slot, block) =>
		{
			if (disableBoard)
			{
				// Outside enableSlot a block is fully disabled. Slots (0,3) and (1,3) get
				// DisableSelect(…, true, true), while (2,3) and (3,3) get DisableSelect(…, true,
				// false). The block at (4,2) stays untouched.
				if (!enableSlot.Contains(slot.hc))
				{
					DisableBlock(block, true);
				}
				else if (!enableSlotSwap.Contains(slot.hc))
				{
					DisableSelect(block, true, true);
				}
				else if (!enableSlotSelect.Contains(slot.hc))
				{
					DisableSelect(block, true, false);
				}
			}
		});
		if (disableBoard)
		{
			// Pointer targets are set only with restrictions on, so later passes keep the previous
			// block and slot.
			blockFrom = Stage.Current.Board.GetSlot(4, 2).block;
			slotTo = Stage.Current.Board.GetSlot(2, 3);
		}
		SetupMonsters(1);
	}

	private bool HasSnipeAMonster(bool containsTouchBlock, StageMonster target, Group group)
	{
		if (target == null || !target.CanJetDamage(group))
		{
			return false;
		}
		// A slapped or tossed monster is tested at its slap destination when the match came from
		// the player's touch; otherwise at the hex under its current position.
		bool isSlapped = target.state == StageMonster.State.BitchSlapped || StageMonster.State.Toss == target.state;
		var position = isSlapped && containsTouchBlock ? target.GetSlapDestination() : HexUtils.WorldToHex(target.Position);
		return group.Contains(position);
	}
}
