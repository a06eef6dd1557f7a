// Stands in for the service's character lottery: gacha and gachainstallmentpay.
using System;
using System.Collections.Generic;
using JsonFx.Json;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	public static class Gacha
	{
		/// <summary>
		/// What a draw found before it added its characters, kept while its retry may still come.
		/// </summary>
		class Drawn
		{
			public bool IsHero;
			public bool IsPremium;
			public List<CharacterDto> Characters;
			public List<LunchBoxItemDto> LunchBoxSelection;
		}

		public static void Register(GameServer server)
		{
			GameDataCommon data = server.Data.Tables;
			// Seeded, so that a run of the same draws gives the same characters.
			Random random = new Random(1);
			Dictionary<Account, Drawn> retries = new Dictionary<Account, Drawn>();

			// A draw from the player's gacha list (GachaHelper.GetGachaList), paid as OnGachaPay pays it; a premium
			// draw takes DEF_GACHA_COUNT_PREMIUM different characters. Each joins the inventory by GachaHelper's
			// InventoryDto rules and, when new, the lunch box (AutoAddCharacterToLunchBox). While a RETRY_GACHA
			// campaign runs, the draw may be retried once: the characters and lunch box go back to what they were
			// and are drawn again unpaid; the reply then carries that earlier state, which the client adds to.
			server.Add<TelreVo.Game.ServiceModel.Dtos.Gacha, GachaResponseDto>("gacha", (request, account) =>
			{
				PlayerDto player = account.Player;
				Drawn drawn;
				if (request.IsRetry)
				{
					if (!retries.TryGetValue(account, out drawn))
					{
						return new GachaResponseDto { status = OperationStatus.Failure };
					}
					retries.Remove(account);
					player.Inventory.Characters = Copy(drawn.Characters);
					player.LunchBoxSelection = PlayerHelper.CloneLunchBox(drawn.LunchBoxSelection);
				}
				else
				{
					drawn = new Drawn { IsHero = request.IsHero, IsPremium = request.IsPremium, Characters = Copy(player.Inventory.Characters), LunchBoxSelection = PlayerHelper.CloneLunchBox(player.LunchBoxSelection) };
					List<eCharacterId> candidates = GachaHelper.GetGachaList(player, account.Progression, request.IsHero, data.CharacterData, data.ProgressionData);
					if (candidates.Count < (request.IsPremium ? (int)GameDefinitions.DEF_GACHA_COUNT_PREMIUM : 1) || !CanPay(player.Inventory, request.IsHero, request.IsPremium))
					{
						return new GachaResponseDto { status = OperationStatus.Failure };
					}
					GachaHelper.OnGachaPay(player.Id, player.Inventory, request.IsHero, request.IsPremium);
					retries.Remove(account);
					if (server.Store.Campaigns.Exists(c => c.CampaignId == eCampaignId.RETRY_GACHA && CampaignHelper.IsCampaignActive(c, DateTime.UtcNow)))
					{
						retries[account] = drawn;
					}
				}

				List<eCharacterId> pool = GachaHelper.GetGachaList(player, account.Progression, drawn.IsHero, data.CharacterData, data.ProgressionData);
				GachaResponseDto reply = new GachaResponseDto { status = OperationStatus.Success, IsRetry = request.IsRetry, HasRetry = retries.ContainsKey(account) };
				if (request.IsRetry)
				{
					reply.Characters = Copy(player.Inventory.Characters);
					reply.LunchBoxSelection = PlayerHelper.CloneLunchBox(player.LunchBoxSelection);
				}
				if (drawn.IsPremium)
				{
					reply.CharacterList = new List<eCharacterId>();
					reply.newFlagList = new List<bool>();
				}
				for (int n = drawn.IsPremium ? (int)GameDefinitions.DEF_GACHA_COUNT_PREMIUM : 1; n > 0 && pool.Count > 0; n--)
				{
					eCharacterId id = Pick(pool, data.CharacterData, random);
					pool.Remove(id);
					bool isNew;
					GachaHelper.AddCharacter(player.Inventory, id, data, out isNew);
					if (isNew)
					{
						PlayerHelper.AutoAddCharacterToLunchBox(player.LunchBoxSelection, id, data.CharacterData);
					}
					reply.CharacterId = reply.CharacterId == eCharacterId.NULL ? id : reply.CharacterId;
					reply.IsNewCharacter = reply.CharacterId == id ? isNew : reply.IsNewCharacter;
					if (reply.CharacterList != null)
					{
						reply.CharacterList.Add(id);
						reply.newFlagList.Add(isNew);
					}
				}
				account.Summary.MainHero = InventoryHelper.GetCharacter(player.Inventory, player.LunchBoxSelection[0].MainCharacter) ?? new CharacterDto();
				account.Summary.SubHero = InventoryHelper.GetCharacter(player.Inventory, player.LunchBoxSelection[0].SubCharacter) ?? new CharacterDto();
				return reply;
			});

			// One instalment toward a normal draw, as UIGacha_InstallmentPay pays it: a tab of coins, or the whole
			// remainder in diamonds; the coins paid go to the draw's saved gacha coins.
			server.Add<GachaInstallmentPay, GachaInstallmentPayResponseDto>("gachainstallmentpay", (request, account) =>
			{
				InventoryDto inventory = account.Player.Inventory;
				int cost = request.PayByDiamond ? GachaHelper.GetGachaInstallmentRemain(inventory, request.IsHero) : GachaHelper.GetGachaInstallmentPay(request.IsHero);
				int price = request.PayByDiamond ? InventoryHelper.ConvertCoinToDiamond(cost) : cost;
				eItemTypeId payType = request.PayByDiamond ? eItemTypeId.Diamond : eItemTypeId.Coin;
				if (cost <= 0 || !InventoryHelper.CanAdd(inventory, payType, -price))
				{
					return new GachaInstallmentPayResponseDto { status = OperationStatus.Failure };
				}
				InventoryHelper.AddHandleFreeVsPaid(account.Player.Id, inventory, payType, -price, "GachaInstallment");
				if (request.IsHero)
				{
					inventory.HeroGachaCoin += cost;
				}
				else
				{
					inventory.MonsterGachaCoin += cost;
				}
				return new GachaInstallmentPayResponseDto { status = OperationStatus.Success };
			});
		}

		/// <summary>
		/// Whether GachaHelper.OnGachaPay can pay the draw whole: a ticket (normal draws), the coins still owed,
		/// else diamonds (the premium price, or a monster draw's owed coins converted).
		/// </summary>
		static bool CanPay(InventoryDto inventory, bool isHero, bool isPremium)
		{
			if (!isPremium && InventoryHelper.CanAdd(inventory, isHero ? eItemTypeId.HeroGachaTicket : eItemTypeId.MonsterGachaTicket, -1))
			{
				return true;
			}
			int coins = GachaHelper.GetGachaCost(isHero, isPremium) - (isPremium ? 0 : isHero ? inventory.HeroGachaCoin : inventory.MonsterGachaCoin);
			if (InventoryHelper.CanAdd(inventory, eItemTypeId.Coin, -coins))
			{
				return true;
			}
			if (isPremium)
			{
				return InventoryHelper.CanAdd(inventory, eItemTypeId.Diamond, -GachaHelper.GetPremiumGachaDiamondCost(isHero));
			}
			return !isHero && InventoryHelper.CanAdd(inventory, eItemTypeId.Diamond, -InventoryHelper.ConvertCoinToDiamond(coins));
		}

		/// <summary>
		/// One of the candidates, each as likely as its gachaProbability.
		/// </summary>
		static eCharacterId Pick(List<eCharacterId> pool, CharacterData characters, Random random)
		{
			float total = 0f;
			foreach (eCharacterId id in pool)
			{
				total += characters.GetProperties(id).gachaProbability;
			}
			float roll = (float)random.NextDouble() * total;
			foreach (eCharacterId id in pool)
			{
				roll -= characters.GetProperties(id).gachaProbability;
				if (roll < 0f)
				{
					return id;
				}
			}
			return pool[pool.Count - 1];
		}

		static List<CharacterDto> Copy(List<CharacterDto> characters)
		{
			return JsonReader.Deserialize<List<CharacterDto>>(JsonWriter.Serialize(characters));
		}
	}
}
