/*
 * Empty response type whose members all come from DtoBase.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public class TestInboxResponseDto : DtoBase
    {
    }
}
