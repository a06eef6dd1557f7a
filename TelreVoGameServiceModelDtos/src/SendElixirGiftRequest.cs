/*
 * Carries the target player id under the lowercase toPlayerId.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class SendElixirGiftRequest 
	{
		public string toPlayerId { get; set; }
	}
}
