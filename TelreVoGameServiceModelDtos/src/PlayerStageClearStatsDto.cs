/*
 * Before-and-after values from a stage clear: new high score, level and xp ranges, max xp, medal
 * reward and gold elixir change.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class PlayerStageClearStatsDto
	{
		public int NewHighScore { get; set; }
		public int FromLevel { get; set; }
		public int ToLevel { get; set; }
		public int FromXp { get; set; }
		public int ToXp { get; set; }
		public int MaxXp { get; set; }
		public int MedalReward { get; set; }
		public int FromGoldElixir { get; set; }
		public int ToGoldElixir { get; set; }
	}
}
