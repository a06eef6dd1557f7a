/*
 * Gacha character tile showing an icon, an element badge, an element-coloured background and a
 * hero/monster name background. Set fills it for a real character. SetToBeUnlock swaps the name
 * area for a "to unlock" label. SetDefault shows an unknown "?" placeholder with only an element.
 */
using UnityEngine;

using TelreVo.Game.Shared;

public class UIGacha_CharacterItem : UIEntity 
{
    public UICharacterIcon icon;
    public ex3DSprite bg;
    public UIElementIcon eleIcon;
    public UITextMeshShadow highlightText;
    public UITextMeshShadow toUnlockText;
    public UIMultiStateIcon nameBg;

    public void Set(eCharacterId charId, int skill_lv)
    {
        // Undoes what SetToBeUnlock changed, but only on tiles that have both parts.
        if(this.nameBg != null && this.toUnlockText != null) {
            this.nameBg.gameObject.transform.parent.gameObject.SetActive(true);
            this.toUnlockText.SetActive(false);
        }

        this.icon.Set(charId, 1, skill_lv, UICharacterIconSetOptions.None);

        CharacterData characterData = GameData.Instance.CharacterData;
        CharacterProperties charProps = characterData.GetProperties (charId);
        // Without properties the method stops after the icon, so the element colours and name
        // background keep their earlier values.
        if(charProps == null) {
            return;
        }

        eElementTypeId element_type = charProps.elementType;

		SetElementType (element_type);

        if(this.nameBg != null) {
			// Name background state 1 is used for heroes and 0 for everything else.
			if (CharacterData.IsHero (charProps.type))
                this.nameBg.SetState(1);
            else 
                this.nameBg.SetState(0);
        }
    }

    public void SetToBeUnlock()
    {
        // Unlike Set, this does not check nameBg or toUnlockText for null, so it suits only tiles
        // that have both.
        this.nameBg.gameObject.transform.parent.gameObject.SetActive(false);
        this.toUnlockText.SetActive(true);
    }

    public void SetDefault(bool is_hero, eElementTypeId ele_type)
    {
        if(this.highlightText != null)
            this.highlightText.SetActive(false);

        // The icon is cleared to the NULL character and its name is replaced with "?".
        this.icon.Set(eCharacterId.NULL, 0, eSkillId.NULL, 1);
        this.icon.nameText.SetText("?");

        this.SetElementType(ele_type);
    }

    public void SetElementType(eElementTypeId ele_type)
    {
        if(this.eleIcon != null)
            this.eleIcon.Set(ele_type, true, false, 1f, string.Empty);

        // The background is tinted with the element's colour.
        if(this.bg != null)
            this.bg.color = ElementColor.GetElementColor(ele_type);
    }
}
