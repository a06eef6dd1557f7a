using System.Collections.Generic;

using UnityEngine;

namespace TelreVo
{
	/**
	 * A class representing a touch read from the touch screen
	 */
	public class DrTouch
	{
		public int			fingerId;
		public TouchPhase	phase;
		public Vector2		position;
		public Vector3		worldPosition;
		public float		beganTime;
		public Vector2		delta;
	}

	/**
	 * Input manager is a fast and global way of detecting input throughout the game.
	 * The replay feature allows instant playback of user input which is convenient for debugging.
	 */
	public class InputManager : MonoBehaviour
	{
		public Camera	uiCamera;

		public static InputManager	Instance		{ get; private set; }
		
		/// Enable processing user input.
		public bool					Enabled			{ get; set; }
		public int					FrameCounter	{ get; private set; }
		
		/// Touches of the current frame.
		public List<DrTouch>		Touches			{ get; private set; }

		
		private static int			MaxTouches		= 64;
		
		private bool				isRecording;
		private ActionBuffer		actionBuffer;

		private int					numTouches;
		private DrTouch[]			touchPool		= new DrTouch[MaxTouches];
		

		void Awake()
		{
			// The loading screen's input (for the offline message box) gives way to the scene loaded over it.
			if (null == Instance || Instance.tag == "Loader")
			{
				Instance = this;
			}
			
			Touches		= new List<DrTouch>(MaxTouches);
			numTouches	= 0;
			
			for (int i = 0; i < MaxTouches; ++i)
			{
				touchPool[i] = new DrTouch();
			}
			
			isRecording = false;
			actionBuffer = null;
		}
		
		void Update()
		{
			if (!Enabled)
			{
				return;
			}
			
			UpdateInput();

			FixedUpdateTemp();
		}

		public void FixedUpdateTemp()
		{
			Touches.Clear();
			
			if (actionBuffer == null)
			{
				for (int i = 0; i < numTouches; ++i)
				{
					Touches.Add(touchPool[i]);
				}
			}
			else
			{
				if (isRecording)
				{
					for (int i = 0; i < numTouches; ++i)
					{
						actionBuffer.WriteTouchInput(touchPool[i], FrameCounter);
					}
				}
				
				// When a buffer exists, Touches come only from the buffer, even while recording,
				// so recorded and replayed frames see the same input.
				ProcessActionBuffer();
			}
			
			// Resetting here returns the pool for the next frame; objects in Touches are
			// overwritten by the next UpdateInput.
			numTouches = 0;
			FrameCounter++;
		}

		public void OnBeginRecording(Replay replay)
		{
			isRecording = true;
			
			actionBuffer = new ActionBuffer(null);
			// Frame numbers restart at zero so recorded and replayed frames line up.
			FrameCounter = 0;
		}
		
		public void OnEndRecording(Replay replay)
		{
			isRecording = false;
			
			replay.inputReplayBuffer = actionBuffer.GetBuffer();
			actionBuffer = null;
		}
		
		public void OnBeginReplay(Replay replay)
		{
			Debug.Log("OnBeginReplay");
			
			isRecording = false;
			
			actionBuffer = new ActionBuffer(replay.inputReplayBuffer);
			FrameCounter = 0;
		}
	
		private void ProcessActionBuffer()
		{
			// Reads every action stamped for this frame; ActionType.None ends the frame.
			while (true)
			{
				ActionType actionType = actionBuffer.GetNextAction(FrameCounter);
				
				if (actionType == ActionType.None)
				{
					break;
				}
				
				switch (actionType)
				{
				case ActionType.TouchInput:
					
					// Replayed touches are new objects, not pooled, so they stay valid after the
					// frame.
					DrTouch touch = new DrTouch();
					actionBuffer.ReadTouchInput(ref touch);
					
					Touches.Add(touch);

					break;
				}
			}
		}
		
		
		private void UpdateInput()
		{
			for (int i = 0; i < Input.touchCount; ++i)
			{
				// numTouches is not checked against MaxTouches, so more than 64 touches in a frame
				// would run past the pool.
				DrTouch	t	= touchPool[numTouches++];
				Touch	p	= Input.touches[i];
				
				t.fingerId		= p.fingerId;
				t.phase			= p.phase;
				t.position		= p.position;
				t.worldPosition	= uiCamera.ScreenToWorldPoint(p.position);
				// Depth is flattened so world positions compare in the UI plane only.
				t.worldPosition.z = 0;
				
				// beganTime is kept from the Began frame because pooled objects are reused each
				// frame.
				if (p.phase == TouchPhase.Began)
				{
					t.beganTime = Time.time;
				}
				
				t.delta			= p.deltaPosition;
			}
		}
	}
}
