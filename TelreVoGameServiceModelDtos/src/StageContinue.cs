/*
 * Request type with no fields, so only its type identifies the call.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StageContinue
    {
    }
}
