/*
 * Runs an interactive tutorial step that teaches appending a block onto a matched group over
 * several rounds. OnBegin builds the board, a detached hand pointer and a hint label, and OnUpdate
 * then loops the pointer from blockFrom to slotTo. The group-match and block-appended handlers
 * raise the shared phase counter, load that round's slot lists through UpdateBoard, and hide the
 * pointer until the controller's PerformAction callback brings it back. Once phase passes 2 the
 * step marks itself complete, and it moves on after the fly-out, the round message and the remover
 * list have all finished.
 */
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using System.Collections.Generic;

public class UITutorialStepAppend : UITutorialStep
{
    /// <summary>
    /// Scaled each frame by 0.5 plus a sine arc, so the pointer sits 5 units along negative z at
    /// both ends of its path and 15 units at the midpoint.
    /// </summary>
    private static readonly Vector3 pointerOffset = new Vector3(0, 0, -10);
    /// <summary>
    /// Seconds for one pointer sweep; the fraction fed to the curves is pointerTime divided by
    /// this.
    /// </summary>
    private const float pointerDuration = 2.5f;
    /// <summary>
    /// Pause in seconds after a sweep ends before the next one starts.
    /// </summary>
    private const float pointerIntervalDuration = 0.25f;

    /// <summary>
    /// Shared round counter: it starts at 0 and both event handlers raise it. UpdateBoard handles 1
    /// and 2, and a value above 2 after an append ends the step.
    /// </summary>
    private int phase = 0;
    private SpriteRenderer pointer;
    private Block blockFrom;
    private Slot slotTo;
    private float pointerTime;
    private Vector3 pointerScale;
    private float pointerIntervalTime;
    /// <summary>
    /// Gates the pointer animation in OnUpdate; StopPointer clears it and ResetPointer sets it.
    /// </summary>
    private bool isUpdate = false;
    /// <summary>
    /// Cleared while the controller shows a round's message and set in that action's callback;
    /// OnUpdate and FlyOut both need it before moving to the next step.
    /// </summary>
    private bool isMsgDone = false;
    private Animation miniscreenAnimation;
    /// <summary>
    /// Keeps the source block to one flash per pointer sweep.
    /// </summary>
    private bool highlightBlock = false;
    private Transform appendTextHint;

