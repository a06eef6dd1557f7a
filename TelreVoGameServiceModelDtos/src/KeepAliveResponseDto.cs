/*
 * Wraps one OperationStatus behind a lowercase property named status.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    public class KeepAliveResponseDto
    {
        public OperationStatus status { get; set; }
    }
}
