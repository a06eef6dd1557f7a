/*
 * On each stage time change, scans the monsters of the chosen character and counts arrivals on the
 * lowest row among the board's active slots. lastSuccessHc keeps a monster that stays on one cell
 * from being counted again on every tick. Progress is the running count.
 */
namespace TelreVo {
using TelreVo.Game.Shared;
using UnityEngine;

public class UnlockProps_URT_CHAR_MOVE_BOTTOM_COUNT : UnlockProperties
{
	public eCharacterId charId { get; set; }
	public int count { get; set; }
}

/// <summary>
/// Counts the chosen character's monsters' arrivals on the board's lowest row, checked on every
/// stage time change, and unlocks once they reach the required count.
/// </summary>
public class UnlockCondition_URT_CHAR_MOVE_BOTTOM_COUNT : UnlockCondition
{

	private int				reqCount;
	private int				currentCount;
	private eCharacterId 	character;

	/// <summary>
	/// Holds the cell of the last counted arrival, or HexCoord.Null once a tracked monster has been
	/// seen somewhere else.
	/// </summary>
	HexCoord				lastSuccessHc;

	public UnlockCondition_URT_CHAR_MOVE_BOTTOM_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val))		character = (eCharacterId)System.Enum.Parse(typeof(eCharacterId), val);
		val = GetValue(1);
		if (!string.IsNullOrEmpty(val))		reqCount = int.Parse(val);

		Stage.Current.Logic.StageTimeChangedEvent += PerformCheck;

		lastSuccessHc = HexCoord.Null;
		currentCount = 0;
	}

	public override void Clear()
	{
		Stage.Current.Logic.StageTimeChangedEvent -= PerformCheck;
	}

	private int GetLowestRow(Board board)
	{
		// Starts at int.MaxValue so that any slot lowers it. With no active slots it stays
		// int.MaxValue, and no monster can match.
		var r = int.MaxValue;

		for (int i = 0; i < board.activeSlots.Count; ++i)
		{
			var slot = board.activeSlots[i];
			if (slot.hc.r < r)
				r = slot.hc.r;
		}

		return r;
	}


	private void PerformCheck(float time)
	{
		if (isUnlocked) return;
		var stage = Stage.Current;
		var lowestR = GetLowestRow(stage.Board);
		for (int i = 0, len = stage.Monsters.Count; i < len; ++i)
		{
			StageMonster monster = stage.Monsters[i];
			if (monster.characterId != character) continue;
			var hc = HexUtils.WorldToHex(monster.Position);
			// A monster resting on a bottom cell matches lastSuccessHc on later ticks and is not
			// counted again. A different bottom cell counts anew.
			if (hc.r == lowestR && hc != lastSuccessHc)
			{
				lastSuccessHc = hc;
				++currentCount;
				TriggerPartialConditionMetEvent();
			}
			else if (lastSuccessHc != HexCoord.Null && hc != lastSuccessHc)
			{
				lastSuccessHc = HexCoord.Null;
			}
		}

		CheckCondition();
	}

	public override void Unlock()
	{
		if (currentCount >= reqCount)
		{
			isUnlocked = true;

			BoardVfx.Instance.cameraShake.Shake(50, 1.0f);
		}
	}

	public override float GetCurrentProgress()
	{
		return currentCount;
	}
}
}
