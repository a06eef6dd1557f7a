/*
 * Describes one leaderboard: ranking type and subtype, update and next reset dates, milestone
 * player counts, a localized title and description, ranked entries, milestone rewards and a reward
 * table. Each Entry holds rank, rating, class, main and sub characters, rewards, an invite flag
 * and a language. RewardsInfo maps rank bands to reward lists. The nested Reward, an item type and
 * amount with an optional item id, is reused by entries, bands, the max reward list and
 * NextMilestoneMaxReward.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class LeaderboardDto : DtoBase
	{
		public class RewardsInfo
		{
			public class Entry
			{
				/// <summary>
				/// A band runs from FromRank to ToRank. For example, a band of 1 to 3 gives those
				/// three ranks one shared Rewards list.
				/// </summary>
				public int FromRank { get; set; }
				public int ToRank { get; set; }
				public List<Reward> Rewards { get; set; }
				public bool WorldRankingInvite { get; set; }
			}

			public List<Entry> Entries { get; set; }
			public List<Reward> MaxRewardList { get; set; }
		}

		[Serializable]
		public class Reward
		{
			public eItemTypeId ItemType { get; set; }
			public int Amount { get; set; }

			public string ItemId { get; set; }
		}

		[Serializable]
		public class Entry
		{
			public string PlayerId { get; set; }
			public int Rank { get; set; }
			public int Rating { get; set; }
			public int Class { get; set; }
			public CharacterDto MainCharacter { get; set; }
			public CharacterDto SubCharacter { get; set; }
			public List<Reward> Rewards { get; set; }
			public bool WorldRankingInvite { get; set; }
			public string Language { get; set; }
		}

		[Serializable]
		public class MilestoneReward
		{
			public int ReqValue { get; set; }
			public eItemTypeId ItemType { get; set; }
			public int Amount { get; set; }
		}

		/// <summary>
		/// The constructor leaves every list and RewardsTable null, so a caller must assign them
		/// before adding to them.
		/// </summary>
		public LeaderboardDto()
		{
		}

		/// <summary>
		/// A constant tag that is the same on every instance.
		/// </summary>
		public string JsonType { get { return "Leaderboard"; } }
		
		public eRankingId Type { get; set; }
		public string SubType { get; set; }
		public string UpdateDate { get; set; }
		public string NextResetDate { get; set; }
		public int MilestoneRewardPlayerCount { get; set; }
		public int NextMilestoneMinPlayerCount { get; set; }
		public Reward NextMilestoneMaxReward { get; set; }

		public eLocalizationId Title { get; set; }
		public eLocalizationId Desc { get; set; }

		public List<Entry> Entries { get; set; }
		public List<MilestoneReward> MilestoneRewards { get; set; }
		public RewardsInfo RewardsTable { get; set; }
	}
}
