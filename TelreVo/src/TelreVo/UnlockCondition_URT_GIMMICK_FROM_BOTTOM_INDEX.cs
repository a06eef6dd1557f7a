/*
 * Picks the gimmick at a 1-based position counted up from the lowest row. It unlocks only if the
 * first group removal that contains any gimmick holds exactly that one. A different first gimmick,
 * or a removal with several gimmicks, sets fail for good.
 */
namespace TelreVo {
using TelreVo.Extensions;
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnlockCondition_URT_GIMMICK_FROM_BOTTOM_INDEX : UnlockCondition
{
	private int reqIndex;
	private Block targetBlock;

	private bool ok;
	private bool fail;

	public UnlockCondition_URT_GIMMICK_FROM_BOTTOM_INDEX() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))	reqIndex = int.Parse(val);
		var gimmicks = new List<Block>();
		for (int i = Stage.Current.Board.Slots.Length - 1; i >= 0; i--)
		{
			if (Stage.Current.Board.Slots[i].block != null && Stage.Current.Board.Slots[i].block.Props != null &&  Stage.Current.Board.Slots[i].block.Props.isGimmick)
				gimmicks.Add(Stage.Current.Board.Slots[i].block);
		}
		
		// If there are fewer gimmicks than reqIndex, the condition fails at once and
		// GroupRemovedEvent is never subscribed.
		if (gimmicks.Count < reqIndex)
		{
			fail = true;
			return;
		}
		Stage.Current.Logic.GroupRemovedEvent	+= OnGroupRemoved;
		// Sorts ascending by row r, so index 1 is a gimmick on the smallest r. Ties have no fixed
		// order, because List.Sort is unstable.
		gimmicks.Sort((Block a, Block b) => a.Slot.hc.r.CompareTo(b.Slot.hc.r));

		// With reqIndex 0, as from an empty parameter, index -1 throws
		// ArgumentOutOfRangeException.
		targetBlock = gimmicks[reqIndex-1];
	}

	public override void Clear()
	{
		Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
	}

	private bool OnGroupRemoved(Group group)
	{
		// Once ok or fail is set, later removals are ignored. The handler returns true on every
		// path.
		if (fail || ok) return true;

		var gimmicks = group.blocks.FindAll((BlockInfo b) => b.block != null && b.block.Props != null &&  b.block.Props.isGimmick);
		if (gimmicks.Count == 0)
		{
			return true;
		}

		if (gimmicks.Count > 1)
		{
			fail = true;
			return true;
		}


		if (gimmicks[0].block == targetBlock)
		{
			ok = true;
		}
		else
		{
			fail = true;
		}

		CheckCondition();
		return true;
	}

	public override void Unlock()
	{
		if (ok && !fail)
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
