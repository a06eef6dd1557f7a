/*
 * Returns the status, the per-player results and a full player response.
 */
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	public class MultiplayerStageClearResponseDto
	{
		/// <summary>
		/// Starts result as an empty list. GetPlayerResponseDto stays null until something sets it.
		/// </summary>
		public MultiplayerStageClearResponseDto()
		{
			result = new List<MultiplayerStageClearPlayerDto>();
		}

		public OperationStatus status { get; set; }

		public List<MultiplayerStageClearPlayerDto> result { get; set; }

		public GetPlayerResponseDto GetPlayerResponseDto { get; set; }
	}
}
