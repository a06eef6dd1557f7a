/*
 * Returns a status and the cooldown end time as ticks.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
	public class RequestElixirGiftResponseDto 
	{
		public OperationStatus Status { get; set; }
		public long RequestElixirCooldownEndTicks { get; set; }
	}
}
