/*
 * Adds up the poison elixir blocks in the attack groups of jet attacks that damage monsters, once
 * per attack id. It unlocks when the sum reaches reqCount, which defaults to 2.
 */
namespace TelreVo {
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnlockCondition_URT_GIMMICK_POISON_ELIXIR_SNIPE_COUNT : UnlockCondition
{
	private int reqCount = 2;
	private int curCount;


	private List<string> history = new List<string>();
	public UnlockCondition_URT_GIMMICK_POISON_ELIXIR_SNIPE_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val)) reqCount = int.Parse(val);
		Stage.Current.Logic.MonsterDamagedEvent += OnDamaged;
	}

	public override void Clear()
	{
		Stage.Current.Logic.MonsterDamagedEvent -= OnDamaged;
	}

	private void OnDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
	{
		if (meta.Source == DamageSource.JET && meta.AttackGroup != null && meta.AttackGroup.blocks != null )
		{
			if( history.Contains(meta.Id)) return;
			var poisonCount = meta.AttackGroup.CountBlockType(BlockType.BTY_POISON_ELIXIR_BLOCK);
			if ( poisonCount > 0)
			{
				// Only ids that involve poison are recorded. A jet with 2 poison blocks adds 2 at
				// once, and its later damage events are skipped.
				history.Add(meta.Id);
				curCount+=poisonCount;
				CheckCondition();
			}
		}
	}

	public override void Unlock()
	{
		if (curCount >= reqCount)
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
