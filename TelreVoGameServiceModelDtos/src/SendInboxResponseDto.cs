/*
 * The response is one OperationStatus and nothing more.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
	public class SendInboxResponseDto
	{
		public OperationStatus Status { get; set; }
	}
}
