/*
 * On enable, fires two sounds at once, then a group of three sounds at each delay in
 * stalagmiteTimings; an empty array gives only the first two.
 */
using UnityEngine;

public class SkillAudioRedPanda : SkillAudioBase {
	
	public float[] stalagmiteTimings;
	
	// Use this for initialization
	void OnEnable () {
		PlayAudio("IceWind");
		PlayAudio("CactusDigDisappear");

		for(int i=0; i < stalagmiteTimings.Length; i++)
		{
			PlayAudio("BlockCrack",stalagmiteTimings[i]);
			PlayAudio("CactusShoot00",stalagmiteTimings[i]);
			PlayAudio("RankResultOvertake1",stalagmiteTimings[i]);
		}
	}
}
