/*
 * Shows one character's boost-egg progress and lets the player spend a boost on that character.
 * InitBoosts must run first, because it picks the boost that Refresh and the confirm step read
 * back from boostItem.icon.boostId. Refresh reads the player's inventory to fill the counts, the
 * egg icons and the max state. A click runs InventoryHelper.AssignBoostToCharacter with true as a
 * check, then opens a confirm box. Confirming sends the request to the server, and on success the
 * helper is called again with false and justPurchased is set, so the next qualifying Refresh plays
 * the new-egg animation.
 */
using UnityEngine;
using System.Collections;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using System.Collections.Generic;
using TelreVo.Net;

public class UIAssignCharacterBoost : UIEntity
{
    public UIBoostCollection_Item boostItem;
    public ex3DSprite bg;
    public SpriteRenderer itemSprite;
    public UITextMeshShadow currentAmount;
    public UITextMeshShadow maxAmount;
    public UITextMeshShadow maxText;
    public ParticleSystem smokeVfx;

    public UIMultiStateGameObject[] eggIcons;

    public eCharacterId characterId { get; set; }
    /// <summary>
    /// Set only after the server reports a successful assign. Refresh reads and clears it, so the
    /// egg animation plays once.
    /// </summary>
    private bool justPurchased = false;
    /// <summary>
    /// Written by Refresh and read on click, so a maxed character gets the all-set message instead
    /// of an assign attempt.
    /// </summary>
    private bool isMaxOut;

    public void InitBoosts()
    {
        SkillData skillData = GameData.Instance.SkillData;
        // Scans skill ids 0 to 559 in order and keeps only the first whose properties mark it a
        // boost. If none match, boostItem is left as it was and no click handler is added.
        for (int idx = 0; idx < 560; ++idx)
        {
            eSkillId skill_id = (eSkillId)idx;
            if (skill_id == eSkillId.NULL)
            {
                continue;
            }
            SkillProperties properties = skillData.GetProperties(skill_id);

            if (properties.IsBoost)
            {
                // The count starts at 0 here, and Refresh later shows the real total.
                boostItem.Set(skill_id, 0);
                boostItem.AddUniqueEventHandler(OnBtnBoostClick);
                break;
            }
        }
    }

    public void Refresh()
    {
        InventoryDto inventoryDto = Player.Instance.UserState.Dto.Inventory;
        CharacterDto character = InventoryHelper.GetCharacter(inventoryDto, characterId);
        // If the character is not in the inventory, nothing on the panel changes.
        if (character == null)
        {
            return;
        }

        eElementTypeId element_id = GameData.Instance.CharacterData.GetCharacterElementType(characterId);
        Color element_color = ElementColor.GetElementColor(element_id);

        eSkillId boost_id = boostItem.icon.boostId;
        // total_count comes from the inventory-wide CharacterBoosts, while current_count comes
        // from this character's own Boosts.
        int total_count = InventoryHelper.GetBoostAmount(inventoryDto.CharacterBoosts, boost_id);
        int current_count = InventoryHelper.GetBoostAmount(character.Boosts, boost_id);

        int boostEggCount = 0;
        // The return value is the egg count used for the icons and the max test. The out value is
        // shown as progress against the requirement for the next egg.
        int charEggCount = InventoryHelper.ConvertEggToCharacter(current_count, out boostEggCount);
        int MAX_EGG = (int)GameDefinitions.DEF_LEGENDARY_EGG_MAX_STATE_COUNT;

        boostItem.icon.amountText.SetActive(total_count > 0);
        boostItem.Set(boost_id, total_count);

        bg.color = element_color;

        int reqEgg = InventoryHelper.GetReqEggCount(charEggCount);

        // At the maximum the progress numbers are hidden and only maxText shows.
        isMaxOut = charEggCount >= MAX_EGG;
        currentAmount.SetActive(!isMaxOut);
        maxAmount.SetActive(!isMaxOut);
        maxText.SetActive(isMaxOut);
        if (!isMaxOut)
        {
            currentAmount.SetText(boostEggCount.ToString());
            maxAmount.SetText("/" + reqEgg);
            maxAmount.SetAlpha(0.5f);
        }
        // Copies the state-1 sprite of the egg icon at index charEggCount, clamped to the last
        // icon. With 3 icons and charEggCount 5 the index is 2. This needs a non-empty eggIcons
        // and a SpriteRenderer on gameObjects[1] of each icon.
        itemSprite.sprite = eggIcons[Mathf.Min(charEggCount, eggIcons.Length - 1)].gameObjects[1].GetComponent<SpriteRenderer>().sprite;
        for (int i = 0; i < eggIcons.Length; ++i)
        {
            // Icons below the egg count are filled, so charEggCount 2 sets icons 0 and 1 to state
            // 1.
            eggIcons[i].SetState(i < charEggCount ? 1 : 0);
        }

        // The animation plays only when a purchase has just completed an egg, meaning no leftover
        // progress and at least one egg. Otherwise justPurchased stays true until a later Refresh
        // meets this test.
        if (justPurchased && boostEggCount == 0 && charEggCount != 0)
        {
            justPurchased = false;
            int idx = charEggCount - 1;
            if (idx >= 0 && idx < eggIcons.Length)
            {
                StartCoroutine(NewEggSeq(eggIcons[idx]));
            }
        }
    }

