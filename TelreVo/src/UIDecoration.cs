/*
 * Shows one decoration boost either as a shop item to buy with medals or as an owned or placed
 * decoration with remove buttons. Callers set `infoMode` and `decorationSlotIndex` before calling
 * `Set`, because `Set` reads both to choose the layout and which buttons to show. `OnPushed`
 * attaches the button handlers, and `Set` may swap the purchase handler when the player cannot
 * afford the item. A purchase asks the server and, on success, reloads the local player state. It
 * then raises `OnPurchaseSuccessEvent`, updates the lunch box "new" flags and closes the panel.
 * The remove buttons hand the removal to the lunch box's decoration slot.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo;


public class UIDecoration : UIPanel
{
    /// <summary>
    /// attrs
    /// </summary>
    public UIButton btnPurchase;
    public UIButton btnRemove;
    public UIButton btnRemoveAll;
    public UITextIcon title;
    public UITextIcon descText;
    public UITextMeshShadow countText;
    public UITextIcon hintText;
    public UIBoostIcon icon;

    /// <summary>
    /// Not serialized, so it keeps its default when the panel is loaded. -1 means the panel is not
    /// tied to one slot: `Set` then shows Remove All instead of Remove, and `OnBtnRemoveClick` does
    /// nothing.
    /// </summary>
    [System.NonSerialized]
    public int decorationSlotIndex = -1;

    /// <summary>
    /// False gives the purchase layout and true gives the info layout; it must be set before `Set`
    /// is called.
    /// </summary>
    public bool infoMode { get; set; }

    private eSkillId boostId;
    /// <summary>
    /// Holds the 1-based amount passed to `Set`. It is the price tier in purchase mode and the
    /// level passed to the remove and flag calls.
    /// </summary>
    private int lv;
    /// <summary>
    /// Looked up by the boost's enum name; its `id` is sent to the server and `payMedalAmounts`
    /// supplies the price.
    /// </summary>
    private ShopData.ShopItem shopItem;

    public override void OnPushed()
    {
        // The purchase handler is attached on every push, which restores it after `Set` replaced
        // it with the not-enough-medal handler on an earlier showing.
        btnPurchase.AddUniqueEventHandler(OnBtnPurchaseClick);
        btnRemove.AddUniqueEventHandler(OnBtnRemoveClick);
        btnRemoveAll.AddUniqueEventHandler(OnBtnRemoveAllClick);

        base.OnPushed();
    }

    public void Set(eSkillId boost_id, int amt)
    {
        boostId = boost_id;
        lv = amt;

        icon.Set(boost_id, lv);

        shopItem = GameData.Instance.ShopData.FindByItemId(boostId.ToString());
        SkillProperties prop = GameData.Instance.SkillData.GetProperties(boostId);
        Localization loc = GameData.Instance.Localization;
        PlayerDto player_dto = Player.Instance.UserState.Dto;

        hintText.SetActive(true);
        hintText.SetText(
            infoMode ? loc.Get(eLocalizationId.MSG_DECORATION_CHANGE_LC) : loc.Get(eLocalizationId.MSG_DECORATION_LC),
            UITextIcon.eHintBubble.WHITE_BUBBLE);

        // purchase
        if (infoMode == false)
        {
            btnPurchase.SetActive(true);
            btnRemove.SetActive(false);
            btnRemoveAll.SetActive(false);
            countText.SetActive(false);

            // name
            eLocalizationId nameL = (eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + boostId.ToString() + "_LABEL");
            string name = loc.Get(nameL);
            title.SetText(name, UITextIcon.eHintBubble.WHITE_BUBBLE);

            // desc.
            int maxCount = (int)GameDefinitions.DEF_SHOP_MEDAL_DECO_MAX_VAR_COUNT;
            // The description is only refreshed for levels up to the max; above it the text is
            // left as it was.
            if (lv <= maxCount)
            {
                string desc = loc.Get(prop.Desc);

                int cAmount = InventoryHelper.GetBoostAmount(player_dto.Inventory.DecorationBoosts, boostId);
                // The current value is owned amount times the per-level parameter, and the next
                // value adds one more. Example: owning 2 with a parameter of 5 gives 10 and 15.
                int cParamValue = cAmount * prop.LevelProps[1].Params[1].GetInt();
                int nAmount = cAmount + 1;
                int nParamValue = nAmount * prop.LevelProps[1].Params[1].GetInt();

                if (boostId == eSkillId.DECORATION_COIN_ELIXIR_BOOST)
                {
                    cParamValue += (int)GameDefinitions.DEF_SHOP_MEDAL_COIN_ELIXIR_DEFAULT_PERCENT;
                    nParamValue += (int)GameDefinitions.DEF_SHOP_MEDAL_COIN_ELIXIR_DEFAULT_PERCENT;

                    // Turns the percentage into an amount of the coin soda maximum, truncating.
                    // Example: 30 percent of a max of 50 gives 15.
                    cParamValue = (int)(cParamValue/100f * GameDefinitions.DEF_MAX_COIN_SODA);
                    nParamValue = (int)(nParamValue/100f * GameDefinitions.DEF_MAX_COIN_SODA);
                }

                // The description's {0} receives the current value and {1} the value after buying
                // one more.
                string format_desc = string.Format(desc, cParamValue, nParamValue);
                descText.SetText(format_desc, UITextIcon.eHintBubble.WHITE_BUBBLE);
            }

            // level		
            float amount = 0;

            if (lv >= 1 && lv <= maxCount)
            {	// max level 이하에서는		
                // The price is indexed by tier, e.g. lv 1 reads `payMedalAmounts[0]`. `CanAdd`
                // with the negated price tests whether the balance covers it.
                amount = shopItem.payMedalAmounts[lv - 1];
                if (InventoryHelper.CanAdd(Player.Instance.UserState.Dto.Inventory, shopItem.payType, -(int)amount) == false)
                {
                    // Removes the purchase handler so an unaffordable click opens the
                    // lack-of-medals message instead of calling the server.
                    btnPurchase.ClearEventHandler();
                    btnPurchase.AddUniqueEventHandler(OnNotEnoughMedalClick);
                }

                btnPurchase.label.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
            }
            else
            {	// max level 범위를 벗어나면
                // Outside 1..max the button is disabled and `amount` stays 0, so the label reads
                // "0".
                btnPurchase.isEnabled = false;
                btnPurchase.label.SetSkinColor(UITextMeshShadow.SkinColor.Gray);
            }

            btnPurchase.label.SetText(amount.ToString());	// medal count
            return;
        }
        btnPurchase.SetActive(false);


        // info
        amt = amt - 1;	// 인덱스 처리

        Debug.Log("[UIDecoration] Text name coming in " + prop.Names[amt]);
        Debug.Log("[UIDecoration] Text in loc " + GameData.Instance.Localization.Get(prop.Names[amt]));
        title.SetText(prop.Names[amt], UITextIcon.eHintBubble.WHITE_BUBBLE);
        descText.SetText(prop.AltDescs[0], UITextIcon.eHintBubble.WHITE_BUBBLE);

        // With no specific slot, only Remove All is offered. With a slot, Remove appears only
        // while the lunch box exists and its medal shop object is active.
        if (decorationSlotIndex == -1)
        {
            btnRemove.SetActive(false);
            btnRemoveAll.SetActive(true);
        }
        else
        {
            bool isPopupFromMedalShop = false;
            UILunchBox haUILunchBox    = GuiManager.Instance.GetUILunchBox();
            if (haUILunchBox != null )
                isPopupFromMedalShop = haUILunchBox.medalShop.activeSelf();

            btnRemove.SetActive(isPopupFromMedalShop);
            btnRemoveAll.SetActive(false);
        }

        countText.SetActive(false);

        // Must run after the buttons are set, since it can only hide Remove All.
        SetCount();
    }

    void SetCount()
    {
        // With no lunch box, the buttons stay as `Set` left them.
        UILunchBox ha = GuiManager.Instance.GetUILunchBox();
        if (ha == null)
        {
            return;
        }

        int count = ha.centerBox.decoSlot.GetDecorationCount(boostId, lv);
        // A count of zero for this boost and level means there is nothing placed to remove.
        if (count == 0)
        {
            btnRemoveAll.SetActive(false);
        }
    }

    public delegate void PurchaseSuccessEventHandler(eSkillId boostId, int level);
    /// <summary>
    /// Called after a successful purchase with the boost and its tier, once the player state has
    /// been reloaded.
    /// </summary>
    public PurchaseSuccessEventHandler OnPurchaseSuccessEvent;

    #region Events

    void OnBtnPurchaseClick(UIButton btn)
    {
        // The wait panel stays open until one of the two callbacks closes it.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null, null);

        Connection.Instance.Server.Purchase(shopItem.id, delegate(TelreVo.Net.Response res)
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);


            GetPlayerResponseDto getPlayerResponse = res.Object as GetPlayerResponseDto;
            // Only a successful `GetPlayerResponseDto` changes state; any other response still
            // closes the decoration panel below.
            if ((getPlayerResponse != null) && (getPlayerResponse.Status == OperationStatus.Success))
            {
                // Replaces local player data with the server's copy before the HUD, listeners and
                // lunch box refresh read it.
                Player.Instance.InitializeFromServerLocal(getPlayerResponse);
                WorldHud.Refresh();
                
                if (OnPurchaseSuccessEvent != null)
                    OnPurchaseSuccessEvent(boostId, lv);

                UILunchBox box = GuiManager.Instance.GetUILunchBox();
                if (box != null)
                {
                    box.newFlags.UpdateNewDecoration(boostId, lv, true);

                    // Flags the next tier as new in the medal shop, unless this was the last tier.
                    // Example: buying tier 2 flags tier 3.
                    if (lv < (int)GameDefinitions.DEF_SHOP_MEDAL_DECO_MAX_VAR_COUNT)
                        box.newFlags.UpdateMedalShopItems(boostId, lv + 1, true);

                    box.Refresh();
                }

            }

            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_DECORATION, eGUI_Control.GUI_NORMAL, true);
        }, delegate(ErrorResponse response)
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            // Failure closes both the wait panel and this panel, so the player returns to the
            // previous screen.
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_DECORATION, eGUI_Control.GUI_NORMAL, true);
            return true;
        });
    }

    void OnBtnRemoveAllClick(UIButton btn)
    {
        //  볼트 아이템 돌려주기
        UILunchBox ha = GuiManager.Instance.GetUILunchBox();
        if (ha != null)
        {
            // Passes the boost and level rather than a slot index, using the other
            // `RemoveDecoration` overload.
            ha.centerBox.decoSlot.RemoveDecoration(boostId, lv);
        }

        GuiManager.Instance.CloseUIPanel(this.GUI_Id, eGUI_Control.GUI_NORMAL, true);
    }
    
    void OnBtnRemoveClick(UIButton btn)
    {
        // Without a slot index there is nothing to remove here.
        if (decorationSlotIndex == -1)
            return;

        //  볼트 아이템 돌려주기
        UILunchBox ha = GuiManager.Instance.GetUILunchBox();
        if (ha != null )
            ha.centerBox.decoSlot.RemoveDecoration(decorationSlotIndex);

        GuiManager.Instance.CloseUIPanel(this.GUI_Id, eGUI_Control.GUI_NORMAL, true);
    }

    void OnNotEnoughMedalClick(UIButton btn)
    {
        Localization loc = GameData.Instance.Localization;

        string title = loc.Get(eLocalizationId.MSG_MEDALSHOP_LACK_MEDAL);

        string msg = loc.Get(eLocalizationId.MSG_CONFIRM_001); // message txt
        // Replaces {0} in the confirm text with the medal icon markup, then appends the need-medal
        // line.
        msg = string.Format(msg, StringUtils.EnumToTextIconFormat(eItemTypeId.Medal)); // font str to replace {0}
        msg += "\n" + loc.Get(eLocalizationId.MSG_MEDALSHOP_NEED_MEDAL);

        UIMessageBox.Open(
            title, msg, true,
            delegate() {
            // Confirming the message closes the decoration panel as well; the second callback is
            // unused (null).
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_DECORATION, eGUI_Control.GUI_NORMAL, true);
            },
            null
        );
    }

    #endregion
}
