/*
 * Counts fever time starts and unlocks once they reach the required count. Each start calls
 * CheckCondition and then fires the partial-condition event, so listeners see progress before the
 * threshold is met.
 */
namespace TelreVo {
using UnityEngine;

public class UnlockCondition_URT_FEVER_TIME_COUNT : UnlockCondition
{
	private int		reqCount;
	private int		currentCount;

	public UnlockCondition_URT_FEVER_TIME_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))		reqCount = int.Parse(val);

		Stage.Current.Logic.FeverTimeStartedEvent	+= OnFeverTimeStarted;
	}

	public override void Clear()
	{
		Stage.Current.Logic.FeverTimeStartedEvent -= OnFeverTimeStarted;
	}

	private void OnFeverTimeStarted()
	{
		++currentCount;
		CheckCondition();
		TriggerPartialConditionMetEvent();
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
