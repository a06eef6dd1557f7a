/*
 * Request carrying the id of the stage to unlock, with its type reached through the Shared
 * namespace.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public class UnlockStageGoo
    {
        public Shared.eStageId stageId { get; set; }
    }
}
