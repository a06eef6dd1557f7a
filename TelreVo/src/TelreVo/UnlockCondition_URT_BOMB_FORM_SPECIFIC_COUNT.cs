/*
 * Counts spawns of a single bomb block id, read from the first parameter as a BlockId name, and
 * unlocks when that count reaches the second parameter. UnlockProps_URT_BOMB_FORM_SPECIFIC_COUNT
 * holds the same two values as typed properties.
 */
namespace TelreVo {
using TelreVo.Game.Shared;
using System;
using UnityEngine;

public class UnlockProps_URT_BOMB_FORM_SPECIFIC_COUNT : UnlockProperties
{
	public BlockId bombId { get; set; }
	public int bombCount { get; set; }
}

public class UnlockCondition_URT_BOMB_FORM_SPECIFIC_COUNT : UnlockCondition
{

	private int reqCount;
	private int currentCount;
	private BlockId bombId;

	public UnlockCondition_URT_BOMB_FORM_SPECIFIC_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		// Enum.Parse throws on a name that is not in BlockId. An empty value leaves bombId at the
		// enum's default.
		if (!string.IsNullOrEmpty(val)) bombId = (BlockId)Enum.Parse(typeof(BlockId), val);
		val = GetValue(1);
		if (!string.IsNullOrEmpty(val)) reqCount = int.Parse(val);

		Stage.Current.Logic.BombSpawnedEvent += OnBombSpawned;
	}

	public override void Clear()
	{
		Stage.Current.Logic.BombSpawnedEvent -= OnBombSpawned;
	}

	private void OnBombSpawned(Slot slot)
	{
		// A spawn whose slot holds no block, or a block with another id, is not counted.
		if (slot == null || slot.block == null) return;
		if (bombId != slot.block.Id) return;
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
