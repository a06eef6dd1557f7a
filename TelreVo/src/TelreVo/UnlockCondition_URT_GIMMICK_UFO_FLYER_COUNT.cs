/*
 * Counts removed UFOs, without looking at the UFO passed in, and unlocks at the required count.
 * Each removal calls CheckCondition and then fires the partial-condition event.
 */
namespace TelreVo {
using UnityEngine;

public class UnlockCondition_URT_GIMMICK_UFO_FLYER_COUNT : UnlockCondition
{
	private int reqUFOCount;
	private int curUFOCount;

	public UnlockCondition_URT_GIMMICK_UFO_FLYER_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))	reqUFOCount = int.Parse(val);

		Stage.Current.Logic.UFORemovedEvent	+= OnUFORemoved;
	}

	public override void Clear()
	{
		Stage.Current.Logic.UFORemovedEvent -= OnUFORemoved;
	}

	private void OnUFORemoved(StageUFO ufo)
	{
		++curUFOCount;
		CheckCondition();
		TriggerPartialConditionMetEvent();
	}

	public override void Unlock()
	{
		if (curUFOCount >= reqUFOCount)
		{
			isUnlocked = true;
		}
	}
}
}
