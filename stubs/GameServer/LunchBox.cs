// Stands in for the service's lunch box requests: setlunchbox, assigncharacterboost and CheckForLikedReward.
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	public static class LunchBox
	{
		/// <summary>
		/// The stand-in's own rule for the likes decoration (no game table holds one): a level each LikesPerLevel
		/// likes the player has had, up to MaxLikeLevel (the levels the decoration has names for).
		/// </summary>
		const int LikesPerLevel = 5;
		const int MaxLikeLevel = 10;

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

			// The likes the player has had, the count of the next reward (-1 at the last level), and the level newly
			// reached (-1 for none), which the likes decoration is raised to as the client raises it (UILunchBox).
			server.Add<CheckForLikedReward, CheckForLikedRewardResponseDto>("CheckForLikedReward", (request, account) =>
			{
				List<BoostDto> decorations = account.Player.Inventory.DecorationBoosts;
				BoostDto likes = decorations.Find(b => b.Id == eSkillId.DECORATION_LIKES_BOOST);
				int count = account.LikedBy.Count;
				int level = System.Math.Min(count / LikesPerLevel, MaxLikeLevel);
				int gained = -1;
				if (level > (likes == null ? 0 : likes.Amount))
				{
					if (likes == null)
					{
						likes = new BoostDto { Id = eSkillId.DECORATION_LIKES_BOOST };
						decorations.Add(likes);
					}
					likes.Amount = gained = level;
				}
				return new CheckForLikedRewardResponseDto
				{
					Status = OperationStatus.Success, CurrentLikeCount = count, RewardGained = gained,
					NextRewardLikeCount = level < MaxLikeLevel ? (level + 1) * LikesPerLevel : -1
				};
			});
		}
	}
}
