/*
 * Shows one character's skill growth: a large icon at the next visual rank, a row of rank icons,
 * and the character's name, element, skill name and description. Unreached ranks appear black with
 * question marks. Refresh shows summaryChar when it is set, and otherwise a fixed default
 * character for the gacha type. SelectCharacterFromGachaList sets summaryChar, so calling it
 * before Refresh changes which character is shown.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIGacha_CharacterSkillLvUp : UIEntity 
{
    public UICharacterIcon[] icons;
    public UITextMeshShadow[] iconQuestionMarks;
    public UIMultiStateIcon iconsBg;
    public UITextMeshShadow nameText;
    public UIElementIcon eleIcon;
    public UITextMeshShadow skillName ;
    public UITextIcon skillDesc;

    public UIButton btnRight ;

    //new asset
    public UICharacterIcon mainIcon;
    public UITextMeshShadow descText;
    public UIMultiStateIcon characterText;

    eCharacterId summaryChar;
    
    /// <summary>
    /// Index into the candidate list of the last selection. A value of -1 means nothing has been
    /// selected yet, so the next pick is random.
    /// </summary>
    [System.NonSerialized] public int curCharacterIdx = -1; 
    public bool IsHeroGacha { get; set; }

    public override void Awake()
    {
        // The right button only re-runs Refresh.
        this.btnRight.AddUniqueEventHandler(OnBtnLeftRightClick);

    }

    public void Refresh()
    {
        eCharacterId char_id;
        if(this.IsHeroGacha) {
            char_id = eCharacterId.CBS_CHAR_FOOD_HERO_002;
            this.iconsBg.SetState(1);
            this.nameText.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
            this.skillDesc.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
            this.descText.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
        }
        else {
            char_id = eCharacterId.CBS_CHAR_CANDY_MONSTER_001;
            this.iconsBg.SetState(0);
            this.nameText.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
            this.skillDesc.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
            this.descText.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
        }
        this.characterText.SetState(this.IsHeroGacha ? 1 : 0);

        CharacterData characterData = GameData.Instance.CharacterData;

        // A character chosen by SelectCharacterFromGachaList overrides the per-gacha default.
        if(this.summaryChar != eCharacterId.NULL)
            char_id = this.summaryChar;

        this.btnRight.SetActive(false);

        var charDto = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, char_id) ;
        CharacterProperties charProp = characterData.GetProperties(char_id) ;
        // Unowned characters count as visual rank 0.
        int skillVisualRank = (charDto != null) ? GameData.Instance.SkillData.GetVisualRank(charProp.skillId, charDto.SkillLevel) : 0;
        // The displayed rank is one above the reached rank, clamped to 1 to 4: rank 0 shows 1,
        // rank 3 shows 4, and rank 5 also shows 4.
        int gmaxVisual = Mathf.Clamp(skillVisualRank + 1, 1, 4);
        this.mainIcon.SetVisualRank(char_id, gmaxVisual, true);
        this.mainIcon.SetGrade(char_id, gmaxVisual);

        for (int i = 0; i < this.icons.Length; ++i) {
            this.icons[i].SetVisualRank(char_id, i + 1, true);
            // Icon i shows rank i+1 and is hidden once i exceeds the reached rank. With rank 1,
            // icons 0 and 1 are revealed and icon 2 onward are black.
            bool isQuestionMark = (i > skillVisualRank);
            this.icons[i].sprite.color = isQuestionMark ? Color.black : Color.white;
            this.iconQuestionMarks[i].SetActive(isQuestionMark);

            if(!isQuestionMark) {
                this.icons[i].SetGrade(char_id, i + 1);
            }
            else {
                this.icons[i].gradeIcon.gameObject.SetActive(false);
            }
        }

        Localization locali = GameData.Instance.Localization;

        eElementTypeId ele_type = charProp.elementType;
        this.eleIcon.Set(ele_type, true, false, 1f, string.Empty);

        // Name arrays are indexed 0 to 2, so displayed rank 4 reuses the rank-3 name.
        int nRankIndex = Mathf.Clamp(gmaxVisual - 1, 0, 2);
        this.nameText.SetText(locali.Get(charProp.names[nRankIndex]));
            
        SkillProperties skillProps = GameData.Instance.SkillData.GetProperties(charProp.skillId);
        // The description is generated for the lowest skill level that reaches the displayed rank.
        int minLvl = GameData.Instance.SkillData.GetMinLevelForViusalRank(skillProps, gmaxVisual);
        this.skillDesc.SetText(GameData.Instance.SkillData.GetAltDesc(skillProps, minLvl), UITextIcon.eHintBubble.WHITE_BUBBLE);
        this.skillName.SetText(locali.Get(skillProps.Names[nRankIndex]));
    }

    eCharacterId GetNextCharacterInLunchBox()
    {
        List<LunchBoxItemDto> lunchbox = Player.Instance.UserState.Dto.LunchBoxSelection;
        CharacterData characterData = GameData.Instance.CharacterData;
        int listSize = lunchbox.Count;
        for(int i=0; i<listSize; ++i) {

            int arrIdx = (this.curCharacterIdx + 1 + i) % listSize;

            LunchBoxItemDto itemDto = lunchbox[arrIdx];

            eCharacterId mainChar = itemDto.MainCharacter;
            if(mainChar != eCharacterId.NULL && this.IsHeroGacha == characterData.IsHero(mainChar)) {
                this.curCharacterIdx = arrIdx;
                return mainChar;
            }

            eCharacterId subChar = itemDto.SubCharacter;
            if(subChar != eCharacterId.NULL && this.IsHeroGacha == characterData.IsHero(subChar)) {
                this.curCharacterIdx = arrIdx;
                return subChar;
            }
        }

        return eCharacterId.NULL;
    }

    public bool SelectCharacterFromGachaList()
    {
        CharacterData charData = GameData.Instance.CharacterData;
        SkillData skillData = GameData.Instance.SkillData;
        PlayerState playerState = Player.Instance.UserState;

        List<CharacterDto> charDto = playerState.Dto.Inventory.Characters;

        List<eCharacterId> gachaList = GachaHelper.GetGachaList(playerState.Dto, playerState.Progression, this.IsHeroGacha, charData, GameData.Instance.ProgressionData);

        List<eCharacterId> candidateList = gachaList.FindAll(charId => {
            // Characters of the other kind (hero versus monster) are excluded.
            if(this.IsHeroGacha != charData.IsHero(charId))
                return false;

            var curCharDto = charDto.Find(cDto => cDto.Id == charId);

            // Unowned characters are always candidates.
            if(curCharDto == null)            
                return true;

            var curCharProps = charData.GetProperties(charId);
            // Owned characters stay candidates only while their skill level is at most the last
            // level of visual rank 3. If rank 3 ends at level 10, a level-11 character drops out.
            int maxSkillLvForVisual = skillData.GetMaxLevelForVisualRank(curCharProps.skillId, visual_rank:3);

            return (curCharDto.SkillLevel <= maxSkillLvForVisual);
        });

        // With no candidates, summaryChar is reset so Refresh falls back to the default character.
        if(candidateList.Count == 0) {
            this.summaryChar = eCharacterId.NULL;
            return false;
        }

        if(this.curCharacterIdx == -1) {
            this.curCharacterIdx = Random.Range(0, candidateList.Count);
        }
        else {
            // Steps to the next candidate. The modulo keeps the index in range even if the list
            // shrank: index 4 with 3 candidates becomes 2.
            this.curCharacterIdx = (this.curCharacterIdx + 1) % candidateList.Count;
        }
        this.summaryChar = candidateList[curCharacterIdx];

        return true;
    }

    void OnBtnLeftRightClick(UIButton src)
    {
        this.Refresh();
    }
}
