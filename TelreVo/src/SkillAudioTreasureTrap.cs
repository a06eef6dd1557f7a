/*
 * On enable, fires a spawn sound, then eatCount vacuum sounds at startDelay, startDelay +
 * interval, and so on; with 3, 1 and 0.5 they fall at 1, 1.5 and 2 seconds.
 */
using UnityEngine;

public class SkillAudioTreasureTrap : SkillAudioBase {
	
	public int eatCount;
	public float startDelay;
	public float interval;
	
	// Use this for initialization
	void OnEnable () {
		PlayAudio("EnemySpawn01");
		for(int i=0; i < eatCount; i++)
		{
			PlayAudio("CleanerBombVacuum",startDelay + i * interval);
		}
	}
	
}