    /// <summary>
    /// The slot lists form three nested tiers. A block outside enableSlot is disabled, one in
    /// enableSlot but not in the swap list gets DisableSelect(true, true), one in the swap list but
    /// not the select list gets DisableSelect(true, false), and a block in the select list is left
    /// usable. These three serve round 0.
    /// </summary>
    private List<HexCoord> enableSlot = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(0, 3),
                new HexCoord(1, 3),
                new HexCoord(2, 2),
                new HexCoord(3, 3),
                new HexCoord(3, 4),
                new HexCoord(4, 2),
            }
        );

    private List<HexCoord> enableSlotSwap = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(3, 4),
                new HexCoord(3, 3),
            }
        );

    private List<HexCoord> enableSlotSelect = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(3, 4),
            }
        );

    /// <summary>
    /// Round 1 tiers: (4,4) joins the board and becomes the selectable block, paired with (3,4).
    /// </summary>
    private List<HexCoord> enableSlotPhase1 = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(0, 3),
                new HexCoord(1, 3),
                new HexCoord(2, 2),
                new HexCoord(3, 3),
                new HexCoord(3, 4),
                new HexCoord(4, 2),
                new HexCoord(4, 4),
            }
        );

    private List<HexCoord> enableSlotSwapPhase1 = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(4, 4),
                new HexCoord(3, 4),
            }
        );

    private List<HexCoord> enableSlotSelectPhase1 = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(4, 4),
            }
        );

    /// <summary>
    /// Round 2 tiers: (2,2) and (4,4) drop out, (4,3) and (5,4) join, and (5,4) is the selectable
    /// block.
    /// </summary>
    private List<HexCoord> enableSlotPhase2 = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(0, 3),
                new HexCoord(1, 3),
                new HexCoord(3, 3),
                new HexCoord(3, 4),
                new HexCoord(4, 2),
                new HexCoord(4, 3),
                new HexCoord(5, 4),
            }
        );
        
    private List<HexCoord> enableSlotSwapPhase2 = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(5, 4),
                new HexCoord(4, 3),
            }
        );
 
    private List<HexCoord> enableSlotSelectPhase2 = new List<HexCoord>
        (
            new HexCoord[]
            {
                new HexCoord(5, 4),
            }
        );

    public override bool OnBegin()
    {
        Localization localization = GameData.Instance.Localization;
        interactiveOverlayUpper = localization.Get(eLocalizationId.PUZZLE_ADD_TUTORIAL_01);
        interactiveOverlayMain = localization.Get(eLocalizationId.PUZZLE_ADD_TUTORIAL_02);
        interactiveOverlayDesc = localization.Get(eLocalizationId.PUZZLE_ADD_TUTORIAL_DESC);

        bool baseResult = base.OnBegin();

        // Pointer and hint are built only on the first call. Both are clones taken from the
        // mini-screen child whose name contains this step's ToString(), and both are detached from
        // it; OnUpdate places them by world position.
        if (pointer == null)
        {
            Transform miniScreen = Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen;
            for (int i = 0; i < miniScreen.childCount; ++i)
            {
                Transform child = miniScreen.GetChild(i);
                if (!child.name.Contains(ToString())) continue;

                pointer = (GameObject.Instantiate(child.FindChild("Hand_tap_01")) as Transform).GetComponent<SpriteRenderer>();
                pointer.transform.parent = null;
                pointer.transform.localRotation = Quaternion.Euler(0, 0, 20);
                // Base scale is kept so OnUpdate can scale relative to it on every frame.
                pointerScale = pointer.transform.localScale;

                appendTextHint = GameObject.Instantiate(child.FindChild("Hint")) as Transform;
                // Only the hint child for the current language stays active: Japanese keeps "ja",
                // and every other language keeps "en".
                if (GameData.Instance.currentLanguage == eLanguages.ja)
                    appendTextHint.FindChild("en").gameObject.SetActive(false);
                else
                    appendTextHint.FindChild("ja").gameObject.SetActive(false);
                appendTextHint.gameObject.SetActive(false);
                appendTextHint.parent = null;
            }
            // Finds the instantiated mini-screen prefab by its clone name; UpdateBoard plays this
            // object's animations.
            miniscreenAnimation = miniScreen.FindChild(ToString() + "(Clone)").animation;
        }

        // Board and monsters are set up only in round 0, so a repeated OnBegin in a later round
        // leaves the board as it is.
        if (phase == 0)
        {
            SetupBoard(true);
            SetupMonsters(2);
            SetMonsterAlpha();
        }

        isUpdate = true;

        // Longer remover timer while the step runs; OnEnd sets it back to 0.4.
        Stage.Current.Board.removerList.GlobalRemoverExtraTimer = 1.5f;

        Analytics.LogEvent("TUTORIAL_UITutorialStepAppend", 1);

        return baseResult;
    }

    public override void OnEnd()
    {
        base.OnEnd();
        Stage.Current.Board.removerList.GlobalRemoverExtraTimer = 0.4f;
        // Pointer and hint are detached clones, so they must be destroyed here.
        GameObject.Destroy(pointer.gameObject);
        GameObject.Destroy(appendTextHint.gameObject);
    }

    public override void OnBoardIdle()
    {
    }

    public override void OnUpdate(float dt)
    {
        // The step advances only when all four conditions hold: the final round is done, the
        // fly-out has finished, the round message has finished and no removers are pending. FlyOut
        // runs a similar check in case it finishes last.
        if (complete && IsDone && isMsgDone && Stage.Current.Board.removerList.IsEmpty)
        {
            Singleton<UITutorialController>.Instance.GetNextStep();
            return;
        }

        if (!isUpdate) return;

        if (blockFrom != null && slotTo != null)
        {
            // The hint follows the target slot, 100 units below it, at the bomb-hint depth.
            appendTextHint.position = slotTo.Position + Vector3.forward * UIDepthDefinition.BombHint + Vector3.up * (-100);
            if (pointerIntervalTime > 0)
            {
                pointerIntervalTime -= dt;
                return;
            }

            // Example: at pointerTime 1.25 the fraction is 0.5. Once the time reaches 2.5 it is
            // clamped to exactly 2.5, so the last frame draws at fraction 1 and the 0.25 s pause
            // is armed; the reset below then restarts the sweep.
            pointerTime += dt;

            bool hold = pointerTime >= pointerDuration;
            if (hold)
            {
                pointerTime = pointerDuration;
                pointerIntervalTime = pointerIntervalDuration;
            }

            UITutorialController.PointerCurve curve = Singleton<UITutorialController>.Instance.stepConnectPointerCurve;

            float percent = pointerTime / pointerDuration;
            float posPercent = curve.pos.Evaluate(percent);
            float scalePercent = curve.scale.Evaluate(percent);
            float alphaPercent = curve.alpha.Evaluate(percent);
            // Position lerps from block to slot by the pos curve and is lifted by pointerOffset
            // times (0.5 + sin(pi * posPercent)), which is 0.5 at either end and 1.5 halfway.
            pointer.transform.position = Vector3.Lerp(blockFrom.Position, slotTo.Position, posPercent) + (0.5f + Mathf.Sin(posPercent * Mathf.PI)) * pointerOffset;
            // Scale is the curve value times twice the captured base scale.
            pointer.transform.localScale = scalePercent * pointerScale * 2;
            Color color = pointer.color;
            color.a = alphaPercent;
            pointer.color = color;

            // The source block flashes once, 18% into the sweep, but not while the player is
            // dragging. If a drag is in progress, later frames of the same sweep retry the flash.
            if (percent >= 0.18f && !highlightBlock)
            {
                if(!Stage.Current.Board.IsDragging)
                {
                    blockFrom.AdditiveFlash(Color.white, 1f);
                    highlightBlock = true;
                }
            }

            // The reset comes after the final frame is drawn, so the next sweep starts from 0
            // after the pause and can flash again.
            if (hold)
            {
                pointerTime = 0f;
                highlightBlock = false;
            }
        }
    }

    public override void RegisterCallbacks()
    {
        base.RegisterCallbacks();
        // Both events drive the round counter, and DeregisterCallbacks must remove the same
        // handlers.
        Stage.Current.Logic.GroupMatchedEvent += HandleGroupMatchedEvent;
        Stage.Current.Board.BlockAppendedToGroupEvent += HandleBlockAppendedToGroupEvent;
    }

    public override void DeregisterCallbacks()
    {
        base.DeregisterCallbacks();
        Stage.Current.Logic.GroupMatchedEvent -= HandleGroupMatchedEvent;
        Stage.Current.Board.BlockAppendedToGroupEvent -= HandleBlockAppendedToGroupEvent;
    }

    /// <summary>
    /// Acts only in round 0. It makes removers WAIT_BEFORE_FREE, moves to round 1 and keeps input
    /// off until the controller's action callback turns it back on and restarts the pointer.
    /// Returns false in every case.
    /// </summary>
    private bool HandleGroupMatchedEvent(Group group)
    {
        if (phase == 0)
        {
            Stage.Current.Board.removerList.SetOptionOverride(BlockRemover.Options.WAIT_BEFORE_FREE);

            phase++;
            blockFrom = null;
            pointer.gameObject.SetActive(false);
            UpdateBoard(phase);
            Stage.Current.Board.InputEnabled = false;
            // This must run after UpdateBoard, because UpdateBoard calls ResetPointer, which shows
            // the pointer again. Here it stays hidden until the callback.
            StopPointer();
            Singleton<UITutorialController>.Instance.PerformAction(
                () =>
                {
                    Stage.Current.Board.InputEnabled = true;
                    ResetPointer();
                });
        }

        return false;
    }

    private bool HandleBlockAppendedToGroupEvent(Group group)
    {
        // An increment that lands on 1 or 2 sets up another round with its own analytics event.
        // Reaching 3 or more takes the final branch below.
        ++phase;

        switch (phase)
        {
            case 1:
                Analytics.LogEvent("TUTORIAL_UITutorialStepAppend2", 1);
                break;

            case 2:
                Analytics.LogEvent("TUTORIAL_UITutorialStepAppend3", 1);
                break;

            case 3:
                Analytics.LogEvent("TUTORIAL_UITutorialStepAppend4", 1);
                break;
        }

        if (phase <= 2)
        {
            blockFrom = null;
            pointer.gameObject.SetActive(false);
            UpdateBoard(phase);
            isMsgDone = false;
            Stage.Current.Board.InputEnabled = false;
            // As in the group handler, this hides the pointer that UpdateBoard's ResetPointer just
            // showed.
            StopPointer();
            Singleton<UITutorialController>.Instance.PerformAction(
                () =>
                {
                    isMsgDone = true;

                    // Removers switch to NO_WAIT | NO_CLEAR_DELAY here only if the step is already
                    // complete and flown out when the message ends.
                    if (complete && IsDone)
                    {
                        Stage.Current.Board.removerList.ClearOptionOverride();
                        Stage.Current.Board.removerList.SetOptionOverride(BlockRemover.Options.NO_WAIT | BlockRemover.Options.NO_CLEAR_DELAY);
                    }

                    Stage.Current.Board.InputEnabled = true;
                    ResetPointer();
                });
        }
        else
        {
            // Final round: removers stop waiting, input stays off and ValidateStep is called.
            // OnUpdate or FlyOut then moves to the next step.
            Stage.Current.Board.removerList.ClearOptionOverride();
            Stage.Current.Board.removerList.SetOptionOverride(BlockRemover.Options.NO_WAIT | BlockRemover.Options.NO_CLEAR_DELAY);

            complete = true;
            Stage.Current.Board.InputEnabled = false;
            StopPointer();
            ValidateStep();
        }

        return false;
    }

    public override void FlyIn()
    {
        UITutorialOverlay overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
        overlay.FlyText(UITutorialOverlay.FlyMode.In, null, 0f, true);
        overlay.FlyInset(UITutorialOverlay.FlyMode.In, () =>
        {
            overlay.OnDoneFlyIn();
        }, 0f, true);
    }

    public override void FlyOut()
    {
        UITutorialOverlay overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
        overlay.FlyText(UITutorialOverlay.FlyMode.Out, null, 0f, true);
        overlay.FlyInset(UITutorialOverlay.FlyMode.Out, () =>
        {
            // Marks the fly-out as finished. The step advances now only if the board is idle and
            // the round message is done; otherwise OnUpdate's check can advance it later.
            IsDone = true;

            if (Stage.Current.Board.IsIdle && isMsgDone)
            {
                Singleton<UITutorialController>.Instance.GetNextStep();
            }
        }, 0f, true);
    }

    protected override bool IsInteractive()
    {
        return true;
    }

    /// <summary>
    /// Round-0 setup on base layout 2, with the callback applying the three tiers to each block.
    /// The first pointer pair moves the block at (3,4) to slot (3,3).
    /// </summary>
    private void SetupBoard(bool disableBoard)
    {
        base.SetupBoard(2, disableBoard, (slot, block) =>
        {
            if (disableBoard)
            {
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
            blockFrom = Stage.Current.Board.GetSlot(3, 4).block;
            slotTo = Stage.Current.Board.GetSlot(3, 3);
        }
    }

    /// <summary>
    /// Callers pass only 1 or 2, the only values that assign these locals, which shadow the round-0
    /// fields. Each round turns the source block into BBS_LIGHT (it must be a HeroBlock), picks its
    /// target slot, plays the matching mini-screen animation and reapplies the tiers.
    /// </summary>
    private void UpdateBoard(int phase)
    {	
        List<HexCoord> enableSlot = null;
        List<HexCoord> enableSlotSwap = null;
        List<HexCoord> enableSlotSelect = null;

        switch (phase)
        {
            case 1:
                enableSlot = enableSlotPhase1;
                enableSlotSwap = enableSlotSwapPhase1;
                enableSlotSelect = enableSlotSelectPhase1;
                blockFrom = Stage.Current.Board.GetSlot(4, 4).block;
                HeroBlock heroBlock = blockFrom as HeroBlock;
                heroBlock.ChangeTo(BlockId.BBS_LIGHT, heroBlock.Props);
                slotTo = Stage.Current.Board.GetSlot(3, 4);
                miniscreenAnimation.Play("TutorialAnimAppend");
                break;

            case 2:
                enableSlot = enableSlotPhase2;
                enableSlotSwap = enableSlotSwapPhase2;
                enableSlotSelect = enableSlotSelectPhase2;
                blockFrom = Stage.Current.Board.GetSlot(5, 4).block;
                heroBlock = blockFrom as HeroBlock;
                heroBlock.ChangeTo(BlockId.BBS_LIGHT, heroBlock.Props);
                slotTo = Stage.Current.Board.GetSlot(4, 3);
                miniscreenAnimation.Play("TutorialAnimAppendPart2");
                break;
        }

        ResetPointer();

        foreach (Slot slot in Stage.Current.Board.Slots)
        {
            // Locked slots, empty slots and null entries keep their current state.
            if (slot == null || slot.isLocked || slot.block == null)
            {
                continue;
            }

            if (!enableSlot.Contains(slot.hc))
            {
                DisableBlock(slot.block, true);
            }
            else
            {
                // Blocks inside the round's enableSlot are re-enabled first, because a block
                // disabled in an earlier round can be in play now.
                DisableBlock(slot.block, false);

                if (!enableSlotSwap.Contains(slot.hc))
                {
                    DisableSelect(slot.block, true, true);
                }
                else if (!enableSlotSelect.Contains(slot.hc))
                {
                    DisableSelect(slot.block, true, false);
                }
            }
        }
    }

    private void SetMonsterAlpha()
    {
        for (int i = 0; i < Stage.Current.Monsters.Count; ++i)
        {
            StageMonster monster = Stage.Current.Monsters[i];
            Color color = Color.white;
            monster.face.color = color;
            // Every monster's face is set to white and its BitchSlapForcedDestination to (3,0).
            monster.BitchSlapForcedDestination = new HexCoord(3, 0);
        }
    }

    /// <summary>
    /// Restarts the sweep from the start with no pause and shows both pointer and hint.
    /// </summary>
    private void ResetPointer()
    {
        isUpdate = true;
        pointerTime = 0;
        pointerIntervalTime = 0;
        pointer.gameObject.SetActive(true);
        appendTextHint.gameObject.SetActive(true);
    }

    private void StopPointer()
    {
        isUpdate = false;
        pointer.gameObject.SetActive(false);
        appendTextHint.gameObject.SetActive(false);
    }
}
