/*
 * One unlocked reward: its pack id, item type, item id, amount, and a reset time held as ticks.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class ProgressionRewardDto
	{
		public eRewardPackId Id { get; set; }
		public eItemTypeId RewardType { get; set; }
		public String RewardId { get; set; }
		public int RewardAmount { get; set; }
		public long RewardResetTicks { get; set; }
	}
}
