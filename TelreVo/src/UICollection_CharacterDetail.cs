/*
 * Shows one character in the collection. The caller sets characterId, displayRank, collectionStat
 * and isFromGachaList, then calls Refresh. Refresh looks up the owned character and the highest
 * level cap for its type and hands all of it to cardInfo. Swipes step to the next or previous
 * character through the collection's characterPanel, using the rank as zero-based. When opened
 * from the gacha list, the go-back button is hidden and a back swipe closes the whole collection
 * panel.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UICollection_CharacterDetail : UIEntity
{
    /// <summary>
    /// Not serialized, so these are set from code each time and not saved by Unity.
    /// </summary>
    [System.NonSerialized]
    public eCharacterId characterId;
    [System.NonSerialized]
    public int displayRank = 0;
    [System.NonSerialized]
    public UICollection_CharacterItem.eCollectionStat collectionStat = UICollection_CharacterItem.eCollectionStat.AVAILABLE;

    [System.NonSerialized]
    public bool isFromGachaList = false;

    public UICharacterIcon icon = null;
    public UITextMeshShadow title = null;
    public UITextMeshShadow ingredientText = null;
    public UITextMeshShadow elementText = null;
    public UITextMeshShadow levelText = null;
    public UITextMeshShadow characterDescText = null;

    public UITextMeshShadow attackPowerText = null;
    public UITextMeshShadow scoreText = null;

    public UITextIcon titleScoreText = null;
    public UITextIcon titleAttackPowerText = null;

    public float titleCharSize = 80f;

    public UITextIcon skillTitle = null;
    public UITextMeshShadow skillName = null;
    public UITextMeshShadow skillLvText = null;
    public UITextIcon skillDescText = null;

    public ex3DSprite ribbon = null;
    public ex3DSprite divider = null;

    private eElementTypeId eleType;
    public UIElementIcon eleIcon = null;

    private int skillLv = 0;
    private eSkillId skillId = eSkillId.NULL;

    public UITextIcon leaderAbilityTitle = null;
    public UITextIcon leaderAbilityDescText = null;
    public GameObject leaderAbilityLock = null;

    public UIProgressBar barLevel = null;
    public UIButton btnGoBack = null;

    public UITextMeshShadow scoreGradeText = null;
    public UITextMeshShadow powerGradeText = null;
    public UITextMeshShadow currentLevelText = null;
    public UITextMeshShadow maxLevelText = null;
    public UITextMeshShadow currentScoreText = null;
    public UITextMeshShadow maxScoreText = null;
    public UITextMeshShadow currentAttackText = null;
    public UITextMeshShadow maxAttackText = null;

    public UICharacterCardInfo cardInfo = null;

    public override void Awake()
    {
        base.Awake();

        // Read once in Awake, so isFromGachaList must be set before Awake runs; changing it later
        // does not rewire the button or swipe.
        if (!isFromGachaList)
        {
            btnGoBack.AddUniqueEventHandler(OnBtnGoBackClick);
            GuiManager.Instance.AddSwipeControl(transform, OnBtnBackClick, OnBtnForwardClick);
        }
        else
        {
            btnGoBack.SetActive(false);
        }
    }

    public void Refresh()
    {
        InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
        // The owned record and the type's level cap are passed on to cardInfo, which does the
        // display.
        CharacterDto c = InventoryHelper.GetCharacter(inv, characterId);
        CharacterProperties prop = GameData.Instance.CharacterData.GetProperties(characterId);
        int playerMaxLevel = InventoryHelper.GetCharacterMaxLevelByType(inv, prop.type,
            GameData.Instance.CharacterData, GameData.Instance.SkillData);

        cardInfo.Initialize(characterId, displayRank, c, playerMaxLevel, prop, collectionStat, isFromGachaList);
    }

    private void OnBtnForwardClick(UIButton btn)
    {
        UICollection panel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_COLLECTION) as UICollection;
        if (panel != null)
        {
            // displayRank is 1-based, so rank 1 is passed as 0.
            panel.characterPanel.NextCharacter(displayRank - 1);
        }
    }

    private void OnBtnBackClick(UIButton btn)
    {
        UICollection panel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_COLLECTION) as UICollection;
        if (panel != null)
        {
            // From the gacha list, a back swipe closes the collection instead of stepping back.
            if (!isFromGachaList)
            {
                panel.characterPanel.PrevCharacter(displayRank - 1);
            }
            else
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_COLLECTION, eGUI_Control.GUI_NORMAL, true);
            }
        }
    }

    private void OnBtnGoBackClick(UIButton btn)
    {
        UICollection panel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_COLLECTION) as UICollection;
        if (panel != null)
        {
            // Switches to the list by toggling objects directly rather than through Refresh, so
            // characterPanel is not refreshed; the close button is hidden to match what Refresh
            // does for the characters state.
            panel.curState = UICollection.State.characters;

            SetActive(false);
            panel.characterPanel.SetActive(true);

            panel.btnClose.SetActive(false);
        }
    }
}
