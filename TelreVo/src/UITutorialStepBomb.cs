/*
 * Runs a tutorial step in which the player must match a group containing a fever-time bomb.
 * OnBegin rebuilds the board from stage setup 1, places the bomb at (5,4) and limits which blocks
 * can be used. FlyIn then finds the mini screen's hand sprite, which OnUpdate pins over the bomb
 * on every frame. A matched group holding a BTY_FEVER_TIME block sets complete and validates the
 * step, and whichever of FlyOut or OnBoardIdle sees both complete and IsDone advances to the next
 * step.
 */
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using System.Collections.Generic;
using UnityEngine;

public class UITutorialStepBomb : UITutorialStep
{
    /// <summary>
    /// Only blocks in these slots stay enabled. Of them, only (5,4), the bomb slot, stays
    /// selectable; the rest get DisableSelect(true, false).
    /// </summary>
    private List<HexCoord> enableSlot = new List<HexCoord>
    (
        new HexCoord[]
        {
            new HexCoord(4, 4),
            new HexCoord(4, 3),
            new HexCoord(5, 4),
            new HexCoord(5, 3),
            new HexCoord(6, 3),
        }
    );

    private List<HexCoord> enableSlotSelect = new List<HexCoord>
    (
        new HexCoord[]
        {
            new HexCoord(5, 4),
        }
    );

    /// <summary>
    /// The mini screen's own hand child, not a clone; it stays null until FlyIn's callback runs.
    /// </summary>
    private Transform finger;

    public override bool OnBegin()
    {
        Localization localization = GameData.Instance.Localization;
        interactiveOverlayUpper = localization.Get(eLocalizationId.PUZZLE_BOMB_TUTORIAL_00);
        interactiveOverlayMain = localization.Get(eLocalizationId.PUZZLE_BOMB_TUTORIAL_01);
        interactiveOverlayDesc = localization.Get(eLocalizationId.PUZZLE_BOMB_TUTORIAL_02);

        Singleton<UITutorialController>.Instance.ShowMiniScreenBorder(false);
        // Unlike the append step, the board is rebuilt before base.OnBegin runs.
        SetupBoard(true);
        SetMonsterAlpha();

        Analytics.LogEvent("TUTORIAL_UITutorialStepBomb", 1);

        return base.OnBegin();
    }

    public override void FlyIn()
    {
        UITutorialOverlay overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
        overlay.FlyText(UITutorialOverlay.FlyMode.In, null, 0f, true);
        overlay.FlyInset(UITutorialOverlay.FlyMode.In, () =>
        {
            overlay.OnDoneFlyIn();
            Transform miniScreen = Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen;
            miniScreen.gameObject.SetActive(true);
            foreach (Transform child in miniScreen)
            {
                // Only children whose name contains this step's ToString() are searched. If
                // several match, the last "Hand_tap_01" found is kept.
                if (!child.name.Contains(ToString())) continue;

                foreach (Transform c in child)
                {
                    switch (c.name)
                    {
                        case "Hand_tap_01": finger = c; break;
                    }
                }
            }
        }, 0f, true);
    }

    public override void OnUpdate(float dt)
    {
        if (finger != null)
        {
            Slot slot = Stage.Current.Board.GetSlot(enableSlotSelect[0]);
            // The hand tracks the bomb slot on every frame, 100 units along negative z from it.
            finger.transform.position = slot.Position - Vector3.forward * 100f;
        }

        base.OnUpdate(dt);
    }

    public override void FlyOut()
    {
        UITutorialOverlay overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
        overlay.FlyText(UITutorialOverlay.FlyMode.Out, null, 0f, true);
        overlay.FlyInset(UITutorialOverlay.FlyMode.Out, () =>
        {
            IsDone = true;

            // Advances here if the bomb was already matched; otherwise OnBoardIdle advances once
            // both flags are set.
            if (complete)
            {
                Singleton<UITutorialController>.Instance.GetNextStep();
            }
        }, 0f, true);
    }

    public override void OnBoardIdle()
    {
        if (complete && IsDone)
        {
            Singleton<UITutorialController>.Instance.GetNextStep();
        }
    }
    
    public override void RegisterCallbacks()
    {
        base.RegisterCallbacks();
        Stage.Current.Logic.GroupMatchedEvent += HandleGroupMatchedEvent;
    }

    public override void DeregisterCallbacks()
    {
        base.DeregisterCallbacks();
        Stage.Current.Logic.GroupMatchedEvent -= HandleGroupMatchedEvent;
    }

    private bool HandleGroupMatchedEvent(Group group)
    {
        // Reassigned on every match, so a later group without a fever-time block sets it back to
        // false.
        complete = group.blocks.Exists(bi => bi.type == BlockType.BTY_FEVER_TIME);
        if (complete)
        {
            if (finger != null)
            {
                finger.gameObject.SetActive(false);
            }

            ValidateStep();
        }

        return false;
    }

    private void SetMonsterAlpha()
    {
        for (int i = 0; i < Stage.Current.Monsters.Count; ++i)
        {
            StageMonster monster = Stage.Current.Monsters[i];
            monster.face.color = Color.white;
        }
    }

    /// <summary>
    /// Entries with an out-of-range slot index or a NULL block type are skipped and leave that
    /// slot's block as it was. Every other entry replaces the slot's block, and the bomb slot
    /// always gets a fever-time block whatever the resource says.
    /// </summary>
    private void SetupBoard(bool disableBoard)
    {
        StageSetupResource setupResource = Stage.Current.Resource.GetSetup(1);

        var slots = setupResource.Slots;
        var boardSlots = Stage.Current.Board.Slots;
        for (int i = 0; i < slots.Count; ++i)
        {
            StageSlotResource slotResource = slots[i];
            if (slotResource.SlotIndex < 0 || slotResource.SlotIndex >= boardSlots.Length)
            {
                continue;
            }

            if (slotResource.BlockType == BlockType.NULL)
            {
                continue;
            }

            Slot slot = boardSlots[slotResource.SlotIndex];
            slot.isLocked = slotResource.IsLocked;
            slot.FreeBlock();

            Block block = null;
            if (slot.hc == enableSlotSelect[0])
            {
                block = BlockPool.Instance.Allocate(BlockType.BTY_FEVER_TIME, BlockId.BBS_FEVER_TIME, Vector3.zero);
            }
            else
            {
                block = BlockPool.Instance.Allocate(slotResource.BlockType, slotResource.BlockId, Vector3.zero);
            }

            block.Position = slot.Position;
            block.Slot = slot;
            slot.block = block;
        }

        for (int i = 0; i < boardSlots.Length; ++i)
        {
            Slot slot = boardSlots[i];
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
                DisableBlock(slot.block, false);

                if (!enableSlotSelect.Contains(slot.hc))
                {
                    DisableSelect(slot.block, true, false);
                }
            }
        }

        // The idle bomb effect spawns one unit further along z than the bomb and is parented to
        // the bomb's transform, so it moves with the block.
        Slot bombSlot = Stage.Current.Board.GetSlot(enableSlotSelect[0]);
        Vector3 pos = bombSlot.block.Position;
        pos.z++;
        ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxFeverBombIdle, pos, bombSlot.block.cachedTransform);
    }
}
