/*
 * Fills one character frame in the lunch box. Set stores the id, fills the icon and the selection
 * item, and shows the icon only for a non-NULL character in the inventory. The selection item and
 * its sticker end up hidden in every case. Set also flags a refresh, and OnRenderObject then
 * shrinks the selection item's name text to fit 70% of its icon width.
 */
using UnityEngine;
using Shared = TelreVo.Game.Shared;

public class UICharacterLevelUpLunchBoxCharacter : UIButton {
    public Shared.eElementTypeId elementType { get; set; }
    public UICharacterIcon characterIcon;
	public UICharSelect_Item    characterSelect;
    public Shared.eCharacterId characterId { get; set; }
    
    public void Set(Shared.eCharacterId charId, int lv, int skillLevel, bool inInventory) {
        this.characterId = charId;
        this.characterIcon.Set(charId, lv, skillLevel, UICharacterIconSetOptions.None, false, false, true);
        // Character Select
        this.characterSelect.SetCharacter(charId, lv);
		if (Shared.eCharacterId.NULL == charId) {
            this.characterSelect.gameObject.SetActive(false);
            this.characterIcon.gameObject.SetActive(false);
		}else if (inInventory) {
            this.characterSelect.gameObject.SetActive(false);
            this.characterIcon.gameObject.SetActive(true);
        }else {
            this.characterSelect.gameObject.SetActive(false);
            this.characterIcon.gameObject.SetActive(false);
        }
        
        this.characterSelect.selectionSticker.SetActive(false);
        this.refresh = true;
    }
    
    /// <summary>
    /// Cleared only when the name was too wide and got scaled, or when there is no name text. A
    /// name that already fits keeps the check running on every render.
    /// </summary>
    private bool refresh;
    
    private void OnRenderObject() {
        if (!this.refresh) {
            return;
        }
        UICharacterIcon cstIcon = this.characterSelect.characterIcon;
        Rect characterSelectIconRect = this.characterSelect.bg.iconSprite.GetWorldAABoundingRect();
        float maxCharacterSelectIconNameWidth = characterSelectIconRect.size.x * 0.7f;
        if (cstIcon.nameText != null) {
            if (cstIcon.nameText.renderer.bounds.size.x > maxCharacterSelectIconNameWidth) {
                // The scale is absolute, not relative. Example: icon width 200 gives a limit of
                // 140, so a name 175 wide gets scale 0.8.
                float scaleFactor = maxCharacterSelectIconNameWidth / cstIcon.nameText.renderer.bounds.size.x;
                cstIcon.nameText.transform.localScale = Vector3.one * scaleFactor;
                this.refresh = false;
            }
        } else {
            this.refresh = false;
        }
    }
}
