/*
 * Groups score Stats into weekly, world, per-stage and candy lists, plus one all-time high. Each
 * Stats holds an id, a stage id, a score and a block count.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class PlayerScoreDto
	{
		public class Stats
		{
			public string Id { get; set; }
			public eStageId StageId { get; set; }
			public int Score { get; set; }
			public int BlockCount { get; set; }

			public Stats()
			{
				//Intentionally left blank
			}

			/// <summary>
			/// Sets only Id and StageId, so Score and BlockCount start at 0.
			/// </summary>
			public Stats(string id, eStageId stageId)
			{
				Id = id;
				StageId = stageId;
			}
		}

		/// <summary>
		/// Every list starts empty and AllTimeHigh gets a blank Stats, so a new instance has no
		/// null members.
		/// </summary>
		public PlayerScoreDto()
		{
			Weekly = new List<Stats>();
			World = new List<Stats>();
			Stages = new List<Stats>();
			AllTimeHigh = new Stats();
			Candy = new List<Stats>();
		}

		public List<Stats> Weekly { get; set; }
		public List<Stats> World { get; set; }
		public List<Stats> Stages { get; set; }
		public Stats AllTimeHigh { get; set; }
		public List<Stats> Candy { get; set; }
	}
}
