/*
 * Server settings: a friend list time divider that defaults to 1, and a ranking config built with
 * its own defaults.
 */
using System;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class ServerConfigDto
	{
		public ServerConfigDto()
		{
			FriendListTimeDivider = 1;
			RankingConfig = new RankingConfigDto();
		}
		
		public int FriendListTimeDivider { get; set; }
		public RankingConfigDto RankingConfig { get; set; }
	}
}
