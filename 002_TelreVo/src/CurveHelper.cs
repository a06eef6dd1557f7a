using UnityEngine;

/// <summary>
/// The scene's shared animation curves of the UI, with the length and end value of a curve.
/// </summary>
public class CurveHelper : MonoBehaviour
{
	public AnimationCurve UIPanelTransitionIn = AnimationCurve.EaseInOut(0f, 0f, 0.3f, 1f);
	public AnimationCurve UIPanelTransitionOut = AnimationCurve.EaseInOut(0f, 1f, 0.3f, 0f);
	public AnimationCurve UIButtonDown = AnimationCurve.EaseInOut(0f, 1f, 0.1f, 0.9f);
	public AnimationCurve UIButtonUp = AnimationCurve.EaseInOut(0f, 0.9f, 0.15f, 1f);
	public AnimationCurve UIBounceBack = AnimationCurve.EaseInOut(0f, 1.2f, 0.3f, 1f);
	public AnimationCurve UISteepEaseOut = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	public AnimationCurve UISmoothScrollOut = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
	public AnimationCurve UIHealthbarBounce = AnimationCurve.EaseInOut(0f, 1.2f, 1f, 1f);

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
