// Stand-in for the Unity engine: AnimationCurve, evaluated as Hermite segments between its keys.
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = (Keyframe[])keys.Clone(); }

		public int length { get { return keys.Length; } }
		public Keyframe this[int index] { get { return keys[index]; } }

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
				return 0f;
			// Times outside the keys always clamp to the end values here, whatever wrap mode Unity
			// would apply.
			if (time <= keys[0].time)
				return keys[0].value;
			Keyframe last = keys[keys.Length - 1];
			if (time >= last.time)
				return last.value;
			int i = 1;
			while (keys[i].time < time)
				i++;
			Keyframe a = keys[i - 1], b = keys[i];
			float dt = b.time - a.time;
			if (dt <= 0f)
				return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
				return a.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}
	}
}
