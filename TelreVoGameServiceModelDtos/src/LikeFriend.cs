/*
 * Names the target player through one lowercase playerId property.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class LikeFriend 
	{
		public string playerId { get; set; }
	}
}
