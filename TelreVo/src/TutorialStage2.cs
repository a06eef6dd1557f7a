/*
 * Runs the second stage's tutorial, which teaches the stage timer. A highlighted dialogue on the
 * HUD timer keeps its mask and highlight for a one-hop drag step; after an overriding dialogue,
 * three TickConsumeElixir coroutines move the timer's time and animate the timer widget to the
 * screen centre and back. A paused dialogue then explains the stage. OnStart locks the board and
 * subscribes to drag-begin and stage-time events. A drag start followed by a positive time change
 * force-finishes the current step once, after which both handlers unsubscribe themselves.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using System.Collections.Generic;


public class TutorialStage2 : MultiStepTutorial
{
	/// <summary>
	/// Set when any block drag begins; OnStageTimeChange only acts while it is true.
	/// </summary>
	bool checkBlockedMoved = false;

	public TutorialStage2()
	{
		TutorialName = eStageId.SBS_AREA01_NORMAL_STAGE02.ToString();

		Tutorial_ShowDialogue dialog = AddDialogStep(eLocalizationId.GUI_TUTORIAL_4);
		dialog.highlightTransform = Hud.Instance.stageTimer.transform;
		dialog.highlightRadius = 150.0f;
		dialog.keepMaskOnEnd = true;
		dialog.keepHighlightOnEnd = true;


		//move the right block down
		Tutorial_DragBlock dragBlock = new Tutorial_DragBlock();
		dragBlock.dragPath.Add(new HexCoord(2, 3));

		dragBlock.dragPath.Add(new HexCoord(2, 4));

		dragBlock.dragText = GameData.Instance.Localization.Get(eLocalizationId.GUI_TUTORIAL_7);
		// waitForIdle is false, so the step ends on the drop itself rather than after the board
		// settles, letting the following steps start while blocks are still moving.
		dragBlock.waitForIdle = false;
		dragBlock.keepMaskOnEnd = true;
		dragBlock.keepHighlightOnEnd = true;
		allSteps.Add(dragBlock);

		AddEnumeratorTutorial(OverrideDialogue(GameData.Instance.Localization.Get(eLocalizationId.GUI_TUTORIAL_1), Anchor.BotCenter, null, true));


		//consume some
		EnumeratorTutorial consume_elixir = AddEnumeratorTutorial(TickConsumeElixir(0.15f, 1.0f, true, false, string.Empty));
		// The first consume step turns the mask off as it starts and ends any drag still in
		// progress when it finishes.
		consume_elixir.startAction = () =>
		{
			TutorialController.Instance.mask.SetEnable(false);
		};

		consume_elixir.endAction = () =>
		{
			Stage.Current.Board.EndDragInput();
		};

		// Second pass runs at twice the first speed up to 95% of the duration, showing
		// GUI_TUTORIAL_12; the third has target 0 and a negative speed and animates the timer back
		// from the centre.
		consume_elixir = AddEnumeratorTutorial(TickConsumeElixir(0.95f, 2.0f, false, false, GameData.Instance.Localization.Get(eLocalizationId.GUI_TUTORIAL_12)));
		AddEnumeratorTutorial(TickConsumeElixir(0.0f, -2.0f, false, true, string.Empty));

		//explain stage
		dialog = AddDialogStep(eLocalizationId.GUI_TUTORIAL_8);
		dialog.pauseTime = true;
		dialog.highlightTransform = Hud.Instance.stageTimer.transform;
		dialog.highlightRadius = 150.0f;
	}

	public override void OnStart()
	{
		base.OnStart();
		TutorialController.LockBoard(true);

		Stage.Current.Board.InputEnabled = false;
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL, true);

		Stage.Current.Logic.BeginDragBlockEvent += OnBeginDragBlock;
		Stage.Current.Logic.StageTimeChangedEvent += OnStageTimeChange;
	}


	public override void OnEnd()
	{
		base.OnEnd();
		TutorialController.LockBoard(false);
		Stage.Current.Board.InputEnabled = true;
	}

	void OnStageTimeChange(float dt)
	{
		// Only a positive time change counts, and only after a drag has begun. The flag is cleared
		// and both handlers are detached, so this fires at most once.
		if (dt > 0.0f && checkBlockedMoved)
		{
			ForceFinishCurrentStep();
			checkBlockedMoved = false;
			Stage.Current.Logic.BeginDragBlockEvent -= OnBeginDragBlock;
			Stage.Current.Logic.StageTimeChangedEvent -= OnStageTimeChange;
		}
	}

	void OnBeginDragBlock(Slot slot)
	{
		checkBlockedMoved = true;
	}


	/// <summary>
	/// Focuses on the HUD timer, optionally shows a dialogue, pauses PlayTimer and locks the
	/// timer's coroutines. It optionally plays the move to or from the screen centre, then feeds
	/// AddTime each frame until CurrentTime crosses target_time. It then unlocks the timer, waits
	/// for any dialogue to close and clears the focus and highlights.
	/// </summary>
	System.Collections.IEnumerator TickConsumeElixir(float target_percent, float consume_speed, bool anim_in, bool anim_out, string dialog_str)
	{
		TutorialController controller = TutorialController.Instance;

		controller.FocusOnTransform(Hud.Instance.stageTimer.transform, 160.0f, true, true);

		if (string.IsNullOrEmpty(dialog_str) == false)
			controller.ShowDialogue(dialog_str, Anchor.BotCenter, false, null);

		Stage stage = Stage.Current;
		stage.PlayTimer.Pause(true);

		HudStageTimer stage_timer = Hud.Instance.stageTimer;

		bool wait_for_timer_animation = false;
		stage_timer.CoroutineLock = true;

		if (anim_in == true)
		{
			wait_for_timer_animation = true;
			stage_timer.StartCoroutine(stage_timer.AnimateToScreenCentre(false, 2.0f, () =>
				{
					wait_for_timer_animation = false;
				}));

			while (wait_for_timer_animation == true)
				yield return null;


		}

		if (anim_out == true)
		{
			wait_for_timer_animation = true;
			stage_timer.StartCoroutine(stage_timer.AnimateFromScreenCenter(() =>
				{
					wait_for_timer_animation = false;
				}));

			while (wait_for_timer_animation == true)
				yield return null;
		}

		// Example: with a 60-second Duration and target_percent 0.15, target_time is 9.
		float target_time = stage.PlayTimer.Duration * target_percent;

		// && binds tighter than ||. A positive speed runs while CurrentTime is at or below the
		// target, a negative one while it is above it, and a speed of zero skips the loop. AddTime
		// receives -deltaTime * speed, so speed 2 at 0.016 s per frame passes -0.032 each frame.
		while (consume_speed > 0.0f && stage.PlayTimer.CurrentTime <= target_time ||
				consume_speed < 0.0f && stage.PlayTimer.CurrentTime > target_time)
		{
			stage.Logic.AddTime(-Time.deltaTime * consume_speed);
			yield return null;
		}

		stage_timer.CoroutineLock = false;

		controller.SetFocusOnDialogue(true);

		while (controller.isDialogueOn)
			yield return null;

		controller.FocusOnTransform(null, 0.0f, true);
		controller.mask.ClearAllHighlights();
	}
}
