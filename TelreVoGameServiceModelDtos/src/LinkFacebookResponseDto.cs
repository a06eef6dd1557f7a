/*
 * Holds a single OperationStatus result and nothing else.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public class LinkFacebookResponseDto
    {
        public OperationStatus Status { get; set; }
    }
}
