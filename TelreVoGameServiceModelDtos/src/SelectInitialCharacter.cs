/*
 * Names one starting character through a single eCharacterId.
 */
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class SelectInitialCharacter
	{
		public eCharacterId InitialCharacter { get; set; }
	}
}
