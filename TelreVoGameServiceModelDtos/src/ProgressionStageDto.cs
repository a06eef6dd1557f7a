/*
 * Progress on one stage: score, treasure chest flag, all-clear count, star stick count, attempts,
 * and flags for all monsters defeated and coin reward collected.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class ProgressionStageDto
	{
		public int Score { get; set; }
		public bool TreasureChest { get; set; }
		public int AllClearCount { get; set; }
		public eStageId Id { get; set; }
		public int StarStickCount { get; set; }
		public int Attempts { get; set; }
		public bool AllMonsterDefeated { get; set; }
		public bool CollectedCoinReward { get; set; }
	}
}
