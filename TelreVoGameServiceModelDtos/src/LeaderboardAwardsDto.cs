/*
 * Records a batch of leaderboard awards: creation and send dates, a success flag, and one Entry
 * per player with rank, reward type, amount, pack id and count, a sent flag and an optional
 * Message.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class LeaderboardAwardsDto : DtoBase
	{
		[Serializable]
		public class Message
		{
			public string Sender { get; set; }
			public string Subject { get; set; }
			public string Body { get; set; }
		}

		[Serializable]
		public class Entry
		{
			public string PlayerId { get; set; }
			public int Rank { get; set; }
			public string RewardType { get; set; }
			public int RewardAmount { get; set; }
			public string RewardPackId { get; set; }
			public int RewardPackCount { get; set; }
			public bool WasSent { get; set; }
			public Message Message { get; set; }
		}
		
		public string CreateDate { get; set; }
		public string SendDate { get; set; }
		public bool Success { get; set; }

		/// <summary>
		/// No constructor creates this list, so it is null until assigned.
		/// </summary>
		public List<Entry> Entries { get; set; }
	}
}
