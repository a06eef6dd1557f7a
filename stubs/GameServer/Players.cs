// Stands in for the service's player requests: GetPlayer, selectinitialcharacter, finishTutorial and getcampaign.
using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	public static class Players
	{
		/// <summary>
		/// A new account: its player in the game's start state (PlayerHelper).
		/// </summary>
		public static Account Create(CreateUser request, ServerGameData data, int number)
		{
			string id = "player_" + number;
			Account account = new Account { Username = request.Username, Password = request.Password };
			account.Player = PlayerHelper.CreatePlayerStartState(id, data.Tables.CharacterData);
			account.Progression = new List<ProgressionDto> { PlayerHelper.CreatePlayerStartProgression() };
			account.Summary = new PlayerSummaryDto
			{
				Id = id, PlayerId = id, Name = id, Class = account.Player.Class, Country = request.CountryCode, LastUserId = number.ToString(),
				MainHero = new CharacterDto(), SubHero = new CharacterDto(), Score = new PlayerScoreDto()
			};
			return account;
		}

		/// <summary>
		/// The whole state of the player, as GetPlayer and the requests that change it answer.
		/// </summary>
		public static GetPlayerResponseDto Reply(Account account)
		{
			return new GetPlayerResponseDto { Status = OperationStatus.Success, ServerTicks = DateTime.UtcNow.Ticks, Player = account.Player, Progression = account.Progression, Summary = account.Summary };
		}

		public static void Register(GameServer server)
		{
			// Elixir refilled by the time passed; the game data goes along only when the client holds another version.
			// The login's boards as the main menu asks for them (the friends' week only when asked; results only else),
			// each with the league's dates that the invitation shown at login reads.
			server.Add<GetPlayer, GetPlayerResponseDto>("GetPlayer", (request, account) =>
			{
				PlayerHelper.ResolveElixir(account.Player, DateTime.UtcNow.Ticks);
				GetPlayerResponseDto reply = Reply(account);
				reply.ActiveGameDataVersion = server.Data.Version;
				reply.Leaderboards.Add(Rankings.Leaderboard(server, account, eRankingId.GRK_FRIEND, !request.GetBestFriendLeaderboard));
				reply.Leaderboards.Add(Rankings.Leaderboard(server, account, eRankingId.GRK_WORLD, true));
				if (server.Data.Data != null && request.GameDataVersion != server.Data.Version)
				{
					reply.GameData = new GameDataDto { Version = server.Data.Version, Data = server.Data.Data };
				}
				return reply;
			});

			// The first character: it joins the inventory, leads the first lunch box slot and is the main hero.
			server.Add<SelectInitialCharacter, GetPlayerResponseDto>("selectinitialcharacter", (request, account) =>
			{
				PlayerHelper.SelectCharacter(account.Player, request.InitialCharacter, server.Data.Tables.CharacterData);
				account.Summary.MainHero = InventoryHelper.GetCharacter(account.Player.Inventory, request.InitialCharacter);
				return Reply(account);
			});

			server.Add<FinishTutorial, FinishTutorialResponseDto>("finishTutorial", (request, account) =>
			{
				PlayerHelper.OnFinishTutorial(account.Player, request.TutorialName);
				return new FinishTutorialResponseDto { status = OperationStatus.Success };
			});

			server.Add<GetCampaign>("getcampaign", (request, context) => new GetCampaignResponseDto { Campaigns = server.Store.Campaigns });
		}
	}
}
