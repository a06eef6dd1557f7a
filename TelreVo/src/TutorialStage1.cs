/*
 * Plays the first stage's scripted tutorial as a queue of steps built in the constructor: dialogue
 * boxes, two guided block drags, and two coroutine steps wrapped by AddEnumeratorTutorial. OnStart
 * locks the board, turns off board input and purges every open GUI panel before any step runs, and
 * OnEnd undoes the lock and input change. The coroutines read shared singletons (Stage.Current,
 * TutorialController.Instance) and so assume a stage with a board, heroes and at least one monster
 * is already loaded.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;

public class TutorialStage1 : MultiStepTutorial
{
	public TutorialStage1()
	{
		// The stage id's enum name doubles as the tutorial's name.
		TutorialName = eStageId.SBS_AREA01_NORMAL_STAGE01.ToString();

		Localization localization = GameData.Instance.Localization;

		AddDialogStep(eLocalizationId.GUI_TUTORIAL_1a);
		AddEnumeratorTutorial(ShowHeroHelp());
		AddDialogStep(eLocalizationId.GUI_TUTORIAL_1b);

		// The block dragged from (3,1) to (3,3), the first and last dragPath entries; the three
		// highlightCoords stay unmasked around the path so the player sees the blocks being lined
		// up.
		Tutorial_DragBlock dragBlock = new Tutorial_DragBlock();
		dragBlock.dragPath.Add(new HexCoord(3, 1));
		dragBlock.dragPath.Add(new HexCoord(3, 2));
		dragBlock.dragPath.Add(new HexCoord(3, 3));
		dragBlock.highlightCoords.Add(new HexCoord(2, 2));
		dragBlock.highlightCoords.Add(new HexCoord(4, 3));
		dragBlock.highlightCoords.Add(new HexCoord(5, 3));
		dragBlock.dialogueAnchor = Anchor.TopLeft;
		dragBlock.dragText = localization.Get(eLocalizationId.GUI_TUTORIAL_1c);
		allSteps.Add(dragBlock);

		AddDialogStep(eLocalizationId.GUI_TUTORIAL_1d);

		// Second guided drag is a single hop from (2,0) to (2,1), with its own three highlighted
		// neighbours.
		dragBlock = new Tutorial_DragBlock();
		dragBlock.dragPath.Add(new HexCoord(2, 0));
		dragBlock.dragPath.Add(new HexCoord(2, 1));
		dragBlock.highlightCoords.Add(new HexCoord(2, 2));
		dragBlock.highlightCoords.Add(new HexCoord(1, 2));
		dragBlock.highlightCoords.Add(new HexCoord(3, 3));
		dragBlock.dialogueAnchor = Anchor.TopLeft;
		dragBlock.dragText = localization.Get(eLocalizationId.GUI_TUTORIAL_1e);
		allSteps.Add(dragBlock);

		// This dialogue pauses time and leaves the mask on, so the board stays dimmed going into
		// the TickMonsterDie coroutine.
		Tutorial_ShowDialogue dialog = AddDialogStep(eLocalizationId.GUI_TUTORIAL_1f);
		dialog.pauseTime = true;
		dialog.keepMaskOnEnd = true;

		AddEnumeratorTutorial(TickMonsterDie());

		dialog = AddDialogStep(eLocalizationId.GUI_TUTORIAL_1h);
		dialog.pauseTime = true;
	}

	public override void OnStart()
	{
		base.OnStart();
		TutorialController.LockBoard(true);

		Stage.Current.Board.InputEnabled = false;
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL, true);
	}

	public override void Tick(float dt)
	{
		base.Tick(dt);
	}

	public override void OnEnd()
	{
		base.OnEnd();
		TutorialController.LockBoard(false);
		Stage.Current.Board.InputEnabled = true;
	}

	/// <summary>
	/// Shows one hint on each of six random hero slots, staggering them by 0.1 to 0.3 seconds and
	/// giving each a random third argument between 1 and 2; it then yields every frame until no
	/// hint is active, plus one extra frame. If the list comes back empty it goes straight to the
	/// wait.
	/// </summary>
	System.Collections.IEnumerator ShowHeroHelp()
	{
		TutorialController.Instance.FocusOnTransform(null, 0.0f, false);

		Board board = Stage.Current.Board;
		List<HexCoord> rand_coords = StageUtils.GetRandomHeroCoords(6);

		for (int i = 0; i < rand_coords.Count; i++)
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.3f));

			Slot slot = board.GetSlot(rand_coords[i]);
			TutorialController.Instance.CreateHint(slot.transform, Vector3.zero, UnityEngine.Random.Range(1.0f, 2.0f));
		}

		while (TutorialController.Instance.HasActiveHint())
			yield return null;

		yield return null;
	}

	/// <summary>
	/// Walks the player through the first monster's death: an intro dialogue, then a focused,
	/// blocking dialogue on the monster, then 600 damage applied by the script, then a wait until
	/// the monster is collected. Monsters[0] must exist.
	/// </summary>
	System.Collections.IEnumerator TickMonsterDie()
	{
		Localization localization = GameData.Instance.Localization;
		StageMonster first_monster = Stage.Current.Monsters[0];
		TutorialController controller = TutorialController.Instance;

		controller.FocusOnTransform(null, 0.0f, true);

		controller.ShowDialogue(localization.Get(eLocalizationId.GUI_TUTORIAL_10), Anchor.TopLeft, false, null);

		while(first_monster.IsDead)
			yield return null;

		controller.CloseDialogue(true);

		controller.FocusOnTransform(first_monster.transform, HexUtils.Width, true);

		// The true argument appears to make this dialogue wait for the player; the loop below
		// holds the coroutine until it is closed.
		controller.ShowDialogue(localization.Get(eLocalizationId.GUI_TUTORIAL_1g), Anchor.TopLeft, true, null);

		while(controller.isDialogueOn)
			yield return null;

		//conclusion
		first_monster.OnDamage(null, 600.0f, first_monster.Position, null);

		controller.FocusOnTransform(first_monster.transform, HexUtils.Width, false);
		controller.ShowDialogue(localization.Get(eLocalizationId.GUI_TUTORIAL_1i), Anchor.TopLeft, false, null);

		// Waits for collection rather than death, so the closing text stays up through the drop
		// pickup.
		while (first_monster.IsCollected == false)
			yield return null;

		controller.CloseDialogue(true);
		controller.FocusOnTransform(null, 0.0f, false);
		TutorialController.Instance.mask.SetEnable(false);

		// A one-second pause after the mask and focus are cleared, before the GUI input focus
		// rectangle is switched off.
		yield return new WaitForSeconds(1.0f);

		GuiManager.Instance.EnableInputFocusRect = false;
	}
}
