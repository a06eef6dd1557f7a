/*
 * Reply to StageContinue, holding an operation status and a shop id.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageContinueResponseDto
    {
        public OperationStatus status { get; set; }
        public eShopId SpecialBoostShopId { get; set; }
    }
}
