/*
 * Reports a finished multiplayer stage: the stage id and one ResultData per player. Each
 * ResultData holds the player's index and raw counts for block clears, death penalty, damage done,
 * enemy taps and flags taken.
 */
using System;
using TelreVo.Game.ServiceModel.Dtos;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class MultiplayerStageClear
	{
		[Serializable]
		public class ResultData
		{
			public string PlayerID { get; set; }
			public int PlayerIndex { get; set; }
			public int BlockClearCount { get; set; }
			public int DeadPenalty { get; set; }
			public int DamageDone { get; set; }
			public int EnemyTapCount { get; set; }
			public int FlagGetCount { get; set; }
		}

		public eStageId StageId { get; set; }

		/// <summary>
		/// No constructor creates this list, so it is null until set.
		/// </summary>
		public List<ResultData> resultData { get; set; }
	}
}
