/*
 * An unlock condition that counts kills made by heroes in the Sub role, and is met once the count
 * reaches the required value (1 by default). OnCreate subscribes to MonsterKilledEvent and Clear
 * unsubscribes.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	// arg1: ReqCount
	public class UnlockCondition_URT_SUB_KILL_ENEMY_COUNT : UnlockCondition
	{
		private int characterCount;
		private int characterReqCount = 1;

		public UnlockCondition_URT_SUB_KILL_ENEMY_COUNT ()
		{
		}

		public override void OnCreate ()
		{
			string value = GetValue (0);
			if (string.IsNullOrEmpty (value) == false)
				characterReqCount = int.Parse (value);

			Stage.Current.Logic.MonsterKilledEvent += this.OnKilled;
		}

		public override void Clear ()
		{
			Stage.Current.Logic.MonsterKilledEvent -= OnKilled;
		}

		private void OnKilled (StageMonster monster, StageCharacter attacker , bool elementalAttack, DamageMetadata meta)
		{
			// Kills by a non-hero attacker, or by a hero in any role other than Sub, do not add to
			// the count, but they still trigger a check.
			StageHero hero = attacker as StageHero;
			if (hero != null && hero.characterRole == CharacterRole.Sub) 
			{
				characterCount++;
			}
			CheckCondition ();
		}

		public override void Unlock ()
		{
			if (characterCount >= characterReqCount)
				isUnlocked = true;
		}

		public override float GetCurrentProgress ()
		{
			return characterCount;
		}
	}
}
