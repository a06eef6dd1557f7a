/*
 * Returns a status, the cooldown end ticks and the elixir amount sent.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
	public class SendElixirGiftResponseDto
	{
		public OperationStatus Status { get; set; }
		public long ElixirCooldownEndTicks { get; set; }
		public int ElixirSentAmount { get; set; }
	}
}
