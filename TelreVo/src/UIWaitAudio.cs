/*
 * Exposes one method that fires the "Connecting" custom audio event.
 */
using UnityEngine;

public class UIWaitAudio : MonoBehaviour 
{
	public void PlayLoadingAudio()
	{
		AudioUtils.FireCustomEvent("Connecting");
	}
}
