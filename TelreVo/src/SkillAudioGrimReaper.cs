/*
 * On enable, fires three sounds at once, two after half a second and two after two seconds.
 */
using UnityEngine;

public class SkillAudioGrimReaper : SkillAudioBase {

	// Use this for initialization
	void OnEnable () {
		PlayAudio("EnemyAngerGaugeFill");
		PlayAudio("LockBlockShake");
		PlayAudio("BlockTapDark");
		PlayAudio("SecretFloorClear00", 0.5f);
		PlayAudio("LockBlockShake", 0.5f);
		PlayAudio("SkillPikoSlash", 2f);
		PlayAudio("BlockTapDark",2f);
	}

}
