/*
 * Fires four skill sound events together, immediately, each time the object is enabled.
 */
using UnityEngine;

public class SkillAudioDevil : SkillAudioBase {

	// Use this for initialization
	void OnEnable () {
		PlayAudio("BlockTapDark");
		PlayAudio("CriticalAttackFire");
		PlayAudio("MPSkillComboLevelUp");
		PlayAudio("SkillPikoSlash");
	}

}
