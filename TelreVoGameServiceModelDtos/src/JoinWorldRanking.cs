/*
 * Has no fields, so an instance carries nothing beyond its type.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class JoinWorldRanking{}
}
