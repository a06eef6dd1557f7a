/*
 * Summarizes a player: identity, locale and device, join and login times, scores, ranking claim
 * ids and dates, collection totals, chosen heroes and decorations, preferences and flags. The
 * constructor creates the decoration list, the preferences and the event attempt map but leaves
 * Score null. Score must therefore be assigned before getScoreForStage is called. Ranking dates
 * and claim ids are strings, not DateTime values.
 */
using System;
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class PlayerSummaryDto : DtoBase
	{
		public PlayerSummaryDto()
		{
			DecorationSelection = new List<DecorationDto>();
			PlayerPreference = new PlayerPreferenceDto();
			LastEventAttempted = new Dictionary<string, long>();
		}

		public string JsonType { get { return "PlayerSummary"; } }

		public string PlayerId { get; set; }
		public string Name { get; set; }
		public int Xp { get; set; }
		public int Class { get; set; }

		public string Country { get; set; }
		public string Language { get; set; }
		public string Device { get; set; }
		public string FacebookId { get; set; }

		public long JoinDate { get; set; }
		public long LastLoginEpochDate { get; set; }
		/// <summary>
		/// Two login markers, an epoch value and a tick count, both stored as longs.
		/// </summary>
		public long LastLoginTicks { get; set; }
		public string LastUserId { get; set; }

		public PlayerScoreDto Score { get; set; }
		public long StageStartTicks { get; set; }

		public string ClaimBestFriendRewardStatsId { get; set; }
		public string BestFriendRankingEndDate { get; set; }
		public string WorldRankingStartDate { get; set; }
		public string WorldRankingEndDate { get; set; }
		public string ClaimWorldRewardStatsId { get; set; }
		public string PendingWorldRankingStartDate { get; set; }
		public string PendingWorldRankingEndDate { get; set; }
		public string UnclaimedWorldRankingInviteEndDate { get; set; }
		public string ClaimCandyWorldRewardStatsId { get; set; }
		public string ClaimCandyFriendRewardStatsId { get; set; }
		public string CandyRankingEndDate { get; set; }

		public int TotalStarstick { get; set; }
		public int TotalTreasure { get; set; }
		public int TotalAllClear { get; set; }
		public int TotalMessages { get; set; }

		public CharacterDto MainHero { get; set; }
		public CharacterDto SubHero { get; set; }
		public CharacterXpRewardDto CharacterXpReward { get; set; }
		public List<DecorationDto> DecorationSelection { get; set; }

		public PlayerPreferenceDto PlayerPreference { get; set; }

		public bool DoneAppReview { get; set; }

		public bool HasReceivedFacebookReward { get; set; }
	
		/// <summary>
		/// Maps string keys to long values. The constructor starts it empty.
		/// </summary>
		public Dictionary<string, long> LastEventAttempted { get; set; }

		/// <summary>
		/// Finds this player's score for one stage by scanning Score.Stages. It returns -1 when no
		/// entry matches, so a real score of 0 stays distinct from having no record. It throws
		/// NullReferenceException when Score or its Stages list is null.
		/// </summary>
		public int getScoreForStage(eStageId stage)
		{
			// List.Find returns the first match, so if two entries share a stage the earlier one
			// wins.
			PlayerScoreDto.Stats stat = Score.Stages.Find((PlayerScoreDto.Stats s) => s.StageId == stage);
			if (stat == null)
				return -1;
			return stat.Score;
		}
	}
}
