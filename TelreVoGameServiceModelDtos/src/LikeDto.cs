/*
 * Stores the liked and claimed player ids with a version. No constructor assigns CurrentVersion
 * (1), so Version defaults to 0.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class LikeDto : DtoBase
	{
		public const int CurrentVersion = 1;

		public int Version { get; set; }
		public string JsonType { get { return "Like"; } }
		public List<string> LikedPlayerIds { get; set; }
		public List<string> ClaimedPlayerIds { get; set; }
	}
}
