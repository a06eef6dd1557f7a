/*
 * Shows up to nine characters tied to the hero or monster gacha, with the first one also drawn in
 * the large main icon. Refresh builds the grid from GetDisplayList and fills any missing slots
 * with locked placeholders so there are always nine. GetDisplayList starts from the player's
 * current gacha list and trims owned characters when the list is too long. It adds owned or
 * candidate characters only when isShowAny is true, then returns a shuffled selection of at most
 * display_num. Closing the panel moves UIGacha to its comingSoon state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;



public class UIGacha_newCharacterCollection : UIEntity
{
    /* Settings */
    public UICharacterIcon mainIcon;

    public UIGrid characters;
    public UIButton btnClose;

    //Localization
    public UIMultiStateIcon characterText;

    [System.NonSerialized] public bool IsGacahRetry = true;


    public bool IsHeroGacha { get; set; }




    public override void Awake()
    {
        btnClose.AddUniqueEventHandler(OnBtnCloseClick);
    }

    public void Refresh()
    {
        // The grid has a fixed size of nine slots, used both for the request and the placeholder
        // padding.
        List<eCharacterId> charIdList = GetDisplayList(this.IsHeroGacha, 9);
        
        // State 1 labels the hero gacha and 0 the other one.
        characterText.SetState(IsHeroGacha ? 1 : 0);

        characters.Clear();
        for (int idx = 0; idx < charIdList.Count; idx++)
        {
            eCharacterId charId = charIdList[idx];

            GameObject icon_obj = characters.Append();

            // character setting
            var icon = icon_obj.GetComponent<UIGacha_CharacterItem>();
            icon.Set(charId, 1);

            if (idx == 0) {
                // Only the first shuffled character is shown in the large icon, at visual rank 1.
                mainIcon.SetVisualRank(charId, 1, true);
            }
        }

        // Missing slots become locked placeholders, so the grid always holds nine items.
        if (charIdList.Count < 9) {
            for (int idx = charIdList.Count; idx < 9; idx++) {
                GameObject icon_obj = characters.Append();
                var icon = icon_obj.GetComponent<UIGacha_CharacterItem>();
                icon.SetToBeUnlock();
            }
        }
        
        characters.SetViewRect(Vector2.zero, characters.GetRect());
    }

    void OnBtnCloseClick(UIButton btn) 
    {
        UIGacha.SetState(UIGacha.State.comingSoon);
    }
    
    /// <summary>
    /// The cur counter is raised for owned and candidate characters even when isShowAny is false;
    /// it then only limits the loops and adds nothing to the list. With the default false the
    /// result is drawn only from GachaHelper's gacha list.
    /// </summary>
    public static List<eCharacterId> GetDisplayList(bool is_hero, int display_num, bool isShowAny = false)
    {
        var player_dto = Player.Instance.UserState.Dto;
        var inventory = Player.Instance.UserState.Dto.Inventory;
        var progression = Player.Instance.UserState.Progression;

        var gacha_list = GachaHelper.GetGachaList(player_dto, progression, is_hero, 
            GameData.Instance.CharacterData, 
            GameData.Instance.ProgressionData);

        CharacterData char_data = GameData.Instance.CharacterData;

        // 특수조건 우선 
        int cur = gacha_list.Count;

        // 캐릭터를 가지고 있는 경우 포함 
        
        if (cur < display_num) {

            // Scans the inventory from its end, matching hero or non-hero type to is_hero, and
            // skips ids already in the list.
            for (int i = inventory.Characters.Count - 1; i >= 0; i--) {
                var saved_char = inventory.Characters[i];
                var saveid = saved_char.Id;
                if (char_data.IsHero(saveid) == is_hero) {
                    if (gacha_list.IndexOf(saveid) == -1) {
                        if (isShowAny == true) gacha_list.Add(saveid);
                        cur++;
                    }
                }

                if (cur >= display_num) {
                    break;
                }
            }
               
        }

        if ( cur < display_num)
        {
            var easy_add_candidates = GachaHelper.GetSortedGachaPossibleList(is_hero, char_data);

            for (int idxList = 0; idxList < easy_add_candidates.Count; idxList++) {
                eCharacterId cid = easy_add_candidates[idxList];
                if (gacha_list.IndexOf(cid) == -1) {
                    if (isShowAny == true) gacha_list.Add(cid);
                    cur++;
                }

                if (cur >= display_num) {
                    break;
                }            
            }
        }

        // Only runs while the list exceeds display_num: owned characters are removed, scanning
        // from the end. For example, 11 entries whose last two are owned drop to 9 and the scan
        // stops. Too few owned entries leave the list longer, and the shuffle then picks among all
        // of them.
        for (int i = gacha_list.Count - 1; i >= 0; i--)
        {
            eCharacterId charId = gacha_list[i];
            if (gacha_list.Count <= display_num) {
                break;
            }

            if (InventoryHelper.GetCharacter(inventory, charId) != null)
            {
                gacha_list.RemoveAt(i);
            }
        }

        List<eCharacterId> display_list = new List<eCharacterId>();

        int[] shuffled_idx;
        // shuffled_idx is read as a reordering of indices into gacha_list, so the first
        // display_num entries form a random subset.
        TelreVo.DrUtils.GetShuffledIndices(0, gacha_list.Count, out shuffled_idx);

        for (int i = 0; i < Mathf.Min(display_num, gacha_list.Count); i++) {
            display_list.Add(gacha_list[shuffled_idx[i]]);
        }

        return display_list;
    }
}
