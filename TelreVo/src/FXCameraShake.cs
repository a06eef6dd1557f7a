/*
 * Calls for one camera shake through the shared BoardVfx instance once a per-frame countdown ends.
 * Enabling the object again rearms it.
 */
using UnityEngine;

public class FXCameraShake : MonoBehaviour
{
	public float amount = 50f;
	public float duration = 0.5f;
	public float delay;
	private float delayTimer;
	private bool triggered;

	private void OnEnable()
	{
		delayTimer = delay;
		triggered = false;
	}

	void Update()
	{
		if (triggered) return;
		if (delayTimer > 0)
		{
			delayTimer -= Time.deltaTime;
			return;
		}

		TelreVo.BoardVfx.Instance.cameraShake.Shake( amount, duration );
		triggered = true;
	}
}
