/*
 * Returns only an OperationStatus, in lowercase status.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public class SkillRankUnlockPayResponseDto
    {
        public OperationStatus status { get; set; }
    }
}
