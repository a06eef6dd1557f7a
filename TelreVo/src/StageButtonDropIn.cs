/*
 * Plays a stage button's drop-in and tap particle effects from the object pool, parented to the
 * button, and pulses the tap image with a coroutine. PlayTapLoopFx spawns the looping particle
 * once, starts a pulse coroutine and keeps it in stretchAnim. PlayTappedFx spawns the tapped
 * effect, stops that stored coroutine, then either hides the tap image or starts a silent pulse.
 */
using UnityEngine;
using System.Collections;
using TelreVo;

/// <summary>
/// Drop-in effect and the pulsing tap prompt for a stage button.
/// </summary>
public class StageButtonDropIn : MonoBehaviour 
{
	public Transform shadow;
	public Transform tapImage;
	public GameObject dropInFx;
	public GameObject tappedFx;
	public GameObject tapLoopFx;

	/// <summary>
	/// Holds the looping tap particle so that repeat PlayTapLoopFx calls do not spawn another. It
	/// is cleared only when PlayTappedFx(true) finds an OnParticleEndDelete on it and releases it.
	/// </summary>
	private ParticleSystem tapLoopControl;

	/// <summary>
	/// Holds the running pulse coroutine so PlayTappedFx can stop the same instance that was
	/// started.
	/// </summary>
	private IEnumerator stretchAnim;

	public void	PlayDropInFx()
	{
		// The shadow is hidden, and the drop-in effect spawns where it was.
		shadow.gameObject.SetActive(false);
		SpawnObject(dropInFx, shadow.position);
	}

	public void	PlayTappedFx(bool disable = false)
	{
		if (disable)
		{
			OnParticleEndDelete particleEndDelete = tapLoopControl.GetComponent<OnParticleEndDelete>();
			if (particleEndDelete != null)
			{
				particleEndDelete.ManualRelease();
				tapLoopControl = null;
			}
		}
		Vector3 temPos = transform.position;
		// Both tap effects spawn 5 units lower on z than the button.
		temPos.z -= 5.0f;
		SpawnObject(tappedFx, temPos);
		// Requires PlayTapLoopFx to have run first so stretchAnim is set.
		StopCoroutine(stretchAnim);
		AudioUtils.StopAllOfSound("SE_UI_TAPTAPTAP_02");

		if (disable)
		{
			tapImage.gameObject.SetActive(false);
		}
		else
		{
			stretchAnim = StretchAnimNoSound();
			StartCoroutine(stretchAnim);
		}
	}

	public void	PlayTapLoopFx(bool isOnSFX = true)
	{
		Vector3 temPos = transform.position;
		temPos.z -= 5.0f;

		if (tapLoopControl == null)
		{
			tapLoopControl = SpawnObject(tapLoopFx, temPos).GetComponent<ParticleSystem>();
		}

		// Only the sound variant fires the Tap0 event when it starts.
		if (isOnSFX)
		{
			stretchAnim = StretchAnim();
		}
		else
		{
			stretchAnim = StretchAnimNoSound();
		}
		StartCoroutine(stretchAnim);
	}

	private GameObject SpawnObject(GameObject go, Vector3 pos)
	{
		return ObjectPool.Instance.SpawnObject(go, pos, transform, null);
	}

	private IEnumerator StretchAnim()
	{
		Vector3 pt1 = Vector3.one;
		Vector3 pt2 = new Vector3(0.8f, 0.8f, 1.0f);

		float time = 0.0f;
		float duration = 0.2f;

		// A fresh Timer is created on each start, so every new pulse waits three seconds again
		// before showing the tap image.
		Timer changeTextTimer;
		changeTextTimer = new Timer();
		changeTextTimer.Set(3.0f);

		AudioUtils.FireCustomEvent("Tap0");

		while (true)
		{
			// Scales between 1 and 0.8 every 0.2 seconds, swapping the ends each time so the
			// prompt pulses endlessly until stopped.
			tapImage.localScale = Vector3.Lerp(pt1, pt2, time / duration);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;



			// After three seconds the tap image is shown, once.
			if (changeTextTimer.IsEnabled)
			{
				changeTextTimer.Update(Time.deltaTime);
				if (changeTextTimer.IsFinished && changeTextTimer.IsEnabled)
				{
					changeTextTimer.IsEnabled = false;
					tapImage.gameObject.SetActive(true);			
				}
			}

			// For example, at time 0.1 the scale is 0.9. Once time passes 0.2 it resets to zero
			// and the ends swap, so the scale heads back toward 1.
			if (time > duration)
			{
				time = 0.0f;
				Vector3 temp = pt2;
				pt2 = pt1;
				pt1 = temp;
			}
		}
	}

	private IEnumerator StretchAnimNoSound()
	{
		Vector3 pt1 = Vector3.one;
		Vector3 pt2 = new Vector3(0.8f, 0.8f, 1.0f);
		
		float time = 0.0f;
		float duration = 0.2f;

		Timer changeTextTimer;
		changeTextTimer = new Timer();
		changeTextTimer.Set(3.0f);
		
		while (true)
		{
			tapImage.localScale = Vector3.Lerp(pt1, pt2, time / duration);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;

			if (changeTextTimer.IsEnabled)
			{
				changeTextTimer.Update(Time.deltaTime);
				if (changeTextTimer.IsFinished && changeTextTimer.IsEnabled)
				{
					changeTextTimer.IsEnabled = false;
					tapImage.gameObject.SetActive(true);			
				}
			}
			
			if (time > duration)
			{
				time = 0.0f;
				Vector3 temp = pt2;
				pt2 = pt1;
				pt1 = temp;
			}
		}
	}
}
