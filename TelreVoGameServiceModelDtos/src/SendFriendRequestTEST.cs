/*
 * Same as SendFriendRequest, but also names the sending player id.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class SendFriendRequestTEST 
	{
		public string FromPlayerId { get; set; }
		public string ToPlayerId { get; set; }
		public bool Cancel { get; set; }
	}
}
