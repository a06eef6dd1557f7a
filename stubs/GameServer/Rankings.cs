// Stands in for the service's ranking requests: the friends' weekly board, the world league and its invitations.
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using Leaderboard.Tool;
using TelreVo.Extensions;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	/// <summary>
	/// Boards are built by the game's Leaderboard.Tool classes from the scores the players keep
	/// (PlayerScoreDto: Weekly for the friends' week, World for the league's window), on the
	/// schedule of LeaderboardHelper.Config (environment variable RANKING_CONFIG, a RankingConfigDto
	/// in JSON, replaces it). The rewards of each rank range are the rows of RankingRewards.csv beside the server.
	/// The stand-in pays the friends' week reward for the player's current rank once a week, when
	/// the player first opens the friends' board, with the world league invitation where the table
	/// grants one (the service paid last week's rank at the weekly reset).
	/// </summary>
	public static class Rankings
	{
		static readonly Dictionary<eRankingId, LeaderboardDto.RewardsInfo> rewards = new Dictionary<eRankingId, LeaderboardDto.RewardsInfo>();

		static string WeekStart()
		{
			return LeaderboardHelper.GetStartOfWeek(DateTime.UtcNow);
		}

		static string Add(string date, TimeSpan span)
		{
			return date.FromIso8601String().Add(span).ToIso8601String();
		}

		/// <summary>
		/// The world league of this week, or of the next once this week's has ended.
		/// </summary>
		static void WorldDates(out DateTime start, out DateTime end)
		{
			LeaderboardHelper.GetWorldDates(WeekStart(), out start, out end);
			if (end < DateTime.UtcNow)
			{
				LeaderboardHelper.GetWorldDates(Add(WeekStart(), LeaderboardHelper.Config.WeekTimeSpan), out start, out end);
			}
		}

		public static int WeeklyScore(PlayerSummaryDto summary)
		{
			PlayerScoreDto.Stats stats = RankingHelper.FindWeeklyStats(summary.Score, WeekStart());
			return stats == null ? 0 : stats.Score;
		}

		/// <summary>
		/// For StageClear: a cleared stage's score added to the player's week (stats whose Id is the week's end) and,
		/// while the player's league runs, to the league (Id its end), where the boards read them. Returns the
		/// overtake the result shows (reply.WeeklyRankingUp): the best friend ranked highest of those the week's
		/// score passed, or null.
		/// </summary>
		public static RankingUpDto AddScore(GameServer server, Account account, int score)
		{
			PlayerSummaryDto summary = account.Summary;
			int before = WeeklyScore(summary);
			AddTo(summary.Score.Weekly, Add(WeekStart(), LeaderboardHelper.Config.WeekTimeSpan), score);
			if (!string.IsNullOrEmpty(summary.WorldRankingEndDate) && summary.WorldRankingEndDate.FromIso8601String() > DateTime.UtcNow)
			{
				AddTo(summary.Score.World, summary.WorldRankingEndDate, score);
			}
			int after = WeeklyScore(summary);
			List<int> friendScores = new List<int>();
			Account passed = null;
			foreach (FriendDto f in account.Friends.Friends)
			{
				Account other = f.IsFriend ? Friends.FindPlayer(server, f.PlayerId) : null;
				if (other != null)
				{
					int friendScore = WeeklyScore(other.Summary);
					friendScores.Add(friendScore);
					passed = before <= friendScore && friendScore < after && (passed == null || friendScore > WeeklyScore(passed.Summary)) ? other : passed;
				}
			}
			if (passed == null)
			{
				return null;
			}
			int rating = WeeklyScore(passed.Summary);
			return new RankingUpDto
			{
				Me = Entry(account, 1 + friendScores.FindAll(w => w > before).Count, 1 + friendScores.FindAll(w => w > after).Count, before, after),
				Friend = Entry(passed, 1 + friendScores.FindAll(w => w > rating).Count + (before > rating ? 1 : 0), 2 + friendScores.FindAll(w => w > rating).Count, rating, rating)
			};
		}

		static RankingUpDto.Entry Entry(Account player, int prevRank, int rank, int prevRating, int rating)
		{
			PlayerSummaryDto summary = player.Summary;
			return new RankingUpDto.Entry
			{
				PlayerId = summary.PlayerId, Name = summary.Name, FacebookId = summary.FacebookId, PrevRank = prevRank, Rank = rank, PrevRating = prevRating, Rating = rating,
				MainCharacter = summary.MainHero, SubCharacter = summary.SubHero
			};
		}

		static void AddTo(List<PlayerScoreDto.Stats> list, string id, int score)
		{
			PlayerScoreDto.Stats stats = RankingHelper.FindStatsByDateId(list, id);
			if (stats == null)
			{
				stats = new PlayerScoreDto.Stats(id, eStageId.NULL);
				list.Add(stats);
			}
			stats.Score += score;
		}

		static int WorldScore(PlayerSummaryDto summary, string start)
		{
			PlayerScoreDto.Stats stats = RankingHelper.FindWorldStats(summary.Score, start);
			return stats == null ? 0 : stats.Score;
		}

		static LeaderboardDto.RewardsInfo.Entry RewardsOf(eRankingId type, int rank)
		{
			return rewards[type].Entries.Find(e => e.FromRank <= rank && rank <= e.ToRank);
		}

		/// <summary>
		/// The players ranked by rating, each entry with the rewards of its rank and the details
		/// the board shows of them.
		/// </summary>
		internal static GetLeaderboardResponseDto Board(Account account, Leaderboard.Tool.Leaderboard board, List<Account> players, Func<Account, int> rating)
		{
			players.Sort((a, b) => rating(b).CompareTo(rating(a)));
			foreach (Account player in players)
			{
				if (board.IsDoneAdding(rating(player)))
				{
					break;
				}
				board.Add(player.Summary, rating(player));
			}
			board.Process();
			board.Dto.RewardsTable = rewards[board.Dto.Type];
			GetLeaderboardResponseDto reply = new GetLeaderboardResponseDto { Status = OperationStatus.Success, Leaderboard = board.Dto, PlayerDetails = new List<GetLeaderboardResponseDto.PlayerDetailsDto>(), Summary = account.Summary };
			foreach (LeaderboardDto.Entry entry in board.Dto.Entries)
			{
				LeaderboardDto.RewardsInfo.Entry range = RewardsOf(board.Dto.Type, entry.Rank);
				entry.Rewards = range == null ? new List<LeaderboardDto.Reward>() : range.Rewards;
				entry.WorldRankingInvite = range != null && range.WorldRankingInvite;
				Account player = players.Find(p => p.Summary.PlayerId == entry.PlayerId);
				FriendDto relation = account.Friends.Friends.Find(f => f.PlayerId == entry.PlayerId) ?? new FriendDto();
				reply.PlayerDetails.Add(new GetLeaderboardResponseDto.PlayerDetailsDto
				{
					PlayerId = entry.PlayerId, Name = player.Summary.Name, FacebookId = player.Summary.FacebookId, FacebookProfilePictureId = player.Summary.FacebookId,
					CanReceiveElixir = relation.IsFriend, ElixirCooldownEndTicks = relation.ElixirCooldownEndTicks
				});
			}
			return reply;
		}

		/// <summary>
		/// The board of one ranking; none for results only (the stand-in keeps no ended weeks).
		/// </summary>
		public static GetLeaderboardResponseDto Leaderboard(GameServer server, Account account, eRankingId type, bool resultOnly)
		{
			if (type == eRankingId.GRK_CANDY_FRIEND || type == eRankingId.GRK_CANDY_WORLD)
				return Events.Leaderboard(server, account, type);
			DateTime worldStart, worldEnd;
			WorldDates(out worldStart, out worldEnd);
			string weekEnd = Add(WeekStart(), LeaderboardHelper.Config.WeekTimeSpan);
			account.Summary.BestFriendRankingEndDate = weekEnd;
			GetLeaderboardResponseDto reply = new GetLeaderboardResponseDto { Status = OperationStatus.Success, Summary = account.Summary };
			if (!resultOnly && type == eRankingId.GRK_FRIEND)
			{
				List<Account> players = new List<Account> { account };
				foreach (FriendDto f in account.Friends.Friends.FindAll(f => f.IsFriend))
				{
					players.Add(Friends.FindPlayer(server, f.PlayerId));
				}
				reply = Board(account, new LeaderboardBestFriends(type, weekEnd, LeaderboardHelper.MaxWeeklyEntries), players, p => WeeklyScore(p.Summary));
				PayWeek(account, reply, worldStart, worldEnd);
			}
			else if (!resultOnly && type == eRankingId.GRK_WORLD)
			{
				string start = worldStart.ToIso8601String();
				List<Account> players = new List<Account>(server.Store.All).FindAll(p => p.Summary.WorldRankingStartDate == start);
				reply = Board(account, new LeaderboardWorld(type, worldEnd.ToIso8601String(), LeaderboardHelper.MaxWorldEntries), players, p => WorldScore(p.Summary, start));
				LeaderboardDto.Entry mine = reply.Leaderboard.Entries.Find(e => e.PlayerId == account.Summary.PlayerId);
				reply.EstimatedWorldRank = mine == null ? reply.Leaderboard.Entries.Count + 1 : mine.Rank;
			}
			reply.WorldRankingStartDate = worldStart.ToIso8601String();
			reply.WorldRankingEndDate = worldEnd.ToIso8601String();
			reply.HasActiveWorldRanking = LeaderboardHelper.HasActiveWorldRanking(account.Summary);
			return reply;
		}

		/// <summary>
		/// The week's reward of the player's rank, once a week, into the inbox; a rank that
		/// invites to the world league adds the invitation to the league's window.
		/// </summary>
		static void PayWeek(Account account, GetLeaderboardResponseDto reply, DateTime worldStart, DateTime worldEnd)
		{
			LeaderboardDto.Entry mine = reply.Leaderboard.Entries.Find(e => e.PlayerId == account.Summary.PlayerId);
			if (account.Summary.ClaimBestFriendRewardStatsId == reply.Leaderboard.NextResetDate || mine.Rewards.Count == 0)
			{
				return;
			}
			account.Summary.ClaimBestFriendRewardStatsId = reply.Leaderboard.NextResetDate;
			List<string> items = mine.Rewards.ConvertAll(r => "ITY_" + r.ItemType + ";" + r.Amount);
			if (mine.WorldRankingInvite && account.Summary.WorldRankingStartDate != worldStart.ToIso8601String())
			{
				items.AddRange(new[] { "ITY_" + eItemTypeId.InvitationAddon + ";1", "worldInviteStart;" + worldStart.ToIso8601String(), "worldInviteEnd;" + worldEnd.ToIso8601String() });
				account.Summary.UnclaimedWorldRankingInviteEndDate = worldEnd.ToIso8601String();
			}
			Inbox.Send(account, null, eInboxMessageType.RANKING_REWARD, eItemTypeId.NULL, 0, "Friends ranking reward", items.ToArray());
		}

		/// <summary>
		/// A claimed invitation waits for the player to join its league, while the league lasts.
		/// </summary>
		public static void ClaimInvite(Account account, string start, string end, InboxClaimItemResponseDto reply)
		{
			account.Summary.UnclaimedWorldRankingInviteEndDate = null;
			if (end.FromIso8601String() > DateTime.UtcNow)
			{
				account.Summary.PendingWorldRankingStartDate = start;
				account.Summary.PendingWorldRankingEndDate = end;
				reply.invitationStatus = InboxClaimItemResponseDto.eInvitationStatus.STAT_VALID;
				return;
			}
			DateTime nextStart, nextEnd;
			WorldDates(out nextStart, out nextEnd);
			reply.invitationStatus = InboxClaimItemResponseDto.eInvitationStatus.STAT_EXPIRED;
			reply.NextWorldRankingStartDate = nextStart.ToIso8601String();
			reply.NextWorldRankingEndDate = nextEnd.ToIso8601String();
		}

		public static void Register(GameServer server)
		{
			string config = Environment.GetEnvironmentVariable("RANKING_CONFIG");
			if (!string.IsNullOrEmpty(config))
			{
				LeaderboardHelper.Config = JsonReader.Deserialize<RankingConfigDto>(config);
			}
			rewards.Clear();
			ReadRewards(Path.Combine(AppContext.BaseDirectory, "RankingRewards.csv"));

			server.Add<GetLeaderboard, GetLeaderboardResponseDto>("GetLeaderboard", (request, account) => Leaderboard(server, account, request.Type, false));

			server.Add<GetLeaderboards, GetLeaderboardsResponseDto>("GetLeaderboards", (request, account) => new GetLeaderboardsResponseDto
			{
				Status = OperationStatus.Success, Summary = account.Summary,
				ResponseList = request.ParamsList.ConvertAll(p => Leaderboard(server, account, p.Type, p.ResultOnly))
			});

			// The claimed invitation's league becomes the player's.
			server.Add<JoinWorldRanking, JoinWorldRankingResponseDto>("JoinWorldRanking", (request, account) =>
			{
				PlayerSummaryDto summary = account.Summary;
				if (string.IsNullOrEmpty(summary.PendingWorldRankingEndDate) || summary.PendingWorldRankingEndDate.FromIso8601String() < DateTime.UtcNow)
				{
					return new JoinWorldRankingResponseDto { Status = OperationStatus.Failure };
				}
				summary.WorldRankingStartDate = summary.PendingWorldRankingStartDate;
				summary.WorldRankingEndDate = summary.PendingWorldRankingEndDate;
				summary.PendingWorldRankingStartDate = summary.PendingWorldRankingEndDate = null;
				return new JoinWorldRankingResponseDto { Status = OperationStatus.Success, WorldRankingStartDate = summary.WorldRankingStartDate, WorldRankingEndDate = summary.WorldRankingEndDate };
			});

			server.Add<SendWeeklyRankOvertakeShareReward, SendWeeklyRankOvertakeShareRewardResponseDto>("sendweeklyrankovertakesharereward", (request, account) =>
			{
				InventoryHelper.AddHandleFreeVsPaid(account.Summary.PlayerId, account.Player.Inventory, eItemTypeId.CoinFree, (int)GameDefinitions.DEF_SHARE_RANK_OVERTAKE_COIN_REWARD_AMT, "RankOvertakeShare");
				return new SendWeeklyRankOvertakeShareRewardResponseDto { Status = OperationStatus.Success };
			});
		}

		/// <summary>
		/// Rows Ranking,FromRank,ToRank,ItemType,Amount,WorldRankingInvite; rows of one range make one
		/// entry; the first range's rewards are the board's top rewards.
		/// </summary>
		static void ReadRewards(string file)
		{
			Csv csv = new Csv(File.ReadAllText(file));
			while (csv.reader.ReadNextRecord())
			{
				eRankingId type = csv.GetEnum<eRankingId>("Ranking");
				LeaderboardDto.RewardsInfo info;
				if (!rewards.TryGetValue(type, out info))
				{
					rewards[type] = info = new LeaderboardDto.RewardsInfo { Entries = new List<LeaderboardDto.RewardsInfo.Entry>() };
				}
				int from = csv.GetInt("FromRank");
				LeaderboardDto.RewardsInfo.Entry entry = info.Entries.Find(e => e.FromRank == from);
				if (entry == null)
				{
					info.Entries.Add(entry = new LeaderboardDto.RewardsInfo.Entry { FromRank = from, ToRank = csv.GetInt("ToRank"), Rewards = new List<LeaderboardDto.Reward>(), WorldRankingInvite = csv.GetBool("WorldRankingInvite") });
				}
				entry.Rewards.Add(new LeaderboardDto.Reward { ItemType = csv.GetEnum<eItemTypeId>("ItemType"), Amount = csv.GetInt("Amount") });
				info.MaxRewardList = info.Entries[0].Rewards;
			}
		}
	}
}
