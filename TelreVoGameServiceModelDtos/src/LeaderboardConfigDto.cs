/*
 * Leaderboard processing settings: enable and controller flags, a diagnostics switch, processor
 * names with string-keyed settings, and named test results.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class LeaderboardConfigDto : DtoBase
	{
		/// <summary>
		/// A read-only constant, so every instance reports the same JsonType tag.
		/// </summary>
		public string JsonType { get { return "LeaderboardConfig"; } }

		[Serializable]
		public class Test
		{
			public string Name { get; set; }
			public string Result { get; set; }
		}
		
		public bool IsEnabled { get; set; }
		public bool IsController { get; set; }
		public bool RunDiagnostics { get; set; }
		public List<string> Processors { get; set; }
		public Dictionary<string, string> ProcessorConfig { get; set; }
		public List<Test> TestResults { get; set; }
	}
}
