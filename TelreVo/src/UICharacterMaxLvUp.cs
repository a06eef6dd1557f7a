/*
 * Shows the screen for a raised maximum level. OnPushed fills the description with the character
 * type name and the old and new caps, and shows the old cap while the text and close button stay
 * hidden. It also fills the background icons with characters of characterType. OnShow starts a
 * coroutine that spins the icon, swaps the number to the new cap, then reveals the text, close
 * button and effects and starts the background icon animations. characterType, preMaxLv and maxLv
 * must be set before the panel is pushed, because OnPushed reads them. Closing hides the
 * background and releases the pooled screen effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class UICharacterMaxLvUp : UIPanel
{
    public UIGraphicNumber maxLvText = null;

    public ex3DSprite icon = null;
    public UITextMeshShadow descText = null;

    public GameObject bgCharacterGroup = null;
    public UICharacterIcon[] bgCharacterIcons = null;

    public GameObject bgLight = null;
    public GameObject screenVfx = null;

    /// <summary>
    /// The pooled screen effect spawned by EnableVfx(true); null means none is live, so repeated
    /// enables never spawn a second one.
    /// </summary>
    private GameObject screenVfxObj = null;

    public GameObject coverVfx = null;

    public eCharacterTypeId characterType { get; set; }
    public int maxLv { get; set; }
    public int preMaxLv { get; set; }

    public override void OnPushed()
    {
        base.OnPushed();

        maxLvText.SetNumber(preMaxLv);
        Localization l = GameData.Instance.Localization;
        string descText = l.Get(eLocalizationId.MAX_LV_UP_DESC01);
        string charType = l.Get(characterType);

        // The arguments fill the template's placeholders in order: {0} type name, {1} previous
        // cap, {2} new cap.
        descText = string.Format(descText, charType, preMaxLv, maxLv);

        this.descText.SetText(descText);
        this.descText.SetActive(false);

        btnClose.SetActive(false);

        SetBgCharacters();
    }

    public override void OnShow()
    {
        base.OnShow();

        StartCoroutine(TickShowMaxLvUp());

        AudioUtils.FireCustomEvent("HeroMaxLvUp");
    }

    public override void OnPreClose()
    {
        base.OnPreClose();

        bgCharacterGroup.gameObject.SetActive(false);

        EnableVfx(false);
    }

    public void SetBgCharacters()
    {
        List<eCharacterId> charIdList = new List<eCharacterId>();

        CharacterData charData = GameData.Instance.CharacterData;
        
        // Scans character ids 1 through 153, skipping any with negative requiredGachaLevelUpPoints
        // and keeping only those of characterType.
        for (int i = 1; i < 154; ++i)
        {
            eCharacterId charId = (eCharacterId)i;

            CharacterProperties charProp = charData.GetProperties(charId);

            if (charProp.requiredGachaLevelUpPoints < 0) continue;
            
            if (charProp.type == characterType)
            {
                charIdList.Add(charId);
            }
        }
        
        // Taking the larger count gives indices one entry per icon. Indices at or above the list
        // count hide their icon: with 3 characters and 5 icons, the icons drawing 3 or 4 are
        // hidden.
        int count = Mathf.Max(charIdList.Count, bgCharacterIcons.Length);
        int[] indices;
        DrUtils.GetShuffledIndices(0, count, out indices);
        
        for (int i = 0; i < bgCharacterIcons.Length; ++i)
        {
            UICharacterIcon icon = bgCharacterIcons[i];
            
            int index = indices[i];

            if (index < charIdList.Count)
            {
                icon.gameObject.SetActive(true);
                
                icon.Set(charIdList[index], 1, false);

                // Kept still here; TickShowMaxLvUp restarts the animation only after the reveal.
                icon.sprite.animation.Stop();
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
        }
    }

    public void EnableVfx(bool is_enabled)
    {
        if (is_enabled)
        {
            bgLight.SetActive(true);

            // Spawned at the panel position offset by -10 on z; the null check keeps at most one
            // instance.
            if (screenVfxObj == null)
            {
                screenVfxObj = ObjectPool.Instance.SpawnObject(screenVfx, 
                    this.transform.position + new Vector3(0, 0, -10),
                    null, "Gui");
            }
        }
        else
        {
            bgLight.SetActive(false);
            
            if (screenVfxObj != null)
            {
                ObjectPool.Instance.ReleaseObject(screenVfxObj);
            }

            // Cleared in both branches so the next enable spawns a fresh object.
            screenVfxObj = null;
        }
    }

    private IEnumerator TickShowMaxLvUp()
    {
        bgCharacterGroup.gameObject.SetActive(true);

        maxLvText.SetActive(false);

        // The reveal waits until the icon rotation coroutine has finished.
        yield return StartCoroutine(TransformUtils.LocalRotateYTo(this.icon.transform, 0, 7200f, 0.5f));
        
        maxLvText.SetNumber(this.maxLv);

        maxLvText.SetActive(true);
        descText.SetActive(true);
        btnClose.SetActive(true);
        
        EnableVfx(true);
        // The cover effect is spawned on every show and not tracked, so EnableVfx(false) does not
        // release it.
        ObjectPool.Instance.SpawnObject(coverVfx, 
            this.icon.transform.position + new Vector3(0, 0, -50),
            null, "Gui");

        // Only icons left active by SetBgCharacters resume animating.
        for (int i = 0; i < bgCharacterIcons.Length; ++i)
        {
            UICharacterIcon icon = bgCharacterIcons[i];

            if (icon.gameObject.activeSelf)
            {
                icon.sprite.animation.Play();
            }
        }
    }
}
