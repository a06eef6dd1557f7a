/*
 * The stored player record: version, name, xp, class, lucky level, gold elixir percent, inventory,
 * lunch box selection, all-time history, mission, stamps, finished tutorials and campaign
 * parameters. The constructor stamps CurrentVersion and fills in defaults, so a new player starts
 * with an empty inventory and empty lists.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class PlayerDto : DtoBase
	{
		public const int CurrentVersion = 19;

		public PlayerDto()
		{
			// Only construction sets CurrentVersion (19). A deserialized record can overwrite it
			// with the version it was saved under.
			Version = PlayerDto.CurrentVersion;
			Inventory = new InventoryDto();

			Xp = 0;
			// New players start at class 1 and lucky level 1, not 0.
			Class = 1;
			LuckyLevel = 1;
			GoldElixirPercent = 0;

			AllTimeHistory = new List<HistoryItemDto>();
			StampDto = new StampDto();
			
			FinishedTutorials = new List<string>();

			CampaignParam = new Dictionary<string, object>();
		}

		public int Version { get; set; }
		public string JsonType { get { return "Player"; } }
		public string Name { get; set; }
		public int Xp { get; set; }
		public int Class { get; set; }
		public int LuckyLevel { get; set; }
		public int GoldElixirPercent { get; set; }

		public InventoryDto Inventory { get; set; }

		/// <summary>
		/// The constructor does not create this list or Mission, so both stay null on a new player.
		/// </summary>
		public List<LunchBoxItemDto> LunchBoxSelection { get; set; }

		public List<HistoryItemDto> AllTimeHistory { get; set; }
		
		public MissionDto Mission { get; set; }

		public StampDto StampDto { get; set; }

		public List<string> FinishedTutorials { get; set; }

		public Dictionary<string, object> CampaignParam { get; set; }
	}
}
