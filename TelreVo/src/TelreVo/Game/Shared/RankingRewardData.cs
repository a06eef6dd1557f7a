/*
 * Ranking rewards grouped by player count: each RankingPlayerRange covers an inclusive Min..Max
 * count and holds per-rank ranges and milestone rewards, and RankingRewardData picks the group for
 * a count, steps to the following group, and finds the rank range inside a group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ProtoBuf;


using TelreVo.Game.Shared;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class RankReward
	{
		[ProtoMember(1)] public eItemTypeId ItemType { get; set; }
		[ProtoMember(2)] public Int32 Amount { get; set; }
		[ProtoMember(3)] public string ItemId { get; set; }
		
	}

	[ProtoContract]
	public class RankingMilestoneReward
	{
		[ProtoMember(1)] public int ReqValue { get; set; }
		[ProtoMember(2)] public eItemTypeId ItemType { get; set; }
		[ProtoMember(3)] public int Amount { get; set; }		
	}

	[ProtoContract]
	public class RankingPlayerRange
	{
		[ProtoMember(1)] public Int32 Min { get; set; }
		[ProtoMember(2)] public Int32 Max { get; set; }
		private readonly List<RankRange> ranks = new List<RankRange>();
		[ProtoMember(3)] public List<RankRange> Ranks { get { return ranks; } }
		private readonly List<RankingMilestoneReward> milestoneRewards = new List<RankingMilestoneReward>();
		[ProtoMember(4)] public List<RankingMilestoneReward> MilestoneRewards { get { return milestoneRewards; } }
	}

	[ProtoContract]
	public class RankingRewardData
	{	
		[ProtoMember(1)] public List<RankingPlayerRange> rewards;

		public RankingPlayerRange GetGroup(int playerCount)
		{
			// Returns the first group whose inclusive bounds contain playerCount, or null; with
			// groups 1..10 and 11..20, a count of 11 picks the second.
			return rewards.Find(r => r.Min <= playerCount && playerCount <= r.Max);
		}

		public RankingPlayerRange GetNextGroup(RankingPlayerRange currGroup)
		{
			// Matching is by reference, so only an instance from this list is found; the last
			// group returns itself.
			int idx = rewards.FindIndex(r => r == currGroup);
			if ( idx < 0 )
				return null;
			else
				return rewards[System.Math.Min(idx + 1 , rewards.Count - 1)];			
		}

		public RankRange GetRankRange(RankingPlayerRange group, int rank)
		{
			return group.Ranks.Find(r => r.Min <= rank && rank <= r.Max);
		}
	}
}
