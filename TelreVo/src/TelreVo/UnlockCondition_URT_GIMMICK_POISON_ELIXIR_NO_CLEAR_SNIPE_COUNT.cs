/*
 * Counts jet attacks that damage monsters and have no poison elixir block in their attack group,
 * and unlocks once reqCount (default 2) is reached. Poison in a jet group, or any removal of a
 * poison elixir block, while the count is still short sets fail permanently.
 */
namespace TelreVo {
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnlockCondition_URT_GIMMICK_POISON_ELIXIR_NO_CLEAR_SNIPE_COUNT : UnlockCondition
{
	private int reqCount = 2;
	private int curCount;

	private bool fail;

	/// <summary>
	/// Holds the attack ids already handled, so repeated damage events with the same id count once.
	/// </summary>
	private List<string> history = new List<string>();
	public UnlockCondition_URT_GIMMICK_POISON_ELIXIR_NO_CLEAR_SNIPE_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val)) reqCount = int.Parse(val);
		Stage.Current.Logic.MonsterDamagedEvent += OnDamaged;
		Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
	}

	public override void Clear()
	{
		Stage.Current.Logic.MonsterDamagedEvent -= OnDamaged;
		Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
	}

	private void OnDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
	{
		if (meta.Source == DamageSource.JET && meta.AttackGroup != null && meta.AttackGroup.blocks != null )
		{
			if (fail) return;
			if( history.Contains(meta.Id)) return;
			history.Add(meta.Id);

			var poisonCount = meta.AttackGroup.CountBlockType(BlockType.BTY_POISON_ELIXIR_BLOCK);
			if ( poisonCount > 0)
			{
				// Reaching the count first makes later poison harmless: with reqCount 2, two clean
				// jets followed by a poison jet still unlock.
				if ( curCount < reqCount) fail = true;
			}
			else
			{
				++curCount;
				CheckCondition();
				TriggerPartialConditionMetEvent();
			}
		}
	}

	private void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
	{
		if( block.Type == BlockType.BTY_POISON_ELIXIR_BLOCK)
		{
			if ( curCount < reqCount) fail = true;
		}
	}

	public override void Unlock()
	{
		if (!fail && curCount >= reqCount)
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
