/*
 * Shows one side of the character collection (heroes or monsters, chosen by isHero) as a scrolling
 * grid with four cells per character, one for each visual rank. Init builds the sorted character
 * list and a parallel per-cell status list, and the grid fills each cell through
 * OnCreateCharacterEntity. RefreshStats fills the rank counters and max-level labels. When
 * UICollection.gachaRecords holds pending gacha results, cells and counters first show the
 * pre-gacha state. TickShowNewCollection then reveals each result, consuming the records, shows
 * any max-level increases and closes the collection panel. NextCharacter and PrevCharacter step
 * the detail view through the same cell order, skipping locked cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using eCharSt = UICollection_CharacterItem.eCollectionStat;

/// <summary>
/// Grid cell index for a character row r and 0-based rank k is always r * 4 + k, shared by
/// statList, the grid entities and the scroll view.
/// </summary>
public class UICollection_CharacterPanel: UIEntity {
  /// <summary>
  /// Decides which characters Init keeps; it must be set before Refresh or Init runs.
  /// </summary>
  public bool isHero { get; set; }

  public UIGridDynamic characters;
  public UIButton      btnGoBack;

  /// <summary>
  /// Total gacha points computed in Init; each cell is given it so it can judge whether an
  /// uncollected character is within reach.
  /// </summary>
  int currentGachaPoints;

  /// <summary>
  /// Character ids of this side ordered by sortId; a character's index here is its grid row.
  /// statList below holds four statuses per row, in the same order.
  /// </summary>
  List<eCharacterId> sortedList = new List<eCharacterId>();

  // per character + rank info
  List<eCharSt> statList = new List<eCharSt>();

  /// <summary>
  /// Row in sortedList of the character shown in the detail view; SetCharacterDetail sets it and
  /// Next/PrevCharacter move it with wrap-around.
  /// </summary>
  int lastCharIndex;

  public UITextMeshShadow heroMaxLvText;
  public UITextMeshShadow heroMaxLvPlusText;
  public UITextMeshShadow superheroMaxLvText;
  public UITextMeshShadow superheroMaxLvPlusText;
  public UITextMeshShadow monsterMaxLvText;
  public UITextMeshShadow monsterMaxLvPlusText;
  public UITextMeshShadow bossMaxLvText;
  public UITextMeshShadow bossMaxLvPlusText;
  public UIGraphicNumber  collectedCountText;
  public UITextMeshShadow nextMaxLvReqRankText;
  public UITextMeshShadow collectionTypeText;

  public GameObject smokeVfx;
  public GameObject maxLvUpSmokeVfx;

  public GameObject panelRoot;

  /// <summary>
  /// Indexed by (int)eCharacterTypeId; SetCharacterMaxLv makes an entry nonzero only when that
  /// type's max level rises during the pending gacha reveal, holding the new and the previous
  /// limit.
  /// </summary>
  int[] characterLvLimit    = new int[6];
  int[] preCharacterLvLimit = new int[6];

  /// <summary>
  /// Real totals from the inventory; RefreshStats sets them, and TickShowNewCollection reuses them
  /// for the post-reveal labels.
  /// </summary>
  int heroRankValue;
  int monsterRankValue;
  int totalRankValue;

  public override void Start() {
    base.Start();
    // Runs after base setup so the scroll view lays out the cells appended so far.
    characters.gameObject.GetComponent<UIScrollView>().RefreshView();
  }

  public override void Awake() {
    base.Awake();
    // When the gacha panel is on the stack, the go-back button is hidden rather than wired.
    var gacha_ui = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_GACHA);
    if (gacha_ui != null) {
      btnGoBack.SetActive(false);
    } else {
      btnGoBack.AddUniqueEventHandler(OnBtnGoBackClick);
    }
  }

  public void SetCharacterDetail(eCharacterId characterId, int displayRank,
                                 eCharSt charCollectionStat) {
    // Does nothing when no UICollection panel is on the stack; otherwise it fills its detail
    // section and switches it to the detail state.
    var ui = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_COLLECTION) as UICollection;
    if (ui != null) {
      ui.characterDetail.characterId        = characterId;
      ui.characterDetail.displayRank        = displayRank;
      ui.characterDetail.collectionStat     = charCollectionStat;
      // Linear search to sync lastCharIndex with the chosen character, so Next/PrevCharacter
      // continue from it.
      for (int i = 0, iMax = sortedList.Count; i < iMax; ++i) {
        if (sortedList[i] == characterId) {
          lastCharIndex = i;
          break;
        }
      }
      ui.curState = UICollection.State.characterDetail;
      ui.Refresh();
    }
  }

  /// <summary>
  /// curRank is the current 0-based rank; the method moves to the next non-locked cell in grid
  /// order, opens it in the detail view and clears its new marker.
  /// </summary>
  public void NextCharacter(int curRank) {
    // Stepping past rank index 3 wraps to 0 and moves to the next character; for example rank 3 in
    // row 5 becomes rank 0 in row 6, cell 24.
    curRank = (curRank + 1) % 4;
    if (curRank == 0) {
      // After the last row it wraps back to row 0, and the scroll view follows only when the row
      // changes.
      lastCharIndex = (lastCharIndex + 1) % sortedList.Count;
      var uiScrollView = characters.gameObject.GetComponent<UIScrollView>();
      uiScrollView.FocusToIndex(lastCharIndex * 4 + curRank);
    }
    // Locked cells are skipped by recursing from the new position, so the search keeps walking
    // forward until it finds a cell that is not locked.
    if (statList[lastCharIndex * 4 + curRank] == eCharSt.LOCKED) {
      NextCharacter(curRank);
      return;
    }
    SetCharacterDetail(sortedList[lastCharIndex], curRank + 1,
                       statList[lastCharIndex * 4 + curRank]);

    if (statList[lastCharIndex * 4 + curRank] == eCharSt.AVAILABLE) {
      // remove new label
      var charColl = characters.GetEntityByIndex(lastCharIndex * 4 + curRank) as UICollection_CharacterItem;
      // If the cell entity is not currently created by the grid, the flag stays true and the
      // stored new state is cleared anyway.
      bool shouldUpdate = true;
      if (charColl != null) {
        shouldUpdate = charColl.newSprite.gameObject.activeSelf;
        charColl.newSprite.gameObject.SetActive(false);
      }
      // When the cell exists, the stored flag is only written if its new sprite was still showing.
      if (shouldUpdate) {
        PlayerState.UpdateNewCollection(sortedList[lastCharIndex], curRank + 1, false);  
      }
    }

  }

  /// <summary>
  /// Mirror of NextCharacter, walking backwards through the grid.
  /// </summary>
  public void PrevCharacter(int curRank) {
    curRank = curRank = (curRank - 1);
    // Stepping below rank 0 goes to rank 3 of the previous row; row 0 wraps to the last row, so
    // from rank 0 of row 0 the next cell is (Count - 1) * 4 + 3.
    if (curRank < 0) {
      curRank = 3;
      lastCharIndex = lastCharIndex = lastCharIndex - 1;
      if (lastCharIndex < 0) {
        lastCharIndex = sortedList.Count - 1;
      }
      var uiScrollView = characters.gameObject.GetComponent<UIScrollView>();

      uiScrollView.FocusToIndex(lastCharIndex * 4 + curRank);
    }

    // Same skip rule as NextCharacter: locked cells are passed over by recursion.
    if (statList[lastCharIndex * 4 + curRank] == eCharSt.LOCKED) {
      PrevCharacter(curRank);
      return;
    }
    SetCharacterDetail(sortedList[lastCharIndex], curRank + 1,
                       statList[lastCharIndex * 4 + curRank]);

    if (statList[lastCharIndex * 4 + curRank] == eCharSt.AVAILABLE) {
      // remove new label
      var charColl = characters.GetEntityByIndex(lastCharIndex * 4 + curRank) as UICollection_CharacterItem;
      bool shouldUpdate = true;
      if (charColl != null) {
        shouldUpdate = charColl.newSprite.gameObject.activeSelf;
        charColl.newSprite.gameObject.SetActive(false);
      }
      if (shouldUpdate) {
        PlayerState.UpdateNewCollection(sortedList[lastCharIndex], curRank + 1, false);
      }
    }

  }

  /// <summary>
  /// Rebuilds sortedList and statList from the inventory and hooks the grid callbacks; each Append
  /// adds one cell, so the grid ends with four cells per character.
  /// </summary>
  public void Init() {
    var userInv = Player.Instance.UserState.Dto.Inventory;
    var charData = GameData.Instance.CharacterData;

    lastCharIndex = 0;
    currentGachaPoints = GachaHelper.GetTotalGachaPoints(userInv, charData);

    sortedList.Clear();
    // Scans character ids 1 through 153 and keeps those whose type matches isHero.
    for (int i = 1; i < 154; ++i) {
      var charId = (eCharacterId)i;
      var prop = charData.GetProperties(charId);
      if (isHero != CharacterData.IsHero(prop.type)) continue;

      sortedList.Add(charId);
    }

    // Ascending by sortId through the difference of the two values.
    sortedList.Sort((char_1, char_2) => {
      var c1 = charData.GetProperties(char_1);
      var c2 = charData.GetProperties(char_2);
      return (c1.sortId - c2.sortId);
    });

    characters.evOnCreateEntity = OnCreateCharacterEntity;
    characters.evOnRemoveEntity = OnRemoveCharacterEntity;

    statList.Clear();
    // Statuses are appended in the same row-then-rank order as the cells, keeping statList index
    // equal to grid index.
    for (int i = 0, iMax = sortedList.Count; i < iMax; ++i) {
      for (int rank_idx = 0; rank_idx < 4; rank_idx++) {
        characters.Append();

        var charId = sortedList[i];
        var charInv = InventoryHelper.GetCharacter(userInv, charId);
  
        // An unowned character counts as skill level 0.
        var skillLv = charInv == null ?  0 : charInv.SkillLevel;

        // get pre skill lv
        if (UICollection.gachaRecords != null && UICollection.gachaRecords.Count > 0) {
          var char_rank_rec = UICollection.gachaRecords.Find((r) => r.characterId == charId && r.visualRank == rank_idx + 1);
          if (char_rank_rec != null) {
            // With a pending gacha record for this character and rank, the level from before the
            // gacha is used, so the cell still looks as it did until the reveal.
            skillLv = char_rank_rec.preSkillLv;
          }
        }

        // got char and rank
        var charProp = GameData.Instance.CharacterData.GetProperties(charId);
        var skillData = GameData.Instance.SkillData;
        // Level is raised to at least 1 for the lookup; the skillLv > 0 test on the next line
        // still rejects unowned characters.
        var curvRank = skillData.GetVisualRank(charProp.skillId, Mathf.Max(skillLv, 1));
        // A cell is available when the character is owned and its visual rank has reached this
        // rank; for example a level whose visual rank is 2 makes rank indexes 0 and 1 AVAILABLE
        // and 2 and 3 LOCKED.
        bool bNew = (skillLv > 0) && !(curvRank < (rank_idx + 1));
        
        eCharSt charStat = bNew ? eCharSt.AVAILABLE : eCharSt.LOCKED;
        // An owned character's unreached ranks stay LOCKED; the extra test below runs only for
        // characters with level 0.
        if (!bNew) {
          bool canEverCollect = skillLv > 0;
          if (!canEverCollect) {
            // Collectable means it has a nonzero gacha probability, no unlock requirement, no
            // event flag and a point requirement the player already meets.
            canEverCollect = charProp.gachaProbability != 0.0f
                           && charProp.gachaReqType == eUnlockRequireType.NULL
                           && !charProp.gameEventFlag;
            canEverCollect = canEverCollect && (charProp.requiredGachaLevelUpPoints <= currentGachaPoints);
            // Only the first rank cell of such a character becomes CLICKABLE; its other three stay
            // LOCKED.
            if (rank_idx == 0 && canEverCollect) {
              // is clickable
              charStat = eCharSt.CLICKABLE; 
            }
          }
        }
        statList.Add(charStat);
      }// rank loop
    }// character loop
  }

  /// <summary>
  /// Releases the rank-4 effect that the cell took from the pool when it was created.
  /// </summary>
  void OnRemoveCharacterEntity(UIEntity ent) {
    var ui_entity = ent as UICollection_CharacterItem;
    if (ui_entity != null) {
      ui_entity.icon.RelaseRank4Vfx();
    }
  }

  /// <summary>
  /// Grid callback that fills a cell as it is created.
  /// </summary>
  void OnCreateCharacterEntity(UIEntity ent, int idx) {
    // Cell index to row and 1-based rank: index 9 gives row 2, rank 2.
    var charIdx = idx / 4;
    var rank = (idx % 4) + 1;
    var charId = sortedList[charIdx];
    var userInv = Player.Instance.UserState.Dto.Inventory;
    var charInv = InventoryHelper.GetCharacter(userInv, charId);
    var ui_entity = ent as UICollection_CharacterItem;
    // Makes the cell's rank-4 effect come from the pool, which OnRemoveCharacterEntity hands back.
    ui_entity.icon.UsePoolForRank4Vfx = true;

    // Uses the same pre-gacha skill level substitution as Init, so cell visuals agree with
    // statList.
    var skillLv = charInv == null ?  0 : charInv.SkillLevel;

    // get skill lv before
    if (UICollection.gachaRecords != null && UICollection.gachaRecords.Count > 0) {
      var char_rank_rec = UICollection.gachaRecords.Find((r) => r.characterId == charId && r.visualRank == rank);
      if (char_rank_rec != null) {
        skillLv = char_rank_rec.preSkillLv;
      }
    }

    ui_entity.SetCharacter(charId, skillLv, rank, currentGachaPoints, idx);
    
  }

  /// <summary>
  /// Computes the hero and monster rank totals and fills the count, type and max-level labels,
  /// showing pre-gacha values while records are pending.
  /// </summary>
  void RefreshStats() {
    var inv       = Player.Instance.UserState.Dto.Inventory;
    var skillData = GameData.Instance.SkillData;
    var charData  = GameData.Instance.CharacterData;
    heroRankValue    = InventoryHelper.GetHeroTotalRankValue(inv, charData, skillData);
    monsterRankValue = InventoryHelper.GetMonsterTotalRankValue(inv, charData, skillData);
    totalRankValue   = heroRankValue + monsterRankValue;

    // Each pending record is treated as one rank value gained.
    var playing_gacha = UICollection.gachaRecords != null && UICollection.gachaRecords.Count > 0;
    int displayedHeroRank    = heroRankValue;
    int displayedMonsterRank = monsterRankValue;
    int displayedTotalRank   = totalRankValue;
    if (playing_gacha) {
      // For example with hero 40, monster 30 and three records of which two are heroes, the shown
      // values are total 67, hero 38 and monster 29; each is clamped at zero.
      displayedTotalRank = Mathf.Max(totalRankValue - UICollection.gachaRecords.Count, 0);
      int recordsHeroCount = 0;
      for (int i = 0, iMax = UICollection.gachaRecords.Count; i < iMax; ++i) {
        recordsHeroCount += charData.IsHero(UICollection.gachaRecords[i].characterId) ? 1 : 0;
      }
      displayedHeroRank = Mathf.Max(heroRankValue - recordsHeroCount, 0);
      // Records that are not heroes count against the monster value.
      displayedMonsterRank = Mathf.Max(monsterRankValue - (UICollection.gachaRecords.Count - recordsHeroCount), 0);
    }

    var loc = GameData.Instance.Localization;

    var next_max_lv_req_str = loc.Get(eLocalizationId.UI_COLLECTION_REQUIRED_COUNT_NEXT_LEVEL);
    next_max_lv_req_str     = string.Format(next_max_lv_req_str,
                                            charData.GetReqRankValueForNextMaxLevel(displayedTotalRank));
    nextMaxLvReqRankText.SetText(next_max_lv_req_str);

    SetCollectedCountText(displayedTotalRank);

    // collecion type text
    var collection_type_str = loc.Get(eLocalizationId.UI_COLLECTION_COLLECTION_TYPE);
    var type_str            = loc.Get(isHero ? eLocalizationId.HERO : eLocalizationId.MONSTER);
    collection_type_str     = string.Format(collection_type_str, type_str) + ": "
                            + (isHero ? displayedHeroRank : displayedMonsterRank);
    collectionTypeText.SetText(collection_type_str);

    // max lv info
    SetCharacterMaxLv(playing_gacha, heroMaxLvText, heroMaxLvPlusText,
                      eCharacterTypeId.CTY_CHAR_FOOD_HERO, displayedTotalRank, totalRankValue, charData);
    SetCharacterMaxLv(playing_gacha, superheroMaxLvText, superheroMaxLvPlusText,
                      eCharacterTypeId.CTY_CHAR_SEALED_HERO, displayedTotalRank, totalRankValue, charData);
    SetCharacterMaxLv(playing_gacha, monsterMaxLvText, monsterMaxLvPlusText,
                      eCharacterTypeId.CTY_CHAR_CANDY_MONSTER, displayedTotalRank, totalRankValue, charData);
    SetCharacterMaxLv(playing_gacha, bossMaxLvText, bossMaxLvPlusText,
                      eCharacterTypeId.CTY_CHAR_BOSS_MONSTER, displayedTotalRank, totalRankValue, charData);
  }

  public void SetCharacterMaxLv(bool show_new_collection, UITextMeshShadow maxText, UITextMeshShadow plusText,
                                eCharacterTypeId char_type, int preTotalRankValue, int totalRankValue, CharacterData charData) {
    // Limit for the real total; the array entries are reset first so that only an actual increase
    // from this reveal is remembered.
    int lv_limit = charData.GetMaxLevelFromCharacterRankValueCount(totalRankValue, char_type);
    var iType = (int)char_type;
    characterLvLimit[iType]    = 0;
    preCharacterLvLimit[iType] = 0;
    // During a reveal the label shows the old limit, and any gain is written as "+n" and recorded;
    // for example an old limit of 50 and a new limit of 55 gives "+5".
    if (show_new_collection) {
      var preMaxLv = charData.GetMaxLevelFromCharacterRankValueCount(preTotalRankValue, char_type);
      maxText.SetText(preMaxLv.ToString());
      if (lv_limit > preMaxLv) {
        plusText.SetText("+" + (lv_limit - preMaxLv));
        characterLvLimit[iType]    = lv_limit;
        preCharacterLvLimit[iType] = preMaxLv;
      }
    } else {
      maxText.SetText(lv_limit.ToString());
    }
    // The plus label is always left hidden here; TickShowNewCollection shows it later for recorded
    // gains.
    plusText.SetActive(false);
  }

  /// <summary>
  /// RefreshStats runs before the grid is rebuilt, and Init must run before gachaRecords is
  /// consumed so that cells pick up the pre-gacha levels.
  /// </summary>
  public void Refresh() {
    // stats
    RefreshStats();

    // list
    characters.Clear();
    // Init appends to the grid, so the Clear above is needed to avoid duplicate cells.
    Init();
    GuiManager.Instance.RefreshCache();

    // set scroll position
    var newCollection = PlayerState.GetNewFlags();
    // The reveal starts only on the panel whose side matches the first pending record's character.
    if (UICollection.gachaRecords != null && UICollection.gachaRecords.Count > 0) {
      // display new collections
      var char_id = UICollection.gachaRecords[0].characterId;
      if (this.isHero == GameData.Instance.CharacterData.IsHero(char_id)) {
        StartCoroutine(TickShowNewCollection());
      }
    } else if ((this.isHero && newCollection.NewHeroCollection.Count > 0) ||
                (!this.isHero && newCollection.NewMonsterCollection.Count > 0)) {
      // With no pending records, the view scrolls to stored new-collection flags for this side
      // instead.
      var newCollectionsList = (this.isHero ? newCollection.NewHeroCollection : newCollection.NewMonsterCollection);
      StartCoroutine(AutoScrollToNewCollection(newCollectionsList));
    }
  }

  /// <summary>
  /// Finds the lowest sortedList row among the flagged characters and scrolls to that row's first
  /// cell over one second.
  /// </summary>
  public IEnumerator AutoScrollToNewCollection(List<CollectionRecord> newCollection) {
    // Find first collected char id in our treasure trove of goodies
    int firstFound = 99999;
    for (int i = 0, iMax = newCollection.Count; i < iMax; i++) {
      var row_idx = sortedList.IndexOf(newCollection[i].CharId);
      if (row_idx < firstFound) {
        firstFound = row_idx;
      }
    }

    // Row times four gives the rank-1 cell of that row.
    int item_idx = firstFound * 4;
    var scroll_view = characters.gameObject.GetComponent<UIScrollView>();
    scroll_view.FocusToIndex(item_idx, 1.0f);
    AudioUtils.FireCustomEvent("GachaCollectedChara00");
    // Waits frame by frame until the scroll animation ends.
    while (scroll_view.IsAutoScrolling) {
      yield return null;
    }
    
    yield return new WaitForSeconds(0.5f);
  }

  /// <summary>
  /// Shrinks the number for longer values: above 999 to 0.45, above 99 to 0.7; smaller totals leave
  /// the scale unchanged.
  /// </summary>
  void SetCollectedCountText(int total) {
    if (total > 999) {
      collectedCountText.transform.localScale = Vector3.one * 0.450f;
    } else if (total > 99) {
      collectedCountText.transform.localScale = Vector3.one * 0.700f;
    }
    collectedCountText.SetNumber(total);
  }

  /// <summary>
  /// Animates pending gacha results one at a time, then the counters and max-level gains, then a
  /// summary box and max-level-up panels, and finally closes the collection panel; input is
  /// disabled while the animation runs.
  /// </summary>
  public IEnumerator TickShowNewCollection() {

    var loc = GameData.Instance.Localization;

    // open dialog
    var title_str = loc.Get(eLocalizationId.UI_COLLECTION_COLLECTED);

    var total_count = UICollection.gachaRecords.Count;
    string desc_str = null;

    // A single result names the character by the name for its rank; several results report only
    // the count.
    if (total_count == 1) {
      desc_str = loc.Get(eLocalizationId.UI_COLLECTION_COLLECTED_HEADER);
      var rec_0 = UICollection.gachaRecords[0];
      var char_prop = GameData.Instance.CharacterData.GetProperties(rec_0.characterId);
      string char_name = loc.Get(char_prop.names[rec_0.visualRank - 1]);
      desc_str = string.Format(desc_str, char_name);
    } else {
      desc_str = loc.Get(eLocalizationId.UI_COLLECTION_COLLECTED_SEVERAL);
      desc_str = string.Format(desc_str, total_count);
    }

    var next_max_lv_req_count = GameData.Instance.CharacterData.GetReqRankValueForNextMaxLevel(totalRankValue);
    // The text is formatted a second time with the rank value still needed for the next max-level
    // step.
    desc_str = string.Format(desc_str, next_max_lv_req_count);

    InputManager.Instance.Enabled = false;

    // show char one by one
    yield return null;
    // Records are removed from the front as they are shown, so the loop ends when the shared list
    // is empty.
    while (UICollection.gachaRecords.Count > 0) {
      var rec = UICollection.gachaRecords[0];

      // scroll to char
      int row_idx = sortedList.IndexOf(rec.characterId);
      // A character of the other side has no row here; it is only flagged new and dropped.
      if (row_idx < 0) {
        // other side's character: not in this list, only mark as new
        PlayerState.UpdateNewCollection(rec.characterId, rec.visualRank, true);
        UICollection.gachaRecords.RemoveAt(0);
        continue;
      }
      // Cell of this record: row * 4 + (visualRank - 1).
      int item_idx = row_idx * 4 + (rec.visualRank - 1);
      var scroll_view = characters.gameObject.GetComponent<UIScrollView>();
      scroll_view.FocusToIndex(item_idx, 1.0f);
      AudioUtils.FireCustomEvent("GachaCollectedChara00");
      while (scroll_view.IsAutoScrolling) {
        yield return null;
      }
      // After the scroll and pause, the record is flagged new in storage before the cell is
      // updated.
      yield return new WaitForSeconds(0.5f);

      // mark as new in db
      PlayerState.UpdateNewCollection(rec.characterId, rec.visualRank, true);

      // gaintRock animation
      var char_item = characters.GetEntityByIndex(item_idx) as UICollection_CharacterItem;
      // The cell can be absent if the grid has not created it; its visual update is skipped, but
      // the record is still consumed.
      if (char_item != null) {
        ObjectPool.Instance.SpawnObject(smokeVfx, char_item.transform.position + new Vector3(0.0f, 0.0f, -10f),
                                        null, "Gui");
        yield return new WaitForSeconds(0.3f);
        // Smoke first, then after 0.3 s the cell is redrawn with the post-gacha level, revealing
        // the new rank.
        char_item.SetCharacter(rec.characterId, rec.curSkillLv, rec.visualRank, currentGachaPoints, item_idx);
        AudioUtils.FireCustomEvent("GachaCollectedChara");
      }

      yield return new WaitForSeconds(0.5f);

      // remove for next seq
      UICollection.gachaRecords.RemoveAt(0);
    }

    AudioUtils.FireCustomEvent("GachaCollectedChara01");

    // The count label is scaled up five times, set to the real total, and scaled back to its
    // original size.
    var count_orgin_scale = collectedCountText.transform.localScale;
    yield return StartCoroutine(GuiHelper.ScaleTo(collectedCountText.gameObject, count_orgin_scale * 5.0f,
                                                  0.25f));
    SetCollectedCountText(totalRankValue);

    // update filtered stats count
    {
      // stats
      var type_str = loc.Get(eLocalizationId.UI_COLLECTION_COLLECTION_TYPE);
      var char_type_str = loc.Get(this.isHero ? eLocalizationId.HERO : eLocalizationId.MONSTER);
      // Collection type label switches from the displayed value to the real value for this side.
      type_str = string.Format(type_str, char_type_str) + ": " + (this.isHero ? heroRankValue : monsterRankValue);
      collectionTypeText.SetText(type_str);
    }

    yield return StartCoroutine(GuiHelper.ScaleTo(collectedCountText.gameObject, count_orgin_scale, 0.25f));

    yield return new WaitForSeconds(0.55f);

    // check new max lv
    bool maxLvUp = false;
    // Types 1 to 5 with a recorded gain get their plus label popped in with a smoke effect.
    for (int i = 1; i < 6; i++) {
      var type_id = (eCharacterTypeId)i;
      if (characterLvLimit[i] > 0) {
        maxLvUp = true;
        switch (type_id) {
        case eCharacterTypeId.CTY_CHAR_FOOD_HERO:
          heroMaxLvPlusText.SetActive(true);
          StartCoroutine(GuiHelper.ScaleFrom(heroMaxLvPlusText.gameObject, Vector3.one * 3.0f, 0.3f));
          UnityEngine.Object.Instantiate(maxLvUpSmokeVfx, heroMaxLvText.transform.position, Quaternion.identity);
          break;
        case eCharacterTypeId.CTY_CHAR_SEALED_HERO:
          superheroMaxLvPlusText.SetActive(true);
          StartCoroutine(GuiHelper.ScaleFrom(superheroMaxLvPlusText.gameObject, Vector3.one * 3.0f, 0.3f));
          UnityEngine.Object.Instantiate(maxLvUpSmokeVfx, superheroMaxLvText.transform.position, Quaternion.identity);
          break;
        case eCharacterTypeId.CTY_CHAR_CANDY_MONSTER:
          monsterMaxLvPlusText.SetActive(true);
          StartCoroutine(GuiHelper.ScaleFrom(monsterMaxLvPlusText.gameObject, Vector3.one * 3.0f, 0.3f));
          UnityEngine.Object.Instantiate(maxLvUpSmokeVfx, monsterMaxLvText.transform.position, Quaternion.identity);
          break;
        case eCharacterTypeId.CTY_CHAR_BOSS_MONSTER:
          bossMaxLvPlusText.SetActive(true);
          StartCoroutine(GuiHelper.ScaleFrom(bossMaxLvPlusText.gameObject, Vector3.one * 3.0f, 0.3f));
          UnityEngine.Object.Instantiate(maxLvUpSmokeVfx, bossMaxLvText.transform.position, Quaternion.identity);
          break;
        }
      }
    }

    yield return new WaitForSeconds(0.3f);

    
    // The plus labels are hidden and the max-level labels are set to the new limits.
    if (maxLvUp) {
      // hide plus
      heroMaxLvPlusText.SetActive(false);
      superheroMaxLvPlusText.SetActive(false);
      monsterMaxLvPlusText.SetActive(false);
      bossMaxLvPlusText.SetActive(false);

      GuiManager.Instance.RefreshCache();

      AudioUtils.FireCustomEvent("GachaCollectedChar02");

      // refresh
      for (int i = 1; i < 6; i++) {
        // Only types with a recorded gain are redrawn, using the real total.
        var type_id = (eCharacterTypeId)i;
        if (characterLvLimit[i] > 0) {
  
          UITextMeshShadow maxText = null;
          switch (type_id) {
          case eCharacterTypeId.CTY_CHAR_FOOD_HERO:
            maxText = heroMaxLvText;
            break;
          case eCharacterTypeId.CTY_CHAR_SEALED_HERO:
            maxText = superheroMaxLvText;
            break;
          case eCharacterTypeId.CTY_CHAR_CANDY_MONSTER:
            maxText = monsterMaxLvText;
            break;
          case eCharacterTypeId.CTY_CHAR_BOSS_MONSTER:
            maxText = bossMaxLvText;
            break;
          }

          if (maxText != null) {
            var max_lv = GameData.Instance.CharacterData.GetMaxLevelFromCharacterRankValueCount(totalRankValue,
                                                                                                type_id);
            maxText.SetText(max_lv.ToString());            
          }
        }
      }

      yield return new WaitForSeconds(0.35f);
    }

    AudioUtils.FireCustomEvent("GachaCollectedChara01");
    // refresh next max lv req text
    yield return StartCoroutine(GuiHelper.ScaleTo(nextMaxLvReqRankText.gameObject, Vector3.one * 5.0f, 0.25f));
    // The next-step requirement label is pulsed while its text changes to the value for the real
    // total.
    var req_str = GameData.Instance.Localization.Get(eLocalizationId.UI_COLLECTION_REQUIRED_COUNT_NEXT_LEVEL);
    req_str = string.Format(req_str, GameData.Instance.CharacterData.GetReqRankValueForNextMaxLevel(totalRankValue));
    nextMaxLvReqRankText.SetText(req_str);
    yield return StartCoroutine(GuiHelper.ScaleTo(nextMaxLvReqRankText.gameObject, Vector3.one, 0.25f));

    yield return new WaitForSeconds(0.35f);

    // Input comes back before the summary box so it can be closed.
    InputManager.Instance.Enabled = true;

    var msg_box = UIMessageBox.Open(title_str, desc_str);
    if (msg_box != null) {
      msg_box.btnClose.SetActive(false);
    }
    // The box has its close button hidden, and the loop waits until the reference compares null
    // once the box is gone.
    while (msg_box != null) {
      // do nothing.
      yield return null;
    }

    // show max lv up
    panelRoot.SetActive(false);
    // With the panel hidden, one max-level-up panel opens per gained type, each waited on before
    // the next.
    for (int i = 1; i < 6; i++) {
      var type_id = (eCharacterTypeId)i;
      if (characterLvLimit[i] > 0) {
        var cur_p = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_CHARACTER_MAX_LV_UP,
                                                    eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE,
                                                    (p) => {
          var ui = p as UICharacterMaxLvUp;
          if (ui != null) {
            ui.characterType = type_id;
            ui.maxLv         = characterLvLimit[i];
            ui.preMaxLv      = preCharacterLvLimit[i];
          }
        });
        while (cur_p != null) {
          yield return null;
        }
      }
    }
    // After the panels, the gacha panel's transitions are enabled, and it either auto-closes or
    // switches to the coming-soon state, depending on its flags.
    panelRoot.SetActive(true);

    var gacha_ui = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_GACHA) as UIGacha;
    if (gacha_ui != null) {
      gacha_ui.enableTransitionIn = true;
      gacha_ui.enableTransitionOut = true;
      if (gacha_ui.DidGetFirstMonster || gacha_ui.DidTutorialFreeSpin) {
        gacha_ui.TutorialAutoClose = true;
      } else {
        gacha_ui.curState = UIGacha.State.comingSoon;
      }
    }
    
    // close ui
    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_COLLECTION, eGUI_Control.GUI_NORMAL);
  }

  /// <summary>
  /// Returns the collection UI to its main state.
  /// </summary>
  void OnBtnGoBackClick(UIButton btn) {
    UICollection.SetState(UICollection.State.main);
  }
}
