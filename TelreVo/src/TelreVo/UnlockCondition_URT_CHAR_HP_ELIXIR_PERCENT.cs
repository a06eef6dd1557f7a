/*
 * Unlocks the first time a monster of the chosen character is damaged while at or below a health
 * fraction and with at least a set fraction of play time left. Unlock sets the flag with no test
 * of its own, so all gating happens in the damage handler before it calls CheckCondition.
 */
namespace TelreVo {
using TelreVo.Game.Shared;
using System;
using UnityEngine;

public class UnlockCondition_URT_CHAR_HP_ELIXIR_PERCENT : UnlockCondition
{
	private eCharacterId	characterId;
	private float			reqHPPercent;
	private float			reqTimePercent;

	public UnlockCondition_URT_CHAR_HP_ELIXIR_PERCENT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))	characterId = (eCharacterId)Enum.Parse(typeof(eCharacterId), val);
		val = GetValue(1);
		// Percent parameters become fractions: "30" gives 0.3, which is compared with
		// HealthPercent.
		if (!string.IsNullOrEmpty(val)) reqHPPercent = (float.Parse(val) / 100.0f);
		val = GetValue(2);
		if (!string.IsNullOrEmpty(val)) reqTimePercent = (float.Parse(val) / 100.0f);

		Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamaged;
	}

	public override void Clear()
	{
		Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
	}

	private void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
	{
		if (monster != null && monster.characterId == characterId && monster.HealthPercent <= reqHPPercent)
		{
			var timer = Stage.Current.PlayTimer;
			// A Duration of zero is skipped so there is no division by zero. With Duration 120 and
			// TimeLeft 90 the ratio is 0.75.
			if (timer.Duration != 0 && (timer.TimeLeft / timer.Duration) >= reqTimePercent)
			{
				CheckCondition();
			}
		}
	}

	public override void Unlock()
	{
		isUnlocked = true;
	}
}
}
