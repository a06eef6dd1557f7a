/*
 * Shows the detail card for one character, either the player's own (`SetCharacter`) or a friend's
 * (`SetFriendCharacter`). Both set a skill level that defaults to 1 when no character data exists.
 * When no rank is given, they derive the display rank from that skill level and set up the leader
 * flag, boost panel and rank buttons before passing everything to `cardInfo`. A click on a rank
 * button calls the same setter again with that rank. An explicit rank skips the rank-button setup,
 * so the buttons keep their lock state from the first call. `OnPushed` records whether the lunch
 * box is open and hooks the rank buttons; `OnPopped` unhooks them.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class UIInfo : UIPanel
{
    public UICharacterIcon icon;
    public UITextMeshShadow title;
    public ex3DSprite titleBg;
    public UITextMeshShadow ingredientText;
    public UITextMeshShadow levelText;
    public UITextMeshShadow attackPowerText;
    public UITextMeshShadow scoreText;
    private eCharacterId characterId;

    private eElementTypeId eleType;
    public UITextMeshShadow elementText;
    public UIElementIcon eleIcon;

    public UITextIcon skillTitle;
    public UITextMeshShadow skillLvText;
    public UITextIcon skillDescText;
    /// <summary>
    /// Skill level of the shown character, defaulting to 1 when it has no character data.
    /// </summary>
    private int skillLv;

    public UITextIcon leaderAbilityNameText;
    public UITextIcon leaderAbilityDescText;
    public GameObject leaderAbilityLock;

    public UIAssignCharacterBoost assignBoostPanel;
    public UIInfo_RankButton[] rankButtons;

    public ex3DSprite leaderFlag;

    // lunch box
    bool isLunchBoxOpen;

    bool isViewFriend = false;
    /// <summary>
    /// Kept so rank clicks on a friend's card can re-render with the same data.
    /// </summary>
    TelreVo.Game.ServiceModel.Dtos.CharacterDto friendCharDto;

    public UICharacterCardInfo cardInfo;

    public override void OnPushed()
    {
        base.OnPushed();

        this.isLunchBoxOpen = GuiManager.Instance.GetUILunchBox() != null;

        for (int i = 0; i < rankButtons.Length; i++)
        {
            rankButtons[i].AddUniqueEventHandler(OnBtnRankClick);
        }
    }

    public override void OnPopped()
    {
        base.OnPopped();

        for (int i = 0; i < rankButtons.Length; i++)
        {
            rankButtons[i].evClick -= OnBtnRankClick;
        }
    }
    
    public void SetCharacter(eCharacterId charId, int displayRank = -1)
    {
        characterId = charId;

        isViewFriend = false;

        TelreVo.Game.ServiceModel.Dtos.InventoryDto inven = Player.Instance.UserState.Dto.Inventory;
        
        // Skill Level
        TelreVo.Game.ServiceModel.Dtos.CharacterDto charDto = InventoryHelper.GetCharacter(inven, charId);
        // An unowned character (null DTO) is shown at skill level 1.
        skillLv = 1;

        if (charDto != null)
        {
            skillLv = charDto.SkillLevel;
        }

        CharacterProperties charProp = GameData.Instance.CharacterData.GetProperties(characterId);

        int maxLevelStatOfType = InventoryHelper.GetCharacterMaxLevelByType(inven, charProp.type
                                                                            , GameData.Instance.CharacterData, GameData.Instance.SkillData);

        
        // -1 means "derive from skill level"; only then are the lunch box parts and rank buttons
        // rebuilt.
        if (displayRank == -1)
        {
            displayRank = GameData.Instance.SkillData.GetVisualRank(charProp.skillId, skillLv);

            SetLunchBoxCard(charDto, charProp, displayRank);
        }


        cardInfo.Initialize(charId, displayRank, charDto, maxLevelStatOfType, charProp);
    }

    public void SetFriendCharacter(eCharacterId charId, TelreVo.Game.ServiceModel.Dtos.CharacterDto charDto, int displayRank = -1)
    {
        characterId = charId;
        friendCharDto = charDto;

        isViewFriend = true;
        
        skillLv = 1;
        if (charDto != null)
        {
            skillLv = charDto.SkillLevel;
        }
        
        CharacterProperties charProp = GameData.Instance.CharacterData.GetProperties(characterId);

        // Friends' cards pass 0 as the type's max level stat, since no inventory of theirs is
        // read.
        int maxLevelStatOfType = 0;

        if (displayRank == -1)
        {
            displayRank = GameData.Instance.SkillData.GetVisualRank(charProp.skillId, skillLv);

            SetLunchBoxCard(charDto, charProp, displayRank);
        }


        cardInfo.Initialize(charId, displayRank, charDto, maxLevelStatOfType, charProp);
    }

    void SetLunchBoxCard(TelreVo.Game.ServiceModel.Dtos.CharacterDto charDto, CharacterProperties char_prop, int visualRank)
    {

        UILunchBox lunchBox = GuiManager.Instance.GetUILunchBox();
        if (lunchBox != null)
        {
            // Shows the leader marker when this character is the main character of the first lunch
            // box selection.
            leaderFlag.gameObject.SetActive(characterId == lunchBox.lunchBoxSel[0].MainCharacter);            
        }
        else
        {
            leaderFlag.gameObject.SetActive(false);
        }

        assignBoostPanel.gameObject.SetActive(false);
        // Boost assignment appears only for the player's own owned character while the lunch box
        // was open at push time.
        if (charDto != null && !isViewFriend)
        {
            if (this.isLunchBoxOpen)
            {
                assignBoostPanel.gameObject.SetActive(true);
                assignBoostPanel.characterId = characterId;
                assignBoostPanel.InitBoosts();
                assignBoostPanel.Refresh();
            }
        }
 
        eleType = char_prop.elementType;

        // Sets up four rank buttons; ranks above the visual rank are locked. Example: visual rank
        // 2 locks buttons 3 and 4 and highlights button 2.
        for (int i = 1; i <= 4; i++)
        {
            rankButtons[i-1].Set(eleType, i, i > visualRank);
            rankButtons[i-1].SelectBackgroud(i == visualRank);
        }
    }
    
    void SetVisualRank(int rank, int skill_lv, Color darkElecolor, SkillProperties skill_prop, Localization loc)
    {
        int maxLv = GameData.Instance.SkillData.GetMaxLevelForVisualRank(skill_prop.Id, rank);

        int realLv = skill_lv;
        // Clamps the level to this rank's ceiling so the name and description match the chosen
        // rank.
        if (realLv > maxLv)
        {
            realLv = maxLv;
        }
        
        string titleStr = loc.Get(eLocalizationId.TITLE_SKILL);
        string brStr = " ^FONTPIC_UI_SKILL^ ";
        string rankStr = loc.Get(skill_prop.Names[rank - 1]);
        
        skillTitle.SetText(titleStr + brStr + rankStr, UITextIcon.eHintBubble.WHITE_BUBBLE);
        skillTitle.SetSkinColor(UITextMeshShadow.SkinColor.DarkOrangeNoShadow);

        // title education, advanced, mastered

        string cardName = string.Empty;
        string ingredient = string.Empty;
        
        loc.Get(characterId, realLv, ref cardName, ref ingredient);

        title.SetText(cardName);
        ingredientText.SetText(ingredient);

        icon.SetVisualRank(characterId, rank, true);

        
        // Below rank 4, the ceiling is raised by one for the progress text.
        if (rank != 4)
        {
            maxLv = maxLv + 1;
        }

        string visualRank = loc.Get(eLocalizationId.MSG_NAME_LEVEL) + " " + rank + " " +  loc.Get(eLocalizationId.WORD_SKILL_SHORT) + " ";
        if (skillLv > maxLv)
        {
            visualRank += "MAX!";
        }
        else
        {
            int curLv = 0;

            if (rank > 1)
            {
                curLv = GameData.Instance.SkillData.GetMaxLevelForVisualRank(skill_prop.Id, rank-1);
            }

            // Example: rank 2 with ceilings 5 (rank 1) and 10 (rank 2) gives a maxLv of 11. A
            // skill level of 7 then shows "2/6", and 12 shows "MAX!".
            int levelInRank = skillLv - curLv;
            int levelsInRank = maxLv - curLv;

            visualRank = visualRank + levelInRank + "/" + levelsInRank;
        }

        skillLvText.SetText(visualRank);

        skillDescText.SetText(GameData.Instance.SkillData.GetAltDesc(skill_prop, realLv),
            UITextIcon.eHintBubble.WHITE_BUBBLE);
    }

    private void OnBtnSetLeaderClick(UIButton btn)
    {
        UILunchBox lunchBox = GuiManager.Instance.GetUILunchBox();
        if (lunchBox != null)
        {
            lunchBox.SetLeaderElement(characterId);
            // Re-evaluates the marker after `SetLeaderElement` so it reflects the lunch box's
            // updated main character.
            leaderFlag.gameObject.SetActive(characterId == lunchBox.lunchBoxSel[0].MainCharacter);
        }
    }

    private void OnBtnRankClick(UIButton btn)
    {
        for (int i = 0; i < rankButtons.Length; i++)
        {
            // Matches by reference. Button i re-renders the card at rank i+1 and highlights that
            // button while resetting the others.
            if (btn == rankButtons[i])
            {
                if (isViewFriend == false)
                {
                    SetCharacter(characterId, i + 1);
                }
                else
                {
                    SetFriendCharacter(characterId, friendCharDto, i + 1);
                }

                rankButtons[i].SelectBackgroud(true);
            }
            else
            {
                rankButtons[i].SelectBackgroud(false);
            }
        }
    }

}
