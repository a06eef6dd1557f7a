// Stands in for the service's lunch box requests: setlunchbox and assigncharacterboost.
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	public static class LunchBox
	{
		public static void Register(GameServer server)
		{
			GameDataCommon data = server.Data.Tables;

			// The teams and decorations the player set; refused when a team names a character the player hasn't got
			// (PlayerHelper.ValidateLunchBoxSelection). The leading team's characters become the summary's heroes.
			server.Add<SetLunchBox, SetLunchBoxResponseDto>("setlunchbox", (request, account) =>
			{
				List<LunchBoxItemDto> selection = PlayerHelper.CloneLunchBox(request.LunchBoxSelection ?? new List<LunchBoxItemDto>());
				List<DecorationDto> decorations = PlayerHelper.CloneDecorationSelection(request.DecorationSelection ?? new List<DecorationDto>());
				if (selection.Count == 0
					|| !PlayerHelper.ValidateLunchBoxSelection(account.Player.Inventory, selection)
					|| !PlayerHelper.ValidateDecorationSelection(account.Player.Inventory, decorations))
				{
					return new SetLunchBoxResponseDto { status = OperationStatus.Failure };
				}
				account.Player.LunchBoxSelection = selection;
				account.Summary.MainHero = InventoryHelper.GetCharacter(account.Player.Inventory, selection[0].MainCharacter) ?? new CharacterDto();
				account.Summary.SubHero = InventoryHelper.GetCharacter(account.Player.Inventory, selection[0].SubCharacter) ?? new CharacterDto();
				account.Summary.DecorationSelection = decorations;
				return new SetLunchBoxResponseDto { status = OperationStatus.Success };
			});

			// A character boost moved from the inventory onto the character (InventoryHelper.AssignBoostToCharacter).
			server.Add<AssignCharacterBoost, AssignCharacterBoostResponseDto>("assigncharacterboost", (request, account) =>
			{
				bool assigned = InventoryHelper.AssignBoostToCharacter(false, account.Player.Inventory, request.CharacterId, request.BoostId, request.Amount, data.SkillData, data.CharacterData);
				return new AssignCharacterBoostResponseDto { status = assigned ? OperationStatus.Success : OperationStatus.Failure };
			});
		}
	}
}
