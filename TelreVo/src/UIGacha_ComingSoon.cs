/*
 * Box showing progress toward the next gacha unlock and the next few characters to be unlocked.
 * Awake hooks the OK button. Init rebuilds one tile per entry in itemPositions, and Refresh writes
 * into those tiles, so Init must run before Refresh. Refresh caps the player's points, sets the
 * progress bar, and returns to the main gacha state when nothing is left to unlock. Otherwise it
 * fills the text and tiles. OK also returns to the main state.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIGacha_ComingSoon : UIBoxCommon
{
    public UIButton btnOK;
    public UIProgressBar gachaProgress;
    public UITextMeshShadow gachaProgressText;
    public UITextIcon gachaExplainText;
    public UICharacterIcon mainIcon;
    public UIMultiStateIcon[] visualBgs;
    /// <summary>
    /// Defines tile count and placement; the first tile is the main one at full scale, and the rest
    /// are scaled to 0.7.
    /// </summary>
    public Vector3[] itemPositions = new Vector3[5];
    private UIGacha_CharacterItem[] characterItems;

    public bool IsHeroGacha
    {
        get;
        set;
    }

	public override void Awake()
	{
		base.Awake();
        this.btnOK.AddUniqueEventHandler(OnOKClick);
	}

    public override void Init()
    {
        // Clearing first stops repeated Init calls from stacking extra tiles.
        this.Clear();

        this.characterItems = new UIGacha_CharacterItem[itemPositions.Length];
        for(int i=0; i<itemPositions.Length; ++i) {
            GameObject item = this.Append();
            this.characterItems[i] = item.GetComponent<UIGacha_CharacterItem>();
            item.transform.localPosition = this.itemPositions[i];

            if(i > 0) {
                item.transform.localScale = Vector3.one * 0.7f;
            }
        }
    }

    public void Refresh()
    {
        InventoryDto inven = Player.Instance.UserState.Dto.Inventory;
        CharacterData charData = GameData.Instance.CharacterData;

        int totalGachaPoint = GachaHelper.GetTotalGachaPoints(inven, charData);
        int maxGachaPoint = GachaHelper.GetMaxGachaPoints(this.IsHeroGacha, charData);
        totalGachaPoint = Mathf.Min(totalGachaPoint, maxGachaPoint);

        // The bar takes a percentage; for example, 30 of 120 points gives 25.
        this.gachaProgress.value = totalGachaPoint / (float)maxGachaPoint * 100f;

        // Upcoming monsters
        List<eCharacterId> nextMonsterList = new List<eCharacterId>();
        int gachaPointToUnlockMonster = 0;
        int monsterPointNeeded = GachaHelper.GetGachaPointsRequiredToUnlockNext(totalGachaPoint, GameData.Instance.CharacterData, this.IsHeroGacha, ref nextMonsterList, ref gachaPointToUnlockMonster);

        // When nothing remains to unlock, this behaves as if OK were pressed and skips the rest.
        if(nextMonsterList.Count == 0) {
            OnOKClick(null);
            return;
        }

        // Hides or shows background of appropriate gacha type
        int heroGachaState = (this.IsHeroGacha) ? 1 : 0;
        for (int i = 0; i < visualBgs.Length; ++i) {
            visualBgs[i].SetState(heroGachaState);
        }

        int monsterPointLeft = monsterPointNeeded - totalGachaPoint;
        string pointText = GameData.Instance.Localization.GetWithArgs(eLocalizationId.UI_WordDescription_XGachaPointLeft, monsterPointLeft.ToString());
        this.gachaExplainText.SetText(pointText, UITextIcon.eHintBubble.WHITE_BUBBLE);

        List<eCharacterId> upcomingChars = GachaHelper.GetNextUnlockCharacterList(this.IsHeroGacha, charData, monsterPointNeeded);
        int finalGachaPoint = monsterPointNeeded;
        // Moves the threshold forward one unlock step at a time, collecting the characters each
        // step unlocks. It stops once the tiles can be filled or a step yields nothing. With 5
        // tiles and steps giving 2, 2 and 3, seven characters are collected.
        while(upcomingChars.Count < this.itemPositions.Length) {

            finalGachaPoint = GachaHelper.GetGachaPointsRequiredToUnlockNext(finalGachaPoint, charData, this.IsHeroGacha, ref nextMonsterList, ref gachaPointToUnlockMonster);
            var nextUnlockList = GachaHelper.GetNextUnlockCharacterList(this.IsHeroGacha, charData, finalGachaPoint);

            for(int i=0; i<nextUnlockList.Count; ++i) {

                upcomingChars.Add(nextUnlockList[i]);
            }

            if(nextUnlockList.Count <= 0)
                break;
        }

        for (int i = 0; i < upcomingChars.Count; ++i) {

            eCharacterId upcomingChar = upcomingChars[i];

            // Characters beyond the number of tiles are ignored.
            if(i >= this.characterItems.Length) {
                break;
            }

            characterItems[i].Set(upcomingChar, 1);

            if(i == 0) {
                // The large icon mirrors the first upcoming character.
                this.mainIcon.SetVisualRank(upcomingChar, 1, true);
            }
        }
    }

    private eCharacterId GetNextCharacter(eElementTypeId ele_type, List<eCharacterId> char_list, List<eCharacterId> gacha_list)
    {
        CharacterData charData = GameData.Instance.CharacterData;
        InventoryDto inven = Player.Instance.UserState.Dto.Inventory;
        eCharacterId next_character = eCharacterId.NULL;

        for(int i=char_list.Count-1; i>=0; --i) {

            eCharacterId char_id = char_list[i];
            eElementTypeId ele = charData.GetCharacterElementType(char_id);

            if (ele != ele_type)
                continue;

            if(gacha_list.IndexOf(char_id) != -1 || InventoryHelper.GetCharacter(inven, char_id) != null) {
                if(next_character == eCharacterId.NULL)
                    next_character = char_id;
                continue;
            }

            next_character = char_id;
            break;
        }

        return next_character;
    }

    void OnOKClick(UIButton btn)
    {
        UIGacha.SetState(UIGacha.State.main);
    }
}
