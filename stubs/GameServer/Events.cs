// Stands in for the service's candy event: EventMain, the event's area for its players, the candy of its stages and its boards.
using System;
using System.Collections.Generic;
using Leaderboard.Tool;
using TelreVo.Extensions;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	/// <summary>
	/// The candy event is the CANDY_EVENT campaign that names its area (CampaignParam eAreaId). A player who logs
	/// in while it runs gets the area's start progression (PlayerHelper.CreateCandyEventProgression) and joins its
	/// ranking (Summary.CandyRankingEndDate, the campaign's end). A won event stage gives its candy as the result
	/// panel counts it, and the candy is the player's rating on the event's boards (PlayerScoreDto.Candy, stats
	/// whose Id is the event's end). The player whose block was picked for a won event stage gets a candy ticket in its
	/// event inbox.
	/// </summary>
	public static class Events
	{
		/// <summary>
		/// The latest candy event that names its area (running or ended), or null.
		/// </summary>
		static CampaignDto Candy(GameServer server)
		{
			return server.Store.Campaigns.FindLast(c => c.CampaignId == eCampaignId.CANDY_EVENT && c.Enabled && CampaignHelper.GetCampaignAreaId(c) != eAreaId.NULL);
		}

		static int FriendPercentage(CampaignDto campaign)
		{
			return CampaignHelper.GetCampaignParam(campaign, "MultiplierFriendPercentage", 0);
		}

		/// <summary>
		/// At login while the event runs: its area opens and the player joins its ranking.
		/// </summary>
		public static void Join(GameServer server, Account account)
		{
			CampaignDto campaign = Candy(server);
			if (campaign == null || !CampaignHelper.IsCampaignActive(campaign, DateTime.UtcNow))
			{
				return;
			}
			eAreaId area = CampaignHelper.GetCampaignAreaId(campaign);
			if (!account.Progression.Exists(p => p.AreaId == area))
			{
				account.Progression.Add(PlayerHelper.CreateCandyEventProgression());
			}
			account.Summary.CandyRankingEndDate = campaign.EndDate;
		}

		/// <summary>
		/// For StageClear of a won event stage: the candy sniped (up to the stage's MaxCandy), the stage's MaxCandy,
		/// the bonus of the lunch box's event characters and the friends' share on both, and one candy a ticket held
		/// (the tickets are spent), into the inventory and the player's rating; the owner of the block picked, another
		/// player, gets a candy ticket ("eStageId;&lt;stage&gt;") in its event inbox.
		/// </summary>
		public static void Clear(GameServer server, Account account, StageClear request, StageResource stage, StageClearResponseDto reply)
		{
			CampaignDto campaign = Candy(server);
			if (campaign == null || !CampaignHelper.IsCampaignActive(campaign, DateTime.UtcNow))
			{
				return;
			}
			PlayerDto player = account.Player;
			int sniped = System.Math.Max(0, System.Math.Min(request.Candy, stage.MaxCandy));
			int percentage = PlayerHelper.GetCandyEventCharacterMultiplierPercentage(player, server.Data.Tables.CharacterData, CampaignHelper.GetCampaignMultiplierCharacter(campaign),
				CampaignHelper.GetCampaignParamString(campaign, "gameEventId")) + FriendPercentage(campaign);
			reply.TotalCandyMultiplier = (sniped + stage.MaxCandy) * percentage / 100;
			reply.OldCandyTicket = player.Inventory.CandyTicket;
			InventoryHelper.AddCandyTicket(player.Id, player.Inventory, -reply.OldCandyTicket, "StageClear");
			int candy = sniped + stage.MaxCandy + reply.TotalCandyMultiplier + reply.OldCandyTicket;
			InventoryHelper.AddCandy(player.Id, player.Inventory, candy, "StageClear");
			PlayerScoreDto.Stats stats = RankingHelper.FindCandyStats(account.Summary.Score, campaign.EndDate);
			if (stats == null)
			{
				account.Summary.Score.Candy.Add(stats = new PlayerScoreDto.Stats(campaign.EndDate, eStageId.NULL));
			}
			stats.Score += candy;
			Console.WriteLine("  candy: " + sniped + " sniped + " + stage.MaxCandy + " stage + " + reply.TotalCandyMultiplier + " bonus (" + percentage + "%) + " + reply.OldCandyTicket + " tickets = " + candy + ", total " + player.Inventory.Candy);
			Account owner = Friends.FindPlayer(server, request.FriendPlayerId);
			if (owner != null && owner != account)
			{
				Inbox.Send(owner, account, eInboxMessageType.CLAIM_ITEM, eItemTypeId.CandyTicket, 1, "Candy ticket", "eStageId;" + request.StageId);
				Console.WriteLine("  candy ticket to " + owner.Summary.Name + " (" + owner.Summary.PlayerId + "), event inbox " + owner.EventInbox.Count);
			}
		}

		static int Rating(Account player, string end)
		{
			PlayerScoreDto.Stats stats = RankingHelper.FindCandyStats(player.Summary.Score, end);
			return stats == null ? 0 : stats.Score;
		}

		/// <summary>
		/// For GetLeaderboard(s) of GRK_CANDY_FRIEND / GRK_CANDY_WORLD: the player and its friends, or every player,
		/// who earned candy in the event, by the candy earned. Once the event has ended, the player's rank is shown
		/// once (Show*RankingResult) and its reward sent to the inbox.
		/// </summary>
		public static GetLeaderboardResponseDto Leaderboard(GameServer server, Account account, eRankingId type)
		{
			CampaignDto campaign = Candy(server);
			if (campaign == null)
			{
				return new GetLeaderboardResponseDto { Status = OperationStatus.NotAvailable, Summary = account.Summary };
			}
			string end = campaign.EndDate;
			bool world = type == eRankingId.GRK_CANDY_WORLD;
			List<Account> players = new List<Account>(server.Store.All);
			if (!world)
			{
				players = new List<Account> { account };
				foreach (FriendDto f in account.Friends.Friends.FindAll(f => f.IsFriend))
				{
					players.Add(Friends.FindPlayer(server, f.PlayerId));
				}
			}
			players = players.FindAll(p => RankingHelper.FindCandyStats(p.Summary.Score, end) != null);
			Leaderboard.Tool.Leaderboard board = world ? new LeaderboardWorld(type, end, LeaderboardHelper.MaxWorldEntries) : (Leaderboard.Tool.Leaderboard)new LeaderboardBestFriends(type, end, LeaderboardHelper.MaxWeeklyEntries);
			GetLeaderboardResponseDto reply = Rankings.Board(account, board, players, p => Rating(p, end));
			reply.CandyWorldRankingEndDate = end;
			LeaderboardDto.Entry mine = reply.Leaderboard.Entries.Find(e => e.PlayerId == account.Summary.PlayerId);
			if (mine == null || end.FromIso8601String() > DateTime.UtcNow || (world ? account.Summary.ClaimCandyWorldRewardStatsId : account.Summary.ClaimCandyFriendRewardStatsId) == end)
			{
				return reply;
			}
			if (world)
			{
				reply.ShowCandyWorldRankingResult = true;
				account.Summary.ClaimCandyWorldRewardStatsId = end;
			}
			else
			{
				reply.ShowCandyFriendRankingResult = true;
				account.Summary.ClaimCandyFriendRewardStatsId = end;
			}
			if (mine.Rewards.Count > 0)
			{
				Inbox.Send(account, null, eInboxMessageType.RANKING_REWARD, eItemTypeId.NULL, 0, "Candy event ranking reward", mine.Rewards.ConvertAll(r => "ITY_" + r.ItemType + ";" + r.Amount).ToArray());
			}
			return reply;
		}

		public static void Register(GameServer server)
		{
			// The event's hub: the friends' share of the candy bonus and the event inbox's messages waiting.
			server.Add<EventMain, EventResponseDto>("EventMain", (request, account) =>
			{
				CampaignDto campaign = Candy(server);
				if (campaign == null || CampaignHelper.GetCampaignAreaId(campaign) != request.AreaId || !CampaignHelper.IsCampaignActive(campaign, DateTime.UtcNow))
				{
					return new EventResponseDto { status = OperationStatus.NotAvailable };
				}
				return new EventResponseDto { status = OperationStatus.Success, MultiplierFriendPercentage = FriendPercentage(campaign), TotalInboxMessage = account.EventInbox.Count };
			});
		}
	}
}
