/*
 * Counts hits on each monster from attackers whose element matches that monster's
 * weakAgainstElement. It unlocks once enough distinct monsters have each taken enough such hits.
 * OnCreate reads both thresholds and subscribes to monster damage, and Clear unsubscribes.
 */
namespace TelreVo {
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnlockCondition_URT_ATTACK_WEAK_ENEMY_COUNT : UnlockCondition
{

	private int				enemyReqCount;
	private int				attackReqCount;
	/// <summary>
	/// These are parallel lists: hitCount[i] is the weak-element hit total for monsters[i], so
	/// entries are always added to both together.
	/// </summary>
	List<StageMonster>		monsters = new List<StageMonster>();
	List<int>				hitCount = new List<int>();

	public UnlockCondition_URT_ATTACK_WEAK_ENEMY_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))		attackReqCount = int.Parse(val);
		val = GetValue(1);
		if (!string.IsNullOrEmpty(val))		enemyReqCount = int.Parse(val);

		Stage.Current.Logic.MonsterDamagedEvent	+= OnDamaged;
	}

	public override void Clear()
	{
		Stage.Current.Logic.MonsterDamagedEvent -= OnDamaged;
	}

	private void OnDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
	{
		if (monster == null || attacker == null) return;
		if (monster.weakAgainstElement == attacker.ElementType)
		{
			if (!monsters.Contains(monster))
			{
				monsters.Add(monster);
				hitCount.Add(1);
			}
			else
			{
				++hitCount[monsters.IndexOf(monster)];
			}

			CheckCondition();
			TriggerPartialConditionMetEvent();
		}
	}

	public override void Unlock()
	{
		// Example: attackReqCount 3, enemyReqCount 2 and hitCount [4, 1, 3] give two monsters at 3
		// or more, so it unlocks.
		if (hitCount.Count((v) => v >= attackReqCount) >= enemyReqCount)
		{
			isUnlocked = true;
		}
	}

	public override float GetCurrentProgress()
	{
		return 0;
	}
}
}
