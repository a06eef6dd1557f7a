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
	// The share of a flick's speed lost after t seconds (World.CameraTick lerps the speed to zero by it): all of it after one.
	public AnimationCurve UISmoothScrollOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public AnimationCurve UIHealthbarBounce = new AnimationCurve(new Keyframe(0f, 1.2f), new Keyframe(1f, 1f));
	// One second of the idle dance of characters on the map (UICharacterDance): a small hop with a
	// squash, offsets from the rest pose.
	public AnimationCurve UICharacterDancePosX = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
	public AnimationCurve UICharacterDancePosY = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 12f), new Keyframe(1f, 0f));
	public AnimationCurve UICharacterDancePosZ = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
	public AnimationCurve UICharacterDanceScaleX = new AnimationCurve(new Keyframe(0f, 1.05f), new Keyframe(0.5f, 0.97f), new Keyframe(1f, 1.05f));
	public AnimationCurve UICharacterDanceScaleY = new AnimationCurve(new Keyframe(0f, 0.95f), new Keyframe(0.5f, 1.03f), new Keyframe(1f, 0.95f));
	public AnimationCurve UICharacterDanceScaleZ = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
	public AnimationCurve UICharacterDanceRotX = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
	public AnimationCurve UICharacterDanceRotY = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
	public AnimationCurve UICharacterDanceRotZ = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));
	public AnimationCurve UICharacterDanceRotW = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));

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
