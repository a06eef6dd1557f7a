/*
 * Runs one guided drag step. It unmasks the path and neighbour cells, unlocks the start slot,
 * shows the text and animates a pointer from the first to the last dragPath coordinate. Drag
 * events then decide completion. A drag that starts on startCoord unlocks the whole path. A drop
 * on the target marks the drag done, and one dropped elsewhere makes the drop point the new start
 * and replays the pointer. The step ends on the drop, or when the board is idle if waitForIdle is
 * true. OnEnd detaches the handlers.
 */
using UnityEngine;
using TelreVo;
using System.Collections.Generic;

public class Tutorial_DragBlock : BaseTutorial
{
	public string dragText = string.Empty;
	public List<HexCoord> dragPath = new List<HexCoord>();
	public List<HexCoord> highlightCoords = new List<HexCoord>();
	/// <summary>
	/// Not read by any method in this class.
	/// </summary>
	public List<bool> lockFlags = new List<bool>();

	public Anchor dialogueAnchor = Anchor.BotCenter;

	public bool waitForIdle = true;

	public bool keepMaskOnEnd = false;
	public bool keepHighlightOnEnd = false;

	public HexCoord startCoord { get; set; }
	public HexCoord targetCoord { get; set; }

	/// <summary>
	/// isValid turns true only once a drag begins on startCoord; isDragDone guards OnReached so it
	/// runs once.
	/// </summary>
	bool isValid = false;
	bool isDragDone = false;

	public override void OnStart()
	{
		// A path needs a start and a target, so one with fewer than two entries finishes the step
		// at once with no mask or input changes.
		if (dragPath.Count < 2)
		{
			IsDone = true;
			return;
		}

		startCoord = dragPath[0];
		targetCoord = dragPath[dragPath.Count - 1];

		TutorialController controller = TutorialController.Instance;
		controller.mask.SetEnable(true);
		controller.mask.SetUnMaskedBlocks(dragPath);
		controller.mask.SetUnMaskedBlocks(highlightCoords);
		controller.mask.RefreshUnMaskedBlocks();


		TutorialController.LockSlot(startCoord, false);

		controller.ShowDialogue(dragText, dialogueAnchor);

		controller.FocusOnTransform(null, 0.0f, false);

		//start action has to be after whole highlight
		TutorialPointer tutorial_pointer = TutorialController.Instance.tutorialPointer;
		tutorial_pointer.SetActive(true);
		tutorial_pointer.StartDragAnimation(startCoord, targetCoord);

		Stage.Current.Logic.BeginDragBlockEvent += OnBeginDragBlock;
		Stage.Current.Logic.EndDragBlockEvent += OnEndDragBlock;
		Stage.Current.Board.InputEnabled = true;

		GuiManager.Instance.EnableInputFocusRect = true;
		GuiManager.Instance.inputFocusTransform = null;

		if (startAction != null)
			startAction();
	}


	void OnBeginDragBlock(Slot slot)
	{
		if (slot.hc == startCoord)
		{
			TutorialController.Instance.tutorialPointer.SetActive(false);
			isValid = true;

            // The path is unlocked only after a drag has begun on the right block.
            TutorialController.LockPathOnBoard(dragPath, false);
        }

    }

    void OnEndDragBlock(Slot slot)
	{
		if (isValid == true)
		{
			if (slot.hc == targetCoord)
			{
				if (isDragDone == false)
				{
					isDragDone = true;

					if (waitForIdle == false)
					{
						IsDone = true;
					}
					OnReached();
				}
			}
			else
			{
				// A drop short of the target becomes the new start. For example, a path
				// (3,1),(3,2),(3,3) dropped at (3,2) relocks the path, unlocks (3,2) and restarts
				// the pointer animation to (3,3).
				startCoord = slot.hc;

                TutorialController.LockPathOnBoard(dragPath, true);
				TutorialController.LockSlot(startCoord, false);

				TutorialPointer tutorial_pointer = TutorialController.Instance.tutorialPointer;
				tutorial_pointer.SetActive(true);
				tutorial_pointer.StartDragAnimation(startCoord, targetCoord);
			}
		}
	}


	public override void Tick(float dt)
	{
		// Resetting PlayTimer every frame stops the stage clock from running while the step is
		// active.
		Stage.Current.PlayTimer.Reset();

		if (isDragDone == true && Stage.Current.Board.IsIdle == true)
		{
			IsDone = true;
		}
	}

	public override void OnEnd()
	{
		Stage.Current.Logic.BeginDragBlockEvent -= OnBeginDragBlock;
		Stage.Current.Logic.EndDragBlockEvent -= OnEndDragBlock;
		GuiManager.Instance.EnableInputFocusRect = false;

		if (endAction != null)
			endAction();
	}

	/// <summary>
	/// Relocks the path, optionally clears the mask and highlights, and closes dialogue, focus and
	/// board input; it is shared by a real drop and ForceDone.
	/// </summary>
	void OnReached()
	{
		TutorialController.LockPathOnBoard(dragPath, true);

		if (keepMaskOnEnd == false)
			TutorialController.Instance.mask.SetEnable(false);

		if (keepHighlightOnEnd == false)
			TutorialController.Instance.mask.ClearAllHighlights();

		TutorialController.Instance.CloseDialogue(true);

		TutorialController.Instance.FocusOnTransform(null, 0.0f, false);
		Stage.Current.Board.InputEnabled = false;
	}

	public override void ForceDone()
	{
		// OnReached is skipped if the step already finished, which avoids a second cleanup.
		if (IsDone == false)
		{
			OnReached();
		}

		IsDone = true;
	}
}
