/*
 * Carries a target player id and a Cancel flag.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class SendFriendRequest 
	{
		public string ToPlayerId { get; set; }
		public bool Cancel { get; set; }
	}
}
