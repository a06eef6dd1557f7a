/*
 * Pairs two ranking entries, Me and Friend. Each holds a player id, name and Facebook id, current
 * and previous rank and rating, and main and sub characters.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class RankingUpDto
	{
		public class Entry
		{
			public string PlayerId { get; set; }
			public string Name { get; set; }
			public string FacebookId { get; set; }
			public int Rank { get; set; }
			public int PrevRank { get; set; }
			public int Rating { get; set; }
			public int PrevRating { get; set; }

			public CharacterDto MainCharacter { get; set; }
			public CharacterDto SubCharacter { get; set; }
		}

		/// <summary>
		/// Neither entry is created here, so both stay null until set.
		/// </summary>
		public Entry Me { get; set; }
		public Entry Friend { get; set; }
	}
}
