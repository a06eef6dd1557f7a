/*
 * Carries a command, updater names, a friends reset date and a week length.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class LeaderboardUpdaterControlDto
	{
		public string JsonType { get { return "LeaderboardUpdaterControl"; } }

		public ProcessorCommand Command { get; set; }
		public List<string> Updaters { get; set; }
		public String FriendsNextResetDate { get; set; }
		
		public TimeSpan WeekTimeSpan { get; set; }

		/// <summary>
		/// One seventh of WeekTimeSpan. A 14-day week gives 2 days, and an unset zero week gives
		/// zero.
		/// </summary>
		public TimeSpan DayTimeSpan { get { return TimeSpan.FromDays(WeekTimeSpan.TotalDays / 7); } }
	}
}
