/*
 * Scales its GameObject uniformly so that a UIEntity laid out for one orientation fits the screen
 * when FluidUICamera reports the other orientation. In the orientation it was designed for, the
 * scale returns to 1. Start subscribes and applies the current orientation immediately; OnDestroy
 * unsubscribes. OnScaleChanged fires after each recalculation.
 */
using UnityEngine;

// attach this to root widget who will change size to non-4:3 screen
// for those sprites don't have to cover whole screen
public class UIOrientationAutoScale : MonoBehaviour
{
	public bool DesignForPortrait = true;

	public System.Action OnScaleChanged;

	// Use this for initialization
	private void Start()
	{
		FluidUICamera cam = FluidUICamera.GetFluidUICamera();
		if( cam != null )
		{
			// Removing before adding keeps the handler from being registered twice.
			cam.onOrientationChange -= OnOrientationChanged;
			cam.onOrientationChange += OnOrientationChanged;
			OnOrientationChanged( cam.currentOrientation );
		}
	}

	private void OnDestroy()
	{
		FluidUICamera cam = FluidUICamera.GetFluidUICamera();
		if( cam != null )
		{
			cam.onOrientationChange -= OnOrientationChanged;
		}
	}

	public void OnOrientationChanged( DeviceOrientation ort )
	{
		UIEntity uie = GetComponent< UIEntity >();
		if( uie == null )
			return;

		Vector2 sizeUIE = uie.GetSize( false );
		if( sizeUIE.x == 0.0f && sizeUIE.y == 0.0f )
			return;

		Vector3 newScale = Vector3.one;
		FluidUICamera cam = FluidUICamera.GetFluidUICamera();
		Camera compCamera = cam.gameObject.GetComponent< Camera >();
		if( DesignForPortrait )
		{
			// Only LandscapeLeft triggers scaling; LandscapeRight and the other orientations reset
			// the scale to 1. orthographicSize * 2 is the visible height, so orthographicSize 5
			// and a height of 12 give 10 / 12 ≈ 0.83.
			if( ort == DeviceOrientation.LandscapeLeft )
			{
				float newScaleFloat = compCamera.orthographicSize * 2 / sizeUIE.y;
				// Capped at 1, so scaling only shrinks the entity and never enlarges it.
				newScaleFloat = Mathf.Min( newScaleFloat, 1.0f );
				newScale.Set( newScaleFloat, newScaleFloat, newScaleFloat );
			}
		}
		else
		{
			if( ort == DeviceOrientation.Portrait )
			{
				// The visible width is orthographicSize * 2 * aspect; this branch has no cap, so
				// it may enlarge the entity.
				float newScaleFloat = compCamera.orthographicSize * 2 * compCamera.aspect / sizeUIE.x;
				newScale.Set( newScaleFloat, newScaleFloat, newScaleFloat );
			}
		}
		
		transform.localScale = newScale;

		if( OnScaleChanged != null )
			OnScaleChanged();
	}
}
