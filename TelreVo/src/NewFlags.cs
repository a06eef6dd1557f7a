/*
 * Keeps the markers that tell the player something is new: characters, element types, decoration
 * and medal shop boosts, hero and monster collection entries, friend lists, unlocks and a
 * popup-viewed flag. CollectionRecord pairs a character id with a visual rank for the collection
 * lists. Most Update methods add an entry when asked to add and remove one when asked to remove.
 * The static helpers in PlayerState load a NewFlags from preferences, call one Update method and
 * save the whole record back, so nothing in this class persists itself.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

// Keep new track of collection character
public class CollectionRecord
{
	public CollectionRecord() { }
	public eCharacterId CharId {get; set;}
	public int VisualRank {get; set;}
}

public class NewFlags
{
    /// <summary>
    /// Every list starts empty rather than null, so the Update methods can call Find, IndexOf and
    /// Add without null checks.
    /// </summary>
    public NewFlags()
    {
        Characters = new List<eCharacterId>();
        Decorations = new List<BoostDto>();
        MedalShopItems = new List<BoostDto>();
        ElementTypes = new List<bool>();
        // UpdateNewCharacter indexes this list by casting the element type to int, so it expects
        // element values from 0 to 5.
        for (int i = 0; i < 6; i++) {
            ElementTypes.Add(false);
        }
        NewHeroCollection = new List<CollectionRecord>();
        NewMonsterCollection = new List<CollectionRecord>();

		LastNewBestFriendList = new List<string>();
		LastNewFollowingList = new List<string>();
		LastNewFollowerList = new List<string>();
		NewHeroUnlockList = new List<eCharacterId>();
		NewMonsterUnlockList = new List<eCharacterId>();

		isViewedMultiplayerPopup = false;
    }

    public List<eCharacterId> Characters { get; set; }
    public List<BoostDto> Decorations { get; set; }
    public List<BoostDto> MedalShopItems { get; set; }
    public List<bool> ElementTypes { get; set; }
    public int LastViewFriendCount { get; set; }
	/// <summary>
	/// Set by PlayerState.UpdateLastViewStageClearCount to the current count of cleared stages.
	/// </summary>
	public int LastViewStageClearCount { get; set; }

    /// <summary>
    /// Heroes and monsters are kept apart; PlayerState picks the list through CharacterData.IsHero
    /// or its caller's flag.
    /// </summary>
    public List<CollectionRecord> NewHeroCollection { get; set; }
    public List<CollectionRecord> NewMonsterCollection { get; set; }

    /// <summary>
    /// Each list holds friend player ids as strings, at most once each.
    /// </summary>
    public List<string> LastNewBestFriendList { get; set; }
    public List<string> LastNewFollowingList { get; set; }
	public List<string> LastNewFollowerList { get; set; }

	public bool isViewedMultiplayerPopup { get; set; }

	public List<eCharacterId> NewHeroUnlockList { get; set; }
	public List<eCharacterId> NewMonsterUnlockList { get; set; }

    /// <summary>
    /// Medal shop and decoration markers share one add and remove routine; only the target list
    /// differs.
    /// </summary>
    public void UpdateMedalShopItems(eSkillId boostId, int lv, bool add)
    {
        UpdateBoostItems(MedalShopItems, boostId, lv, add);
    }

    public void UpdateNewDecoration(eSkillId boostId, int lv, bool add)
    {
        UpdateBoostItems(Decorations, boostId, lv, add);
    }

    /// <summary>
    /// An entry is identified by both the boost id and its level, stored in Amount, so one boost at
    /// two levels makes two entries. Adding an existing pair does not duplicate it, and removing an
    /// absent pair changes nothing.
    /// </summary>
    private void UpdateBoostItems(List<BoostDto> boosts, eSkillId boostId, int lv, bool add)
    {
        // A NULL id or level 0 gives nothing to mark, so the list is left unchanged.
        if (boostId == eSkillId.NULL || lv == 0) {
            // Unknown boost
            return;
        }

        // Example: with a boost stored at level 2, adding it at level 3 appends a second entry,
        // while removing it at level 2 drops the first.
        var boost = boosts.Find(d => d.Id == boostId && d.Amount == lv);
        if (add) {
            if (boost == null) {
                BoostDto newBoost = new BoostDto { Id = boostId, Amount = lv };
                boosts.Add(newBoost);
            }
        } else {
            if (boost != null) {
                boosts.Remove(boost);
            }
        }
    }

    /// <summary>
    /// Adding also marks the character's element type as new; removal clears only the character and
    /// leaves the element marker set.
    /// </summary>
    public void UpdateNewCharacter(eCharacterId charId, bool add)
    {
        if (charId == eCharacterId.NULL) {
            return;
        }

        if (add) {
            // The IndexOf check keeps ids unique, so the element marker is set only on a
            // character's first add.
            if (Characters.IndexOf(charId) == -1) {
                Characters.Add(charId);
                // highlight new element type
                TelreVo.Game.Shared.eElementTypeId elementType = GameData.Instance.CharacterData.GetCharacterElementType(charId);
                // A NULL element type sets no marker.
                if (elementType != eElementTypeId.NULL) {
                    ElementTypes[(int)elementType] = true;
                }
            }
        } else {
            Characters.Remove(charId);
        }
    }

    /// <summary>
    /// Unlike the other lists, additions here are not deduplicated: adding the same id and rank
    /// twice stores two records, and one removal drops only the first match.
    /// </summary>
    public void UpdateNewCollection(eCharacterId charId, int visualRank, bool add, bool isHero)
    {
        if (add)
        {
            CollectionRecord addCollection = new CollectionRecord { CharId = charId, VisualRank = visualRank };
            if (isHero)
            {
                NewHeroCollection.Add(addCollection);
            }
            else
            {
                NewMonsterCollection.Add(addCollection);
            }
        }
        else
        {
            if (isHero)
            {
                // A record matches only when both id and visual rank are equal; the break removes
                // exactly one record.
                for (int i = 0; i < NewHeroCollection.Count; i++)
                {
                    if (NewHeroCollection[i].CharId == charId && NewHeroCollection[i].VisualRank == visualRank)
                    {
                        NewHeroCollection.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < NewMonsterCollection.Count; i++)
                {
                    if (NewMonsterCollection[i].CharId == charId && NewMonsterCollection[i].VisualRank == visualRank)
                    {
                        NewMonsterCollection.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Adds an id only when absent; removal takes out the first equal entry, which, since adds are
	/// deduplicated, is the only one.
	/// </summary>
	public void UpdateLastNewBestFriendList(string friendPlayerId, bool isAdd)
	{
		if (isAdd)
		{
			int index = LastNewBestFriendList.FindIndex(f => f == friendPlayerId);

			if(index < 0)
			{
				LastNewBestFriendList.Add(friendPlayerId);
			}
		}
		else
		{
			for (int i = 0; i < LastNewBestFriendList.Count; i++)
			{
				if(friendPlayerId == LastNewBestFriendList[i])
				{
					LastNewBestFriendList.RemoveAt(i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same add-once, remove-first rule as the best friend list, applied to the following list.
	/// </summary>
	public void UpdateLastNewFollowingList(string friendPlayerId, bool isAdd)
	{
		if (isAdd)
		{
			int index = LastNewFollowingList.FindIndex(f => f == friendPlayerId);

			if(index < 0)
			{
				LastNewFollowingList.Add(friendPlayerId);
			}
		}
		else
		{
			for (int i = 0; i < LastNewFollowingList.Count; i++)
			{
				if(friendPlayerId == LastNewFollowingList[i])
				{
					LastNewFollowingList.RemoveAt(i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same add-once, remove-first rule, applied to the follower list.
	/// </summary>
	public void UpdateLastNewFollowerList(string friendPlayerId, bool isAdd)
	{
		if (isAdd)
		{
			int index = LastNewFollowerList.FindIndex(f => f == friendPlayerId);

			if(index < 0)
			{
				LastNewFollowerList.Add(friendPlayerId);
			}
		}
		else
		{
			for (int i = 0; i < LastNewFollowerList.Count; i++)
			{
				if(friendPlayerId == LastNewFollowerList[i])
				{
					LastNewFollowerList.RemoveAt(i);
					break;
				}
			}
		}
	}

	public void UpdateIsViewedMultiplayerPopup(bool isViewed)
	{
		isViewedMultiplayerPopup = isViewed;
	}

	/// <summary>
	/// NULL ids are ignored, adds skip ids already present, and List.Remove drops the first
	/// occurrence.
	/// </summary>
	public void UpdateNewHeroUnlockList(eCharacterId charId, bool add)
	{
		if (charId == eCharacterId.NULL) {
			return;
		}

		if (add) {
			if (NewHeroUnlockList.IndexOf(charId) == -1) {
				NewHeroUnlockList.Add(charId);
			}
		} else {
			NewHeroUnlockList.Remove(charId);
		}
	}

	/// <summary>
	/// Same rule as the hero unlock list, applied to monsters.
	/// </summary>
	public void UpdateNewMonsterUnlockList(eCharacterId charId, bool add)
	{
		if (charId == eCharacterId.NULL) {
			return;
		}
		
		if (add) {
			if (NewMonsterUnlockList.IndexOf(charId) == -1) {
				NewMonsterUnlockList.Add(charId);
			}
		} else {
			NewMonsterUnlockList.Remove(charId);
		}
	}
}
