/*
 * Fires the slash sound once at each delay in slashTimings, or once immediately when the array is
 * empty.
 */
using UnityEngine;

public class SkillAudioSlash : SkillAudioBase {
	
	public float[] slashTimings;
	
	// Use this for initialization
	void OnEnable () {
		
		if(slashTimings.Length == 0)
		{
			PlayAudio("SkillPikoSlash");
			return;
		}
		
		for(int i=0; i < slashTimings.Length; i++)
		{
			PlayAudio("SkillPikoSlash",slashTimings[i]);
		}
	}
}
