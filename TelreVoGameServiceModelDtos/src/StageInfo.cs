/*
 * Request naming the single stage whose info is wanted.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageInfo
    {
        public eStageId StageId { get; set; }
    }
}
