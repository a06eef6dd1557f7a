/*
 * Takes the combo length reported when an unbroken snipe period ends, and unlocks when one such
 * combo reaches the required count.
 */
namespace TelreVo {
using UnityEngine;

public class UnlockCondition_URT_COMBO_COUNT : UnlockCondition
{

	private int		reqCount;
	private int		currentCount;

	public UnlockCondition_URT_COMBO_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))		reqCount = int.Parse(val);

		Stage.Current.Logic.UnbrokenSnipePeriodEndEvent	+= OnSnipeComboEnded;
	}

	public override void Clear()
	{
		Stage.Current.Logic.UnbrokenSnipePeriodEndEvent -= OnSnipeComboEnded;
	}

	private void OnSnipeComboEnded(int combo)
	{
		// The value is overwritten, not summed: combos of 3 then 5 leave currentCount at 5, so a
		// single period must meet the requirement on its own.
		currentCount = combo;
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
