/*
 * Runs one dialogue step. It creates the dialogue character, turns the mask on and shows the
 * texts. It can pause the game, circle a transform and call startAction. The step finishes when
 * the controller reports no dialogue on. OnEnd pops any pause, optionally clears the mask and
 * highlight, hides the character, disables the input focus rect and calls endAction.
 */
using UnityEngine;
using TelreVo;
using System.Collections.Generic;

public class Tutorial_ShowDialogue : BaseTutorial
{
	public bool pauseTime = false;
	public bool focusInputOnHighlight = false;

	public List<string> texts = new List<string>();

	public Anchor dialogueAnchor = Anchor.BotCenter;

	public Transform highlightTransform = null;
	public float highlightRadius = 0.0f;

	public bool keepMaskOnEnd = false;
	public bool keepHighlightOnEnd = false;

	public override void OnStart()
	{
		TutorialController controller = TutorialController.Instance;
		controller.CreateDialogueCharacter();
		controller.mask.SetEnable(true);
		controller.ShowDialogue(texts, dialogueAnchor, true);

		// A PauseState pushed here is popped in OnEnd under the same flag, keeping the state stack
		// balanced.
		if (pauseTime == true)
			GameStateManager.Instance.Push(new PauseState());

		if (highlightTransform != null)
		{
			controller.mask.SetCircleHighlight(highlightTransform.position, highlightRadius, highlightTransform);
		}

		if (startAction != null)
			startAction();
	}

	public override void Tick(float dt)
	{
		if (TutorialController.Instance.isDialogueOn == false)
		{
			IsDone = true;
		}
		else if (focusInputOnHighlight == true
			&& highlightTransform != null 
			&& TutorialController.Instance.hasOneDialogueLeft == true)
		{
			TutorialController.Instance.FocusOnTransform(highlightTransform, highlightRadius);
			highlightTransform = null;
		}
	}

	public override void OnEnd()
	{
		if (pauseTime == true)
			GameStateManager.Instance.Pop();

		if (keepMaskOnEnd == false)
			TutorialController.Instance.mask.SetEnable(false);

		if (keepHighlightOnEnd == false)
			TutorialController.Instance.mask.ClearAllHighlights();

		if (TutorialController.Instance.dialogueCharacter != null)
			TutorialController.Instance.dialogueCharacter.SetActive(false);

		GuiManager.Instance.EnableInputFocusRect = false;
		if (endAction != null)
			endAction();
	}
}
