/*
 * Counts every bomb spawn on the stage, of any kind, and unlocks once the count reaches the first
 * parameter. GetCurrentProgress reports the raw count.
 */
namespace TelreVo {
using UnityEngine;

public class UnlockCondition_URT_BOMB_FORM_COUNT : UnlockCondition
{

	private int		reqCount;
	private int		currentCount;

	public UnlockCondition_URT_BOMB_FORM_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))		reqCount = int.Parse(val);

		Stage.Current.Logic.BombSpawnedEvent	+= OnBombSpawned;
	}

	public override void Clear()
	{
		Stage.Current.Logic.BombSpawnedEvent -= OnBombSpawned;
	}

	private void OnBombSpawned(Slot slot)
	{
		// The slot is not inspected, so each spawn event adds exactly one.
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
