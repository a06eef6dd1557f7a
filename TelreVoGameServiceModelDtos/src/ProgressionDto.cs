/*
 * A player's progression record: current area, unlocked event areas, and lists of unlocked stages,
 * rewards and sealed characters. The constructor stamps CurrentVersion (2) and creates all four
 * lists empty.
 */
using System.Collections.Generic;
using System;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class ProgressionDto : DtoBase
	{
		public const int CurrentVersion = 2;
		
		public ProgressionDto()
		{
			// Only new instances get CurrentVersion here. A deserialized record can overwrite it
			// with its stored Version.
			Version = ProgressionDto.CurrentVersion;

			UnlockedEventAreas = new List<string>();

			UnlockedStages = new List<ProgressionStageDto>();
			UnlockedRewards = new List<ProgressionRewardDto>();
			UnlockedSealedCharacters = new List<ProgressionSealedCharacterDto>();
		}

		public int Version { get; set; }
		/// <summary>
		/// A constant JsonType tag, the same on every instance.
		/// </summary>
		public string JsonType { get { return "Progression"; } }
		public eAreaId AreaId { get; set; }
		public List<string> UnlockedEventAreas { get; set; }

		public List<ProgressionStageDto> UnlockedStages { get; set; }
		public List<ProgressionRewardDto> UnlockedRewards { get; set; }
		public List<ProgressionSealedCharacterDto> UnlockedSealedCharacters { get; set; }
	}
}
