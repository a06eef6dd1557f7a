/*
 * Runs tutorials as a queue of steps that are played one at a time. MultiStepTutorial starts the
 * first step in OnStart. On each Tick it forwards the frame time to the current step, and once
 * that step reports IsDone it calls the step's OnEnd and starts the next one. EnumeratorTutorial
 * is a step that finishes when its coroutine's job ends. BaseTutorial supplies the start/tick/end
 * hooks, optional start and end callbacks, and helpers for a camera pan and for a dialogue that
 * waits for a click.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;

public class MultiStepTutorial : BaseTutorial
{
	protected BaseTutorial currentStep;
	/// <summary>
	/// Steps not yet started, in first-in first-out order. A step is removed from here when it
	/// starts, so the running step is held only in currentStep.
	/// </summary>
	protected List<BaseTutorial> allSteps = new List<BaseTutorial>();
	/// <summary>
	/// When false, finishing the last step leaves IsDone unchanged, so the composite keeps running
	/// until something else marks it done.
	/// </summary>
	protected bool autoComplete = true;
	
	// Add tutorial step
	public void Add(BaseTutorial step)
	{
		allSteps.Add(step);
	}
	
	/// <summary>
	/// Pops the head of the queue before calling its OnStart. Once the queue is empty and
	/// currentStep is null, Tick does nothing, so steps added after that point are not started.
	/// </summary>
	protected void StartNextStep()
	{
		if (allSteps.Count > 0)
		{
			// start next step
			currentStep = allSteps[0];
			allSteps.RemoveAt(0);
			currentStep.OnStart();
		}
		else
		{
			// all done
			if (autoComplete)
				IsDone = true;
			currentStep = null;
		}
	}
	
	public override void OnStart()
	{
		StartNextStep();
	}
	
	public override void Tick(float dt)
	{
		if (currentStep != null)
		{
			currentStep.Tick (dt);
			// The check comes right after the step's Tick, so a step that finishes during Tick is
			// ended in the same frame. Its successor is started too, but it receives its first
			// Tick on the next call.
			if (currentStep.IsDone == true)
			{
				currentStep.OnEnd();
				currentStep = null;
				
				StartNextStep();
			}
		}
	}
	
	/// <summary>
	/// Only marks the step done. Its OnEnd and the move to the next step happen on the following
	/// Tick.
	/// </summary>
	protected void ForceFinishCurrentStep()
	{
		if (currentStep != null && currentStep.IsDone == false)
			currentStep.ForceDone();
	}
	
	public Tutorial_ShowDialogue AddDialogStep(eLocalizationId loc_id)
	{
		return AddDialogStep(GameData.Instance.Localization.Get(loc_id));
	}
	
	public Tutorial_ShowDialogue AddDialogStep(string str)
	{
		var step = new Tutorial_ShowDialogue();
		step.texts.Add(str);
		allSteps.Add(step);
		return step;
	}
	
	/// <summary>
	/// A single dialogue step that carries every string in the list.
	/// </summary>
	public Tutorial_ShowDialogue AddDialogStep(List<string> strs)
	{
		var step = new Tutorial_ShowDialogue();
		step.texts.AddRange(strs);
		allSteps.Add(step);
		return step;
	}
	
	/// <summary>
	/// The coroutine is only stored here. It is not run until the step's OnStart.
	/// </summary>
	public EnumeratorTutorial AddEnumeratorTutorial(System.Collections.IEnumerator coroutine)
	{
		var step = new EnumeratorTutorial();
		step.coroutine = coroutine;
		allSteps.Add(step);
		return step;
	}
}

public class EnumeratorTutorial : BaseTutorial
{
	public System.Collections.IEnumerator coroutine;
	
	public override void OnStart()
	{
		base.OnStart();
		var job = JobManager.Create(coroutine);
		job.startOnFirstFrame = true;
		// Both a normal end and an abort mark the step done, because isAbort is not checked.
		job.jobComplete += (job2, isAbort) => {
			IsDone = true;
		};
		job.start();
	}
}

public class BaseTutorial
{
	public enum eTutorialId
	{
		ABS_AREA01_00,
		GUI_START_STAGE,
		FREE_HERO_GACHA,
	}
	
	public string TutorialName { get; set; }
	public bool IsDone { get; protected set; }
	
	public System.Action startAction;
	public System.Action endAction;
	
	public virtual void OnStart()
	{
		if(startAction != null)
		{
			startAction();
		}
	}
	
	public virtual void Tick(float dt)
	{
	}
	
	public virtual void OnEnd()
	{
		if(endAction != null)
		{
			endAction();
		}
	}
	
	public virtual void OnDialogueClick(UIButton btn)
	{
	}
	
	public virtual void ForceDone()
	{
		IsDone = true;
	}
	
	/// <summary>
	/// The end point is the world camera's current position plus the offset. For example, camera
	/// (100,0,-10) with offset (-2200,0,0) gives an end of (-2100,0,-10). With start false, the
	/// sequence is returned unqueued and the caller must add and start it.
	/// </summary>
	protected BaseSequence StartCameraSequence(Vector3 offset, float speed, bool start = true)
	{
		var seq = new CameraMoveSequence();
		var start_pos = World.Instance.worldCamera.transform.position;
		seq.StartPosition = start_pos;
		seq.EndPosition = start_pos + offset;
		seq.Speed = speed;
		
		if (start)
		{
			SequenceManager.Instance.AddSequence(seq);
			SequenceManager.Instance.StartSequence();
		}
		
		return seq;
	}
	
	protected IEnumerator WaitForMonsterSpawn()
	{
		// Polls once per frame until the current stage enters the Play state.
		while (TelreVo.Stage.Current.State != TelreVo.StageState.Play)
		{
			yield return null;
		}
	}
	
	protected IEnumerator OverrideDialogue(string dialog_str, Anchor dialog_anchor, UIButton.ButtonEventHandler on_click = null, bool pause_time = true)
	{
		TutorialController controller = TutorialController.Instance;
		
		bool wait_for_click = true;
		// The click callback only clears the flag, so the loop below exits on the frame after the
		// click. The optional handler runs inside the same callback.
		controller.ShowDialogue(dialog_str, dialog_anchor, true, (btn) => {
			wait_for_click = false;
			
			if (on_click != null) 
			{
				on_click(btn);	
			}
		});
		
		if (pause_time) 
		{
			// The pause is pushed after the dialogue is shown and popped only after the click, so
			// game time is paused for exactly the wait.
			GameStateManager.Instance.Push(new PauseState());
		}
		
		while (wait_for_click) 
		{
			yield return null;
		}
		
		if (pause_time) 
		{
			GameStateManager.Instance.Pop();
		}
	}
}
