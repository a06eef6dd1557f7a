/*
 * One grid cell of the collection list for a character at a display rank. SetCharacter works out
 * whether the character is available (owned, and its visual rank reaches the display rank),
 * clickable (not available but its requirement can be shown) or locked. That status drives the
 * icon, name, element, requirement text, gacha points, index and new badge. A click clears the new
 * flag of an available item and opens the detail view with this item's status.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class UICollection_CharacterItem : UICharacterCollection_Item
{
    /// <summary>
    /// AVAILABLE is unlocked at this rank; CLICKABLE is not unlocked but can open the detail view;
    /// LOCKED is neither.
    /// </summary>
    public enum eCollectionStat
    {
        AVAILABLE,
        CLICKABLE,
        LOCKED,
    }

    public eCollectionStat collectionStat { get; private set; }
    public UIElementIcon elementIcon = null;
    public ex3DSprite bg = null;
    public UITextMeshShadow reqText = null;
    public UITextMeshShadow indexText = null;
    public GameObject lockIndicator = null;
    public UITextMeshShadow gachaPointsText = null;

    public int displayRank = 0;

    public ex3DSprite newSprite = null;
    public exTextureInfo silverWrapper = null;
    public exTextureInfo goldWrapper = null;

    public override void Awake()
    {
        base.Awake();
        AddUniqueEventHandler(OnItemClick);
    }

    public void SetCharacter(eCharacterId char_id, int skill_lv, int display_rank, int cur_gacha_points, int idx)
    {
        this.displayRank = display_rank;

        CharacterData charData = GameData.Instance.CharacterData;
        CharacterProperties properties = charData.GetProperties(char_id);
        SkillData skillData = GameData.Instance.SkillData;
        // Max(skill_lv, 1) queries unowned characters (level 0) at level 1; availability still
        // needs skill_lv > 0.
        int visualRank = skillData.GetVisualRank(properties.skillId, Mathf.Max(skill_lv, 1));

        // E.g. skill_lv 5 with visualRank 2 at display_rank 3 is not available.
        bool isCharAvailable = skill_lv > 0 && (visualRank >= display_rank);
        isEnabled = isCharAvailable;
        collectionStat = isCharAvailable ? eCollectionStat.AVAILABLE : eCollectionStat.LOCKED;

        bool isReqDescDisplayable = skill_lv > 0;

        int skillReqLv = skillData.GetMinLevelForViusalRank(properties.skillId, display_rank);

        // An unowned character can still show its requirement if it has nonzero gacha probability,
        // no unlock requirement and no event flag, and the player's points reach its cost: cost
        // 100 with 120 points qualifies.
        if (!isReqDescDisplayable && properties.gachaProbability != 0 &&
            properties.gachaReqType == eUnlockRequireType.NULL && !properties.gameEventFlag)
        {
            isReqDescDisplayable = properties.requiredGachaLevelUpPoints <= cur_gacha_points;
        }

        id = char_id;

        icon.Set(char_id, 1, skillReqLv, UICharacterIconSetOptions.None, false, false, isCharAvailable);
        UITextMeshShadow charName = icon.nameText;
        charName.SetActive(isCharAvailable);

        // Names wider than 210 are scaled down uniformly: width 420 gives scale 0.5.
        float nameWidth = StringUtils.GetTextMeshStringWidth(charName.MainTextMesh, charName.GetText());
        const float maxNameWidth = 210f;
        if (nameWidth > maxNameWidth && nameWidth != 0f)
        {
            charName.transform.localScale = Vector3.one * maxNameWidth / nameWidth;
        }
        else
        {
            charName.transform.localScale = Vector3.one;
        }

        eElementTypeId elementType = GameData.Instance.CharacterData.GetCharacterElementType(char_id);

        elementIcon.Set(elementType, true);
        elementIcon.gameObject.SetActive(isCharAvailable);

        reqText.SetActive(!isCharAvailable && isReqDescDisplayable);
        if (display_rank == 1)
        {
            reqText.SetText(eLocalizationId.CHARACTER_BASIC);
        }
        else
        {
            string text = GameData.Instance.Localization.Get(eLocalizationId.CHARACTER_SKILL_LV_REQ);
            text = string.Format(text, skillReqLv);

            reqText.SetText(text);
        }

        bool isHero = GameData.Instance.CharacterData.IsHero(char_id);
        // Dimmed when the requirement is shown but the character is not available.
        icon.sprite.color = !isCharAvailable && isReqDescDisplayable ? new Color(0, 0, 0, 0.2f) : Color.white;
        bg.color = isCharAvailable ? ElementColor.GetElementColor(elementType) : Color.white;
        // Heroes and available items get the silver wrapper; unavailable non-heroes get gold.
        bg.textureInfo = isHero || isCharAvailable ? silverWrapper : goldWrapper;

        // 1-based column in a row of four: idx 6 gives 3. Unavailable cells past the first column
        // hide their sprite and never become CLICKABLE.
        int localIndexOfGridRow = idx % 4 + 1;

        // Hide unavailable icon
        if (localIndexOfGridRow > 1 && !isCharAvailable)
        {
            icon.sprite.gameObject.SetActive(false);
        }
        else
        {
            icon.sprite.gameObject.SetActive(isReqDescDisplayable);
            if (collectionStat != eCollectionStat.AVAILABLE && isReqDescDisplayable)
            {
                collectionStat = eCollectionStat.CLICKABLE;
                isEnabled = true;
            }
        }

        icon.AddRank4VfxClipping(transform.parent.GetComponent<exClipping>());

        // Shown only when the requirement is hidden and the player is short of the point cost.
        gachaPointsText.transform.parent.gameObject.SetActive(!isReqDescDisplayable && properties.requiredGachaLevelUpPoints > cur_gacha_points);
        gachaPointsText.SetText(properties.requiredGachaLevelUpPoints.ToString());
        if (!isHero) gachaPointsText.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
        
        lockIndicator.gameObject.SetActive(!isReqDescDisplayable);
        // Two-digit 1-based number: idx 6 shows "07".
        indexText.SetText((idx + 1).ToString("00"));
        indexText.transform.parent.gameObject.SetActive(!isCharAvailable);

        if (isCharAvailable)
        {
            NewFlags newFlags = PlayerState.GetNewFlags();

            var collections = isHero ? newFlags.NewHeroCollection : newFlags.NewMonsterCollection;

            bool newFlag = false;
            // The badge needs an entry with the same character and a visual rank equal to this
            // cell's displayRank.
            for (int i = 0; i < collections.Count; ++i)
            {
                if (collections[i].CharId == char_id &&
                    collections[i].VisualRank == displayRank)
                {
                    newFlag = true;
                    break;
                }
            }

            newSprite.gameObject.SetActive(newFlag);
        }
        else
        {
            newSprite.gameObject.SetActive(false);
        }
    }

    private void OnItemClick(UIButton btn)
    {
        UICollection panel = GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_COLLECTION) as UICollection;
        
        if (panel != null)
        {
            if (collectionStat == eCollectionStat.AVAILABLE)
            {
                // Only available items clear their new flag; the detail view opens with whatever
                // status the item has.
                PlayerState.UpdateNewCollection(this.id, displayRank, false);
                newSprite.gameObject.SetActive(false);
            }

            panel.characterPanel.SetCharacterDetail(this.id, displayRank, collectionStat);
        }
    }
}
