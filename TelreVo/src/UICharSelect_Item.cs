/*
 * A wrapped character tile for a selection screen. SetCharacter fills the icon, element badge,
 * tinted background, cover and ingredient text from game data, then resets the tile to its closed
 * look. SetVisual switches between the closed look (cover, highlight, sticker) and the open look
 * (tear, character icon). OpenAnimation is a coroutine that shakes the tile around a cached
 * position, then spawns an opening effect and fires sounds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TelreVo.Game.Shared;

public class UICharSelect_Item : UIEntity
{
    public UICharacterIcon characterIcon;
    public UIElementIcon eleIcon;
    public UITextMeshShadow ingredientText;
    public UIMultiStateIcon bg;
    public SpriteRenderer cover;
    public ex3DSprite coverHightlight;
    public GameObject openTear;
    public GameObject selectionSticker;

    private Vector3 localPositionCached;
    private float shakeTimer = -1;
    private float WobbleMagnitude = 10f;
    public GameObject openVfx;


    public override void Start()
    {
        if (animation != null)
        {
            foreach (AnimationState state in animation)
            {
                // Each animation state starts at a random point, so several tiles don't play in
                // step.
                state.normalizedTime = UnityEngine.Random.Range(0.0f, 1.0f);
            }
            animation.Play();
        }
        base.Start();
    }

    public void SetCharacter(eCharacterId charId, int skill_lv = 1)
    {
        characterIcon.Set(charId, 1, skill_lv);
        // The icon stays hidden until SetVisual(true) shows it.
        characterIcon.gameObject.SetActive(false);
        CharacterProperties charProp = GameData.Instance.CharacterData.GetProperties(charId);
        eElementTypeId elementId = charProp.elementType;
        eleIcon.Set(elementId, true, false);
        Color iColor = ElementColor.GetElementColor(elementId);
        bg.iconSprite.color = iColor;
        bg.SetState(0);

        // The cover reuses the sprite that characterIcon.Set just assigned, so Set must run first.
        cover.sprite = characterIcon.sprite.sprite;
        // Doubling the element color and adding gray (0.5) brightens it; a channel of 0.4 becomes
        // 0.4 * 2 + 0.5 = 1.3.
        coverHightlight.color = ElementColor.GetElementColor(elementId) * 2f + Color.gray;
        openTear.SetActive(false);
        selectionSticker.SetActive(false);
        cover.gameObject.SetActive(true);
        coverHightlight.gameObject.SetActive(true);
        if (charProp.ingredients != null)
        {
            // Only the first ingredient key is localized and shown.
            ingredientText.SetText(GameData.Instance.Localization.Get(charProp.ingredients[0]));
            ingredientText.SetColor(ElementColor.GetWrapperTextColor(elementId));
        }
    }
    
    public void SetVisual(bool is_open)
    {
        bg.SetState(is_open ? 1 : 0);
        openTear.SetActive(is_open);
        characterIcon.gameObject.SetActive(is_open);
        cover.gameObject.SetActive(!is_open);
        coverHightlight.gameObject.SetActive(!is_open);
        selectionSticker.SetActive(!is_open);
    }

    public IEnumerator OpenAnimation()
    { 
        // The shake lasts 1.5 seconds, counted down by frame time.
        shakeTimer = 1.5f;
        localPositionCached = transform.localPosition;
        AudioUtils.FireCustomEvent("WrapperShake");
        while (shakeTimer > 0)
        {
            shakeTimer -= Time.deltaTime;
            // Each frame picks a fresh offset of up to 10 units on x and y from the cached
            // position, so offsets don't add up.
            transform.localPosition = localPositionCached + ((Vector3.left * UnityEngine.Random.Range(-WobbleMagnitude, WobbleMagnitude)) + (Vector3.up * UnityEngine.Random.Range(-WobbleMagnitude, WobbleMagnitude)));
            yield return null;
        }
        ObjectPool.Instance.SpawnObject(openVfx, transform.position + new Vector3(0f, 0f, -10f), null, "Gui");
        AudioUtils.FireCustomEvent("StarterHeroSelect");
        AudioUtils.FireCustomEvent("WrapperTear");
    }
   
}
