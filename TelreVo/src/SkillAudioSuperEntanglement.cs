/*
 * On enable, fires two sounds at once and two after half a second, and from half a second on a
 * light loop that repeats every two seconds.
 */
using UnityEngine;

public class SkillAudioSuperEntanglement : SkillAudioBase {
	
		// Use this for initialization
	void OnEnable () {
			PlayAudio("ChampagnePop01");
			PlayAudio("LockBlockSpawn0");
			PlayAudio("EnemyRapidTap",0.5f);
			PlayAudio("EnemySnipe01",0.5f);
			PlayAudio("CriticalAttackLightLoop",0.5f,2);
		}

	}
