/*
 * Applies inventory changes to a player's InventoryDto in place and derives values from it.
 * Currency changes go through AddHandleFreeVsPaid or the per-currency methods, which log analytics
 * and split a spend between free and paid balances before the private Add refuses any change that
 * would go negative and raises lifetime history counters on gains. Boost counts live in BoostDto
 * lists chosen by GetBoostList, and AssignBoostToCharacter moves them from the inventory pool onto
 * one character. The remaining methods read the inventory together with the passed data tables to
 * count characters, sum ranks, pick the strongest character, share out experience, step through
 * legendary egg states, price coins in diamonds and resolve campaign-adjusted shop amounts.
 */
using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Game.Shared
{
	public static class InventoryHelper
	{
		/// <summary>
		/// Eggs needed for each legendary state, indexed from 0. GetReqEggCount and
		/// ConvertEggToCharacter read this table, and ConvertEggToCharacter assumes
		/// DEF_LEGENDARY_EGG_MAX_STATE_COUNT does not exceed its five entries.
		/// </summary>
		private static int[] reqEggCounts = new int[]
		{
			(int)GameDefinitions.DEF_LEGENDARY_STATE_01_REQ_EGG_COUNT,
			(int)GameDefinitions.DEF_LEGENDARY_STATE_02_REQ_EGG_COUNT,
			(int)GameDefinitions.DEF_LEGENDARY_STATE_03_REQ_EGG_COUNT,
			(int)GameDefinitions.DEF_LEGENDARY_STATE_04_REQ_EGG_COUNT,
			(int)GameDefinitions.DEF_LEGENDARY_STATE_05_REQ_EGG_COUNT
		};

		/// <summary>
		/// Pre-checks whether a change can be applied without changing invDto. Only negative
		/// amounts can fail. For Diamond, Coin and Elixir the paid and free balances are summed,
		/// because the spend methods draw on free first and then on paid. Types not listed here,
		/// including the Free variants, always pass.
		/// </summary>
		public static bool CanAdd(InventoryDto invDto, eItemTypeId type, int amount)
		{
			// Gains of any size, and zero, are always allowed.
			if (amount >= 0)
			{
				return true;
			}
			switch (type)
			{
			case eItemTypeId.Diamond:
				// Example: Diamond 5, FreeDiamond 3, amount -9 gives -1, so the spend is refused
				// even though neither balance is checked separately.
				if (invDto.Diamond + invDto.FreeDiamond + amount < 0)
				{
					return false;
				}
				break;
			case eItemTypeId.Coin:
				if (invDto.Coin + invDto.FreeCoin + amount < 0)
				{
					return false;
				}
				break;
			case eItemTypeId.Elixir:
				if (invDto.Elixir + invDto.FreeElixir + amount < 0)
				{
					return false;
				}
				break;
			case eItemTypeId.Medal:
				if (invDto.Medal + amount < 0)
				{
					return false;
				}
				break;
			case eItemTypeId.HeroGachaTicket:
				if (invDto.HeroGachaTicket + amount < 0)
				{
					return false;
				}
				break;
			case eItemTypeId.MonsterGachaTicket:
				if (invDto.MonsterGachaTicket + amount < 0)
				{
					return false;
				}
				break;
			case eItemTypeId.Candy:
				if (invDto.Candy + amount < 0)
				{
					return false;
				}
				break;
			case eItemTypeId.CandyTicket:
				if (invDto.CandyTicket + amount < 0)
				{
					return false;
				}
				break;
			}
			return true;
		}

		/// <summary>
		/// Entry point when the caller has only an item type. Paid and free variants of a currency
		/// both go to that currency's method, and the flag tells it which balance a gain belongs
		/// to. Every other type goes straight to Add, with no analytics event.
		/// </summary>
		public static bool AddHandleFreeVsPaid(string playerId, InventoryDto dto, eItemTypeId type, int amount, string source)
		{
			switch (type)
			{
			case eItemTypeId.Coin:
			case eItemTypeId.CoinFree:
				return AddCoin(playerId, dto, amount, type == eItemTypeId.CoinFree, source);
			case eItemTypeId.Diamond:
			case eItemTypeId.DiamondFree:
				return AddDiamond(playerId, dto, amount, type == eItemTypeId.DiamondFree, source);
			case eItemTypeId.Elixir:
			case eItemTypeId.ElixirFree:
				return AddElixir(playerId, dto, amount, type == eItemTypeId.ElixirFree, source);
			default:
				return Add(playerId, dto, type, amount, source);
			}
		}

		/// <summary>
		/// A gain goes wholly to the free or the paid balance, as isFree says. A spend, or zero,
		/// ignores isFree and always uses free elixir first, then paid.
		/// </summary>
		public static bool AddElixir(string PlayerId, InventoryDto invDto, int amount, bool isFree, string source)
		{
			if (amount > 0)
			{
				return Add(PlayerId, invDto, isFree ? eItemTypeId.ElixirFree : eItemTypeId.Elixir, amount, source);
			}
			// With no free elixir the whole spend falls on the paid balance, and Add refuses it if
			// the paid balance is too small.
			if (invDto.FreeElixir == 0)
			{
				return Add(PlayerId, invDto, eItemTypeId.Elixir, amount, source);
			}
			// The free balance covers the whole spend, so paid elixir is untouched.
			if (invDto.FreeElixir >= System.Math.Abs(amount))
			{
				return Add(PlayerId, invDto, eItemTypeId.ElixirFree, amount, source);
			}
			// Split case. Example: FreeElixir 30 and amount -50 give paidAmount -20, so free drops
			// by 30 to 0 and then paid drops by 20. The free deduction comes first because it is
			// the one sure to succeed.
			int paidAmount = invDto.FreeElixir + amount;
			bool freeUsed = Add(PlayerId, invDto, eItemTypeId.ElixirFree, -invDto.FreeElixir, source);
			return freeUsed && Add(PlayerId, invDto, eItemTypeId.Elixir, paidAmount, source);
		}

		/// <summary>
		/// Same free-first spending rule as AddElixir, and it also logs CoinAdd for gains or
		/// CoinUse for spends, including a zero amount, before anything is checked.
		/// </summary>
		public static bool AddCoin(string PlayerId, InventoryDto invDto, int amount, bool isFree, string source)
		{
			if (amount > 0)
			{
				Analytics.LogEvent(AnalyticsEvent.CoinAdd.ToString(), amount);
				return Add(PlayerId, invDto, isFree ? eItemTypeId.CoinFree : eItemTypeId.Coin, amount, source);
			}
			Analytics.LogEvent(AnalyticsEvent.CoinUse.ToString(), amount);
			if (invDto.FreeCoin == 0)
			{
				return Add(PlayerId, invDto, eItemTypeId.Coin, amount, source);
			}
			if (invDto.FreeCoin >= System.Math.Abs(amount))
			{
				return Add(PlayerId, invDto, eItemTypeId.CoinFree, amount, source);
			}
			// Example: FreeCoin 10 and amount -25 give paidAmount -15, so FreeCoin goes to 0 and
			// Coin drops by 15.
			int paidAmount = invDto.FreeCoin + amount;
			bool freeUsed = Add(PlayerId, invDto, eItemTypeId.CoinFree, -invDto.FreeCoin, source);
			return freeUsed && Add(PlayerId, invDto, eItemTypeId.Coin, paidAmount, source);
		}

		/// <summary>
		/// Same free-first spending rule as AddCoin, but for diamonds and with the DiamondAdd and
		/// DiamondUse events. The event is logged whether or not the change then succeeds.
		/// </summary>
		public static bool AddDiamond(string PlayerId, InventoryDto invDto, int amount, bool isFree, string source)
		{
			if (amount > 0)
			{
				Analytics.LogEvent(AnalyticsEvent.DiamondAdd.ToString(), amount);
				return Add(PlayerId, invDto, isFree ? eItemTypeId.DiamondFree : eItemTypeId.Diamond, amount, source);
			}
			Analytics.LogEvent(AnalyticsEvent.DiamondUse.ToString(), amount);
			if (invDto.FreeDiamond == 0)
			{
				return Add(PlayerId, invDto, eItemTypeId.Diamond, amount, source);
			}
			if (invDto.FreeDiamond >= System.Math.Abs(amount))
			{
				return Add(PlayerId, invDto, eItemTypeId.DiamondFree, amount, source);
			}
			// Example: FreeDiamond 4 and amount -6 give paidAmount -2, so FreeDiamond goes to 0
			// and Diamond drops by 2.
			int paidAmount = invDto.FreeDiamond + amount;
			bool freeUsed = Add(PlayerId, invDto, eItemTypeId.DiamondFree, -invDto.FreeDiamond, source);
			return freeUsed && Add(PlayerId, invDto, eItemTypeId.Diamond, paidAmount, source);
		}

		/// <summary>
		/// Logs TicketAdd or TicketUse, the latter also for zero, and then applies the change to
		/// whichever item type the caller passes.
		/// </summary>
		public static bool AddTicket(string PlayerId, InventoryDto invDto, int amount, string source, eItemTypeId type)
		{
			if (amount > 0)
			{
				Analytics.LogEvent(AnalyticsEvent.TicketAdd.ToString(), amount);
			}
			else
			{
				Analytics.LogEvent(AnalyticsEvent.TicketUse.ToString(), amount);
			}
			return Add(PlayerId, invDto, type, amount, source);
		}

		/// <summary>
		/// Logs CandyAdd or CandyUse and then applies the change to the Candy balance.
		/// </summary>
		public static bool AddCandy(string PlayerId, InventoryDto invDto, int amount, string source)
		{
			if (amount > 0)
			{
				Analytics.LogEvent(AnalyticsEvent.CandyAdd.ToString(), amount);
			}
			else
			{
				Analytics.LogEvent(AnalyticsEvent.CandyUse.ToString(), amount);
			}
			return Add(PlayerId, invDto, eItemTypeId.Candy, amount, source);
		}

		/// <summary>
		/// Logs CandyTicketAdd or CandyTicketUse and then applies the change to the CandyTicket
		/// balance.
		/// </summary>
		public static bool AddCandyTicket(string PlayerId, InventoryDto invDto, int amount, string source)
		{
			if (amount > 0)
			{
				Analytics.LogEvent(AnalyticsEvent.CandyTicketAdd.ToString(), amount);
			}
			else
			{
				Analytics.LogEvent(AnalyticsEvent.CandyTicketUse.ToString(), amount);
			}
			return Add(PlayerId, invDto, eItemTypeId.CandyTicket, amount, source);
		}

		/// <summary>
		/// Changes exactly one balance field. A result below zero leaves invDto untouched and
		/// returns false. Gains to currencies also add to the matching History field, and gains to
		/// Candy add to CandyAccumulated, so spends never reduce those totals. A type with no case
		/// returns true without any change.
		/// </summary>
		private static bool Add(string PlayerId, InventoryDto invDto, eItemTypeId type, int amount, string source, string userId = "")
		{
			// Zero is a no-op success. The spend methods rely on this when the free balance or the
			// requested amount is zero.
			if (amount == 0)
			{
				return true;
			}
			switch (type)
			{
			case eItemTypeId.Diamond:
			{
				int current = invDto.Diamond;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Diamond amount would be less than zero if addin:g: " + amount);
					return false;
				}
				// The balance is written only after the negative check, so a failed call leaves
				// every field as it was.
				invDto.Diamond += amount;
				if (amount > 0)
				{
					invDto.DiamondHistory += amount;
				}
				break;
			}
			case eItemTypeId.DiamondFree:
			{
				int current = invDto.FreeDiamond;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Diamond amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.FreeDiamond += amount;
				if (amount > 0)
				{
					invDto.FreeDiamondHistory += amount;
				}
				break;
			}
			case eItemTypeId.Coin:
			{
				int current = invDto.Coin;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Coin amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.Coin += amount;
				if (amount > 0)
				{
					invDto.CoinHistory += amount;
				}
				break;
			}
			case eItemTypeId.CoinFree:
			{
				int current = invDto.FreeCoin;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Coin amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.FreeCoin += amount;
				if (amount > 0)
				{
					invDto.FreeCoinHistory += amount;
				}
				break;
			}
			case eItemTypeId.ElixirFree:
			{
				int current = invDto.FreeElixir;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("[InventoryHelper] Free Elixir amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.FreeElixir += amount;
				if (amount > 0)
				{
					invDto.FreeElixirHistory += amount;
				}
				break;
			}
			case eItemTypeId.Elixir:
			{
				int current = invDto.Elixir;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Elixir amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.Elixir += amount;
				if (amount > 0)
				{
					invDto.ElixirHistory += amount;
				}
				break;
			}
			case eItemTypeId.Medal:
			{
				int current = invDto.Medal;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Medal amount would be less than zero if addin:g: " + amount);
					return false;
				}
				// Medal, both gacha ticket types and CandyTicket keep no history counter.
				invDto.Medal += amount;
				break;
			}
			case eItemTypeId.HeroGachaTicket:
			{
				int current = invDto.HeroGachaTicket;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Hero Gacha Ticket amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.HeroGachaTicket += amount;
				break;
			}
			case eItemTypeId.MonsterGachaTicket:
			{
				int current = invDto.MonsterGachaTicket;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Monster Gacha Ticket amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.MonsterGachaTicket += amount;
				break;
			}
			case eItemTypeId.Candy:
			{
				int current = invDto.Candy;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("Candy amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.Candy += amount;
				if (amount > 0)
				{
					invDto.CandyAccumulated += amount;
				}
				break;
			}
			case eItemTypeId.CandyTicket:
			{
				int current = invDto.CandyTicket;
				int result = current + amount;
				if (result < 0)
				{
					LogWarning("CandyTicket amount would be less than zero if addin:g: " + amount);
					return false;
				}
				invDto.CandyTicket += amount;
				break;
			}
			}
			return true;
		}

		/// <summary>
		/// Picks the list that holds boost_id and reads its count. It returns 0 when no list can be
		/// chosen, because the overload below treats a null list as empty.
		/// </summary>
		public static int GetBoostAmount(InventoryDto invDto, eSkillId boost_id, SkillData skillData, ShopData shopData)
		{
			List<BoostDto> boostList = GetBoostList(invDto, boost_id, skillData, shopData);
			return GetBoostAmount(boostList, boost_id);
		}

		/// <summary>
		/// Returns the Amount of the first entry whose Id matches, or 0 when the list is null or
		/// has no entry for that id.
		/// </summary>
		public static int GetBoostAmount(List<BoostDto> boost_list, eSkillId boost_id)
		{
			if (boost_list == null)
			{
				return 0;
			}
			BoostDto boostDto = boost_list.Find(delegate(BoostDto b)
			{
				return b.Id == boost_id;
			});
			if (boostDto != null)
			{
				return boostDto.Amount;
			}
			return 0;
		}

		/// <summary>
		/// Sums Amount over every entry. A null list counts as 0.
		/// </summary>
		public static int GetTotalBoostAmount(List<BoostDto> boost_list)
		{
			if (boost_list == null)
			{
				return 0;
			}
			int total = 0;
			foreach (BoostDto item in boost_list)
			{
				total += item.Amount;
			}
			return total;
		}

		/// <summary>
		/// Chooses which inventory list tracks a boost. Boost skills use CharacterBoosts. Other ids
		/// are looked up in the shop by their enum name, and the flags are tested in order:
		/// pre-stage goes to PreStageBoosts, then medal shop goes to DecorationBoosts. A null
		/// result means the category cannot be decided, and AddBoost reports it as an error.
		/// </summary>
		public static List<BoostDto> GetBoostList(InventoryDto invDto, eSkillId boost_id, SkillData skillData, ShopData shopData)
		{
			SkillProperties properties = skillData.GetProperties(boost_id);
			if (properties == null)
			{
				return null;
			}
			if (properties.IsBoost)
			{
				return invDto.CharacterBoosts;
			}
			ShopData.ShopItem shopItem = shopData.FindByItemId(boost_id.ToString());
			if (shopItem != null)
			{
				if (shopItem.availablePreStage || shopItem.availableMultiplayerPreStage)
				{
					return invDto.PreStageBoosts;
				}
				if (shopItem.availableMedalShop)
				{
					return invDto.DecorationBoosts;
				}
				if (shopItem.availableSecretShop || shopItem.continueStageFlag || shopItem.continueMultiplayerStageFlag)
				{
					// Secret-shop and continue items get a new empty list that is not stored in
					// invDto, so their count reads 0 and any AddBoost on them leaves the inventory
					// unchanged.
					return new List<BoostDto>();
				}
			}
			return null;
		}

		/// <summary>
		/// Medal price of the next decoration boost, indexed by how many the player already owns.
		/// Example: owning 2 returns payMedalAmounts[2]. It returns 0 when the item is not in the
		/// medal shop or the owned count has reached the end of the price list.
		/// </summary>
		public static int GetDecorationBoostCost(InventoryDto invDto, eSkillId boost_id, ShopData shopData)
		{
			ShopData.ShopItem shopItem = shopData.FindByItemId(boost_id.ToString());
			if (shopItem == null || !shopItem.availableMedalShop)
			{
				return 0;
			}
			List<BoostDto> boost_list = invDto.DecorationBoosts;
			int boostAmount = GetBoostAmount(boost_list, boost_id);
			if (boostAmount >= shopItem.payMedalAmounts.Count)
			{
				return 0;
			}
			return (int)shopItem.payMedalAmounts[boostAmount];
		}

		/// <summary>
		/// Resolves the list through GetBoostList and adds to it. Ids whose list cannot be decided
		/// fail with a logged error.
		/// </summary>
		public static bool AddBoost(InventoryDto invDto, eSkillId boost_id, int amount, SkillData skillData, ShopData shopData)
		{
			List<BoostDto> boostList = GetBoostList(invDto, boost_id, skillData, shopData);
			if (boostList == null)
			{
				LogError("Cannot decide boost category " + boost_id);
				return false;
			}
			return AddBoost(boostList, boost_id, amount);
		}

		/// <summary>
		/// Applies a signed change to one boost entry, keeping counts non-negative. A change that
		/// would go below zero returns false and leaves the list unchanged. A missing entry is
		/// created on demand.
		/// </summary>
		public static bool AddBoost(List<BoostDto> boost_list, eSkillId boost_id, int amount)
		{
			int currentAmount = 0;
			BoostDto boostDto = boost_list.Find(delegate(BoostDto b)
			{
				return b.Id == boost_id;
			});
			if (boostDto != null)
			{
				currentAmount = boostDto.Amount;
			}
			int newAmount = currentAmount + amount;
			if (newAmount < 0)
			{
				return false;
			}
			if (boostDto == null)
			{
				boostDto = new BoostDto();
				boostDto.Id = boost_id;
				boost_list.Add(boostDto);
			}
			boostDto.Amount = newAmount;
			// Entries that reach zero are removed, so zero-amount entries are not left in the
			// list. Adding 0 to a missing id creates an entry and removes it again.
			if (newAmount == 0)
			{
				boost_list.Remove(boostDto);
			}
			return true;
		}

		/// <summary>
		/// True if the character fills either the main or the sub slot of any lunch box selection.
		/// </summary>
		public static bool IsCharacterSetInLunchbox(eCharacterId character, PlayerDto dto)
		{
			for (int i = 0; i < dto.LunchBoxSelection.Count; i++)
			{
				LunchBoxItemDto lunchBoxItemDto = dto.LunchBoxSelection[i];
				if (lunchBoxItemDto.MainCharacter == character || lunchBoxItemDto.SubCharacter == character)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Moves amount boosts of boost_id from the inventory pool onto one owned character and
		/// applies the effect. With is_validate_only set, every check runs but nothing is changed.
		/// The call fails for an unowned character, a skill that is not a boost, too few boosts in
		/// the pool, or a boost id with no case below.
		/// </summary>
		public static bool AssignBoostToCharacter(bool is_validate_only, InventoryDto invDto, eCharacterId char_id, eSkillId boost_id, int amount, SkillData skillData, CharacterData charData)
		{
			CharacterDto character = GetCharacter(invDto, char_id);
			if (character == null)
			{
				return false;
			}
			SkillProperties properties = skillData.GetProperties(boost_id);
			if (!properties.IsBoost)
			{
				return false;
			}
			// Effect parameters are always read at skill level 1, so each unit of a boost gives
			// the same gain whatever the character's level.
			SkillLevelProperties levelProperties = skillData.GetLevelProperties(properties, 1);
			int boostAmount = GetBoostAmount(invDto.CharacterBoosts, boost_id);
			if (boostAmount < amount)
			{
				return false;
			}
			switch (boost_id)
			{
			case eSkillId.SKL_BUFF_UP:
			{
				// The first parameter is the gain per unit. Example: a parameter of 2 and amount 3
				// raise SkillLevel by 6, and the call is refused if that would pass
				// DEF_MAX_SKILL_LEVEL.
				int levelGain = levelProperties.Params[0].GetInt();
				levelGain *= amount;
				if (character.SkillLevel + levelGain > (int)GameDefinitions.DEF_MAX_SKILL_LEVEL)
				{
					return false;
				}
				if (!is_validate_only)
				{
					character.SkillLevel += levelGain;
				}
				break;
			}
			// This boost only moves between lists and leaves SkillLevel unchanged.
			case eSkillId.SBS_LegendSpice:
				break;
			default:
				return false;
			}
			// Validation stops here, before the level or any boost list has been changed.
			if (is_validate_only)
			{
				return true;
			}
			// The pool count was checked above, so this decrement covers at most the amount that
			// is present.
			if (!AddBoost(invDto.CharacterBoosts, boost_id, -amount))
			{
				return false;
			}
			if (!AddBoost(character.Boosts, boost_id, amount))
			{
				return false;
			}
			// The event name joins the upper-cased SkillUse name, the boost id and the character's
			// skill level after the gain, with underscores.
			Analytics.LogEvent(AnalyticsEvent.SkillUse.ToString().ToUpper() + '_' + boost_id.ToString().ToUpper() + '_' + character.SkillLevel.ToString(), 1);
			return true;
		}

		/// <summary>
		/// Counts owned characters whose data-table type equals charType.
		/// </summary>
		public static int GetCharacterCountOfType(InventoryDto invDto, eCharacterTypeId charType, CharacterData characterData)
		{
			int count = 0;
			foreach (CharacterDto character in invDto.Characters)
			{
				if (charType == characterData.GetProperties(character.Id).type)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Sums the visual rank of each owned character of the given type, computed from the
		/// character's skill id and its current skill level.
		/// </summary>
		public static int GetCharacterTotalRankValueOfType(InventoryDto invDto, eCharacterTypeId charType, CharacterData characterData, SkillData skillData)
		{
			int total = 0;
			foreach (CharacterDto character in invDto.Characters)
			{
				CharacterProperties properties = characterData.GetProperties(character.Id);
				if (charType == properties.type)
				{
					total += skillData.GetVisualRank(properties.skillId, character.SkillLevel);
				}
			}
			return total;
		}

		/// <summary>
		/// Counts owned characters of one element, limited to heroes or to non-heroes as isHero
		/// says.
		/// </summary>
		public static int GetCharacterCountOfElement(InventoryDto invDto, eElementTypeId eleType, bool isHero, CharacterData characterData)
		{
			int count = 0;
			foreach (CharacterDto character in invDto.Characters)
			{
				CharacterProperties properties = characterData.GetProperties(character.Id);
				if (properties.elementType == eleType && CharacterData.IsHero(properties.type) == isHero)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Heroes here are the two hero types, sealed and food, counted separately and then added
		/// together.
		/// </summary>
		public static int GetHeroCount(InventoryDto invDto, CharacterData charData)
		{
			return GetCharacterCountOfType(invDto, eCharacterTypeId.CTY_CHAR_SEALED_HERO, charData) + GetCharacterCountOfType(invDto, eCharacterTypeId.CTY_CHAR_FOOD_HERO, charData);
		}

		/// <summary>
		/// Monsters here are the boss and candy types, counted separately and then added together.
		/// </summary>
		public static int GetMonsterCount(InventoryDto invDto, CharacterData charData)
		{
			return GetCharacterCountOfType(invDto, eCharacterTypeId.CTY_CHAR_BOSS_MONSTER, charData) + GetCharacterCountOfType(invDto, eCharacterTypeId.CTY_CHAR_CANDY_MONSTER, charData);
		}

		public static int GetHeroTotalRankValue(InventoryDto invDto, CharacterData charData, SkillData skillData)
		{
			return GetCharacterTotalRankValueOfType(invDto, eCharacterTypeId.CTY_CHAR_SEALED_HERO, charData, skillData) + GetCharacterTotalRankValueOfType(invDto, eCharacterTypeId.CTY_CHAR_FOOD_HERO, charData, skillData);
		}

		public static int GetMonsterTotalRankValue(InventoryDto invDto, CharacterData charData, SkillData skillData)
		{
			return GetCharacterTotalRankValueOfType(invDto, eCharacterTypeId.CTY_CHAR_BOSS_MONSTER, charData, skillData) + GetCharacterTotalRankValueOfType(invDto, eCharacterTypeId.CTY_CHAR_CANDY_MONSTER, charData, skillData);
		}

		/// <summary>
		/// Rank sum over all four hero and monster types.
		/// </summary>
		public static int GetCombinedTotalRankValue(InventoryDto invDto, CharacterData charData, SkillData skillData)
		{
			return GetHeroTotalRankValue(invDto, charData, skillData) + GetMonsterTotalRankValue(invDto, charData, skillData);
		}

		/// <summary>
		/// Counts heroes or non-heroes whose skill level equals DEF_MAX_SKILL_LEVEL exactly.
		/// </summary>
		public static int GetCharacterCountWithMaxSkillLv(InventoryDto invDto, bool isHero, CharacterData charData)
		{
			int count = 0;
			foreach (CharacterDto character in invDto.Characters)
			{
				if (charData.IsHero(character.Id) == isHero && character.SkillLevel == (int)GameDefinitions.DEF_MAX_SKILL_LEVEL)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Returns the owned character if one exists, leaving its level unchanged. Otherwise it
		/// adds a new one at level 1 with no XP. A requested skill level above the maximum falls
		/// back to 1 and is not clamped to the maximum.
		/// </summary>
		public static CharacterDto CreateCharacter(InventoryDto invDto, eCharacterId charId, int skillLevel = 1)
		{
			CharacterDto characterDto = GetCharacter(invDto, charId);
			if (characterDto != null)
			{
				return characterDto;
			}
			int maxSkillLevel = (int)GameDefinitions.DEF_MAX_SKILL_LEVEL;
			if (skillLevel > maxSkillLevel)
			{
				skillLevel = 1;
			}
			characterDto = new CharacterDto();
			characterDto.Id = charId;
			characterDto.Level = 1;
			characterDto.XP = 0;
			characterDto.SkillLevel = skillLevel;
			invDto.Characters.Add(characterDto);
			return characterDto;
		}

		/// <summary>
		/// Returns the first owned character with this id, or null if none.
		/// </summary>
		public static CharacterDto GetCharacter(InventoryDto invDto, eCharacterId charId)
		{
			return invDto.Characters.Find(delegate(CharacterDto c)
			{
				return c.Id == charId;
			});
		}

		/// <summary>
		/// The rank total always covers all four hero and monster types. char_type only chooses
		/// which level table charData reads from that total.
		/// </summary>
		public static int GetCharacterMaxLevelByType(InventoryDto invDto, eCharacterTypeId char_type, CharacterData charData, SkillData skillData)
		{
			int totalRank = GetCharacterTotalRankValueOfType(invDto, eCharacterTypeId.CTY_CHAR_SEALED_HERO, charData, skillData);
			totalRank += GetCharacterTotalRankValueOfType(invDto, eCharacterTypeId.CTY_CHAR_FOOD_HERO, charData, skillData);
			totalRank += GetCharacterTotalRankValueOfType(invDto, eCharacterTypeId.CTY_CHAR_BOSS_MONSTER, charData, skillData);
			totalRank += GetCharacterTotalRankValueOfType(invDto, eCharacterTypeId.CTY_CHAR_CANDY_MONSTER, charData, skillData);
			return charData.GetMaxLevelFromCharacterRankValueCount(totalRank, char_type);
		}

		/// <summary>
		/// Returns the matching character with the highest attack power at its current level. A
		/// strict comparison means the earlier character wins a tie. When nothing matches, the
		/// result is default(eCharacterId) and max_attack_power stays -1.
		/// </summary>
		public static eCharacterId GetBestCharacter(InventoryDto invDto, eElementTypeId eleType, bool is_hero, CharacterData charData, out float max_attack_power)
		{
			eCharacterId result = default(eCharacterId);
			max_attack_power = -1f;
			foreach (CharacterDto item in invDto.Characters)
			{
				eCharacterId id = item.Id;
				CharacterProperties properties = charData.GetProperties(id);
				if (CharacterData.IsHero(properties.type) == is_hero && properties.elementType == eleType)
				{
					CharacterLevelProperties levelProperties = charData.GetLevelProperties(properties, item.Level);
					if (levelProperties.attackPower > max_attack_power)
					{
						result = id;
						max_attack_power = levelProperties.attackPower;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Shares each attacker's enemy score as experience across elements, in proportion to how
		/// often each element attacked as main or sub. Each result entry holds main experience at
		/// index 0 and sub experience at index 1.
		/// </summary>
		public static void CalculateEXPReward(Dictionary<int, AttackerRecordDto> records, out Dictionary<eElementTypeId, int[]> result, CharacterData charData)
		{
			result = new Dictionary<eElementTypeId, int[]>();
			result.Add(eElementTypeId.ETY_FIRE, new int[2]);
			result.Add(eElementTypeId.ETY_WATER, new int[2]);
			result.Add(eElementTypeId.ETY_TREE, new int[2]);
			result.Add(eElementTypeId.ETY_LIGHT, new int[2]);
			result.Add(eElementTypeId.ETY_DARK, new int[2]);
			foreach (KeyValuePair<int, AttackerRecordDto> record in records)
			{
				CharacterLevelProperties levelProperties = charData.GetLevelProperties(record.Value.CharId, record.Value.SkillLevel);
				float enemyScore = levelProperties.enemyScore;
				float totalAttacks = record.Value.TotalAttackCount();
				// Records with no attacks are skipped, which also avoids dividing by zero below.
				if (totalAttacks == 0f)
				{
					continue;
				}
				int distributed = 0;
				// Indices 1 to 5 are cast to eElementTypeId and used as result keys, so those
				// values must be among the five keys added above. The attacker arrays need at
				// least six slots.
				for (int i = 0; i <= 5; i++)
				{
					if (i == 0)
					{
						continue;
					}
					// Shares are rounded up and then capped so that the running total never passes
					// (int)enemyScore. Example: score 10, three attacks, one by element 1 and two
					// by element 2: element 1 gets ceil(3.33) = 4, element 2 would get ceil(6.67)
					// = 7 but is capped to 6.
					int mainExp = (int)System.Math.Ceiling((double)(record.Value.AttackersMain[i] / totalAttacks * enemyScore));
					if (mainExp + distributed > (int)enemyScore)
					{
						mainExp = (int)enemyScore - distributed;
					}
					distributed += mainExp;
					int subExp = (int)System.Math.Ceiling((double)(record.Value.AttackersSub[i] / totalAttacks * enemyScore));
					if (subExp + distributed > (int)enemyScore)
					{
						subExp = (int)enemyScore - distributed;
					}
					distributed += subExp;
					result[(eElementTypeId)i][0] += mainExp;
					result[(eElementTypeId)i][1] += subExp;
				}
			}
		}

		/// <summary>
		/// Indices past the end of the table use its last entry, so the later states share the
		/// final requirement.
		/// </summary>
		public static int GetReqEggCount(int state_idx)
		{
			if (state_idx >= reqEggCounts.Length)
			{
				state_idx = reqEggCounts.Length - 1;
			}
			return reqEggCounts[state_idx];
		}

		/// <summary>
		/// Spends eggs state by state, returns how many states were completed and sets
		/// remain_egg_num to the eggs left over. Example, with requirements of 3, 5 and 8: 10 eggs
		/// leaves 7 and then 2, and 2 falls short of 8, so it returns 2 with 2 remaining.
		/// </summary>
		public static int ConvertEggToCharacter(int egg_num, out int remain_egg_num)
		{
			if (egg_num <= 0)
			{
				remain_egg_num = 0;
				return 0;
			}
			remain_egg_num = 0;
			int i;
			int maxStateCount = (int)GameDefinitions.DEF_LEGENDARY_EGG_MAX_STATE_COUNT;
			for (i = 0; i < maxStateCount; i++)
			{
				int remaining = egg_num - reqEggCounts[i];
				if (remaining < 0)
				{
					remain_egg_num = egg_num;
					break;
				}
				egg_num = remaining;
			}
			// If every state is completed, the loop ends without the break and remain_egg_num
			// stays 0, whatever surplus there was.
			return i;
		}

		/// <summary>
		/// Diamond price of a coin amount, by linear interpolation between tier points: each tier
		/// adds its own rate for the coins above the previous tier's coin count, and the result is
		/// truncated to an int. Zero or negative amounts cost 0.
		/// </summary>
		public static int ConvertCoinToDiamond(int coin_num)
		{
			if (coin_num <= 0)
			{
				return 0;
			}
			if (coin_num <= (int)GameDefinitions.DEF_COIN_COUNT_TIER_000)
			{
				// Example with tier values of 100 coins costing 10 diamonds: the rate is 0.1, so
				// 50 coins cost 5.
				float rate = GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_000 / GameDefinitions.DEF_COIN_COUNT_TIER_000;
				return (int)((float)coin_num * rate);
			}
			if (coin_num <= (int)GameDefinitions.DEF_COIN_COUNT_TIER_001)
			{
				float rate2 = (GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_001 - GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_000) / (GameDefinitions.DEF_COIN_COUNT_TIER_001 - GameDefinitions.DEF_COIN_COUNT_TIER_000);
				return (int)((float)(coin_num - GameDefinitions.DEF_COIN_COUNT_TIER_000) * rate2 + GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_000);
			}
			if (coin_num <= (int)GameDefinitions.DEF_COIN_COUNT_TIER_002)
			{
				float rate3 = (GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_002 - GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_001) / (GameDefinitions.DEF_COIN_COUNT_TIER_002 - GameDefinitions.DEF_COIN_COUNT_TIER_001);
				return (int)((float)(coin_num - GameDefinitions.DEF_COIN_COUNT_TIER_001) * rate3 + GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_001);
			}
			if (coin_num <= (int)GameDefinitions.DEF_COIN_COUNT_TIER_003)
			{
				float rate4 = (GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_003 - GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_002) / (GameDefinitions.DEF_COIN_COUNT_TIER_003 - GameDefinitions.DEF_COIN_COUNT_TIER_002);
				return (int)((float)(coin_num - GameDefinitions.DEF_COIN_COUNT_TIER_002) * rate4 + GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_002);
			}
			// Above the last tier the first tier's rate applies again, added on top of the tier
			// 003 cost.
			float rate5 = GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_000 / GameDefinitions.DEF_COIN_COUNT_TIER_000;
			return (int)((float)(coin_num - GameDefinitions.DEF_COIN_COUNT_TIER_003) * rate5 + GameDefinitions.DEF_DIAMOND_TOCOIN_COST_TIER_003);
		}

		/// <summary>
		/// Amount granted by a shop item after campaigns. For diamond items, a running beginner
		/// sale takes priority while the player's CampaignParam has no BEGINNER_SALE key. Next
		/// comes the campaign mapped from the item type. Campaign overrides are read from the
		/// campaign's parameter dictionary, keyed by the item id as a string, and the item's own
		/// itemAmount is used when no override applies.
		/// </summary>
		public static int GetShopItemCount(PlayerDto player, List<CampaignDto> listCampaign, ShopData.ShopItem item)
		{
			if (item.typeId == eItemTypeId.Diamond)
			{
				CampaignDto campaignDto = listCampaign.Find(delegate(CampaignDto p)
				{
					return p.CampaignId == eCampaignId.BEGINNER_SALE;
				});
				if (campaignDto != null && !((Dictionary<string, object>)player.CampaignParam).ContainsKey(eCampaignId.BEGINNER_SALE.ToString()))
				{
					Dictionary<string, object> dictionary = campaignDto.CampaignParam as Dictionary<string, object>;
					object value;
					if (dictionary.TryGetValue(item.id.ToString(), out value))
					{
						return (int)value;
					}
				}
			}
			eCampaignId campaignType = CampaignHelper.ItemTypeToCampaignId(item.typeId);
			CampaignDto campaignDto2 = listCampaign.Find(delegate(CampaignDto p)
			{
				return p.CampaignId == campaignType;
			});
			if (campaignDto2 != null)
			{
				Dictionary<string, object> dictionary2 = campaignDto2.CampaignParam as Dictionary<string, object>;
				object value2;
				if (dictionary2.TryGetValue(item.id.ToString(), out value2))
				{
					return (int)value2;
				}
			}
			return item.itemAmount;
		}

		/// <summary>
		/// Uses the same lookups in the same order as GetShopItemCount, but returns which campaign
		/// supplied the amount, or NONE. The two methods must be changed together to keep them
		/// consistent.
		/// </summary>
		public static eCampaignId GetShopItemCampaign(PlayerDto player, List<CampaignDto> listCampaign, ShopData.ShopItem item)
		{
			if (item.typeId == eItemTypeId.Diamond)
			{
				CampaignDto campaignDto = listCampaign.Find(delegate(CampaignDto p)
				{
					return p.CampaignId == eCampaignId.BEGINNER_SALE;
				});
				if (campaignDto != null && !((Dictionary<string, object>)player.CampaignParam).ContainsKey(eCampaignId.BEGINNER_SALE.ToString()))
				{
					Dictionary<string, object> dictionary = campaignDto.CampaignParam as Dictionary<string, object>;
					object value;
					if (dictionary.TryGetValue(item.id.ToString(), out value))
					{
						return eCampaignId.BEGINNER_SALE;
					}
				}
			}
			eCampaignId campaignType = CampaignHelper.ItemTypeToCampaignId(item.typeId);
			CampaignDto campaignDto2 = listCampaign.Find(delegate(CampaignDto p)
			{
				return p.CampaignId == campaignType;
			});
			if (campaignDto2 != null)
			{
				Dictionary<string, object> dictionary2 = campaignDto2.CampaignParam as Dictionary<string, object>;
				object value2;
				if (dictionary2.TryGetValue(item.id.ToString(), out value2))
				{
					return campaignType;
				}
			}
			return eCampaignId.NONE;
		}

		private static void LogError(string msg)
		{
		}

		private static void LogWarning(string msg)
		{
		}
	}
}
