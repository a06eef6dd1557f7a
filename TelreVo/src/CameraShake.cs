/*
 * Shakes the camera by adding offsets from two curves on the shared BoardVfx instance to its
 * resting local position. Shake restarts the clock and turns off the mid-center anchor, and Update
 * puts both back once the time runs out.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour {
	
	private float amount;
	private float duration;
	private float t;
	private Transform cacheTransform;
	private Vector3 camPos;
	private Vector3 offset;
	
	void Awake() {
		cacheTransform = this.transform;
		camPos = cacheTransform.localPosition;
	}
	
	//amount is how much and duration is how long in seconds the camera shakes
	public void Shake(float amount, float duration)
	{
		this.amount = amount;
		this.duration = duration;
		this.t = 0;
		TelreVo.BoardVfx.Instance.midCenterAnchor.enabled = false;
	}
	
	void Update()
	{
		if( t < duration)
		{
			t += Time.deltaTime;
			offset.x = TelreVo.BoardVfx.Instance.cameraShakeX.Evaluate(t);
			offset.y = TelreVo.BoardVfx.Instance.cameraShakeY.Evaluate(t);

			// The offset fades linearly to zero. With amount 50, duration 0.5 and t at 0.25, the
			// curve values are scaled by 50 × 0.5 = 25.
			offset *= amount * (1.0f - t / duration);

			cacheTransform.localPosition = camPos + offset;

			if( t >= duration ) {
				TelreVo.BoardVfx.Instance.midCenterAnchor.enabled = true;
				cacheTransform.localPosition = camPos;
			}
		}
	}
}
