/*
 * Unlocks when no gimmick blocks remain on the board within an allowed number of board-idle
 * moments. findGimmicks runs at creation and after blocks are added, and OnBoardIdle counts
 * attempts while gimmicks remain.
 */
namespace TelreVo
{
using TelreVo.Game.Shared;
using UnityEngine;

public class UnlockCondition_URT_GIMMICK_ALL_CLEAR_COUNTER : UnlockCondition
{
	private int gimmicksCount;
	private int maxAttempts;
	private int currAttempt;

	public UnlockCondition_URT_GIMMICK_ALL_CLEAR_COUNTER() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val)) maxAttempts = int.Parse(val);
		findGimmicks();

		Stage.Current.Logic.BlocksAddedEvent += OnBlocksAdded;
		Stage.Current.Logic.BoardIdleEvent += OnBoardIdle;
	}

	public override void Clear()
	{
		Stage.Current.Logic.BlocksAddedEvent -= OnBlocksAdded;
		Stage.Current.Logic.BoardIdleEvent -= OnBoardIdle;
	}

	private void OnBoardIdle()
	{
		// With maxAttempts 0, which is also the value when the parameter is empty, attempts are
		// never counted. currAttempt then stays 0, and the check 0 <= 0 in Unlock always passes.
		if (maxAttempts == 0 || gimmicksCount <= 0 ) return;
		currAttempt += 1;
	}

	private void OnBlocksAdded()
	{
		// Once the count is zero, the board is no longer rescanned.
		if (gimmicksCount <= 0) return;
		findGimmicks();
		if (gimmicksCount == 0 )
		{
			CheckCondition();	
		}
	}

	private void findGimmicks()
	{
		gimmicksCount = 0;
		for (int i = Stage.Current.Board.Slots.Length - 1; i >= 0; i--)
		{
			if (Stage.Current.Board.Slots[i].block != null && Stage.Current.Board.Slots[i].block.Props != null &&  Stage.Current.Board.Slots[i].block.Props.isGimmick)
			{
				gimmicksCount++;
				// The scan stops at the first gimmick found, so gimmicksCount is only ever 0 or 1.
				break;
			}
		}
	}

	public override void Unlock()
	{
		if (gimmicksCount == 0 && currAttempt <= maxAttempts)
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
