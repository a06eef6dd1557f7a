/*
 * A class with no fields, so an instance carries only its type.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class KeepAlive{}
}
