/*
 * On enable, fires three sounds at once and one after half a second, and from half a second on a
 * light loop that repeats every two seconds.
 */
using UnityEngine;

public class SkillAudioEntanglement : SkillAudioBase {

	// Use this for initialization
	void OnEnable () {
		PlayAudio("TutorialTextZoom");
		PlayAudio("ChampagnePop01");
		PlayAudio("SkillPikoSlash");
		PlayAudio("SuperBlockAttackHit", 0.5f);
		PlayAudio("CriticalAttackLightLoop",0.5f,2);
	}

}
