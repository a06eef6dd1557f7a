// Stands in for the service's inbox requests: the messages, their claims, elixir gifts and requests between friends.
using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	/// <summary>
	/// Messages carry their item as the inbox panel reads it: ItemType and ItemCount (with
	/// "eSkillId;x" / "eCharacterId;x"), an "extraReward;type;n" or ranking "ITY_&lt;type&gt;;n[;skill]"
	/// parameters. A claim grants them through InventoryHelper / GachaHelper and removes the message.
	/// </summary>
	public static class Inbox
	{
		public static MessageDto Send(Account to, Account from, eInboxMessageType type, eItemTypeId item, int count, string subject, params string[] messageParams)
		{
			string key = Guid.NewGuid().ToString("N");
			MessageDto message = new MessageDto
			{
				Id = key, MessageContentKey = key, MessageStatus = InboxMessageStatus.New, MessageType = type, ItemType = item, ItemCount = count,
				MessageSubject = subject, MessageContent = string.Empty, MessageParams = new List<string>(messageParams), MessageTimeCreated = DateTime.UtcNow.Ticks,
				MessageFrom = from == null ? string.Empty : from.Summary.Name, MessageFromId = from == null ? string.Empty : from.Summary.PlayerId
			};
			to.Inbox.Add(message);
			to.Summary.TotalMessages = to.Inbox.Count;
			return message;
		}

		static string Param(MessageDto message, string name)
		{
			string found = message.MessageParams.Find(p => p.StartsWith(name + ";"));
			return found == null ? null : found.Split(';')[1];
		}

		/// <summary>
		/// The items of a message: type, amount and the skill or character it names.
		/// </summary>
		static List<InboxClaimItemResponseDto.ClaimedReward> Rewards(MessageDto message)
		{
			List<InboxClaimItemResponseDto.ClaimedReward> rewards = new List<InboxClaimItemResponseDto.ClaimedReward>();
			if (message.ItemType != eItemTypeId.NULL)
			{
				string skill = Param(message, "eSkillId");
				rewards.Add(new InboxClaimItemResponseDto.ClaimedReward { itemType = message.ItemType, itemAmount = message.ItemCount, skillId = skill == null ? eSkillId.NULL : (eSkillId)Enum.Parse(typeof(eSkillId), skill) });
			}
			foreach (string p in message.MessageParams)
			{
				string[] parts = p.Split(';');
				bool ranking = message.ItemType == eItemTypeId.NULL && parts[0].StartsWith("ITY_");
				if (ranking || parts[0] == "extraReward")
				{
					eItemTypeId type = (eItemTypeId)Enum.Parse(typeof(eItemTypeId), ranking ? parts[0].Substring(4) : parts[1]);
					rewards.Add(new InboxClaimItemResponseDto.ClaimedReward { itemType = type, itemAmount = int.Parse(parts[ranking ? 1 : 2]), skillId = ranking && parts.Length > 2 ? (eSkillId)Enum.Parse(typeof(eSkillId), parts[2]) : eSkillId.NULL });
				}
			}
			return rewards;
		}

		static void Grant(GameServer server, Account account, MessageDto message, InboxClaimItemResponseDto.ClaimedReward reward, InboxClaimItemResponseDto reply)
		{
			InventoryDto inventory = account.Player.Inventory;
			bool isNew;
			switch (reward.itemType)
			{
				case eItemTypeId.CharacterXp:
					ClaimCharacterXp(server, account, message, reply);
					return;
				case eItemTypeId.Character:
					GachaHelper.AddCharacter(inventory, (eCharacterId)Enum.Parse(typeof(eCharacterId), Param(message, "eCharacterId")), server.Data.Tables, out isNew);
					break;
				case eItemTypeId.SkillBoost:
					InventoryHelper.AddBoost(inventory, reward.skillId, reward.itemAmount, server.Data.Tables.SkillData, server.Data.Shop);
					break;
				case eItemTypeId.InvitationAddon:
					Rankings.ClaimInvite(account, Param(message, "worldInviteStart"), Param(message, "worldInviteEnd"), reply);
					return;
				default:
					InventoryHelper.AddHandleFreeVsPaid(account.Summary.PlayerId, inventory, reward.itemType, reward.itemAmount, "Inbox");
					break;
			}
			InboxClaimItemResponseDto.ClaimedReward listed = reply.ClaimedRewardList.Find(r => r.itemType == reward.itemType && r.skillId == reward.skillId);
			if (listed == null)
			{
				reply.ClaimedRewardList.Add(listed = new InboxClaimItemResponseDto.ClaimedReward { itemType = reward.itemType, skillId = reward.skillId });
			}
			listed.itemAmount += reward.itemAmount;
		}

		/// <summary>
		/// A helper's character XP (a "msg_charxp" message: helpers, main XP, sub XP) raises the main and sub of the
		/// player's first lunch box (PlayerHelper.GetInboxCharacterXp, within the level its characters' ranks allow);
		/// the reply carries both level-ups and the XP, as UIClaimFriendCharacterXp plays them.
		/// </summary>
		static void ClaimCharacterXp(GameServer server, Account account, MessageDto message, InboxClaimItemResponseDto reply)
		{
			PlayerDto player = account.Player;
			CharacterData characters = server.Data.Tables.CharacterData;
			int ranks = InventoryHelper.GetCombinedTotalRankValue(player.Inventory, characters, server.Data.Tables.SkillData);
			LunchBoxItemDto lunchBox = player.LunchBoxSelection[0];
			reply.CharXPReward = new[] { int.Parse(message.MessageParams[1]), int.Parse(message.MessageParams[2]) };
			reply.LevelUpMainCharacter = PlayerHelper.GetInboxCharacterXp(player, lunchBox.MainCharacter, reply.CharXPReward[0], ranks, characters);
			reply.LevelUpSubCharacter = lunchBox.SubCharacter == eCharacterId.NULL ? null : PlayerHelper.GetInboxCharacterXp(player, lunchBox.SubCharacter, reply.CharXPReward[1], ranks, characters);
			Console.WriteLine("  " + account.Summary.PlayerId + " claims character XP: " + lunchBox.MainCharacter + " level " + reply.LevelUpMainCharacter.FromLevel + " -> " + reply.LevelUpMainCharacter.ToLevel
				+ (reply.LevelUpSubCharacter == null ? "" : ", " + lunchBox.SubCharacter + " level " + reply.LevelUpSubCharacter.FromLevel + " -> " + reply.LevelUpSubCharacter.ToLevel));
		}

		/// <summary>
		/// Only a friend gets gifts and requests, one each per cooldown (the reply's send interval).
		/// </summary>
		static Account Friend(GameServer server, Account account, string playerId)
		{
			Account other = Friends.FindPlayer(server, playerId);
			return other != null && Friends.Relation(account, playerId).IsFriend ? other : null;
		}

		static long Cooldown()
		{
			return DateTime.UtcNow.Ticks + TimeSpan.FromSeconds(new GetPlayerResponseDto().SendElixirIntervalSecs).Ticks;
		}

		public static void Register(GameServer server)
		{
			// The event inbox (candy event) keeps no messages here.
			server.Add<GetInbox, GetInboxResponseDto>("getinbox", (request, account) =>
			{
				account.Summary.TotalMessages = account.Inbox.Count;
				return new GetInboxResponseDto { Messages = request.IsEventInbox ? new List<MessageDto>() : new List<MessageDto>(account.Inbox), RefreshToken = request.RefreshToken, Updated = true };
			});

			// One message by key, or every message with items ("ClaimAll"); requests stay.
			server.Add<InboxClaimItem, InboxClaimItemResponseDto>("inboxclaimitem", (request, account) =>
			{
				bool all = request.MessageContentKey == "ClaimAll";
				List<MessageDto> claimed = account.Inbox.FindAll(m => all ? m.MessageType != eInboxMessageType.ADD_FRIEND_REQ && m.MessageType != eInboxMessageType.ELIXIR_GIFT_REQ && Rewards(m).Count > 0 : m.MessageContentKey == request.MessageContentKey);
				InboxClaimItemResponseDto reply = new InboxClaimItemResponseDto { Status = claimed.Count > 0 || all ? OperationStatus.Success : OperationStatus.Failure, ClaimedRewardList = new List<InboxClaimItemResponseDto.ClaimedReward>() };
				foreach (MessageDto message in claimed)
				{
					foreach (InboxClaimItemResponseDto.ClaimedReward reward in Rewards(message))
					{
						Grant(server, account, message, reward, reply);
					}
					account.Inbox.Remove(message);
				}
				account.Summary.TotalMessages = account.Inbox.Count;
				reply.totalInboxClaimed = claimed.Count;
				reply.InventoryDto = account.Player.Inventory;
				reply.Summary = account.Summary;
				return reply;
			});

			// Elixir (more during the extra-elixir campaign) to a friend's inbox, refused while the
			// last gift to them cools down.
			server.Add<SendElixirGift, SendElixirGiftResponseDto>("SendElixirGift", (request, account) =>
			{
				Account other = Friend(server, account, request.ToPlayerId);
				FriendDto relation = Friends.Relation(account, request.ToPlayerId);
				if (other == null || relation.ElixirCooldownEndTicks > DateTime.UtcNow.Ticks)
				{
					return new SendElixirGiftResponseDto { Status = OperationStatus.Failure, ElixirCooldownEndTicks = relation.ElixirCooldownEndTicks };
				}
				int amount = CampaignHelper.GetCampaignParam(server.Store.Campaigns.Find(c => c.CampaignId == eCampaignId.ELIXIR_GIFT_EXTRA_ELIXIR), eItemTypeId.ElixirFree.ToString(), 1);
				relation.ElixirCooldownEndTicks = Cooldown();
				Send(other, account, eInboxMessageType.CLAIM_ITEM, eItemTypeId.Elixir, amount, "Elixir gift");
				return new SendElixirGiftResponseDto { Status = OperationStatus.Success, ElixirCooldownEndTicks = relation.ElixirCooldownEndTicks, ElixirSentAmount = amount };
			});

			server.Add<SendElixirGiftRequest, RequestElixirGiftResponseDto>("sendElixirGiftRequest", (request, account) =>
			{
				Account other = Friend(server, account, request.toPlayerId);
				FriendDto relation = Friends.Relation(account, request.toPlayerId);
				if (other == null || relation.RequestElixirCooldownEndTicks > DateTime.UtcNow.Ticks)
				{
					return new RequestElixirGiftResponseDto { Status = OperationStatus.Failure, RequestElixirCooldownEndTicks = relation.RequestElixirCooldownEndTicks };
				}
				relation.RequestElixirCooldownEndTicks = Cooldown();
				Send(other, account, eInboxMessageType.ELIXIR_GIFT_REQ, eItemTypeId.Elixir, 1, "Elixir request");
				return new RequestElixirGiftResponseDto { Status = OperationStatus.Success, RequestElixirCooldownEndTicks = relation.RequestElixirCooldownEndTicks };
			});

			// Answering a friend's request sends them the elixir asked for.
			server.Add<ReplyElixirGiftRequest, SendInboxResponseDto>("replyElixirGiftRequest", (request, account) =>
			{
				MessageDto asked = account.Inbox.Find(m => m.MessageContentKey == request.MessageContentKey && m.MessageType == eInboxMessageType.ELIXIR_GIFT_REQ && m.MessageFromId == request.toPlayerId);
				Account other = Friends.FindPlayer(server, request.toPlayerId);
				if (asked == null || other == null)
				{
					return new SendInboxResponseDto { Status = OperationStatus.Failure };
				}
				account.Inbox.Remove(asked);
				account.Summary.TotalMessages = account.Inbox.Count;
				Send(other, account, eInboxMessageType.CLAIM_ITEM, asked.ItemType, asked.ItemCount, "Elixir gift", "replyRequestElixir");
				return new SendInboxResponseDto { Status = OperationStatus.Success };
			});
		}
	}
}
