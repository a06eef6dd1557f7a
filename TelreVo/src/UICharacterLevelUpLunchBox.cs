/*
 * Lays out a level-up row's two character frames. SetElement tints both backgrounds with the
 * element's colour, fills the left frame with the main character and the right with the sub, then
 * hides both. HasSub records whether a sub exists, and either restores the positions captured in
 * Awake or moves both frames to Vector3.back with the right one hidden. ShowCharacters reapplies
 * that layout, and AnimateCharacters shows the frames and returns grow-in jobs for their icons.
 */
using UnityEngine;
using Shared = TelreVo.Game.Shared;

public class UICharacterLevelUpLunchBox : MonoBehaviour {
    public Shared.eElementTypeId    elementType;
    public UICharacterLevelUpLunchBoxCharacter  leftEle;
    public UICharacterLevelUpLunchBoxCharacter  rightEle;
    public ex3DSprite               bg0;
    public ex3DSprite               bg1;
    public ex3DSprite               mainFlag;
    public UITextMeshShadow         rentalText;
    /// <summary>
    /// Captured in Awake, so HasSub(true) can restore the scene layout after a collapse. Awake must
    /// run before HasSub for this to hold.
    /// </summary>
    private Vector3                 leftPos;
    private Vector3                 rightPos;
    private bool                    hasSub;

    private void Awake() {
        this.mainFlag.gameObject.SetActive(false);
        leftPos = this.leftEle.transform.localPosition;
        rightPos = this.rightEle.transform.localPosition;
    }

    public void SetElement(Shared.eElementTypeId ele_type, Shared.eCharacterId mainCharId, int mainSkillLvl, bool mainInInventory, Shared.eCharacterId subCharId, int subSkillLvl, bool subInInventory) {
        elementType = ele_type;

        Vector4 hslColor = ElementColor.GetHSLColor(elementType);

        this.bg0.color = hslColor;
        this.bg1.color = hslColor;

        this.leftEle.elementType = this.elementType;
        this.rightEle.elementType = this.elementType;

        // Both frames are set with level 0. Only the skill level and the inventory flag differ per
        // character.
        int lv = 0;

        this.leftEle.Set(mainCharId, lv, mainSkillLvl, mainInInventory);
        this.rightEle.Set(subCharId, lv, subSkillLvl, subInInventory);
        this.HideCharacters();
    }

    /// <summary>
    /// With no sub, both frames go to Vector3.back and the right frame is deactivated.
    /// </summary>
    public void HasSub(bool sub) {
        hasSub = sub;
        if (!sub) {
            this.rightEle.gameObject.SetActive(false);
            this.rightEle.transform.localPosition = Vector3.back;
            this.leftEle.transform.localPosition = Vector3.back;
        }else {
            this.rightEle.gameObject.SetActive(true);
            this.rightEle.transform.localPosition = rightPos;
            this.leftEle.transform.localPosition = leftPos;
        }
    }

    private void CharacterEnable(bool enable) {
        this.leftEle.gameObject.SetActive(enable);
        // The right frame is shown only when a sub exists, and is always hidden. On show, HasSub
        // then reapplies the layout, which hides the right frame again if there is no sub.
        if (hasSub || !enable) {
            this.rightEle.gameObject.SetActive(enable);
        }
        if (enable) {
            HasSub(hasSub);
        }

        return;
    }

    public void ShowCharacters() {
        this.CharacterEnable(true);
    }

    public void HideCharacters() {
        this.CharacterEnable(false);
    }


    /// <summary>
    /// Icons start at 0.01 scale and grow with Back easing over 0.4 s, the left to 5 and the right
    /// to 4. The array holds one job, or two only when hasSub is set, so index 1 exists only with a
    /// sub.
    /// </summary>
    public Job[] AnimateCharacters() {
        this.ShowCharacters();

        this.rightEle.characterIcon.sprite.transform.localScale = Vector3.one*0.01f;
        this.leftEle.characterIcon.sprite.transform.localScale= Vector3.one*0.01f;
        
        Job[] ret = null;
        if (this.hasSub)
        {
            ret = new Job[2];
        }
        else
        {
            ret = new Job[1];
        }
        
        ret[0] = JobManager.Create(GuiHelper.ScaleTo(this.leftEle.characterIcon.sprite.gameObject, Vector3.one * 5f, 0.4f, EasingType.Back, true, true));

        if (this.hasSub)
        {
            ret[1] = JobManager.Create(GuiHelper.ScaleTo(this.rightEle.characterIcon.sprite.gameObject, Vector3.one * 4f, 0.4f, EasingType.Back, true, true));
        }

        return ret;
    }
}
