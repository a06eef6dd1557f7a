/*
 * Counts removed groups that form a full bottom line and unlocks at the required count, firing the
 * partial-condition event for each.
 */
namespace TelreVo {
using UnityEngine;

public class UnlockCondition_URT_JET_BOTTOM_LINE_COUNT : UnlockCondition
{

	private int		reqCount;
	private int		currentCount;

	public UnlockCondition_URT_JET_BOTTOM_LINE_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))		reqCount = int.Parse(val);
		Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
	}

	public override void Clear()
	{
		Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
	}

	private bool OnGroupRemoved(Group group)
	{
		// A full line means exactly HexUtils.Columns blocks, all on row r 0. With 7 columns, six
		// bottom blocks are ignored, and so are seven blocks with one on row 1.
		if (group.blocks.Count != HexUtils.Columns || group.blocks.Exists((b) => b.hc.r != 0))
		{
			return true;
		}
		++currentCount;
		CheckCondition();
		TriggerPartialConditionMetEvent();
		return true;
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