    private void OnBtnBoostClick(UIButton src)
    {
        // Clicks from any other button type are ignored.
        UIBoostCollection_Item item = src as UIBoostCollection_Item;
        if (item == null)
        {
            return;
        }
        Localization loc = GameData.Instance.Localization;

        var boost_id = item.icon.boostId;
        InventoryDto inventory_dto = Player.Instance.UserState.Dto.Inventory;

        string msg_title = loc.Get(eLocalizationId.MSG_ASSIGN_BOOST_TITLE);
        string msg_text = string.Empty;

        if (isMaxOut)
        {
            msg_text = loc.Get(eLocalizationId.MSG_ASSIGN_BOOST_ALLSET);
            UIMessageBox.Open(msg_title, msg_text, false, OnPurchaseEggCancel, null, OnPurchaseEggCancel, loc.Get(eLocalizationId.LABEL_OK), loc.Get(eLocalizationId.LABEL_CANCEL), true);
            return;
        }

        // A failed check shows a message and stops, without contacting the server.
        if (!InventoryHelper.AssignBoostToCharacter(true, inventory_dto, characterId, boost_id, 1, GameData.Instance.SkillData, GameData.Instance.CharacterData))
        {
            msg_text = loc.Get(eLocalizationId.MSG_ASSIGN_BOOST_NAME_NO);
            UIMessageBox.Open(msg_title, msg_text, false, OnPurchaseEggCancel, null, OnPurchaseEggCancel, loc.Get(eLocalizationId.LABEL_OK), loc.Get(eLocalizationId.LABEL_CANCEL), true);
            return;
        }
        msg_text = loc.Get(eLocalizationId.MSG_ASSIGN_BOOST_DESC);
        // Only this path wires OnPurchaseEggConfirm to the OK button.
        UIMessageBox.Open(msg_title, msg_text, false, OnPurchaseEggConfirm, OnPurchaseEggCancel, OnPurchaseEggCancel, loc.Get(eLocalizationId.LABEL_OK), loc.Get(eLocalizationId.LABEL_CANCEL), true);
    }
    void OnPurchaseEggConfirm()
    {
        // The wait panel stays open until either server callback closes it.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null, null);
        eSkillId boost_id = boostItem.icon.boostId;
        InventoryDto invDto = Player.Instance.UserState.Dto.Inventory;
        Connection.Instance.Server.AssignCharacterBoost(characterId, boost_id, 1, (res) =>
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
                UIMessageBox.Hide();

                var responseDto = res.Object as AssignCharacterBoostResponseDto;
                if (responseDto != null 
                    && responseDto.status == OperationStatus.Success 
                    )
                {
                    InventoryHelper.AssignBoostToCharacter(false, invDto, characterId, boost_id, 1, GameData.Instance.SkillData, GameData.Instance.CharacterData);

                    Analytics.LogEvent(TelreVo.AnalyticsEvent.CharacterUse.ToString().ToUpper() + '_' + characterId.ToString().ToUpper(), 1);
                    // Guards against the panel having been destroyed while the request was
                    // pending, since Unity's overloaded equality treats destroyed objects as null.
                    if (this != null)
                    {
                        justPurchased = true;
                    }
                    // Updates the info panel only if it is in the panel stack.
                    var infoDlg = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_INFO) as UIInfo;
                    if (infoDlg != null)
                    {
                        infoDlg.SetCharacter(characterId);
                    }
                }



            }, (response) => { GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true); Connection.Instance.Status = Connection.eStage.offline; return true; });
    }

    void OnPurchaseEggCancel()
    {
        UIMessageBox.Hide();
    }

    /// <summary>
    /// Scales along a three-point path from the current scale to scale times it and back over 0.5
    /// seconds. For example, scale 3 from 1 goes 1 to 3 to 1.
    /// </summary>
    IEnumerator ShowNewEgg(Transform egg, float scale)
    {
        Vector3 scaleVec = egg.localScale;
        Spline.Path path = TransformUtils.GetDirectPath(new Vector3[] { scaleVec, scaleVec * scale, scaleVec });
        yield return StartCoroutine(TransformUtils.LocalScalePathTo(egg, path, 0.5f, EasingType.Quadratic));
    }

    /// <summary>
    /// Hides the egg and spawns smoke 10 units along negative z from it. Half a second later it
    /// shows the egg again and pulses the egg at 3x and the whole panel at 2x at the same time.
    /// </summary>
    IEnumerator NewEggSeq(UIMultiStateGameObject egg)
    {
        egg.SetState(0);
        yield return new WaitForSeconds(0.5f);
        var go = ObjectPool.Instance.SpawnObject(smokeVfx.gameObject, egg.transform.position - Vector3.forward * 10, null, "Gui");
        go.transform.localScale = Vector3.one * 0.001f;
        yield return new WaitForSeconds(0.5f);
        egg.SetState(1);
        StartCoroutine(ShowNewEgg(egg.transform.transform, 3));
        StartCoroutine(ShowNewEgg(transform, 2));
    }
}
