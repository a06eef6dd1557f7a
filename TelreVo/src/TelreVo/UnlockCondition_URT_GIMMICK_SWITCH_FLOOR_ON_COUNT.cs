/*
 * Unlocks when the stage's count of switch floors turned on reaches the required value. Each
 * switch floor change re-checks; the count lives on Stage.Current, so no tally is kept here and
 * progress reads it directly.
 */
namespace TelreVo {
using UnityEngine;

public class UnlockCondition_URT_GIMMICK_SWITCH_FLOOR_ON_COUNT : UnlockCondition
{
	private int reqCount;

	public UnlockCondition_URT_GIMMICK_SWITCH_FLOOR_ON_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))	reqCount = int.Parse(val);

		Stage.Current.Logic.SwitchFloorChangeEvent += OnSwitchFloorChanged;
	}

	public override void Clear()
	{
		Stage.Current.Logic.SwitchFloorChangeEvent -= OnSwitchFloorChanged;
	}

	private void OnSwitchFloorChanged()
	{
		CheckCondition();
	}

	public override void Unlock()
	{
		if (Stage.Current.SwitchFloorOnCount >= reqCount)
		{
			isUnlocked = true;
		}
	}

	public override float GetCurrentProgress()
	{
		return Stage.Current.SwitchFloorOnCount;
	}
}
}
