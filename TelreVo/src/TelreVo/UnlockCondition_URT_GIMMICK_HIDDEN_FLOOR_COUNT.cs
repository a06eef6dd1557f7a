namespace TelreVo {
using UnityEngine;

/// <summary>
/// Counts hidden floors removed and unlocks at reqCount.
/// </summary>
public class UnlockCondition_URT_GIMMICK_HIDDEN_FLOOR_COUNT : UnlockCondition
{
	private int reqCount;
	private int curCount;

	public UnlockCondition_URT_GIMMICK_HIDDEN_FLOOR_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))	reqCount = int.Parse(val);

		Stage.Current.Logic.HiddenFloorRemovedEvent += OnFloorRemoved;
	}

	public override void Clear()
	{
		Stage.Current.Logic.HiddenFloorRemovedEvent -= OnFloorRemoved;
	}

	private void OnFloorRemoved()
	{
		++curCount;
		CheckCondition();
		TriggerPartialConditionMetEvent();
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
		return curCount;
	}
}
}
