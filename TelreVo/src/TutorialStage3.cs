/*
 * Runs the third stage's tutorial on elemental weakness. An opening dialogue points a finger at
 * and circles the first monster, then a guided drag from (4,4) to (3,4) ends on the drop.
 * TickShowWeakness waits for OnAttackedByLastHero to record the monster that was hit. It then
 * explains the hit under a pause, unmasks every water block, and lets the player tap the monster
 * until a monster bubble appears. A final paused dialogue ends the tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class TutorialStage3 : MultiStepTutorial 
{
	/// <summary>
	/// Filled once by OnAttackedByLastHero; TickShowWeakness polls it for non-null.
	/// </summary>
	StageMonster attackedMonster = null;

	public TutorialStage3()
	{
		TutorialName = eStageId.SBS_AREA01_NORMAL_STAGE03.ToString();

		Tutorial_ShowDialogue dialog = AddDialogStep("Monster has weakness, try hit it with stronger element");
		dialog.dialogueAnchor = Anchor.TopCenter;

		// Runs when the dialogue starts, so Monsters[0] must exist by then.
		dialog.startAction = () =>
		{
			StageMonster monster = Stage.Current.Monsters[0];
			Hud.Instance.RequestFinger(monster, true, false);
			TutorialController.Instance.mask.SetCircleHighlight(monster.Position, HexUtils.Width * 1.2f, monster.transform);
		};

		//move the left block 
		Tutorial_DragBlock dragBlock = new Tutorial_DragBlock();
		dragBlock.dragPath.Add(new HexCoord(4, 4));

		dragBlock.dragPath.Add(new HexCoord(3, 4));

		dragBlock.highlightCoords.Add(new HexCoord(1, 4));
		dragBlock.highlightCoords.Add(new HexCoord(2, 3));
		dragBlock.highlightCoords.Add(new HexCoord(2, 4));
	
		dragBlock.waitForIdle = false;
	   allSteps.Add(dragBlock);


		AddEnumeratorTutorial(TickShowWeakness());



		dialog = AddDialogStep("weak against water, end of the tutorial");
		dialog.dialogueAnchor = Anchor.TopCenter;
		dialog.pauseTime = true;

	}

	public override void OnStart()
	{
		base.OnStart();
		TutorialController.LockBoard(true);

		Stage.Current.Board.InputEnabled = false;
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL, true);

		Stage.Current.Logic.OnAttackedByLastHeroEvent += OnAttackedByLastHero;
	}

	public override void OnEnd()
	{
		base.OnEnd();
		TutorialController.LockBoard(false);
		Stage.Current.Board.InputEnabled = true;
	}

	public void OnAttackedByLastHero(StageMonster monster)
	{
		// Keeps only the first reported monster, since the handler removes itself right away.
		attackedMonster = monster;
		Stage.Current.Logic.OnAttackedByLastHeroEvent -= OnAttackedByLastHero;
	}

	System.Collections.IEnumerator TickShowWeakness()
	{
		TutorialController controller = TutorialController.Instance;
		controller.FocusOnTransform(null, 0.0f, false);

		while (attackedMonster == null)
			yield return null;

		controller.ShowDialogue("Monkey vs water, water won", Anchor.TopCenter, true, null);

		controller.mask.SetEnable(true);
		controller.mask.SetCircleHighlight(attackedMonster.Position, HexUtils.Width * 1.2f, attackedMonster.transform);

		// This PauseState push is paired with the Pop after the dialogue closes; the stack must
		// stay balanced.
		GameStateManager.Instance.Push(new PauseState());

		while (controller.isDialogueOn)
			yield return null;

		controller.mask.SetEnable(false);
		controller.FocusOnTransform(null, 0.0f, false);
		GameStateManager.Instance.Pop();

		//highlight water block
		while (Stage.Current.Board.IsIdle == false)
			yield return null;

		controller.mask.SetEnable(true);
		Board board = Stage.Current.Board;
		for (int j = 0; j < board.Slots.Length; j++)
		{
			Slot slot = board.Slots[j];
			// Slots may be null, locked or empty; only filled, unlocked slots holding a
			// water-element block are unmasked by their q and r coordinates.
			if (slot == null || slot.isLocked || slot.block == null)
				continue;

			if (slot.block.ElementType() == eElementTypeId.ETY_WATER)
			{
				controller.mask.AddUnMaskedBlock(slot.hc.q, slot.hc.r);
			}
		}
		controller.mask.RefreshUnMaskedBlocks();

		//show why water block
		controller.ShowDialogue("Water, water", Anchor.TopCenter, true, null);


		while (controller.isDialogueOn)
			yield return null;

		controller.mask.ClearUnMaskedBlocks();

		//hide dialogue
		controller.dialogueCharacter.gameObject.SetActive(false);
		controller.ShowDialogue("Tap on monster to see what element it fears", Anchor.TopCenter);
		// Board input is on only between this point and the first monster bubble, then turned off
		// again.
		Stage.Current.Board.InputEnabled = true;

		StageMonster monster =  Stage.Current.Monsters[0];
		controller.FocusOnTransform(monster.transform, HexUtils.Width * 1.2f, true);

		while (Hud.Instance.HasActiveMonsterBubble() == false)
			yield return null;

		controller.CloseDialogue(true);

		Stage.Current.Board.InputEnabled = false;

		GuiManager.Instance.EnableInputFocusRect = false;
	}
}
