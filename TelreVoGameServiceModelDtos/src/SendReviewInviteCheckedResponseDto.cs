/*
 * Returns a status together with a PlayerSummaryDto.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class SendReviewInviteCheckedResponseDto
    {
        public OperationStatus Status { get; set; }
        public PlayerSummaryDto Summary { get; set; }
    }
}
