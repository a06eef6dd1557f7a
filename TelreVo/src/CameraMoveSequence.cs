/*
 * Camera transitions run as sequences: a caller calls StartSequence once, then Tick each frame
 * until IsDone. ConcurrentSequence runs its children side by side. CameraMoveSequence slides the
 * world camera along a straight line at constant speed, with input off until it arrives.
 * CameraFocusToStage aims that move from the camera's current position to a stage's focus point.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;

public class BaseSequence
{
	public System.Action StartAction;
	public System.Action OpenAction;

	public bool IsDone { get; protected set; }

	public virtual void StartSequence()
	{
		if(StartAction != null)
		{
			StartAction();
		}
	}

	public virtual void Tick(float dt)
	{
	}
}

public class ConcurrentSequence : BaseSequence
{
	public List<BaseSequence> seqs = new List<BaseSequence>();
	
	public override void StartSequence()
	{
		base.StartSequence();
	
		for(int i=0; i<seqs.Count; i++)
		{
			seqs[i].StartSequence();
		}
	}

	public override void Tick (float dt)
	{
		// Assume done, then clear the flag for any child still running; an empty list is done
		// after one tick.
		IsDone = true;
		for(int i=0; i<seqs.Count; i++)
		{
			BaseSequence seq = seqs[i];
			if(!seq.IsDone)
			{
				seq.Tick(dt);
				IsDone = false;
			}
		}
	}
}

public class CameraMoveSequence : BaseSequence
{
	public Vector2 StartPosition;
	public Vector2 EndPosition;
	public float Speed = 5200;

	protected Vector2 Dir;
	protected float Distance;
	protected float CurrentDistance;


	public override void StartSequence()
	{
		base.StartSequence();

		Dir = EndPosition - StartPosition;
		Distance = Dir.magnitude;
		Dir.Normalize();
		CurrentDistance = 0;
		InputManager.Instance.Enabled = false;
	}

	public override void Tick (float dt)
	{
		if(IsDone)
			return;

		// At the default 5200 units per second and a dt of 0.02, each tick advances 104 units, so
		// a 1000-unit move ends on the tenth tick, snapped to EndPosition.
		CurrentDistance += dt*Speed;
		
		var pos = StartPosition + CurrentDistance*Dir;

		if(CurrentDistance >= Distance)
		{
			pos = EndPosition;
			IsDone = true;
			InputManager.Instance.Enabled = true;
		}

		World.Instance.MoveTo(pos);
	}
}

public class CameraFocusToStage : CameraMoveSequence
{
	public TelreVo.Game.Shared.eStageId NextStageId;

	public override void StartSequence()
	{
		bool result = false;
		var pos = World.Instance.worldCamera.transform.position;
		StartPosition.x = EndPosition.x = pos.x;
		StartPosition.y = EndPosition.y = pos.y;
		// The ref position starts as the camera position; on failure the sequence is marked done
		// without base.StartSequence, so StartAction never fires and input stays enabled.
		result = World.Instance.GetFocusPosition(NextStageId.ToString(), ref pos);
		if(result == false)
		{
			IsDone = true;
			return;
		}

		EndPosition.x = pos.x;
		EndPosition.y = pos.y;
		base.StartSequence();
	}
}
