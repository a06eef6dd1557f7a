/*
 * Reads two integers from the condition's values: the present boxes needed in one group and the
 * number of such groups. Each removed group reported by the stage logic that meets the first
 * number raises a counter. The base class is then asked to check the condition, and Unlock
 * compares the counter with the second number.
 */
namespace TelreVo {
using TelreVo.Game.Shared;
using UnityEngine;

public class UnlockProps_URT_GIMMICK_PRESENT_BOX_SAME_TIME_COUNT : UnlockProperties
{
	[EditorIntAttribute("Present Box Count", 0)]
	public int PresentBoxCount { get; set; }
	[EditorIntAttribute("Open Count", 0)]
	public int OpenCount { get; set; }
}

/// <summary>
/// Counts removed groups that hold at least numBlockReqCount present boxes, unlocking after
/// numTimesReqCount such groups.
/// </summary>
public class UnlockCondition_URT_GIMMICK_PRESENT_BOX_SAME_TIME_COUNT : UnlockCondition
{
	/// <summary>
	/// Overridden by GetValue(0); an empty value keeps 2.
	/// </summary>
	private int numBlockReqCount = 2;
	/// <summary>
	/// Overridden by GetValue(1); an empty value keeps 1.
	/// </summary>
	private int numTimesReqCount = 1;
	private int curCount;

	public UnlockCondition_URT_GIMMICK_PRESENT_BOX_SAME_TIME_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val)) numBlockReqCount = int.Parse(val);
		val = GetValue(1);
		if (!string.IsNullOrEmpty(val)) numTimesReqCount = int.Parse(val);

		// Clear removes this handler from the stage logic.
		Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
	}

	public override void Clear()
	{
		Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
	}
	private bool OnGroupRemoved(Group group)
	{
		// With the defaults, a group holding 3 present boxes passes 3 >= 2 and sets curCount to 1,
		// which meets the required 1.
		var presentCount = group.CountBlockType(BlockType.BTY_PRESENT_BLOCK);
		// Each qualifying group counts once, however many present boxes exceed the minimum.
		if(presentCount >= numBlockReqCount)
		{
			++curCount;
			CheckCondition();
			TriggerPartialConditionMetEvent();
		}
		return true;
	}

	public override void Unlock()
	{
		if (curCount >= numTimesReqCount)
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
