using UnityEngine;

namespace TelreVo.Math
{
	/// <summary>
	/// Interpolation helpers that may run past their ends (clamp false), a range remap and a
	/// damped spring.
	/// </summary>
	public static class Utils
	{
		public static float Lerp(float from, float to, float t, bool clamp = true)
		{
			if (clamp)
				t = Mathf.Clamp01(t);
			return from + (to - from) * t;
		}

		public static Vector3 Lerp(Vector3 from, Vector3 to, float t, bool clamp = true)
		{
			if (clamp)
				t = Mathf.Clamp01(t);
			return from + (to - from) * t;
		}

		/// <summary>Maps value from [inMin, inMax] onto [outMin, outMax].</summary>
		public static float Remap(float value, float inMin, float inMax, float outMin, float outMax, bool clamp = true)
		{
			float t = inMax != inMin ? (value - inMin) / (inMax - inMin) : 0f;
			return Lerp(outMin, outMax, t, clamp);
		}

		/// <summary>
		/// Moves value toward target as a damped spring: strength sets the stiffness, duration
		/// (about the seconds to settle) the damping.
		/// </summary>
		public static void Spring(ref Vector3 value, ref Vector3 velocity, Vector3 target, float duration, float strength, float dt)
		{
			float damping = duration > 0f ? 2f / duration : 0f;
			velocity += ((target - value) * (strength * strength) - velocity * damping) * dt;
			value += velocity * dt;
		}

		/// <summary>"#RRGGBB" for a rich-text colour tag.</summary>
		public static string ColorToHex(Color color)
		{
			Color32 c = color;
			return "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
		}
	}
}
