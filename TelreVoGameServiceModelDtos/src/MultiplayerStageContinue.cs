/*
 * A class with no fields, so only its type carries meaning.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
	public class MultiplayerStageContinue {}
}
