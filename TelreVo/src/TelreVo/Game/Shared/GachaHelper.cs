/*
 * Decides whether the player can draw from the hero or monster gacha, charges for a draw, adds the
 * drawn character to the inventory, and works out which characters are in the draw pool or unlock
 * next. GetGachaList builds the pool by scanning character ids 1 to 153 and filtering on character
 * properties. It admits an unowned character once the gacha points from GetTotalGachaPoints reach
 * that character's required points. CanGacha and OnGachaPay apply the same cost rule: the base
 * coin cost, less the coins already paid into the hero or monster installment counter, with
 * diamonds as a fallback.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Game.Shared
{
    public static class GachaHelper
    {
        /// <summary>
        /// Returns one of four coin constants chosen by normal or premium and hero or monster. The
        /// installment counters are not taken into account here.
        /// </summary>
        public static int GetGachaCost(bool is_hero, bool is_premium)
        {
            // A normal draw returns its full coin cost. Callers subtract HeroGachaCoin or
            // MonsterGachaCoin themselves.
            if (!is_premium) return (int)(is_hero ? GameDefinitions.DEF_GACHA_COIN_COST_HERO : GameDefinitions.DEF_GACHA_COIN_COST_MONSTER);
            return (int)(is_hero ? GameDefinitions.DEF_GACHA_COIN_COST_PREMIUM_HERO : GameDefinitions.DEF_GACHA_COIN_COST_PREMIUM_MONSTER);
        }

        /// <summary>
        /// Only the premium draw has a fixed diamond price. CanGacha and OnGachaPay use it when the
        /// coin balance cannot cover the premium coin cost.
        /// </summary>
        public static int GetPremiumGachaDiamondCost(bool is_hero)
        {
            return (int)(is_hero ? GameDefinitions.DEF_GACHA_DIAMOND_COST_PREMIUM_HERO : GameDefinitions.DEF_GACHA_DIAMOND_COST_PREMIUM_MONSTER);
        }

        public static int GetGachaInstallmentPay(bool is_hero)
        {
            int total_gacha_coin_cost = (int)(is_hero ? GameDefinitions.DEF_GACHA_COIN_COST_HERO : GameDefinitions.DEF_GACHA_COIN_COST_MONSTER);
            // The amount for one installment tab is the normal coin cost divided by the tab count
            // and truncated to an int. For example, a cost of 1000 over 3 tabs gives 333 per tab,
            // and the remainder is dropped.
            return (int)(total_gacha_coin_cost / GameDefinitions.DEF_INSTALLMENT_GACHA_TAB_COUNT);
        }

        /// <summary>
        /// Returns the coins still owed on a normal draw: the full cost minus the coins already
        /// paid in for that kind. The result is not clamped, so it is zero or negative once the
        /// counter reaches the cost.
        /// </summary>
        public static int GetGachaInstallmentRemain(InventoryDto invDto, bool is_hero)
        {
            int gacha_coin_cost = GachaHelper.GetGachaCost(is_hero, false);
            if (is_hero) return gacha_coin_cost - invDto.HeroGachaCoin;
            return gacha_coin_cost - invDto.MonsterGachaCoin;
        }

        /// <summary>
        /// Checks the pool and whether the player can pay, without changing the inventory. The
        /// progression and data arguments are only passed through to GetGachaList.
        /// </summary>
        public static bool CanGacha(PlayerDto playerDto, List<ProgressionDto> progression, bool is_hero, bool is_premium, CharacterData charData, ProgressionData progressionData)
        {
            InventoryDto invDto = playerDto.Inventory;

            List<eCharacterId> possible_list = GachaHelper.GetGachaList(playerDto, progression, is_hero, charData, progressionData);
            if (possible_list.Count == 0) return false;
            // A premium draw also needs the pool to hold at least DEF_GACHA_COUNT_PREMIUM
            // characters.
            if (is_premium && possible_list.Count < GameDefinitions.DEF_GACHA_COUNT_PREMIUM) return false;

            int coins = GachaHelper.GetGachaCost(is_hero, is_premium);

            // Premium硬貨ガチャの場合はコイン所持量を見ない
            if (!is_premium)
            {
                // For example, a cost of 1000 with HeroGachaCoin at 400 leaves 600 that the Coin
                // balance must cover.
                if (is_hero) coins -= invDto.HeroGachaCoin;
                else coins -= invDto.MonsterGachaCoin;
            }

            // A negative amount asks whether the Coin balance can take the deduction.
            if (!InventoryHelper.CanAdd(invDto, eItemTypeId.Coin, -coins))
            {
		        //  DIAMONDで支払えるか？
                if (is_premium)
                {
                    int diamond_cost = GachaHelper.GetPremiumGachaDiamondCost(is_hero);
                    return InventoryHelper.CanAdd(invDto, eItemTypeId.Diamond, -diamond_cost);
                }

                // Every normal draw that is short of coins fails here. OnGachaPay, by contrast,
                // converts the shortfall to diamonds for a normal monster draw.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Charges for one draw and returns whether a charge was made. The order of payment is: a
        /// matching ticket (normal draws only), then coins net of installments, then the premium
        /// diamond price, then for a normal monster draw the coin shortfall converted to diamonds.
        /// The method mutates invDto.
        /// </summary>
        public static bool OnGachaPay(string playerId, InventoryDto invDto, bool is_hero, bool is_premium)
        {
            if (!is_premium)
            {
                eItemTypeId item_id = is_hero ? eItemTypeId.HeroGachaTicket : eItemTypeId.MonsterGachaTicket;
                // If the player holds a ticket of the matching kind, one ticket pays for the whole
                // draw. Coins, diamonds and the installment counter are then left untouched.
                if (InventoryHelper.CanAdd(invDto, item_id, -1))
                {
                    return InventoryHelper.AddHandleFreeVsPaid(playerId, invDto, item_id, -1, "Gacha");
                }
            }

            int coins = GachaHelper.GetGachaCost(is_hero, is_premium);

            // Premium硬貨ガチャの場合はコイン所持量を見ない
            if (!is_premium)
            {
                if (is_hero) coins -= invDto.HeroGachaCoin;
                else coins -= invDto.MonsterGachaCoin;
            }

            if (!InventoryHelper.CanAdd(invDto, eItemTypeId.Coin, -coins))
            {
                //  DIAMONDで支払えるか？
                if (is_premium)
                {
                    int diamond_cost = GachaHelper.GetPremiumGachaDiamondCost(is_hero);
                    // The premium diamond price is charged in full, and the installment counters
                    // are not involved.
                    return InventoryHelper.AddDiamond(playerId, invDto, -diamond_cost, false, "Gacha");
                }

                //  DIAMONDで支払う
                if (!is_hero)
                {
                    // The coin amount already reduced by the installment counter is converted to
                    // diamonds.
                    int diamond_cost = InventoryHelper.ConvertCoinToDiamond(coins);
                    return InventoryHelper.AddDiamond(playerId, invDto, -diamond_cost, false, "Gacha");
                }
                // A normal hero draw with no ticket and too few coins fails without charging
                // anything.
                return false;
            }

            // CanAdd has already approved this deduction. The method then reports success.
            InventoryHelper.AddCoin(playerId, invDto, -coins, false, "Gacha");

            if (!is_premium)
            {
                // The installment coins are used up by this draw, so the counter returns to zero
                // and the next draw starts from the full cost.
                if (is_hero) invDto.HeroGachaCoin = 0;
                else invDto.MonsterGachaCoin = 0;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the character's gacha requirement is entering a stage and its
        /// first requirement value equals the stage id's enum name.
        /// </summary>
        public static bool CanCharacterUnlockByStage(eCharacterId charId, eStageId stageId, CharacterData charData)
        {
            CharacterProperties properties = charData.GetProperties(charId);

            if (properties == null) return false; // 万が一プロパティファイルが無いものに対してだけは抽選で出ないようにする

            //  ガチャリストに入っているかチェック（ステージ解放系）
            return (properties.gachaReqType == eUnlockRequireType.URT_STAGE_ENTER_ID && properties.gachaReqValues[0] == stageId.ToString());
        }

        /// <summary>
        /// Player-level wrapper around the inventory overload. For a new character, it also
        /// auto-adds the character to the lunch box selection, records the new-character flag, and
        /// refreshes the global summary's main and sub heroes. It reads Player.Instance, so a
        /// player must be loaded.
        /// </summary>
        public static void AddCharacter(PlayerDto playerDto, eCharacterId charId, GameDataCommon gameData, out bool is_new, int skillLevel = 1)
        {
            is_new = false;

            InventoryDto invDto = playerDto.Inventory;

            AddCharacter(invDto, charId, gameData, out is_new, skillLevel);

            if (is_new)
            {
                bool useExisting = PlayerHelper.AutoAddCharacterToLunchBox(playerDto.LunchBoxSelection, charId, gameData.CharacterData);

                LunchBoxItemDto defaultPlayerDtoLunchBox = null;
                if (playerDto.LunchBoxSelection != null)
                {
                    if (playerDto.LunchBoxSelection.Count > 0) {
                        defaultPlayerDtoLunchBox = playerDto.LunchBoxSelection[0];
                    }
                }

                PlayerState.UpdateNewCharacter(charId, true, useExisting);

                // With a null or empty LunchBoxSelection, both summary heroes become NULL.
                Player.Instance.UserState.Summary.MainHero.Id = (defaultPlayerDtoLunchBox == null ? eCharacterId.NULL : defaultPlayerDtoLunchBox.MainCharacter);
                Player.Instance.UserState.Summary.SubHero.Id = (defaultPlayerDtoLunchBox == null ? eCharacterId.NULL : defaultPlayerDtoLunchBox.SubCharacter);
            }
        }

        /// <summary>
        /// For an owned character, this raises the skill; otherwise it creates the character and
        /// sets is_new. A skillLevel of 1 means "not specified": the current level's
        /// SkillLevelUpAmount is added to XP. A higher skillLevel sets the level directly, but
        /// never lowers it.
        /// </summary>
        public static void AddCharacter(InventoryDto invDto, eCharacterId charId, GameDataCommon gameData, out bool is_new, int skillLevel = 1)
        {
            is_new = false;

            CharacterDto ch_dto = InventoryHelper.GetCharacter(invDto, charId);
            if (ch_dto != null)
            {
                int max_skill_level = (int)GameDefinitions.DEF_MAX_SKILL_LEVEL;

                // A request above the maximum is ignored entirely, even if the character is below
                // the maximum.
                if (ch_dto.SkillLevel >= max_skill_level || skillLevel > max_skill_level)
                {
                    // スキルレベルが最大値なら何もしない
                    return;
                }

                int skill_xp = 0;

                // スキルレベル指定無しの場合、レベル差分、XP差分を加算する
                if (skillLevel == 1)
                {
                    SkillData sk_data = gameData.SkillData;
                    CharacterData ch_data = gameData.CharacterData;

                    CharacterProperties ch_prop = ch_data.GetProperties(charId);
                    if (ch_prop == null) return;

                    // The XP gain is looked up for the character's current skill level. Missing
                    // properties or level data leave the character unchanged.
                    SkillLevelProperties lvl_prop = sk_data.GetLevelProperties(ch_prop.skillId, ch_dto.SkillLevel);
                    if (lvl_prop == null) return;
                    skill_xp = ch_dto.SkillXp + lvl_prop.SkillLevelUpAmount;

                    // Every 100 XP is one level. For example, SkillXp 70 plus a gain of 50 gives
                    // 120, which means one level up with 20 carried over. Levelling stops at the
                    // maximum, and at the maximum the leftover XP is then set to zero.
                    while (skill_xp >= 100 && ch_dto.SkillLevel < max_skill_level)
                    {
                        skill_xp -= 100;
                        ch_dto.SkillLevel++;
                    }
                }
                else
                {
                    // スキルレベル指定ありかつすでに同じかそれより上限のものが所持してある場合はなにもしない
                    if (ch_dto.SkillLevel >= skillLevel) return;
                    // skill_xp stays 0 on this path, so the XP correction that follows resets
                    // SkillXp to zero.
                    ch_dto.SkillLevel = skillLevel;
                }

                // XP補正
                ch_dto.SkillXp = (ch_dto.SkillLevel < max_skill_level) ? System.Math.Max(0, skill_xp) : 0;
            }
            else {
                // The new character starts at the requested skill level, which is 1 when none was
                // given.
                InventoryHelper.CreateCharacter(invDto, charId, skillLevel);
                is_new = true;
            }
        }

        /// <summary>
        /// Gacha points are the sum of each owned character's Level minus one. For example, owned
        /// levels 1, 3 and 5 give 0 + 2 + 4 = 6.
        /// </summary>
        public static int GetTotalGachaPoints(InventoryDto invDto, CharacterData charData)
        {
            int total_gacha_points = 0;
            foreach (CharacterDto ch_dto in invDto.Characters)
            {
                total_gacha_points += ch_dto.Level - 1;
            }
            return total_gacha_points;
        }

        /// <summary>
        /// Returns the largest requiredGachaLevelUpPoints among characters of the requested kind in
        /// ids 1 to 153. It returns 0 when none is above 0.
        /// </summary>
        public static int GetMaxGachaPoints(bool is_hero, CharacterData charData)
        {
            int max_gacha_points = 0;
            for (int char_id_idx = 1; char_id_idx < 154; char_id_idx++)
            {
                eCharacterId charId = (eCharacterId)char_id_idx;
                bool isHero = charData.IsHero(charId);

                if ((is_hero && isHero) || (!is_hero && !isHero))
                {
                    CharacterProperties properties = charData.GetProperties( charId );
                    if (properties.requiredGachaLevelUpPoints > max_gacha_points)
                    {
                        max_gacha_points = properties.requiredGachaLevelUpPoints;
                    }
                }
            }
            return max_gacha_points;
        }

        /// <summary>
        /// The hero pool comes first, then the monster pool. The returned list is the hero list
        /// with the monster list appended to it.
        /// </summary>
        public static List<eCharacterId> GetCombinedGachaList(PlayerDto playerDto, List<ProgressionDto> progression, CharacterData charData, ProgressionData progData)
        {
            List<eCharacterId> charList = GachaHelper.GetGachaList(playerDto, progression, true, charData, progData);
            List<eCharacterId> monList = GachaHelper.GetGachaList(playerDto, progression, false, charData, progData);

            charList.AddRange(monList); 

            return charList;
        }

        /// <summary>
        /// A character qualifies only if it has properties, a nonzero gacha probability, no event
        /// flag and no extra unlock requirement. This is the filter used by the "unlock next"
        /// lookups.
        /// </summary>
        public static bool IsGachaCandidate(CharacterProperties prop) {
            if (prop == null) {
	            return false;
	        }
            if (prop.gachaProbability == 0F ||
                prop.gameEventFlag ||
                prop.gachaReqType != eUnlockRequireType.NULL) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works in two passes. The first pass finds the smallest requiredGachaLevelUpPoints
        /// strictly above currGachaPoints among candidates of either kind. The second pass appends
        /// every candidate with exactly that value to nextCharacters, creating the list if it is
        /// null. Ownership is not checked. For example, with current points 6 and candidates
        /// needing 5, 8, 8 and 12, it returns 8 and adds both 8-point characters. When nothing lies
        /// above, it returns Int32.MaxValue.
        /// </summary>
        public static int GetGachaPointsRequiredToUnlockNext(int currGachaPoints, PlayerDto playerDto, List<ProgressionDto> progression, 
                                                             CharacterData charData, ProgressionData progressionData, 
                                                             ref List<eCharacterId> nextCharacters, ref int nextlowestReqPoints)
        {
            int gachaPointsRequiredToUnlockNext = Int32.MaxValue;

            nextlowestReqPoints = 0;
            for (int charIdx = 0; charIdx < 154; charIdx++) {
                eCharacterId charId = (eCharacterId)charIdx;
                if (charId == eCharacterId.NULL) {
                    continue;
                }

                CharacterProperties properties = charData.GetProperties( charId );
                if (!GachaHelper.IsGachaCandidate(properties)) {
                    continue;
                }

                if (properties.requiredGachaLevelUpPoints > currGachaPoints &&
                    properties.requiredGachaLevelUpPoints < gachaPointsRequiredToUnlockNext) {
                    gachaPointsRequiredToUnlockNext = properties.requiredGachaLevelUpPoints;
                }
            }
            for (int charIdx = 0; charIdx < 154; charIdx++) {
                eCharacterId charId = (eCharacterId)charIdx;
                if (charId == eCharacterId.NULL) {
                    continue;
                }

                CharacterProperties properties = charData.GetProperties( charId );
                if (!GachaHelper.IsGachaCandidate(properties)) {
                    continue;
                }

                if (properties.requiredGachaLevelUpPoints == gachaPointsRequiredToUnlockNext) {
                    if (nextCharacters == null) {
                        nextCharacters = new List<eCharacterId>();
                    }
                    nextCharacters.Add(charId);
                }
            }
            return gachaPointsRequiredToUnlockNext;
        }

        /// <summary>
        /// Same two-pass search, but the first pass only considers characters whose hero status
        /// matches isNextHero when it chooses the next threshold.
        /// </summary>
        public static int GetGachaPointsRequiredToUnlockNext(int currGachaPoints, CharacterData charData, bool isNextHero, 
                                                             ref List<eCharacterId> nextCharacters, ref int nextlowestReqPoints)
        {
            int gachaPointsRequiredToUnlockNext = Int32.MaxValue;

            nextlowestReqPoints = 0;
            for (int charIdx = 0; charIdx < 154; charIdx++) {
                eCharacterId charId = (eCharacterId)charIdx;
                if (charId == eCharacterId.NULL) {
                    continue;
                }

                CharacterProperties properties = charData.GetProperties( charId );
                if (!GachaHelper.IsGachaCandidate(properties)) {
                    continue;
                }

                bool isHero = charData.IsHero(charId);

                if (properties.requiredGachaLevelUpPoints > currGachaPoints &&
                    properties.requiredGachaLevelUpPoints < gachaPointsRequiredToUnlockNext &&
                    isHero == isNextHero) {
                    gachaPointsRequiredToUnlockNext = properties.requiredGachaLevelUpPoints;
                }
            }
            for (int charIdx = 0; charIdx < 154; charIdx++) {
                eCharacterId charId = (eCharacterId)charIdx;
                if (charId == eCharacterId.NULL) {
                    continue;
                }

                CharacterProperties properties = charData.GetProperties( charId );
                if (!GachaHelper.IsGachaCandidate(properties)) {
                    continue;
                }

                if (properties.requiredGachaLevelUpPoints == gachaPointsRequiredToUnlockNext) {
					if (nextCharacters == null) {
						nextCharacters = new List<eCharacterId>();
					}
					nextCharacters.Add(charId);
				}
            }
            return gachaPointsRequiredToUnlockNext;
        }

        /// <summary>
        /// Removes from the hero or monster new-unlock list every character that is no longer in
        /// the current pool, and clears each one's flag through PlayerState. Returns true if
        /// anything was removed. Reads the global Player and GameData instances.
        /// </summary>
        public static bool CheckGachaListChange(bool IsHeroGacha)
        {
            PlayerDto playerDto = Player.Instance.UserState.Dto;
            List<ProgressionDto> progression = Player.Instance.UserState.Progression;
            List<eCharacterId> list = GachaHelper.GetGachaList(playerDto, progression, IsHeroGacha, GameData.Instance.CharacterData, GameData.Instance.ProgressionData);

	        NewFlags newFlags = PlayerState.GetNewFlags();
	        List<eCharacterId> newUnlockLists = (IsHeroGacha ? newFlags.NewHeroUnlockList : newFlags.NewMonsterUnlockList);

	        int prevCount = newUnlockLists.Count;
	        // Walking backwards means each RemoveAt only shifts entries that have already been
	        // visited.
	        for (int newUnlockIdx = prevCount - 1; newUnlockIdx >= 0; newUnlockIdx--) {
		        eCharacterId charId = newUnlockLists[newUnlockIdx];

		        bool findCharItemInList = list.Exists(c => c == charId);
		        if (!findCharItemInList) {
                    newUnlockLists.RemoveAt(newUnlockIdx);

                    PlayerState.UpdateNewCharacterUnlock(charId, false, IsHeroGacha);
			    }
	        }

            bool needToRefresh = (prevCount != newUnlockLists.Count);
            return needToRefresh;
        }

        /// <summary>
        /// Builds the draw pool for one kind. An owned character stays in the pool until its skill
        /// reaches the maximum, whatever its points or requirement. An unowned character needs
        /// requiredGachaLevelUpPoints between 0 and the player's total points. If it has a
        /// requirement, PlayerHelper.CanUnlock must also accept it, so requirement-gated characters
        /// can appear here, unlike with IsGachaCandidate.
        /// </summary>
        public static List<eCharacterId> GetGachaList(PlayerDto playerDto, List<ProgressionDto> progression, bool is_hero, CharacterData charData, ProgressionData progressionData)
        {
            InventoryDto invDto = playerDto.Inventory;

            // ガチャポイントを計算
            int gacha_points = GachaHelper.GetTotalGachaPoints(invDto, charData);

            List<eCharacterId> gacha_list = new List<eCharacterId>();
            for (int char_id_idx = 1; char_id_idx < 154; char_id_idx++)
            {
                eCharacterId charId = (eCharacterId)char_id_idx;

                // ガチャ候補から除外されるものはここではじく
                CharacterProperties properties = charData.GetProperties(charId);
                if (properties == null) continue;	// 万が一プロパティファイルがないものについても除外
                if (properties.gachaProbability == 0F) continue;	// (通常ガチャ確率なし)
                if (properties.gameEventFlag) continue;				// (ゲーム内にない)
                if (is_hero)
                {
                    // ヒーローじゃなかったらスキップ
                    if (!CharacterData.IsHero(properties.type)) continue;
                }
                else
                {
                    // モンスターだったらスキップ
                    if (CharacterData.IsHero(properties.type)) continue;
                }

                // スキルレベルが最大値か
                CharacterDto ch_dto = InventoryHelper.GetCharacter(invDto, charId);
                int max_skill_level = (int)GameDefinitions.DEF_MAX_SKILL_LEVEL;
                // Owned characters skip the point and requirement checks.
                if (ch_dto != null)
                {
                    // スキルレベルが最大値でなければリストに追加
                    if (ch_dto.SkillLevel < max_skill_level)
                        gacha_list.Add(charId);
                }
                else if (properties.requiredGachaLevelUpPoints >= 0 && properties.requiredGachaLevelUpPoints <= gacha_points)
                {
                    //  ポイントが足りていればリストに追加

                    //  さらに条件をチェック（解放されているかなど）
                    if (properties.gachaReqType != eUnlockRequireType.NULL && 
                        !PlayerHelper.CanUnlock(playerDto, progression, properties.gachaReqType, properties.gachaReqValues, progressionData))
                    {
                        continue;
                    }

                    gacha_list.Add(charId);
                }
            }

            return gacha_list;
        }

        /// <summary>
        /// Returns the first unowned character in ascending point order. If all are owned, it
        /// returns the first owned one. With an empty list, or when the first entry has enum value
        /// 0, it returns eCharacterId.NULL.
        /// </summary>
        public static eCharacterId GetNextCharacterInLine(InventoryDto invDto, bool is_hero, CharacterData charData)
        {
            // ガチャ対象のものをソートして取得
            List<eCharacterId> sorted_char_list = GachaHelper.GetSortedGachaPossibleList(is_hero, charData);

            eCharacterId owned_char  = eCharacterId.NULL;
            eCharacterId gacha_char = eCharacterId.NULL;

            // リストの中から一番最初に所持していないものを返す
            for (int char_idx = 0; char_idx < sorted_char_list.Count; char_idx++)
            {
                // List.Sort is not stable, so among characters with equal required points the one
                // found first is not guaranteed to be the lowest id.
                CharacterDto ch_dto = InventoryHelper.GetCharacter(invDto, sorted_char_list[char_idx]);
                if (ch_dto == null)
                {
                    gacha_char = sorted_char_list[char_idx];
                    break;
                }
                else
                {
                    // 一旦すでにポイント範囲内にあるものを所持している場合に確保しておく
                    if (owned_char == eCharacterId.NULL)
                        owned_char = sorted_char_list[char_idx];
                }
            }

            // その時点でポイント範囲内にガチャていないものがない場合
            if (gacha_char == eCharacterId.NULL)
            {
                // すでにポイント範囲内にあるものを所持しているなら優先
                if (owned_char != eCharacterId.NULL)   gacha_char = owned_char;
            }
            return gacha_char;
        }

        /// <summary>
        /// Returns the candidates of the given kind whose required points equal nextTotalGachaPoint
        /// exactly. The list is empty when none match.
        /// </summary>
        public static List<eCharacterId> GetNextUnlockCharacterList(bool isHero, CharacterData charData, int nextTotalGachaPoint)
        {
            List<eCharacterId> nextCharacters = new List<eCharacterId>();

            for (int charIdx = 0; charIdx < 154; charIdx++) {
                eCharacterId charId = (eCharacterId)charIdx;
                if (charId == eCharacterId.NULL) {
                    continue;
                }

                CharacterProperties properties = charData.GetProperties(charId);
                if (!IsGachaCandidate(properties)) {
                    continue;
                }

                if (charData.IsHero(charId) != isHero) {
                    continue;
                }

                if (properties.requiredGachaLevelUpPoints == nextTotalGachaPoint) {
                    nextCharacters.Add(charId);
                }
            }
            return nextCharacters; 
        }


        /// <summary>
        /// Collects characters of the requested kind that have non-negative required points, a
        /// nonzero probability, no extra requirement and no event flag. It then orders them by
        /// ascending required points.
        /// </summary>
        public static List<eCharacterId> GetSortedGachaPossibleList(bool is_hero, CharacterData charData)
        {
            List<eCharacterId> sorted_list = new List<eCharacterId>();
            for (int char_id_idx = 1; char_id_idx < 154; char_id_idx++)
            {
                eCharacterId charId = (eCharacterId)char_id_idx;
                CharacterProperties properties = charData.GetProperties(charId);

                // ヒーローじゃなかったらスキップ
                if (is_hero != CharacterData.IsHero(properties.type)) continue;

                if (properties.requiredGachaLevelUpPoints < 0) continue;
                if (properties.gachaProbability == 0F) continue;
                if (properties.gachaReqType != eUnlockRequireType.NULL) continue;
                if (properties.gameEventFlag) continue;
                sorted_list.Add(charId);
            }

            sorted_list.Sort(
                delegate (eCharacterId char_1, eCharacterId char_2)
                {
                    CharacterProperties prop_1 = charData.GetProperties(char_1);
                    CharacterProperties prop_2 = charData.GetProperties(char_2);
                    // Subtraction gives the sign of the comparison. For example, 10 versus 30
                    // gives -20, so the 10-point character sorts first.
                    return (prop_1.requiredGachaLevelUpPoints - prop_2.requiredGachaLevelUpPoints);
                });

            return sorted_list;
        }
    }
}
