/*
 * Keeps an orthographic UI camera sized so its longer screen edge spans twice LogicalOrthoSize
 * units, and classifies the screen as portrait or landscape from the aspect ratio.
 * DetectOrientation runs in Awake and in every Update, including in the editor. It resizes the
 * camera, copies that size to subCamera, and raises onOrientationChange one call after a change is
 * seen.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FluidUICamera : MonoBehaviour
{
	[System.NonSerialized]
	static FluidUICamera instance = null;

	public float LogicalOrthoSize = 960f;

	public delegate void	OnOrientationChanged(DeviceOrientation ort);
	public OnOrientationChanged onOrientationChange;

	public Camera[] subCamera;

	public DeviceOrientation currentOrientation
	{ 
		get;
		private  set;
	}




	Camera uiCamera;

	bool needCallbackOrientationChange = false;

	void Awake()
	{
		if(instance == null)
			instance = this;
		else if(instance != this)
			instance = this.GetComponent<FluidUICamera>();

		DetectOrientation();

		UpdateSubCameras();
	}

	public static void Shutdown()
	{
		instance = null;
	}

	void Start()
	{
	}

	/// <summary>
	/// Rebuilds the static reference after Shutdown, or before Awake has run, from the component on
	/// ex2DRenderer's object; returns null when that renderer is missing.
	/// </summary>
	public static FluidUICamera GetFluidUICamera()
	{
		if(instance == null)
		{
			if(ex2DRenderer.instance == null || ex2DRenderer.instance.gameObject == null)
				return null;

			instance = ex2DRenderer.instance.gameObject.GetComponent<FluidUICamera>();
		}

		return instance;
	}

	void Update()
	{
		DetectOrientation();
	}

	/// <summary>
	/// Each coordinate lies between the view's half-extent and that value plus range, with a random
	/// sign, so the point is past a corner of the view relative to the camera centre; e.g.
	/// half-width 960 and range 128 give |x| in [960, 1088).
	/// </summary>
	public Vector3 GetRandomPointOffScreen(System.Random rand,float range=128)
	{
		float width = uiCamera.orthographicSize * uiCamera.aspect;
		float val = (float)rand.NextDouble() * range + width;
		val *= rand.NextDouble() > .5f ? 1 : -1;
		
		float height = (float)rand.NextDouble() * range + uiCamera.orthographicSize;
		height *= rand.NextDouble() > .5f ? 1 : -1;
		
		return new Vector3(val, height);
	}

	public void DetectOrientation()
	{
		if(uiCamera == null)
		{
			uiCamera = this.GetComponent<Camera>();
			if( !uiCamera.isOrthoGraphic )
				Debug.LogWarning("Fluid UI only works for orthographic camera");
		}

		DeviceOrientation newOrt = currentOrientation;

		// Portrait fixes the half-height at LogicalOrthoSize; landscape divides by aspect so the
		// half-width equals it, e.g. aspect 16/9 gives size 540 and width 1920.
		if(uiCamera.aspect < 1.0f)
		{
			newOrt = DeviceOrientation.Portrait;
			uiCamera.orthographicSize = this.LogicalOrthoSize;
		}
		if(uiCamera.aspect >= 1.0f)
		{
			newOrt = DeviceOrientation.LandscapeLeft;
			uiCamera.orthographicSize = this.LogicalOrthoSize/uiCamera.aspect;
		}

		// The callback fires on the call after the change was detected and receives the already
		// updated orientation.
		if(needCallbackOrientationChange)
		{
			if(onOrientationChange != null)
				onOrientationChange(currentOrientation);
				
			needCallbackOrientationChange = false;
		}

		if(newOrt != currentOrientation)
		{
			currentOrientation = newOrt;
			needCallbackOrientationChange = true;

			UpdateSubCameras();
		}
	}

	void UpdateSubCameras()
	{
		if (subCamera == null)
			return;

		foreach(var cam in subCamera)
		{
			cam.orthographicSize = uiCamera.orthographicSize;
		}
	}

	void OnDrawGizmos()
	{
		var cam = this.GetComponent<Camera>();
		if(cam == null || !cam.isOrthoGraphic)
			return;

		Gizmos.color = Color.blue;
		var s = cam.orthographicSize;
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(s * cam.aspect * 2, s*2, 1) );
	}
}
