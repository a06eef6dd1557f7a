/*
 * Fills a boost icon from a skill id and amount. The icon comes from an atlas by texture name or,
 * when no atlas is set, from the shopItems list; a package variant and the localized name and
 * amount texts are set alongside. SetPackageOpened then picks which of these pieces are visible.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

public class UIBoostIcon : MonoBehaviour
{
    // default
    public ex3DSprite sprite;
    public SpriteRenderer spriteRenderer;
    // package
    public ex3DSprite spritePackage;
    public UITextMeshShadow nameText;
    public UITextIcon nameTextIcon;
    public UITextMeshShadow amountText;

    // 아틀라스를 통해서 이미지를 출력
    public exAtlas atlas;
    public exAtlas atlasPackage;

    // 아틀라스를 사용하지 않으면 여기에 등록된 이미지를 출력
    public List<ShopItemStruct> shopItems = new List<ShopItemStruct>();

    public eSkillId boostId
    {
        get;
        set;
    }
    public int amount
    {
        get;
        set;
    }
    public void Set(eSkillId boost_id, int amt)
    {
        boostId = boost_id;
        amount = amt;
        
        // For eSkillId.NULL only the icon is set, to SKILL_NULL or to the shopItems entry whose
        // locId is the enum name, and the texts keep their old values.
        if (boost_id == eSkillId.NULL)
        {
            if (atlas != null && sprite != null)
            {
                sprite.textureInfo = atlas.GetTextureInfoByName("SKILL_NULL");
            }
            else
            {
                spriteRenderer.sprite = shopItems.Find(item => item.locId == boostId.ToString()).sprite;
            }
            return;
        }

        // Replace strips every "SBS_" in the name, not only a leading one.
        string boost_name = boostId.ToString().Replace("SBS_", string.Empty);

        if (sprite != null && atlas != null)
        {
            exTextureInfo tInfo = atlas.GetTextureInfoByName(boost_name);
            if (tInfo == null)
            {
                // Fallback to an amount variant: the amount is clamped to
                // 1..DEF_SHOP_MEDAL_DECO_MAX_VAR_COUNT and appended as two digits, so amount 3
                // adds "_03" and amount 0 adds "_01".
                int amt_temp = Mathf.Clamp(amt, 1, (int)GameDefinitions.DEF_SHOP_MEDAL_DECO_MAX_VAR_COUNT);
                boost_name = boost_name + "_" + amt_temp.ToString("00");
                tInfo = atlas.GetTextureInfoByName(boost_name);
            }
            sprite.textureInfo = tInfo;
        }

        if (spriteRenderer != null)
        {
            // Matched on the full enum name, prefix included, unlike the atlas lookups.
            spriteRenderer.sprite = shopItems.Find(item => item.locId == boostId.ToString()).sprite;
        }

        if (spritePackage != null && atlasPackage != null)
        {
            // Uses boost_name after any fallback above, so "_PACKAGE" follows the amount suffix
            // when one was added.
            spritePackage.textureInfo = atlasPackage.GetTextureInfoByName(boost_name + "_PACKAGE");
        }

        var locale = GameData.Instance.Localization;
        if (nameText != null)
        {
            // An inactive text is switched on only for SetText, then returned to its earlier
            // state.
            bool active = nameText.activeSelf();
            if (!active)
            {
                nameText.SetActive(true);
            }
            string lockId = locale.Get("MSG_DESC_SALES_" + boost_id);
            // When the sales description key returns "UNDEF", the plain name key is used instead.
            if (lockId == "UNDEF")
            {
                lockId = locale.Get("MSG_NAME_" + boost_id);
            }
            nameText.SetText(lockId);
            if (active != nameText.activeSelf())
            {
                nameText.SetActive(active);
            }
        }

        if (nameTextIcon != null)
            nameTextIcon.SetText(locale.Get(boost_id));

        if (amountText != null)
            amountText.SetText(amount.ToString());
    }
    /// <summary>
    /// Opened and unlocked shows the normal icon: the SpriteRenderer when no atlas is set, the
    /// atlas sprite otherwise. Unlocked but not opened shows the package sprite and name. Not
    /// unlocked hides all four.
    /// </summary>
    public void SetPackageOpened(bool opened, bool unlocked)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.gameObject.SetActive(opened && unlocked && atlas == null);
        }
        if (sprite != null)
        {
            sprite.gameObject.SetActive(opened && unlocked && atlas != null);
        }
        if (spritePackage != null)
        {
            spritePackage.gameObject.SetActive(opened == false && unlocked);
        }
        if (nameText != null)
        {
            nameText.SetActive(opened == false && unlocked);
        }
    }
}
