/*
 * Records whether a sealed character was claimed and when, as a tick count.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class ProgressionSealedCharacterDto
	{
		public eCharacterId Id { get; set; }
		public bool Claimed { get; set; }
		public long ClaimedTicks { get; set; }
	}
}
