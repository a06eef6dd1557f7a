using UnityEngine;

/// <summary>
/// Curves through control points: a path of n points is the Bezier curve of degree n - 1, so it
/// starts at the first point and ends at the last, bent toward the ones between.
/// </summary>
public static class Spline
{
	const int ArcSamples = 32;

	public class Path
	{
		public Vector3[] path;
	}

	/// <summary>Eases t in [0, 1]: in, out or both.</summary>
	public static float Ease(float t, EasingType type, bool easeIn = true, bool easeOut = true)
	{
		t = Mathf.Clamp01(t);
		if (type == EasingType.Linear || (!easeIn && !easeOut))
			return t;
		if (easeIn && easeOut)
		{
			if (t < 0.5f)
				return EaseIn(t * 2f, type) * 0.5f;
			return 1f - EaseIn((1f - t) * 2f, type) * 0.5f;
		}
		if (easeIn)
			return EaseIn(t, type);
		return 1f - EaseIn(1f - t, type);
	}

	static float EaseIn(float t, EasingType type)
	{
		switch (type)
		{
		case EasingType.Quadratic:
			return t * t;
		case EasingType.Cubic:
			return t * t * t;
		case EasingType.Back:
			const float s = 1.70158f;
			return t * t * ((s + 1f) * t - s);
		case EasingType.Elastic:
			if (t <= 0f || t >= 1f)
				return t;
			return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * (2f * Mathf.PI) / 0.3f);
		default:
			return t;
		}
	}

	/// <summary>The point of the path at eased t.</summary>
	public static Vector3 Interp(Path path, float t, EasingType type = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		return Bezier(path.path, Ease(t, type, easeIn, easeOut));
	}

	/// <summary>As Interp, with t measured along the curve's length, so the speed is even.</summary>
	public static Vector3 InterpConstantSpeed(Path path, float t, EasingType type = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		Vector3[] points = path.path;
		if (points.Length < 3)
			return Interp(path, t, type, easeIn, easeOut);

		float[] lengths = new float[ArcSamples + 1];
		Vector3 prev = points[0];
		for (int i = 1; i <= ArcSamples; ++i)
		{
			Vector3 p = Bezier(points, (float)i / ArcSamples);
			lengths[i] = lengths[i - 1] + (p - prev).magnitude;
			prev = p;
		}
		float target = Ease(t, type, easeIn, easeOut) * lengths[ArcSamples];
		for (int i = 1; i <= ArcSamples; ++i)
		{
			if (lengths[i] >= target)
			{
				float segment = lengths[i] - lengths[i - 1];
				float f = segment > 0f ? (target - lengths[i - 1]) / segment : 0f;
				return Bezier(points, (i - 1 + f) / ArcSamples);
			}
		}
		return points[points.Length - 1];
	}

	static Vector3 Bezier(Vector3[] points, float t)
	{
		int n = points.Length;
		if (n == 0)
			return Vector3.zero;
		Vector3[] tmp = (Vector3[])points.Clone();
		for (int k = n - 1; k > 0; --k)
		{
			for (int i = 0; i < k; ++i)
				tmp[i] = tmp[i] + (tmp[i + 1] - tmp[i]) * t;
		}
		return tmp[0];
	}
}
