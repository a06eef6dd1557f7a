/*
 * On enable, fires one sound at once and two more after half a second.
 */
using UnityEngine;

public class SkillAudioHauntedHouse : SkillAudioBase {

	// Use this for initialization
	void OnEnable () {
		PlayAudio("TutorialTextZoom");
		PlayAudio("BlockTapDark", 0.5f);
		PlayAudio("MPSkillComboLevelUp", 0.5f);

	}

}
