/*
 * Unlocks when the stage's coin total reaches the first parameter. The handler ignores its
 * argument and re-checks, and both Unlock and GetCurrentProgress read Stage.Current.Coins
 * directly, so no tally is kept here.
 */
namespace TelreVo {
using UnityEngine;

public class UnlockCondition_URT_COIN_COUNT : UnlockCondition
{
	private int reqCoins;

	public UnlockCondition_URT_COIN_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))		reqCoins = int.Parse(val);

		Stage.Current.Logic.CoinsChangedEvent	+= OnCoinsChanged;
	}

	public override void Clear()
	{
		Stage.Current.Logic.CoinsChangedEvent -= OnCoinsChanged;
	}

	private void OnCoinsChanged(int score)
	{
		CheckCondition();
	}

	public override void Unlock()
	{
		if (Stage.Current.Coins >= reqCoins)
		{
			isUnlocked = true;
		}
	}

	public override float GetCurrentProgress()
	{
		return Stage.Current.Coins;
	}
}
}
