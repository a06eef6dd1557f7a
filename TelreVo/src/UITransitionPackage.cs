/*
 * Drives a scale, a sliding tear and two teeth strips from the inherited curValue, switching phase
 * through tickState. OnCreated measures the UI camera, places the pieces at their starting
 * positions and hides the tear and teeth. SetState picks the starting phase, and each OnTransition
 * advances at most one phase. An orientation subscription keeps the teeth gap matched to portrait
 * or landscape, and moves the teeth directly when no transition is running.
 */
using UnityEngine;

/// <summary>
/// Paper-tear transition in three phases of curValue: scale over 0 to 0.3, tear over 0.3 to 0.7,
/// teeth over 0.7 to 1. Exit only runs teeth and then scale.
/// </summary>
public class UITransitionPackage : UITransitionScale
{
	public Transform topTeeth;
	public Transform bottomTeeth;
	public Transform centerTear;
	public float desiredTeethGapHeightPortrait;
	public float desiredTeethGapHeightLandscape;

	private Transform tearTransform;
	private Transform tearOffTransform;

	public exClipping tearClipping;
	public ex3DSprite centerSprite;
	public ex3DSprite tearOffSprite;

	public float zOffsetFromCam = 100;

	private float zValue;
	private float desiredTeethGapHeight;
	private FluidUICamera uiCam;
	private float totalDistance;
	private enum TickState
	{
		None,
		Scale,
		Tear,
		Teeth,
	}
	private TickState tickState = TickState.None;

	/// <summary>
	/// Teeth start 10 units above and below the centre; OnCreated fills in z.
	/// </summary>
	private Vector3 topBegin = new Vector3(0,10,0);
	private Vector3 bottomBegin = new Vector3(0,-10,0);

	public override void OnCreated()
	{
		base.OnCreated();

		DeviceOrientation currentOrt = GetOrientation();
		if(uiCam != null)
		{
			var currentSize = uiCam.camera.orthographicSize;
			// The landscape gap is the smaller side of the orthographic view minus 126. With size
			// 384 and aspect 16:9 the view is about 1365 by 768, so the gap is 642.
			desiredTeethGapHeightLandscape = Mathf.Min(currentSize * uiCam.camera.aspect * 2, currentSize * 2) - 126f;
			zValue = uiCam.camera.transform.position.z + zOffsetFromCam;
		}
		desiredTeethGapHeight = ( currentOrt == DeviceOrientation.Portrait ? desiredTeethGapHeightPortrait : desiredTeethGapHeightLandscape );

		// Without a camera, zValue stays 0, so every piece is placed at z 0.
		topBegin.z = zValue;
		bottomBegin.z = zValue;

		centerTear.transform.position = new Vector3(0,0,zValue);
		topTeeth.position = topBegin;
		bottomTeeth.position = bottomBegin;

		topTeeth.gameObject.SetActive(false);
		bottomTeeth.gameObject.SetActive(false);

		tearTransform = tearClipping.transform;
		tearOffTransform = tearOffSprite.transform;
		// The clipping width is the distance the tear travels.
		totalDistance = tearClipping.width;

		tearClipping.Add(centerSprite);
		tearClipping.Add(tearOffSprite);

		centerTear.gameObject.SetActive(false);

		tickState = TickState.None;

		// Audio
		AudioUtils.FireCustomEvent("PaperTear");
	}

	public override void SetState(UITransition.State s)
	{
		// An entry restarts from the scale phase and an exit from the teeth phase; it is set before
		// the base call because that call already runs OnTransition.
		tickState = (s == State.transitionOut ? TickState.Teeth : TickState.Scale);
		base.SetState(s);
	}
	
	private DeviceOrientation GetOrientation()
	{
		if(uiCam == null)
		{
			uiCam = FluidUICamera.GetFluidUICamera();
			// Removing the handler before adding it keeps a single subscription if this runs
			// again.
			uiCam.onOrientationChange -= OnOrientationChanged;
			uiCam.onOrientationChange += OnOrientationChanged;
		}
		return uiCam.currentOrientation; 
	}
	
	void OnDestroy()
	{
		if(uiCam != null)
		{
			uiCam.onOrientationChange -= OnOrientationChanged;
		}
	}
	
