using UnityEngine;

/// <summary>
/// The scene's shared animation curves of the UI, with the length and end value of a curve.
/// </summary>
public class CurveHelper : MonoBehaviour
{
	public AnimationCurve UIPanelTransitionIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f));
	public AnimationCurve UIPanelTransitionOut = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.3f, 0f));
	public AnimationCurve UIButtonDown = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.1f, 0.9f));
	public AnimationCurve UIButtonUp = new AnimationCurve(new Keyframe(0f, 0.9f), new Keyframe(0.15f, 1f));
	public AnimationCurve UIBounceBack = new AnimationCurve(new Keyframe(0f, 1.2f), new Keyframe(0.3f, 1f));
	public AnimationCurve UISteepEaseOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public AnimationCurve UISmoothScrollOut = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
	public AnimationCurve UIHealthbarBounce = new AnimationCurve(new Keyframe(0f, 1.2f), new Keyframe(1f, 1f));

	public static CurveHelper Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	/// <summary>Time of the curve's last key.</summary>
	public float GetDuration(AnimationCurve curve)
	{
		if (curve == null || curve.length == 0)
			return 0f;
		return curve.keys[curve.length - 1].time;
	}

	/// <summary>Value of the curve's last key.</summary>
	public float GetLastValue(AnimationCurve curve)
	{
		if (curve == null || curve.length == 0)
			return 0f;
		return curve.keys[curve.length - 1].value;
	}
}
