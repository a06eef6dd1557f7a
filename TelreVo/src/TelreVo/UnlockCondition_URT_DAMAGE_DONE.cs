/*
 * Sums the damage from every monster damage event, with no filter on monster or attacker, and
 * unlocks once the total reaches the float read from the first parameter. Progress is that running
 * total.
 */
namespace TelreVo {
using UnityEngine;

public class UnlockCondition_URT_DAMAGE_DONE : UnlockCondition
{
	private float reqDamage;
	private float accDamage;

	public UnlockCondition_URT_DAMAGE_DONE() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))		reqDamage = float.Parse(val);

		Stage.Current.Logic.MonsterDamagedEvent	+= OnMonsterDamaged;
	}

	public override void Clear()
	{
		Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
	}

	private void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
	{
		accDamage += damage;
		CheckCondition();
	}

	public override void Unlock()
	{
		if (accDamage >= reqDamage)
		{
			isUnlocked = true;
		}
	}

	public override float GetCurrentProgress()
	{
		return accDamage;
	}
}
}
