/*
 * Carries a target player id and a message content key.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class ReplyElixirGiftRequest 
	{
		public string toPlayerId { get; set; }

		public string MessageContentKey { get; set; }
	}
}
