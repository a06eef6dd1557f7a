/*
 * Coroutines that animate a Transform, each returned as an IEnumerator for the caller to run, plus
 * builders for the Spline.Path values that PathTo and its variants follow. The timed ones share
 * one pattern: set the value for time / duration, wait for the end of the frame, add
 * Time.deltaTime, and after the loop write the exact end value. A duration of zero or less skips
 * the loop, so the end value is written at once.
 */
using System.Collections;
using UnityEngine;

public static class TransformUtils {
	
	#region Animation functions
	/// <summary>
	/// Each frame is sampled before time advances, and the final frame snaps to the path end.
	/// </summary>
	public static IEnumerator PathTo( Transform tr, Spline.Path path, float duration = 1f, EasingType type = EasingType.Quadratic, bool easeIn = true, bool easeOut = true) {
		float time = 0f;
		
		while( time < duration ) {
			tr.position = Spline.Interp(path, time/duration, type, easeIn, easeOut);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	
		tr.position = Spline.Interp(path, 1.0f, EasingType.Linear, true, true);
	}
	
	public static IEnumerator LocalPathTo( Transform tr, Spline.Path path, float duration = 1f, EasingType type = EasingType.Quadratic, bool easeIn = true, bool easeOut = true) {
		float time = 0f;
		
		while( time < duration ) {
			tr.localPosition = Spline.Interp(path, time/duration, type, easeIn, easeOut);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	
		tr.localPosition = Spline.Interp(path, 1.0f, EasingType.Linear, true, true);
	}
	
	public static IEnumerator LocalScalePathTo( Transform tr, Spline.Path path, float duration = 1f, EasingType type = EasingType.Quadratic, bool easeIn = true, bool easeOut = true) {
		float time = 0f;

		while( time < duration ) {
			tr.localScale = Spline.Interp(path, time/duration, type, easeIn, easeOut);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	
		tr.localScale = Spline.Interp(path, 1.0f, EasingType.Linear, true, true);
	}
	
	public static IEnumerator MoveTo(Transform tr, Vector3 from, Vector3 to, float duration = 1f) {
		float time = 0f;
		
		while( time < duration ) {
			// Example: duration 0.5 with 0.2 s frames sets t = 0, 0.4 and 0.8. Time then reaches
			// 0.6, the loop ends and the position snaps to `to`.
			tr.position = Vector3.Lerp( from, to, time/duration );
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	
		tr.position = to;
	}
	public static IEnumerator LocalMoveTo(Transform tr, Vector3 from, Vector3 to, float duration = 1f) {
		float time = 0f;
		
		while( time < duration ) {
			tr.localPosition = Vector3.Lerp( from, to, time/duration );
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	
		tr.localPosition = to;
	}
	
	public static IEnumerator LocalCurveMoveTo(Transform tr, Vector3 from, Vector3 to, AnimationCurve curve, float duration = 1f) {
		float time = 0f;
		float curve_v = 0f;
		// The normalized progress is scaled by the time of the curve's last key, then clamped to
		// 0..1.
		float curve_dur = curve[curve.length - 1].time;
		while( time < duration ) {
			// With the last key at time 2 and a duration of 1, time 0.25 samples the curve at 0.5.
			// Time 0.6 gives 1.2, which is clamped to 1, so keys after time 1 are never reached.
			curve_v = curve.Evaluate( Mathf.Clamp01(time/duration * curve_dur) );
			tr.localPosition = Vector3.Lerp( from, to, curve_v );
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	
		tr.localPosition = to;
	}
	
	/// <summary>
	/// Time advances by interval rather than real time. The original local position is restored at
	/// the end.
	/// </summary>
	public static IEnumerator LocalShake(Transform tr, float vMagnitude, float hMagnitude, float duration = 1f, float interval = 0.033f) {
		Vector3 rootPos = tr.localPosition;
		float time = 0f;
		
		while( time < duration ) {
			// x is offset within ±hMagnitude and y within ±vMagnitude, always from the position
			// captured at the start, so offsets never add up.
			tr.localPosition = rootPos + new Vector3( Random.Range(-hMagnitude, hMagnitude), Random.Range(-vMagnitude, vMagnitude), 0f );
			yield return new WaitForSeconds(interval);
			// With the defaults, time runs 0, 0.033 … 0.99, giving about 31 samples however long
			// each frame really takes.
			time += interval;
		}	

		tr.localPosition = rootPos;
	}
	
	public static IEnumerator LocalScaleTo(Transform tr, Vector3 from, Vector3 to, float duration = 1f) {
		float time = 0f;
		
		while( time < duration ) {
			tr.localScale = Vector3.Lerp( from, to, time/duration );
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	

		tr.localScale = to;
	}
	
	public static IEnumerator RotateTo(Transform tr, float start, float end, float duration = 1f) {
		float time = 0f;
		float blend = 0f;
		float angle = start;
		
		while( time < duration ) {
			blend = Mathf.Clamp01( time/duration );
			// The angle is blended as a plain number, so 0 to 270 turns through 90 and 180 rather
			// than the short way through -90.
			angle = start * (1-blend) + end * blend;
			tr.rotation = Quaternion.Euler(0f, 0f, angle);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	

		tr.rotation = Quaternion.Euler(0f, 0f, end);
	}
	
	public static IEnumerator LocalRotateTo(Transform tr, Quaternion start, Quaternion end, float duration = 1f) {
		float time = 0f;
		
		while( time < duration ) {
			tr.localRotation = Quaternion.Lerp( start, end, time/duration );
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	

		tr.localRotation = end;
	}
	
	public static IEnumerator LocalRotateTo(Transform tr, float start, float end, float duration = 1f) {
		float time = 0f;
		float blend = 0f;
		float angle = start;
		
		while( time < duration ) {
			blend = Mathf.Clamp01( time/duration );
			angle = start * (1-blend) + end * blend;
			tr.localRotation = Quaternion.Euler(0f, 0f, angle);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	

		tr.localRotation = Quaternion.Euler(0f, 0f, end);
	}
	
	public static IEnumerator LocalRotateYTo(Transform tr, float start, float end, float duration = 1f) {
		float time = 0f;
		float blend = 0f;
		float angle = start;
		
		while( time < duration ) {
			blend = Mathf.Clamp01( time/duration );
			angle = start * (1-blend) + end * blend;
			// Same blend as the float LocalRotateTo, but about the local y axis instead of z.
			tr.localRotation = Quaternion.Euler(0f, angle, 0f);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}	

		tr.localRotation = Quaternion.Euler(0f, end, 0f);
	}
	
	/// <summary>
	/// Never ends on its own and must be stopped by the caller. Start and end swap each cycle, so
	/// the scale ping-pongs between them.
	/// </summary>
	public static IEnumerator AnimPulsate(Transform tr, Vector3 startScale, Vector3 endScale, float speed) {
		float mid = 0f;
		
		while( true ) {
			// At speed 2 each leg lasts half a second. When mid passes 1 it keeps the overshoot
			// (1.02 becomes 0.02) and the two ends swap.
			mid += Time.deltaTime * speed;
			if( mid > 1 ) {
				mid--;
				Vector3 temp = startScale;
				startScale = endScale;
				endScale = temp;
			}
				
			tr.localScale = Vector3.Lerp( startScale, endScale, mid );
			
			yield return new WaitForEndOfFrame();
		}
	}
	#endregion
	
	#region Get
	public static Spline.Path GetCurvePath( Vector3 from, Vector3 to ) {
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[3];
		
		path.path[0] = from;
		path.path[2] = to;
		
		// Example: from (0,0,0) to (10,0,0) gives offset (-10,0,0), swapped (0,-10,0), midpoint
		// (5,0,0) and control point (5,-4,0); the control point's z is the midpoint's.
		Vector3 offset = from - to;
		// Swapped components, not a true perpendicular. The control point sits 0.4 of this offset
		// from the midpoint.
		Vector3 perpendicular = new Vector3(offset.y, offset.x, 0f);
		Vector3 middle = (from + to) * 0.5f;
		
		path.path[1] = middle + perpendicular * 0.4f;
		return path;
	}
	
	public static Spline.Path GetDirectPath( params Vector3[] vec ) {
		Spline.Path path = new Spline.Path();
		// An array passed by the caller is used as is, not copied, so later changes to it change
		// the path.
		path.path = vec;
		return path;
	}
	#endregion
}
