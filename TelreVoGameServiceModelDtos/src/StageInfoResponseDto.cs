/*
 * Reply to StageInfo, holding a status and the stage's friend list.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageInfoResponseDto
    {
        public OperationStatus Status { get; set; }
        public StageFriendsDto Friends { get; set; }
    }
}
