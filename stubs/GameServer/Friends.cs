// Stands in for the service's friend requests: friends and follows, their progression, likes, and invites by Line.
using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	/// <summary>
	/// A request sent to a player makes the sender follow them and puts the request in their inbox;
	/// confirming it makes both best friends (follow and follower of each other), stopping undoes
	/// the sender's side. Closeness 1 stands for a follow, as the friend panels read it.
	/// </summary>
	public static class Friends
	{
		public static Account FindPlayer(GameServer server, string playerId)
		{
			foreach (Account account in server.Store.All)
			{
				if (account.Summary.PlayerId == playerId)
				{
					return account;
				}
			}
			return null;
		}

		/// <summary>
		/// What account keeps about another player, made on first use.
		/// </summary>
		public static FriendDto Relation(Account account, string playerId)
		{
			FriendDto friend = account.Friends.Friends.Find(f => f.PlayerId == playerId);
			if (friend == null)
			{
				friend = new FriendDto(playerId);
				account.Friends.Friends.Add(friend);
			}
			return friend;
		}

		/// <summary>
		/// The other player as account sees them: their summary and account's relation to them.
		/// </summary>
		public static FriendDetailsDto Details(Account account, Account other)
		{
			PlayerSummaryDto summary = other.Summary;
			FriendDto f = account.Friends.Friends.Find(r => r.PlayerId == summary.PlayerId) ?? new FriendDto(summary.PlayerId);
			return new FriendDetailsDto
			{
				PlayerId = summary.PlayerId, Name = summary.Name, Xp = summary.Xp, Class = summary.Class, FacebookId = summary.FacebookId, FacebookProfilePictureId = summary.FacebookId,
				MyCloseness = f.MyCloseness, TheirCloseness = f.TheirCloseness, IsFavourite = f.IsFavourite, IsFriend = f.IsFriend,
				IsFacebookFriend = f.IsFacebookFriend, IsFollower = f.IsFollower, IsFollowing = f.IsFollowing,
				MainCharacter = summary.MainHero, SubCharacter = summary.SubHero, DecorationSelection = summary.DecorationSelection,
				TotalStarstick = summary.TotalStarstick, TotalTreasure = summary.TotalTreasure, TotalAllClear = summary.TotalAllClear,
				WeeklyHighScore = Rankings.WeeklyScore(summary), AllTimeHighScore = summary.Score.AllTimeHigh.Score, LastLoginTicks = summary.LastLoginTicks,
				CanReceiveElixir = f.IsFriend, ElixirCooldownEndTicks = f.ElixirCooldownEndTicks, RequestElixirCooldownEndTicks = f.RequestElixirCooldownEndTicks,
				IsNewFriend = f.IsNewFriend, IsNewFollower = f.IsNewFollower, IsNewFollowing = f.IsNewFollowing
			};
		}

		/// <summary>
		/// The blocks offered at a stage's start: the other players who have a character, best friends first,
		/// then those the player follows.
		/// </summary>
		public static List<FriendDetailsDto> BlockSelection(GameServer server, Account account)
		{
			List<FriendDetailsDto> list = new List<FriendDetailsDto>();
			foreach (Account other in server.Store.All)
			{
				if (other != account && other.Summary.MainHero.Id != eCharacterId.NULL)
				{
					list.Add(Details(account, other));
				}
			}
			list.Sort((x, y) => (y.IsFriend ? 2 : y.IsFollowing ? 1 : 0).CompareTo(x.IsFriend ? 2 : x.IsFollowing ? 1 : 0));
			return list;
		}

		/// <summary>
		/// For StageClear: whether the result offers a friend request to the player whose block helped
		/// (reply.ShowFriendRequest), that is a player kept here whom the player does not follow yet.
		/// </summary>
		public static bool OffersFriendRequest(GameServer server, Account account, string friendPlayerId)
		{
			return !string.IsNullOrEmpty(friendPlayerId) && FindPlayer(server, friendPlayerId) != null && !Relation(account, friendPlayerId).IsFollowing;
		}

		static List<FriendDetailsDto> List(GameServer server, Account account, bool bestFriends, bool follows, bool followers)
		{
			List<FriendDetailsDto> list = new List<FriendDetailsDto>();
			foreach (FriendDto f in account.Friends.Friends)
			{
				Account other = FindPlayer(server, f.PlayerId);
				if (other != null && ((bestFriends && f.IsFriend) || (follows && f.IsFollowing) || (followers && f.IsFollower)))
				{
					list.Add(Details(account, other));
				}
			}
			return list;
		}

		/// <summary>
		/// The likes of playerId: the players who like it.
		/// </summary>
		static int LikeCount(GameServer server, string playerId)
		{
			int count = 0;
			foreach (Account other in server.Store.All)
			{
				count += other.Likes.LikedPlayerIds.Contains(playerId) ? 1 : 0;
			}
			return count;
		}

		/// <summary>
		/// Whether account likes other, or may like them back (other likes account) for the reward.
		/// </summary>
		static eLikeStatus LikeStatus(Account account, Account other)
		{
			if (account.Likes.LikedPlayerIds.Contains(other.Summary.PlayerId))
			{
				return eLikeStatus.Liking;
			}
			bool likesBack = other.Likes.LikedPlayerIds.Contains(account.Summary.PlayerId) && !account.Likes.ClaimedPlayerIds.Contains(other.Summary.PlayerId);
			return likesBack ? eLikeStatus.Give_Like : eLikeStatus.NotSent;
		}

		public static void Register(GameServer server)
		{
			server.Add<GetFriends, GetFriendsResponseDto>("GetFriends", (request, account) =>
			{
				GetFriendsResponseDto reply = new GetFriendsResponseDto { Status = OperationStatus.Success, Friends = List(server, account, request.BestFriends, request.Follows, request.Followers) };
				ClearNew(account, request.ClearNotification, null);
				return reply;
			});

			// The entries the player has seen lose their "new" marks in the lists named.
			server.Add<UpdateViewedFriend, GetFriendsResponseDto>("UpdateViewedFriend", (request, account) =>
			{
				ClearNew(account, request.BestFriends ? FriendDto.eClearNotification.FRIEND : request.Follows ? FriendDto.eClearNotification.FOLLOWING : FriendDto.eClearNotification.FOLLOWER, request.friendIdList);
				return new GetFriendsResponseDto { Status = OperationStatus.Success };
			});

			// Refused for an unknown player or oneself. Cancel takes back a request not yet answered.
			server.Add<SendFriendRequest, SendFriendRequestResponseDto>("SendFriendRequest", (request, account) =>
			{
				Account other = FindPlayer(server, request.ToPlayerId);
				if (other == null || other == account)
				{
					return new SendFriendRequestResponseDto { Status = OperationStatus.Failure };
				}
				other.Inbox.RemoveAll(m => m.MessageType == eInboxMessageType.ADD_FRIEND_REQ && m.MessageFromId == account.Summary.PlayerId);
				if (!request.Cancel)
				{
					Follow(account, other);
					Inbox.Send(other, account, eInboxMessageType.ADD_FRIEND_REQ, eItemTypeId.NULL, 0, "Friend request");
				}
				return new SendFriendRequestResponseDto { Status = OperationStatus.Success };
			});

			// Accepting makes both best friends and pays the diamonds while the player has fewer
			// best friends than the reward cap; either answer removes the request from the inbox.
			server.Add<ConfirmFriendRequest, ConfirmFriendRequestResponseDto>("ConfirmFriendRequest", (request, account) =>
			{
				Account other = FindPlayer(server, request.FriendPlayerId);
				if (other == null || account.Inbox.RemoveAll(m => m.MessageContentKey == request.MessageContentKey && m.MessageType == eInboxMessageType.ADD_FRIEND_REQ) == 0)
				{
					return new ConfirmFriendRequestResponseDto { Status = OperationStatus.Failure };
				}
				bool already = Relation(account, other.Summary.PlayerId).IsFriend;
				if (!request.Cancel && !already)
				{
					if (account.Friends.Friends.FindAll(f => f.IsFriend).Count < (int)GameDefinitions.DEF_BEST_FRIEND_REWARD_MAX_COUNT)
					{
						InventoryHelper.AddHandleFreeVsPaid(account.Summary.PlayerId, account.Player.Inventory, eItemTypeId.DiamondFree, (int)GameDefinitions.DEF_BEST_FRIEND_REWARD_DIAMOND_AMT, "BestFriend");
					}
					Follow(account, other);
					Relation(account, other.Summary.PlayerId).IsFriend = Relation(account, other.Summary.PlayerId).IsNewFriend = true;
					Relation(other, account.Summary.PlayerId).IsFriend = Relation(other, account.Summary.PlayerId).IsNewFriend = true;
				}
				return new ConfirmFriendRequestResponseDto { Status = OperationStatus.Success, IsAlreadyFriend = already };
			});

			// The player no longer follows the friend (nor is their best friend); the friend still follows.
			server.Add<StopFollowingFriend, GetFriendsResponseDto>("StopFollowingFriend", (request, account) =>
			{
				Account other = FindPlayer(server, request.FriendPlayerId);
				if (other == null)
				{
					return new GetFriendsResponseDto { Status = OperationStatus.Failure };
				}
				FriendDto mine = Relation(account, other.Summary.PlayerId);
				FriendDto theirs = Relation(other, account.Summary.PlayerId);
				mine.IsFriend = mine.IsFollowing = mine.IsNewFriend = mine.IsNewFollowing = false;
				mine.MyCloseness = 0;
				theirs.IsFriend = theirs.IsFollower = theirs.IsNewFriend = theirs.IsNewFollower = false;
				theirs.TheirCloseness = 0;
				return new GetFriendsResponseDto { Status = OperationStatus.Success, Friends = new List<FriendDetailsDto> { Details(account, other) } };
			});

			// Each friend's progression, in the order asked (for their avatars on the map); none for an unknown id.
			server.Add<GetFriendsProgression, GetFriendsProgressionResponseDto>("getfriendsprogression", (request, account) => new GetFriendsProgressionResponseDto
			{
				Progression = request.FriendsPlayerId.ConvertAll(id => FindPlayer(server, id) == null ? null : FindPlayer(server, id).Progression)
			});

			server.Add<GetLike, GetLikeResponseDto>("getlike", (request, account) =>
			{
				Account other = FindPlayer(server, request.playerId);
				return new GetLikeResponseDto { LikeCount = LikeCount(server, request.playerId), LikeStatus = other == null ? eLikeStatus.NULL : LikeStatus(account, other) };
			});

			// Liking back a player who likes you pays the coin reward once per player.
			server.Add<LikeFriend, LikeFriendResponseDto>("likefriend", (request, account) =>
			{
				Account other = FindPlayer(server, request.playerId);
				if (other == null || other == account)
				{
					return new LikeFriendResponseDto { status = OperationStatus.Failure };
				}
				LikeFriendResponseDto reply = new LikeFriendResponseDto { status = OperationStatus.Success };
				if (LikeStatus(account, other) == eLikeStatus.Give_Like)
				{
					reply.AddCoin = (int)GameDefinitions.DEF_PER_FRIEND_RATE_COIN_REWARD_AMT;
					InventoryHelper.AddHandleFreeVsPaid(account.Summary.PlayerId, account.Player.Inventory, eItemTypeId.Coin, reply.AddCoin, "BentoLike");
					account.Likes.ClaimedPlayerIds.Add(request.playerId);
				}
				if (!account.Likes.LikedPlayerIds.Contains(request.playerId))
				{
					account.Likes.LikedPlayerIds.Add(request.playerId);
				}
				reply.LikeCount = LikeCount(server, request.playerId);
				reply.LikeStatus = LikeStatus(account, other);
				return reply;
			});

			server.Add<UnlikeFriend, UnlikeFriendResponseDto>("unlikefriend", (request, account) =>
			{
				Account other = FindPlayer(server, request.playerId);
				if (other == null)
				{
					return new UnlikeFriendResponseDto { status = OperationStatus.Failure };
				}
				account.Likes.LikedPlayerIds.Remove(request.playerId);
				return new UnlikeFriendResponseDto { status = OperationStatus.Success, LikeCount = LikeCount(server, request.playerId), LikeStatus = LikeStatus(account, other) };
			});

			// The likes the player got reach a reward level at each of the like counts of the
			// medal shop's like-count reward (its pay amounts per level); a level not yet held is
			// added to the decoration boosts and reported.
			server.Add<CheckForLikedReward, CheckForLikedRewardResponseDto>("CheckForLikedReward", (request, account) =>
			{
				int likes = LikeCount(server, account.Summary.PlayerId);
				List<float> levels = server.Data.Shop.FindById(eShopId.SHP_BOOST_NOTHING_FAVORITE_COUNT_REWARD).payMedalAmounts;
				int level = levels.FindAll(n => n <= likes).Count;
				int held = InventoryHelper.GetBoostAmount(account.Player.Inventory.DecorationBoosts, eSkillId.DECORATION_LIKES_BOOST);
				CheckForLikedRewardResponseDto reply = new CheckForLikedRewardResponseDto { Status = OperationStatus.Success, CurrentLikeCount = likes, RewardGained = -1 };
				reply.NextRewardLikeCount = level < levels.Count ? (int)levels[level] : -1;
				if (level > held)
				{
					InventoryHelper.AddBoost(account.Player.Inventory.DecorationBoosts, eSkillId.DECORATION_LIKES_BOOST, level - held);
					reply.RewardGained = level;
				}
				return reply;
			});

			server.Add<GetFriendsInvited, FriendsInvitedGetResponseDto>("getfriendsinvited", (request, account) => new FriendsInvitedGetResponseDto
			{
				FriendsInvited = account.Friends.FriendsInvited, FriendsAlreadyOn = account.Friends.FriendsAlreadyOn,
				SuccessfullyInvitedCount = account.Friends.SuccessfullyInvitedCount, HasSharedViaLine = account.Friends.SharedViaLine,
				PerFriendInviteCoinRewardAmt = SocialHelper.GetCoinRewardAmount(server.Store.Campaigns), PerFriendInviteElixirRewardAmt = SocialHelper.GetElixirRewardAmount(server.Store.Campaigns)
			});

			server.Add<SharedViaLine, SharedViaLineResponseDto>("sharedvialine", (request, account) =>
			{
				account.Friends.SharedViaLine = true;
				return new SharedViaLineResponseDto { status = OperationStatus.Success };
			});

			// A player who came by a Line invite (the inviter's id without "player_") counts once as
			// the inviter's invited friend, and the inviter gets the per-friend invite reward.
			server.Add<ReferredByLine, ReferredByLineResponseDto>("referredbyline", (request, account) =>
			{
				Account inviter = FindPlayer(server, "player_" + request.ReferById);
				if (inviter == null || inviter == account || account.Friends.InvitationClaimed)
				{
					return new ReferredByLineResponseDto { status = OperationStatus.Failure };
				}
				account.Friends.InvitationClaimed = true;
				inviter.Friends.SuccessfullyInvitedCount++;
				Inbox.Send(inviter, account, eInboxMessageType.CLAIM_ITEM, eItemTypeId.Coin, SocialHelper.GetCoinRewardAmount(server.Store.Campaigns), "Invited friend joined",
					"extraReward;" + eItemTypeId.Elixir + ";" + SocialHelper.GetElixirRewardAmount(server.Store.Campaigns));
				return new ReferredByLineResponseDto { status = OperationStatus.Success };
			});
		}

		/// <summary>
		/// account follows other: closeness 1 at least on both sides, new for both.
		/// </summary>
		static void Follow(Account account, Account other)
		{
			FriendDto mine = Relation(account, other.Summary.PlayerId);
			FriendDto theirs = Relation(other, account.Summary.PlayerId);
			mine.IsNewFollowing |= !mine.IsFollowing;
			theirs.IsNewFollower |= !theirs.IsFollower;
			mine.IsFollowing = theirs.IsFollower = true;
			mine.MyCloseness = System.Math.Max(mine.MyCloseness, 1);
			theirs.TheirCloseness = System.Math.Max(theirs.TheirCloseness, 1);
		}

		/// <summary>
		/// Clears the "new" marks of one list (or all), for the ids given or for everyone.
		/// </summary>
		static void ClearNew(Account account, FriendDto.eClearNotification which, List<string> ids)
		{
			bool all = which == FriendDto.eClearNotification.ALL;
			foreach (FriendDto f in account.Friends.Friends)
			{
				if (ids != null && !ids.Contains(f.PlayerId))
				{
					continue;
				}
				f.IsNewFriend &= !(all || which == FriendDto.eClearNotification.FRIEND);
				f.IsNewFollowing &= !(all || which == FriendDto.eClearNotification.FOLLOWING);
				f.IsNewFollower &= !(all || which == FriendDto.eClearNotification.FOLLOWER);
			}
		}
	}
}