	void OnOrientationChanged(DeviceOrientation ort)
	{
		desiredTeethGapHeight = ( ort == DeviceOrientation.Portrait ? desiredTeethGapHeightPortrait : desiredTeethGapHeightLandscape );
		// During a transition only the gap is updated; TickTeeth uses it on the next frame.
		if(curState != State.done)
		{
			return;
		}
		float heightToUse = desiredTeethGapHeight * 0.5f;
		float negHeightToUse = -heightToUse;
		setter.Set(0,heightToUse,zValue);
		topTeeth.position = setter;
		setter.Set(0,negHeightToUse,zValue);
		bottomTeeth.position = setter;
	}

	protected virtual void TickTeeth(float t)
	{
		float heightToUse = desiredTeethGapHeight * 0.5f;
		float negHeightToUse = -heightToUse;
		setter.Set(0,heightToUse,zValue);
		// The top and bottom strips end half the gap above and below the centre, at the same z.
		topTeeth.position = Vector3.Slerp(topBegin,setter,t);
		setter.Set(0,negHeightToUse,zValue);
		bottomTeeth.position = Vector3.Slerp(bottomBegin,setter,t);
	}

	protected virtual void TickTear(float t)
	{
		// The clipping area moves from half its width to one and a half widths, while the torn
		// piece moves by one width within it. With a width of 200 and t of 0.5, they sit at x 200
		// and local x 100.
		float distance = totalDistance * 0.5f + t * totalDistance;
		Vector3 tearerPosition = tearTransform.position;
		tearerPosition.x = distance;
		tearTransform.position = tearerPosition;
		
		Vector3 tearOffPosition = tearOffTransform.localPosition;
		tearOffPosition.x = t * (totalDistance);
		tearOffTransform.localPosition = tearOffPosition;
	}

	protected virtual void TickScale(float t)
	{
		float value = Mathf.Lerp(startScale,endScale,Mathf.Clamp01(t));
		setter.Set(value,value,value);
		scaleTransform.localScale = setter;
	}

	public override void OnTransition()
	{
		float t = 0;
		if(curState == State.transitionIn)
		{
			switch(tickState)
			{
			case TickState.Scale:
				// Each phase maps its own slice of curValue to 0..1: curValue 0.15 gives a scale t
				// of 0.5, 0.5 gives a tear t of 0.5, and 0.85 gives a teeth t of 0.5.
				t = Mathf.Clamp01(curValue / 0.3f);
				TickScale(t);
				// A phase hands over only once its t reaches 1. A frame that jumps past a boundary
				// therefore finishes the current phase, and the next phase starts on the following
				// frame.
				if(t >= 1)
				{
					tickState = TickState.Tear;
				}
				break;
			case TickState.Tear:
				if(!centerTear.gameObject.activeSelf)
				{
					centerTear.gameObject.SetActive(true);
				}
				if(!topTeeth.gameObject.activeSelf)
				{
					topTeeth.gameObject.SetActive(true);
				}
				if(!bottomTeeth.gameObject.activeSelf)
				{
					bottomTeeth.gameObject.SetActive(true);
				}
				t = Mathf.Clamp01((curValue - 0.3f) / 0.4f);
				TickTear(t);
				if(t >= 1)
				{
					tickState = TickState.Teeth;
				}
				break;
			case TickState.Teeth:
				if(centerTear.gameObject.activeSelf)
				{
					centerTear.gameObject.SetActive(false);
				}
				t = Mathf.Clamp01((curValue - 0.7f) / 0.3f);
				TickTeeth(t);
				if(t >= 1)
				{
					tickState = TickState.None;
				}
				break;
			}
		}
		else
		{
			// Exit sets a fixed curve speed on every call. Update uses that speed from then on,
			// until RecomputeSpeed sets it again.
			speed = 2.0f / 1.2f;
			switch(tickState)
			{
			case TickState.Scale:
				if(topTeeth.gameObject.activeSelf)
				{
					topTeeth.gameObject.SetActive(false);
				}
				if(bottomTeeth.gameObject.activeSelf)
				{
					bottomTeeth.gameObject.SetActive(false);
				}
				// Exit splits curValue in halves: the teeth retract as curValue goes from 1 to
				// 0.5, and the scale shrinks back as it goes from 0.5 to 0.
				t = Mathf.Clamp01(curValue / 0.5f);
				TickScale(t);
				// After t reaches 0 the phase is None, and later calls do nothing.
				if(t <= 0)
				{
					tickState = TickState.None;
				}
				break;
			case TickState.Teeth:
				t = Mathf.Clamp01((curValue - 0.5f) / 0.5f);
				TickTeeth(t);
				if(t <= 0)
				{
					tickState = TickState.Scale;
				}
				break;
			}
		}
	}
}
