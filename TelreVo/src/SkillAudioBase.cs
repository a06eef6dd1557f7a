/*
 * Fires named audio events from coroutines. Each PlayAudio call waits delay seconds of frame time
 * and fires once. With a positive loopLength it fires again every loopLength seconds for as long
 * as the coroutine runs. Subclasses queue their sounds in OnEnable.
 */
using UnityEngine;
using System.Collections;

public class SkillAudioBase : MonoBehaviour {
	
	protected void PlayAudio(string clipName, float delay = 0, float loopLength = 0)
	{
		StartCoroutine(PlayAudioCR(clipName, delay, loopLength));
	}
	
	private IEnumerator PlayAudioCR(string clipName, float delay, float loopLength)
	{
		while(delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}
		
		AudioUtils.FireCustomEvent(clipName);
		
		while(loopLength > 0)
		{
			float t = loopLength;
			while(t > 0)
			{
				t -= Time.deltaTime;
				yield return null;
			}
			
			AudioUtils.FireCustomEvent(clipName);
		}
	}
}
