/*
 * Its only content is one OperationStatus in Status.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public class LinkGameCenterResponseDto
    {
        public OperationStatus Status { get; set; }
    }
}
