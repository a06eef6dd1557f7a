/*
 * Counts blocks of one configured BlockType from two sources. Removed groups add one per matching
 * block, and monster damage with no attacker and a matching meta BlockType adds one per event.
 * UnlockProps_URT_JET_BLOCK_ID_COUNT carries the same pair as typed properties.
 */
namespace TelreVo {
using TelreVo.Game.Shared;
using System;
using UnityEngine;

public class UnlockProps_URT_JET_BLOCK_ID_COUNT : UnlockProperties
{
	public BlockType blockType { get; set; }
	public int reqCount { get; set; }
}

public class UnlockCondition_URT_JET_BLOCK_ID_COUNT : UnlockCondition
{

	private BlockType blockType;
	private int reqCount;
	private int currentCount;

	public UnlockCondition_URT_JET_BLOCK_ID_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))	blockType = (BlockType)Enum.Parse(typeof(BlockType), val);
		val = GetValue(1);
		if (!string.IsNullOrEmpty(val))	reqCount = int.Parse(val);

		Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
		Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamaged;
	}

	public override void Clear()
	{
		Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
		Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
	}

	private bool OnGroupRemoved(Group group)
	{

		for (int i = 0, l = group.blocks.Count; i < l; ++i)
		{
			// Poison elixir blocks are skipped, so they never count, even when blockType is set to
			// that type.
			if (group.blocks[i].type == BlockType.BTY_POISON_ELIXIR_BLOCK) continue;
			if (group.blocks[i].type == this.blockType)
			{
				++currentCount;
			}
		}
		CheckCondition();
		return true;
	}

	private void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
	{
		// Damage that has an attacker is skipped. meta is checked for null before its BlockType is
		// read.
		if (attacker != null || meta == null || meta.BlockType != this.blockType) return;
		++currentCount;
		CheckCondition();
	}

	public override void Unlock()
	{
		if (currentCount >= reqCount)
		{
			isUnlocked = true;
		}
	}

	public override float GetCurrentProgress()
	{
		return currentCount;
	}
}
}
