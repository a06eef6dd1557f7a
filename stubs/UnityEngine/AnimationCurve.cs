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

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			Keyframe[] k = new Keyframe[keys.Length + 1];
			int i = 0;
			while (i < keys.Length && keys[i].time < key.time) { k[i] = keys[i]; i++; }
			k[i] = key;
			Array.Copy(keys, i, k, i + 1, keys.Length - i);
			keys = k;
			return i;
		}

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
				return 0f;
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

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}
	}
}
