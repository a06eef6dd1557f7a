/*
 * Ranking timing settings with these defaults: score stats kept 30 days, 7-day weeks offset by
 * minus 9 hours, 2-day world periods offset by 2 days 23 hours, and a 2-minute reset delay.
 */
using System;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class RankingConfigDto
	{
		public RankingConfigDto()
		{
			MaxDaysToKeepScoreStats = 30;
			WeekStartOffset = TimeSpan.FromHours(-9);
			WeekTimeSpan = TimeSpan.FromDays(7);

			WorldStartOffset = TimeSpan.FromDays(2).Add(TimeSpan.FromHours(23));
			WorldTimeSpan = TimeSpan.FromDays(2);

			ResetDelayTimeSpan = TimeSpan.FromMinutes (2);
		}
		
		public int MaxDaysToKeepScoreStats { get; set; }
		public TimeSpan WeekStartOffset { get; set; }
		public TimeSpan WeekTimeSpan { get; set; }
		public TimeSpan WorldStartOffset { get; set; }
		public TimeSpan WorldTimeSpan { get; set; }
		public TimeSpan ResetDelayTimeSpan { get; set; }
		/// <summary>
		/// One seventh of WeekTimeSpan, so the default 7-day week gives 1 day.
		/// </summary>
		public TimeSpan DayTimeSpan { get { return TimeSpan.FromDays(WeekTimeSpan.TotalDays / 7); } }
	}
}
