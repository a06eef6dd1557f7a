/*
 * Holds the player's live game state: the server player record, progression, summary, transaction
 * identity, active elixir and pre-stage boost choice. InitializeFromServer replaces these from a
 * server response and recomputes the star, treasure and all-clear totals; fields marked JsonIgnore
 * hold per-session values that JsonFx leaves out when the state is serialized. The NewFlags
 * helpers load the stored record, change it and save it back in one call. InitializeStageLunchBox
 * builds a stage's lunch box by copying the equipped slots, then filling empty main slots and then
 * empty sub slots with random characters of each slot's element.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo;

/// <summary>
/// Player
/// </summary>
public class PlayerState
{
    /// <summary>
    /// Rebuilt by InitializeStageLunchBox for each stage and not serialized with the saved state.
    /// </summary>
    [JsonFx.Json.JsonIgnore] public List<LunchBoxItem> StageLunchBoxItems;

    /// <summary>
    /// These totals are filled by InitializeFromServer through GetProgressionStats.
    /// </summary>
    [JsonFx.Json.JsonIgnore] public int TotalStarSticks;
    [JsonFx.Json.JsonIgnore] public int TotalTreasure;
    [JsonFx.Json.JsonIgnore] public int TotalAllClear;

    [JsonFx.Json.JsonIgnore] public StageFriendsDto StageFriends;

	[JsonFx.Json.JsonIgnore] public bool MatchmakingFriendBlock;
	[JsonFx.Json.JsonIgnore] public int MatchmakingCount;

    /// <summary>
    /// Player State
    /// </summary>
	public PlayerState()
	{
		//Creates unassigned data
		Dto = new PlayerDto();
		// A fresh state already carries one starting progression entry and the id "Default" in the
		// player record, summary and transaction, so readers right after construction find values
		// rather than nulls.
		Progression = new List<ProgressionDto>(){ PlayerHelper.CreatePlayerStartProgression() };
		Summary = new PlayerSummaryDto() { Id = "Default" };
		Dto.Id = "Default";
		Transaction = new TransactionData();
		Transaction.UserId = string.Empty;
		Transaction.PlayerId = "Default";
		Transaction.GameCenterId = string.Empty;

		CurrentElixir = new ActiveElixir();

        PreStageBoostSelection = new List<eSkillId>();
		StageLunchBoxItems = new List<LunchBoxItem>();
	}
	
	#region Public data
	/// <summary>
	/// Cached Player Dto;
	/// </summary>
	public PlayerDto Dto { get; set; }
	
	/// <summary>
	/// The game center identifier.
	/// </summary>
	public string GameCenterId { get; set; }

	/// <summary>
	/// The player's progression.
	/// </summary>
	public List<ProgressionDto> Progression { get; set; }


	/// <summary>
	/// Transaction to market
	/// </summary>
	public TransactionData Transaction { get; private set; }
	
	/// <summary>
	/// Player's summary data
	/// </summary>
	public PlayerSummaryDto Summary { get; set; }

	/// <summary>
	/// Gets or sets the current elixir.
	/// </summary>
	/// <value>The current elixir.</value>
	public ActiveElixir CurrentElixir { get; set; }

    /// <summary>
    /// CHoose item before play
    /// </summary>
    public List<eSkillId> PreStageBoostSelection { get; set; }
	#endregion

	/// <summary>
	/// True when slot 0 already had a sub equipped before InitializeStageLunchBoxSub ran; false
	/// when slot 0's sub was empty, whether or not a random one was then found.
	/// </summary>
	public bool DidHaveMySub { get; private set; }

	/// <summary>
	/// The player record, progression and summary are replaced wholesale by the server's objects,
	/// so unsent local changes to them are lost.
	/// </summary>
	public void InitializeFromServer(GetPlayerResponseDto dto)
	{
		Dto = dto.Player;
		Progression = dto.Progression;
		Summary = dto.Summary;
		// The summary's id and name overwrite those in the player record.
		if (Summary != null) {
			//Force to set Player Id
			Dto.Id = Summary.PlayerId;
			Dto.Name = Summary.Name;
			Social.Instance.LoadUserProfilePicture();
			// Without a summary the previous player id is kept.
			Transaction.PlayerId = Summary.PlayerId;
		}

		// GameCenterId is not set here, so it has to be assigned before this call for the
		// transaction to carry it.
		Transaction.GameCenterId = GameCenterId;

		// The totals are recomputed after Progression is replaced so they match the new data.
		PlayerHelper.GetProgressionStats(out TotalStarSticks, out TotalTreasure, out TotalAllClear, Progression);
    }

	/// <summary>
	/// Writes through Player.Instance rather than this object, so only the singleton's state
	/// changes; the social user id is stored as the summary's FacebookId.
	/// </summary>
	public void OnSocialLogin()
	{
		var social = Social.Instance;
		Player.Instance.UserState.Dto.Name = social.Username;
		Player.Instance.UserState.Summary.Name = social.Username;
		Player.Instance.UserState.Summary.FacebookId = social.UserId;
		Social.Instance.LoadUserProfilePicture();
	}

	/// <summary>
	/// The name lives in both the player record and the summary, and both are changed together.
	/// </summary>
	public void SetName(string name)
	{
		Dto.Name = name;
		Summary.Name = name;
	}

    /// <summary>
    /// Chance equals the default percent plus the per-level increase times the decoration level.
    /// The increase is the second parameter of level 1 divided by 100; for example a parameter of
    /// 50 at level 4 adds 0.5 × 4 = 2.
    /// </summary>
    public float GetLuckyBlockAppearChance()
    {
        var properties = GameData.Instance.SkillData.GetLevelProperties(eSkillId.DECORATION_LUCKY_CHANCE, 1);
        float appear_chance_increase_per_level = properties.Params[1].GetFloat() / 100.0f;
        int skill_lv = InventoryHelper.GetBoostAmount(Dto.Inventory.DecorationBoosts, eSkillId.DECORATION_LUCKY_CHANCE);
        return GameDefinitions.DEF_SHOP_MEDAL_LUCKY_BOMB_DEFAULT_PERCENT + (appear_chance_increase_per_level * skill_lv);
    }

	/// <summary>
	/// A fixed default with no level bonus, unlike the lucky block chance.
	/// </summary>
	public float GetRescueBlockAppearChance()
	{
		return GameDefinitions.DEF_SHOP_MEDAL_MP_LUCKY_BOMB_DEFAULT_PERCENT;
    }

	/// <summary>
	/// Nothing happens when no elixir is left. Otherwise the coin ratio is set before consuming:
	/// GoldElixirPercent 75 gives 0.75, and values outside 0 to 100 clamp to 0 or 1.
	/// </summary>
	public void ConsumeElixir()
	{
		Debug.Log ("[PlayerState] Consume elixir with gold percent "+Player.Instance.UserState.Dto.GoldElixirPercent);
		int total_elixir = PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto);
		if(total_elixir > 0)
		{
			CurrentElixir.CoinRatio = Mathf.Clamp01(Player.Instance.UserState.Dto.GoldElixirPercent / 100.0f);
			Debug.Log ("[PlayerState] Consume elixir with coin ratio "+CurrentElixir.CoinRatio);
			PlayerHelper.ConsumeElixir(Dto, WorldClock.Instance.Ticks, "Client");
		}
	}

	/// <summary>
	/// Delegates to the shared refund helper with the world clock ticks and the "Client" source
	/// tag.
	/// </summary>
	public void RefundElixir(bool isFree)
	{
		PlayerHelper.RefundElixir(Dto, isFree, WorldClock.Instance.Ticks, "Client");
	}


    /// <summary>
    /// Copies the equipped slots only, with no random filling; each Character looks up its
    /// inventory record, or gets a blank one for an empty slot.
    /// </summary>
    public List<LunchBoxItem> GetLunchBoxItems()
    {
        List<LunchBoxItem> items = new List<LunchBoxItem>(Dto.LunchBoxSelection.Count);
        List<LunchBoxItemDto> originalItems = Dto.LunchBoxSelection;

        originalItems.ForEach(d =>
        {
            LunchBoxItem item = new LunchBoxItem();
            item.Element = d.ElementType;
            item.Main = new Character(d.MainCharacter);
            item.Sub = new Character(d.SubCharacter);
            items.Add(item);
        });

        return items;
    }

    /// <summary>
    /// Main slots must be filled before sub slots, because the sub pass picks its list from each
    /// slot's main character type.
    /// </summary>
    public void InitializeStageLunchBox()
    {
		StageLunchBoxItems.Clear();
		InitializeStageLunchBoxMain();
		InitializeStageLunchBoxSub();
	}

    /// <summary>
    /// Save Pre stage boost into prefs
    /// </summary>
	public void SavePreStageBoostSelection()
    {
        // Stored as JSON under its own preference key, which LoadPreStageBoostSelection reads
        // back.
        string for_save = JSONWrapper.Serialize(PreStageBoostSelection);
        PlayerPreference.Set(PlayerPreference.ePreferences.prestageBoostSelection, for_save);
    }

    public void LoadPreStageBoostSelection()
    {
        // When the key is missing the current selection is kept.
        if (PlayerPreference.HasKey(PlayerPreference.ePreferences.prestageBoostSelection))
        {
            string for_load = PlayerPreference.Get(PlayerPreference.ePreferences.prestageBoostSelection);
            eSkillId[] boosts = JSONWrapper.Deserialize<eSkillId[]>(for_load);
            PreStageBoostSelection = new List<eSkillId>(boosts);
		}
    }

    /// <summary>
    /// Drops boosts the shop data doesn't know and boosts not allowed before a stage in the given
    /// mode.
    /// </summary>
    public void ValidatePreStageBoostSelection(bool bIsMultiplayer)
    {
        int count = PreStageBoostSelection.Count;
        // Walking from the end keeps earlier indices valid while RemoveAt shifts later items down.
        for (int i = count - 1; i >= 0; i--) {
            eSkillId boostId = PreStageBoostSelection[i];
            ShopData.ShopItem item = GameData.Instance.ShopData.FindByItemId(boostId.ToString());
            if (item != null) {
                bool isValid = (bIsMultiplayer == true ? item.availableMultiplayerPreStage : item.availablePreStage);
                if (!isValid) {
                    // remove item from the selection
                    PreStageBoostSelection.RemoveAt(i);
                }
            } else {
                    PreStageBoostSelection.RemoveAt(i);
            }
        }
    }
		
    /// <summary>
    /// A stored record that fails to deserialize is deleted, and the caller gets a fresh empty
    /// NewFlags, so the markers reset instead of the error surfacing.
    /// </summary>
    public static NewFlags GetNewFlags()
    {
        if (PlayerPreference.HasKey(PlayerPreference.ePreferences.newFlags))
        {
            string for_load = PlayerPreference.Get(PlayerPreference.ePreferences.newFlags);
            try
            {
                return JSONWrapper.Deserialize<NewFlags>(for_load);
            }
            catch (System.Exception exc)
            {
                // Something wrong
                PlayerPreference.Delete(PlayerPreference.ePreferences.newFlags);
            }
        }

        // No NewFlags, new one
        return new NewFlags();
    }

    /// <summary>
    /// The same check as in NewFlags is repeated here to skip the preference read and write when
    /// nothing would change.
    /// </summary>
    public static void UpdateNewDecoration(eSkillId boostId, int lv, bool add)
    {
        if (boostId == eSkillId.NULL || lv == 0) {
            // Unknown boost
            return;
        }
        NewFlags newFlags = GetNewFlags();
        newFlags.UpdateNewDecoration(boostId, lv, add);
        SaveNewFlags(newFlags);
    }

    /// <summary>
    /// The lunch box HUD refreshes only when the caller reports a leader change and the HUD exists.
    /// </summary>
    public static void UpdateNewCharacter(eCharacterId charId, bool add, bool leader_updated = false)
    {
        if (charId == eCharacterId.NULL) {
            return;
        }

        NewFlags newFlags = GetNewFlags();
        newFlags.UpdateNewCharacter(charId, add);
        SaveNewFlags(newFlags);

		if(leader_updated && WorldHud.Instance != null) {
			WorldHud.Instance.RefreshLunchBox();
		}
    }

	/// <summary>
	/// Does nothing before the player and game data singletons exist.
	/// </summary>
	public static void UpdateLastViewStageClearCount()
	{
		if (Player.Instance == null || GameData.Instance == null)
			return;

		NewFlags newFlags = GetNewFlags();
		newFlags.LastViewStageClearCount = PlayerHelper.GetStageClearedCount(Player.Instance.UserState.Progression,GameData.Instance.StageData);
		SaveNewFlags(newFlags);
	}

    /// <summary>
    /// Whether the record goes to the hero or monster list is looked up from CharacterData.IsHero.
    /// </summary>
    public static void UpdateNewCollection(eCharacterId charId, int visualRank, bool add)
    {
        if (charId == eCharacterId.NULL)
        {
            return;
        }

        bool isHero = GameData.Instance.CharacterData.IsHero(charId);

        NewFlags newFlags = GetNewFlags();
        newFlags.UpdateNewCollection(charId, visualRank, add, isHero);
        SaveNewFlags(newFlags);

        // Refresh hud inventory button to reflect changes
        WorldHud.Refresh();
    }

    /// <summary>
    /// Clears both collection lists and leaves every other marker as stored.
    /// </summary>
    public static void ResetNewCollection()
    {
        NewFlags newFlags = GetNewFlags();
        newFlags.NewHeroCollection.Clear();
        newFlags.NewMonsterCollection.Clear();

        SaveNewFlags(newFlags);

        // Refresh hud inventory button to reflect changes
        WorldHud.Refresh();
    }

	/// <summary>
	/// Any friend type other than best friend or follow goes to the follower list.
	/// </summary>
	public static void UpdateLastNewFriendList(UIFriendList_Item.eFriendType friendType, TelreVo.Friend friend, bool isAdd)
	{
		NewFlags newFlags = GetNewFlags();

		if(friendType == UIFriendList_Item.eFriendType.BEST_FRIEND)
			newFlags.UpdateLastNewBestFriendList(friend.Dto.PlayerId, isAdd);
		else if(friendType == UIFriendList_Item.eFriendType.FOLLOW)
			newFlags.UpdateLastNewFollowingList(friend.Dto.PlayerId, isAdd);
		else
			newFlags.UpdateLastNewFollowerList(friend.Dto.PlayerId, isAdd);

		SaveNewFlags(newFlags);
	}

	public static void UpdateIsViewedMultiplayerPopup(bool isViewed)
	{
		NewFlags newFlags = GetNewFlags();

		newFlags.UpdateIsViewedMultiplayerPopup(isViewed);

		SaveNewFlags(newFlags);
	}


	/// <summary>
	/// The caller chooses hero or monster here, unlike UpdateNewCollection, which looks it up.
	/// </summary>
	public static void UpdateNewCharacterUnlock(eCharacterId charId, bool add, bool isHero)
	{
		if (charId == eCharacterId.NULL) {
			return;
		}
		
		NewFlags newFlags = GetNewFlags();

		if(isHero) {
			newFlags.UpdateNewHeroUnlockList(charId, add);
		} else {
			newFlags.UpdateNewMonsterUnlockList(charId, add);
		}

		SaveNewFlags(newFlags);
	}

    /// <summary>
    /// Overwrites the whole stored record, so callers load it through GetNewFlags first to keep the
    /// other markers.
    /// </summary>
    public static void SaveNewFlags(NewFlags new_flags)
    {
        string for_save = JSONWrapper.Serialize(new_flags);
        PlayerPreference.Set(PlayerPreference.ePreferences.newFlags, for_save);
    }

    #region Query
    public eStageId GetFarthestStage()
    {
        return PlayerHelper.GetFarthestStage(Progression, GameData.Instance.StageData, false);
    }

    public static eStageId GetFarthestUnlockedStage(List<ProgressionDto> progression, params eStageTypeId[] stageTypes)
    {
        return PlayerHelper.GetFarthestUnlockedStage(progression, GameData.Instance.ProgressionData, GameData.Instance.StageData, stageTypes);
	}

	public static eStageId GetFarthestClearedStage(List<ProgressionDto> progression, params eStageTypeId[] stageTypes)
	{
		return PlayerHelper.GetFarthestClearedStage(progression, GameData.Instance.ProgressionData, GameData.Instance.StageData, stageTypes);
	}

    /// <summary>
    /// Checks only the first lunch box slot, so LunchBoxSelection needs at least one entry whenever
    /// Dto is set.
    /// </summary>
    public bool HasSelectedMainCharacter()
    {
        return (Dto != null && Dto.LunchBoxSelection[0].MainCharacter != eCharacterId.NULL);
    }

	/// <summary>
	/// A null tutorial list counts as not finished.
	/// </summary>
	public bool HasFinishedTutorial(string tutorial_name)
	{
		return (Dto.FinishedTutorials != null && Dto.FinishedTutorials.IndexOf(tutorial_name) >= 0);
	}

	/// <summary>
	/// Finds or creates the area entry and then the stage within it, so repeated calls return the
	/// same stage object; the entries exist only in this Progression until it is replaced.
	/// </summary>
	public ProgressionStageDto MultiplayerInsertTemporaryProgressionDto(eStageId stageId, eAreaId areaId = eAreaId.ABS_MULTIPLAYER_AREA01_00)
	{
		var progression = Progression.Find(p => p.AreaId == areaId);
		if(progression == null)
		{
			progression = new ProgressionDto(){ AreaId = areaId };
			Progression.Add(progression);
		}
		var stage = progression.UnlockedStages.Find(p => p.Id == stageId);
		if(stage == null)
		{
			stage = new ProgressionStageDto() { Id = stageId };
			progression.UnlockedStages.Add(stage);
		}


		return stage;
	}

	/// <summary>
	/// Refetches the player asynchronously and applies it through InitializeFromServer, which
	/// replaces Progression with the server's list.
	/// </summary>
	public void MultiplayerRefreshPlayerDto()
	{
		Connection.Instance.GetPlayer(delegate(GetPlayerResponseDto playerDto, long lLatency){
			InitializeFromServer(playerDto);
		});
	}
    #endregion

	/// <summary>
	/// Empty main slots draw from the gacha list built with flag true, which the sub pass labels as
	/// the hero list; the shuffled indices give a random order over it.
	/// </summary>
	private void InitializeStageLunchBoxMain()
	{
		List<eCharacterId> mainGachaList = GachaHelper.GetGachaList(Dto, Progression, true, GameData.Instance.CharacterData, GameData.Instance.ProgressionData);
		int[] mainIndices;
		DrUtils.GetShuffledIndices(0, mainGachaList.Count, out mainIndices);

		var dtos = Dto.LunchBoxSelection;
		// Every selection slot gets an item even when no character is found, so StageLunchBoxItems
		// stays aligned index by index with LunchBoxSelection.
		for (int i = 0; i < dtos.Count; i++) {
			var dto = dtos[i];
			LunchBoxItem item = new LunchBoxItem();
			StageLunchBoxItems.Add(item);

			item.Element = dto.ElementType;
			item.Main = new Character(dto.MainCharacter);
			item.Sub = new Character(dto.SubCharacter);

			// if main is not equipped, select random main character
			if (item.Main.Id == eCharacterId.NULL) {
				eCharacterId selectedChar = PlayerHelper.FindRandomElementCharacter(GameData.Instance.CharacterData, item.Element, mainGachaList, mainIndices);
				if(selectedChar == eCharacterId.NULL) {
					// With no match the main stays NULL with its blank record.
					continue;
				}
				// Both the wrapper id and the record id are set, and a random pick starts at level
				// 1 and skill level 1.
				item.Main.Id = selectedChar;
				item.Main.Dto.Id = selectedChar;
				item.Main.Dto.Level = 1;
				item.Main.Dto.SkillLevel = 1;
			}
		}
	}

	private void InitializeStageLunchBoxSub()
	{
		var charData = GameData.Instance.CharacterData;

		List<List<eCharacterId>> mainGachaLists = new List<List<eCharacterId>>()
		{
			GachaHelper.GetGachaList(Dto, Progression, true, GameData.Instance.CharacterData, GameData.Instance.ProgressionData),		//Starting Hero list
			GachaHelper.GetGachaList(Dto, Progression, false, GameData.Instance.CharacterData, GameData.Instance.ProgressionData),	//Starting monster list
		};

		// One shuffled order per list, so the two lists are drawn from independently.
		int[][] randomMainIndices = new int[2][];
		DrUtils.GetShuffledIndices(0, mainGachaLists[0].Count, out randomMainIndices[0]);
		DrUtils.GetShuffledIndices(0, mainGachaLists[1].Count, out randomMainIndices[1]);

		// Starts true and turns false only when slot 0 needs a sub; with no items it stays true.
		DidHaveMySub = true;

		for (int i = 0; i < StageLunchBoxItems.Count; i++) {
			LunchBoxItem item = StageLunchBoxItems[i];

			//Sub is already there
			if(item.Sub.Id != eCharacterId.NULL) {
				continue;
			}
			else {
				if (i == 0) {
					DidHaveMySub = false;
				}
				// A hero main gives index 1, the list built with flag false that the comment above
				// calls the monster list, so the sub is drawn from the other group than the main.
				int heroMonster = CharacterData.IsHero(charData.GetProperties(item.Main.Id).type) ? 1 : 0;
				eCharacterId selectedChar = PlayerHelper.FindRandomElementCharacter(GameData.Instance.CharacterData
					, item.Element
					, mainGachaLists[heroMonster]
					, randomMainIndices[heroMonster]);

				//No more characters available
				if(selectedChar == eCharacterId.NULL) {
					// When the list has no fitting character left, the sub stays empty.
					continue;
				}

				item.Sub.Id = selectedChar;
				item.Sub.Dto.Id = selectedChar;
				item.Sub.Dto.Level = 1;
				item.Sub.Dto.SkillLevel = 1;
			}
		}
	}
}
