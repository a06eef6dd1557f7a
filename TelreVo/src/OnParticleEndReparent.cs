/*
 * Each time the object is enabled, waits for the particle system's duration in seconds, then moves
 * that particle system's transform under theParent.
 */
using UnityEngine;
using System.Collections;

public class OnParticleEndReparent : MonoBehaviour 
{
	public GameObject theParent;
	public ParticleSystem particle;

	private void OnEnable()
	{
		StartCoroutine(WaitToReparent(particle.duration));
	}

	private IEnumerator WaitToReparent(float duration)
	{
		yield return new WaitForSeconds(duration);

		particle.transform.SetParent(theParent.transform);
	}

}
