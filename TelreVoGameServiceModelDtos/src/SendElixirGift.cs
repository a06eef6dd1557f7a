/*
 * Carries the target player id under the capitalized ToPlayerId.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
	public class SendElixirGift {
		public string ToPlayerId {get;set;}
	}
}
