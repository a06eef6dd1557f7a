/*
 * Declares an empty class that carries no data.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
	public class PingResponseDto {}
}
