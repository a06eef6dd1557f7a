/*
 * An unlock condition that counts collected monsters of one character within one stage. Its
 * arguments are a character id, a stage id and a required count, which defaults to 1. OnCreate
 * subscribes to MonsterCollectedEvent and Clear unsubscribes, so each call of one must be paired
 * with the other.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	// arg1: Char_Id
	// arg2: Stage_Id
	// arg3: ReqCount
	public class UnlockCondition_URT_STAGE_KILL_CHAR_COUNT : UnlockCondition
	{
		private int characterCount;
		private int characterReqCount = 1;

		private eCharacterId characterId;
		private eStageId stageId;

		public UnlockCondition_URT_STAGE_KILL_CHAR_COUNT ()
		{
		}

		public override void OnCreate ()
		{
			string value = GetValue (0);
			if (string.IsNullOrEmpty (value) == false)
				characterId = (eCharacterId)System.Enum.Parse (typeof(eCharacterId), value);

			value = GetValue (1);
			if (string.IsNullOrEmpty (value) == false)
				stageId = (eStageId)System.Enum.Parse (typeof(eStageId), value);

			value = GetValue (2);
			// If the third argument is empty, the required count stays at 1.
			if (string.IsNullOrEmpty (value) == false)
				characterReqCount = int.Parse (value);

			Stage.Current.Logic.MonsterCollectedEvent += OnKilled;
		}

		public override void Clear ()
		{
			Stage.Current.Logic.MonsterCollectedEvent -= OnKilled;
		}

		private void OnKilled (StageMonster monster, bool elementalAttack)
		{
			// A characterId of 0, which is the value when no character argument was given, counts
			// every character. A monster counts only while the current stage matches stageId.
			if (monster.characterId == characterId || characterId == 0) 
			{
				if (Stage.Current.Resource.Id == stageId)
					characterCount++;
			}

			// Runs on every collected monster, including those that do not count; Unlock then
			// compares the count with the requirement.
			CheckCondition ();
		}

		public override void Unlock ()
		{
			if (characterCount >= characterReqCount)
				isUnlocked = true;
		}
	}
}
