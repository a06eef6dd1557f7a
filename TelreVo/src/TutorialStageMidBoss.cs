/*
 * Runs the mid-boss stage tutorial. After an intro dialogue, two guided drags finish on the drop.
 * The first disables the board's removerList when it ends and the second re-enables it.
 * OnBombSpawned records the first slot that gets a bomb. TickTapBomb waits for the board to
 * settle, then, if that slot holds a BombBlock, unlocks only that slot and waits for the bomb to
 * detonate before closing dialogue and focus. A final dialogue ends the sequence.
 */
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class TutorialStageMidBoss : MultiStepTutorial {

    /// <summary>
    /// Stays null if no bomb spawns before TickTapBomb checks it; the coroutine then skips the tap
    /// section.
    /// </summary>
    Slot bombSlot = null;

	public TutorialStageMidBoss()
	{
		TutorialName = eStageId.SBS_AREA01_MIDBOSS_STAGE01.ToString();
		AddDialogStep(eLocalizationId.GUI_TUTORIAL_27);

	    Tutorial_DragBlock dragBlock = null;
        dragBlock = new Tutorial_DragBlock();
        dragBlock.dragPath.Add(new HexCoord(0, 2));
        dragBlock.dragPath.Add(new HexCoord(0, 1));
        dragBlock.dragPath.Add(new HexCoord(1, 1));
        dragBlock.highlightCoords.Add(new HexCoord(2, 0));
        dragBlock.highlightCoords.Add(new HexCoord(3, 0));
        dragBlock.highlightCoords.Add(new HexCoord(3, 1));
        dragBlock.dragText = string.Empty;
        dragBlock.waitForIdle = false;
        // Disabling the remover between the two drags appears to hold the first drag's result on
        // the board until the second drag completes.
        dragBlock.endAction = () => 
        {
            Stage.Current.Board.removerList.IsDisabled = true;
        };
        allSteps.Add(dragBlock);


        dragBlock = new Tutorial_DragBlock();
        dragBlock.dragPath.Add(new HexCoord(6, 0));
        dragBlock.dragPath.Add(new HexCoord(5, 1));
        dragBlock.dragPath.Add(new HexCoord(4, 1));

        dragBlock.highlightCoords.Add(new HexCoord(1, 1));
        dragBlock.highlightCoords.Add(new HexCoord(2, 0));
        dragBlock.highlightCoords.Add(new HexCoord(3, 0));
        dragBlock.highlightCoords.Add(new HexCoord(3, 1));
        dragBlock.highlightCoords.Add(new HexCoord(2, 2));
        dragBlock.highlightCoords.Add(new HexCoord(3, 3));
        dragBlock.highlightCoords.Add(new HexCoord(4, 2));
        dragBlock.dragText = GameData.Instance.Localization.Get(eLocalizationId.GUI_TUTORIAL_27);
      
        dragBlock.dialogueAnchor = Anchor.TopLeft;
        dragBlock.waitForIdle = false;
        dragBlock.endAction = () =>
        {
            Stage.Current.Board.removerList.IsDisabled = false;
        };
        allSteps.Add(dragBlock);


        AddEnumeratorTutorial(TickTapBomb());
		AddDialogStep(eLocalizationId.GUI_TUTORIAL_27);

	}

	public override void OnStart()
	{
		base.OnStart();
		TutorialController.LockBoard(true);
		Stage.Current.Board.InputEnabled = false;
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL, true);

        Stage.Current.Logic.BombSpawnedEvent += OnBombSpawned;
	}

	public override void OnEnd()
	{
		base.OnEnd();
		TutorialController.LockBoard(false);
		Stage.Current.Board.InputEnabled = true;
	}

    void OnBombSpawned(Slot slot)
    {
        // Records only the first spawned bomb, because the handler detaches itself immediately.
        bombSlot = slot;
        Stage.Current.Logic.BombSpawnedEvent -= OnBombSpawned;
    }

	System.Collections.IEnumerator TickTapBomb()
	{
		TutorialController controller = TutorialController.Instance;
		GuiManager.Instance.SetInputFocusRect(null, 0.0f, 0.0f);

		while (Stage.Current.Board.IsIdle == false)
			yield return null;

		controller.ShowDialogue(GameData.Instance.Localization.Get(eLocalizationId.GUI_TUTORIAL_27), Anchor.TopCenter, false, null);

        // Both checks guard against a missing bomb or a slot whose block is no longer a BombBlock;
        // either case falls through to the cleanup.
        if(bombSlot != null)
        {
            BombBlock bomb_block = bombSlot.block as BombBlock;

            if(bomb_block != null)
            {
                controller.FocusOnTransform(bombSlot.transform, HexUtils.Size * 1.2f, true);
                Stage.Current.Board.InputEnabled = true;

                // Only the bomb's slot is unlocked while input is on, and it is locked again after
                // detonation, so no other slot can be touched.
                TutorialController.LockSlot(bombSlot.hc, false);
                while(bomb_block.Detonator.HasDetonated == false)
	                yield return null;

                Stage.Current.Board.InputEnabled = false;
                TutorialController.LockSlot(bombSlot.hc, true);
            }
        }

        controller.CloseDialogue(true);
        controller.FocusOnTransform(null, 0.0f, false);
        controller.mask.SetEnable(false);
        controller.dialogueCharacter.SetActive(false);

        // Waits for the explosion's effects to finish on the board before releasing the input
        // focus rectangle.
        while (Stage.Current.Board.IsIdle == false)
            yield return null;

		GuiManager.Instance.EnableInputFocusRect = false;
	}
}
