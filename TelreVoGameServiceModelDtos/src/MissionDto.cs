/*
 * Tracks one mission as a float current value against a float required value. It also holds start
 * ticks, a claimed flag, a daily index, a shuffled index array, an unlock requirement type with
 * its values, and the daily stage clear and attempt counts.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class MissionDto
	{
		public eMissionId Id { get; set; }
		public float currentValue { get; set; }
		public float requiredValue { get; set; }
		public long startTicks { get; set; }
		public bool claimed { get; set; }
		public int dailyIndex { get; set; }
		public int[] shuffledIndices { get; set; }
		public eUnlockRequireType unlockReqType { get; set; }
		public string[] unlockValues { get; set; }
		public int dailyStageClearCount { get; set; }
		public int dailyStageAttemptCount { get; set; }
	}
}
