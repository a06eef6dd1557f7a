/*
 * Helpers on UnityEngine types: a typed Instantiate, setting world scale, a recursive component
 * search, and extension forms that forward to TransformUtils so an animation can be written as
 * tr.PathTo(...).
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Typed Instantiate and extension methods on Transform and GameObject; the animations are the
/// coroutines of TransformUtils.
/// </summary>
public static class UnityEngineExtends
{
	public static T Instantiate<T>(T original) where T : Object
	{
		return (T)Object.Instantiate(original);
	}

	/// <summary>Sets localScale so that the world (lossy) scale becomes scale.</summary>
	public static void SetLossyScale(this Transform tr, Vector3 scale)
	{
		// Divides by the parent's world scale on each axis: parent 2 and wanted 1 gives localScale
		// 0.5. With no parent the divisor is 1, and a zero parent axis takes scale unchanged.
		Vector3 parentScale = tr.parent != null ? tr.parent.lossyScale : Vector3.one;
		tr.localScale = new Vector3(
			parentScale.x != 0f ? scale.x / parentScale.x : scale.x,
			parentScale.y != 0f ? scale.y / parentScale.y : scale.y,
			parentScale.z != 0f ? scale.z / parentScale.z : scale.z);
	}

	/// <summary>The first T on the object or below it, inactive children included.</summary>
	public static T GetComponentInChildrenFast<T>(this GameObject go) where T : Component
	{
		return GetComponentInChildrenFast<T>(go.transform);
	}

	public static T GetComponentInChildrenFast<T>(this Component component) where T : Component
	{
		// Depth first: the object itself, then each child's whole subtree in order before the next
		// sibling; null when nothing matches.
		T found = component.GetComponent<T>();
		if (found != null)
			return found;
		Transform tr = component.transform;
		for (int i = 0; i < tr.childCount; ++i)
		{
			found = GetComponentInChildrenFast<T>(tr.GetChild(i));
			if (found != null)
				return found;
		}
		return null;
	}

	/// <summary>
	/// These forwards only return the coroutine. Its body, such as LocalShake capturing its start
	/// position, does not run until the caller starts it.
	/// </summary>
	public static IEnumerator LocalMoveTo(this Transform tr, Vector3 from, Vector3 to, float duration = 1f)
	{
		return TransformUtils.LocalMoveTo(tr, from, to, duration);
	}

	public static IEnumerator PathTo(this Transform tr, Spline.Path path, float duration = 1f, EasingType type = EasingType.Quadratic, bool easeIn = true, bool easeOut = true)
	{
		return TransformUtils.PathTo(tr, path, duration, type, easeIn, easeOut);
	}

	public static IEnumerator LocalShake(this Transform tr, float vMagnitude, float hMagnitude, float duration = 1f, float interval = 0.033f)
	{
		return TransformUtils.LocalShake(tr, vMagnitude, hMagnitude, duration, interval);
	}

	public static IEnumerator AnimPulsate(this Transform tr, Vector3 startScale, Vector3 endScale, float speed)
	{
		return TransformUtils.AnimPulsate(tr, startScale, endScale, speed);
	}

	public static Spline.Path GetCurvePath(this Transform tr, Vector3 from, Vector3 to)
	{
		return TransformUtils.GetCurvePath(from, to);
	}
}
