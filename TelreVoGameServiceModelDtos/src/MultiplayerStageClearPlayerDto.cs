/*
 * One player's outcome in a multiplayer stage. Each raw count from ResultData sits beside a
 * matching score field, along with a total score, a ranking order and type, a ranking, and a
 * reward item with amount and id. Counts and scores are separate properties, so setting one never
 * changes the other.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class MultiplayerStageClearPlayerDto
	{
		public string PlayerId { get; set; }
		public int PlayerIndex { get; set; }
		public int BlockClearCountScore { get; set; }
		public int DeadPenaltyScore { get; set; }
		public int DamageDoneScore { get; set; }
		public int EnemyTapCountScore { get; set; }
		public int FlagGetCountScore { get; set; }
		public int TotalScore { get; set; }
		public int RankingOrder { get; set; }
		public int RankingType { get; set; }
		public int BlockClearCount { get; set; }
		public int DeadPenalty { get; set; }
		public int DamageDone { get; set; }
		public int EnemyTapCount { get; set; }
		public int FlagGetCount { get; set; }

		public eItemTypeId Reward { get; set; }
		public int RewardAmount { get; set; }
		public string RewardId { get; set; }

		public int Ranking{ get; set; }
	}
}
