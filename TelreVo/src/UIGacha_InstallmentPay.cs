/*
 * A Unity UI panel lets the player pay toward a hero or monster gacha in installments: a fixed
 * coin amount per press, or the whole remaining amount in diamonds after a confirmation box.
 * Pushing the panel wires both buttons to one click handler and sets the visual variant, and each
 * show refreshes the displayed progress and prices from the player's inventory. A successful
 * server reply deducts the payment locally, adds the coins to the gacha progress and starts a
 * coroutine. That coroutine plays the coin animation, refreshes, and closes the panel to start the
 * gacha when the player's coins cover what is still owed.
 */
using System;
using System.Collections;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UIGacha_InstallmentPay : UIPanel
{
    public UIButton btnPay;
    public UIButton btnDiamondPay;
    public UITextMeshShadow statusHeader;
    public UIGraphicNumber curPayText;
    public UITextMeshShadow maxPayText;
    public UIMultiStateIcon[] visualBgs;
    public UITextIcon descText;
    public GameObject coinContainer;
    public UIMultiStateIcon eyeIcon;
    public UITransition flyCoin;

    /// <summary>
    /// Chooses hero or monster for every cost, balance and visual; OnPushed reads it once for the
    /// backgrounds and text color, so later changes reach only the numbers on the next Refresh.
    /// </summary>
    public bool IsHero { get; set; }

    //////////////////////////////////////////////////////////////////////////

    public override void OnPushed()
    {
        base.OnPushed();

        // Both buttons share one handler, which tells them apart by reference; OnPopped removes
        // these subscriptions.
        btnPay.AddUniqueEventHandler(OnBtnPayClick);
        btnDiamondPay.AddUniqueEventHandler(OnBtnPayClick);
        
        // State 1 is the hero look and state 0 the monster look, applied to every background.
        int state_idx = IsHero ? 1 : 0;
        for (int i = 0; i < visualBgs.Length; ++i)
        {
            visualBgs[i].SetState(state_idx);
        }

        descText.SetSkinColor(IsHero ? UITextMeshShadow.SkinColor.BrownNoShadow : UITextMeshShadow.SkinColor.WhiteNoShadow);
    }

    public override void OnPopped()
    {
        base.OnPopped();

        btnPay.evClick -= OnBtnPayClick;
        btnDiamondPay.evClick -= OnBtnPayClick;
    }

    public override void OnPreShow()
    {
        base.OnPreShow();

        Refresh();
    }

    public override void Refresh()
    {
        var localiation = GameData.Instance.Localization;
        var invDto = Player.Instance.UserState.Dto.Inventory;
        // The full gacha price, shown as the denominator next to the current progress.
        var max_cost = GachaHelper.GetGachaCost(IsHero, false);

        string locStr = localiation.Get(eLocalizationId.Member_InstallmentPayComp);
        statusHeader.SetText(locStr);

        // Progress is the per-gacha coin counter in the inventory; with 300 paid toward a price of
        // 1000 the panel reads "300" and "/ 1000".
        curPayText.SetNumber(IsHero ? invDto.HeroGachaCoin : invDto.MonsterGachaCoin);
        maxPayText.SetText("/ " + max_cost);

        btnPay.label.SetText(GachaHelper.GetGachaInstallmentPay(IsHero).ToString());
        btnPay.label.SetColorByResource(eItemTypeId.Coin, GachaHelper.GetGachaInstallmentPay(IsHero));

        // The diamond button shows the remaining coin amount converted to diamonds.
        var remain_coin = GachaHelper.GetGachaInstallmentRemain(invDto, IsHero);
        var remain_diamond = InventoryHelper.ConvertCoinToDiamond(remain_coin);
        btnDiamondPay.label.SetText(remain_diamond.ToString());

        // CanAdd with a negative amount serves as the affordability check here and throughout, so
        // the diamond price is colored insufficient when it cannot be spent.
        if (!InventoryHelper.CanAdd(Player.Instance.UserState.Dto.Inventory,
                                    eItemTypeId.Diamond,
                                    -remain_diamond))
        {
            btnDiamondPay.label.SetSkinColor(UITextMeshShadow.SkinColor.Insufficient);
        }
        else
        {
            btnDiamondPay.label.SetSkinColor(UITextMeshShadow.SkinColor.GoldNoShadow);
        }
    }

    //////////////////////////////////////////////////////////////////////////

    void OnBtnPayClick(UIButton btn)
    {
        var is_dia_pay = btn == btnDiamondPay;

        int cost = 0;
        int dia_cost = 0;
        eItemTypeId pay_type = eItemTypeId.Coin;
        // Both branches below overwrite this, since cost is still zero here.
        int pay_cost = cost;
        var invDto = Player.Instance.UserState.Dto.Inventory;

        if (!is_dia_pay)
        {
            // Coin path: pays the fixed installment, or offers the coin shop if the player cannot
            // spend it.
            cost = GachaHelper.GetGachaInstallmentPay(IsHero);
            pay_cost = cost;

            if (!InventoryHelper.CanAdd(invDto, eItemTypeId.Coin, -cost))
            {
                OpenShop(eItemTypeId.Coin);
                return;
            }
        }
        else
        {
            pay_type = eItemTypeId.Diamond;
            // Diamond path: cost is the remaining coin amount that will be added to progress,
            // while pay_cost is the diamond price actually deducted.
            cost = GachaHelper.GetGachaInstallmentRemain(invDto, IsHero);
            dia_cost = InventoryHelper.ConvertCoinToDiamond(cost);
            pay_cost = dia_cost;

            if (!InventoryHelper.CanAdd(invDto, eItemTypeId.Diamond, -dia_cost))
            {
                OpenShop(eItemTypeId.Diamond);
                return;
            }

            var loc = GameData.Instance.Localization;
            var header = loc.Get(eLocalizationId.Gacha_PayTitle);
            var desc = loc.Get(eLocalizationId.Gacha_PayDesc);
            // The format arguments are the diamond name, the diamond price and the player's paid
            // plus free diamonds.
            desc = string.Format(desc,
                                loc.Get(eItemTypeId.Diamond),
                                dia_cost,
                                invDto.Diamond + invDto.FreeDiamond);

            UIMessageBox.Open(header, desc, true,
                    () =>
                    {
                        // Affordability is checked again when the box is confirmed; on failure the
                        // diamond shop opens instead of sending the request.
                        if (InventoryHelper.CanAdd(invDto, eItemTypeId.Diamond, -dia_cost))
                        {
                            // Nothing remains to pay, so no request is sent.
                            if (cost <= 0)
                            {
                                return;
                            }

                            SendGachaInstallmentPlay(IsHero, is_dia_pay, pay_type, pay_cost, cost);
                        }
                        else
                        {
                            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DIAMONDSHOP);
                        }
                    },
                    null,
                    () => GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX));
            // The diamond request goes out only from the confirmation callback above.
            return;
        }

        // A non-positive installment amount sends nothing.
        if (cost <= 0)
        {
            return;
        }

        SendGachaInstallmentPlay(IsHero, is_dia_pay, pay_type, pay_cost, cost);
    }

    /// <summary>
    /// Tells the player they lack the given resource; confirming opens the coin or diamond shop,
    /// and any other type opens nothing.
    /// </summary>
    void OpenShop(eItemTypeId pay_type)
    {
        var loc = GameData.Instance.Localization;

        var title = loc.Get(eLocalizationId.Cost_Msg_Title);
        var desc = loc.Get(eLocalizationId.Error_Cost_BuyMoreResources);
        desc = string.Format(desc, StringUtils.EnumToTextIconFormat(pay_type));

        UIMessageBox.Open(title, desc, true,
                () =>
                {
                    if (pay_type == eItemTypeId.Coin)
                    {
                        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_COINSHOP);
                    }
                    else if (pay_type == eItemTypeId.Diamond)
                    {
                        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DIAMONDSHOP);
                    }
                },
                null,
                () => GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX),
                loc.Get(eLocalizationId.Common_GoShop));
    }

    void SendGachaInstallmentPlay(bool is_hero, bool is_dia_pay, eItemTypeId pay_type, int pay_cost, int cost)
    {
        // A wait panel covers the screen while the request is in flight and is closed first thing
        // in the reply callback.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
        Connection.Instance.Server.GachaInstallmentPay(IsHero, is_dia_pay,
           (res) =>
           {
               GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL);
               var dto = res.Object as TelreVo.Game.ServiceModel.Dtos.GachaInstallmentPayResponseDto;
               // Only a successful reply changes local state; any other reply just closes the wait
               // panel.
               if (dto != null && dto.status == TelreVo.Game.ServiceModel.Dtos.OperationStatus.Success)
               {
                   if (is_dia_pay)
                       AudioUtils.FireCustomEvent("DiamondPurchase");

                   var invDto = Player.Instance.UserState.Dto.Inventory;
                   // Mirrors the payment locally: a coin installment of 100 with progress 300
                   // leaves coins down by 100 and progress at 400.
                   InventoryHelper.AddHandleFreeVsPaid(Player.Instance.UserState.Dto.Id, invDto, pay_type, -pay_cost, "GachaInstallment");
                   if (IsHero)
                       invDto.HeroGachaCoin += cost;
                   else
                       invDto.MonsterGachaCoin += cost;
                   
                   StartCoroutine(TickGetCoin());
               }
           }, null);
    }

    /////////////////////////////////////////////////////

    IEnumerator TickGetCoin()
    {        
        // Input stays disabled for the whole animation sequence and is re-enabled on both exit
        // paths.
        InputManager.Instance.Enabled = false;

        AudioUtils.FireCustomEvent("GachaInstallmentCoin");
        flyCoin.TransitIn();

        // Polls once per frame until the coin fly-in transition finishes.
        while (flyCoin.curState != UITransition.State.done)
            yield return null;

        flyCoin.gameObject.SetActive(false);

        // Stopping before Play restarts the bounce even if it was already running.
        coinContainer.animation.Stop();
        coinContainer.animation.Play();

        AudioUtils.FireCustomEvent("GachaInstallmentBounce");

        while (coinContainer.animation.isPlaying)
            yield return null;

        // The panel and HUD numbers update only after the coin has landed.
        Refresh();
        WorldHud.Refresh();

        // Five steps alternate the eye through states 0, 1, 0, 1, 0, 0.2 s apart, with the wink
        // and cash sounds on the two open states.
        for (int i = 0; i <= 4; ++i)
        {
            eyeIcon.SetState(i % 2);
            if (i % 2 == 1)
            {
                AudioUtils.FireCustomEvent("GachaInstallmentWink");
                AudioUtils.FireCustomEvent("GachaInstallmentKaching");
            }
            yield return new WaitForSeconds(0.2f);
        }

        var invDto = Player.Instance.UserState.Dto.Inventory;
        var cost = GachaHelper.GetGachaCost(IsHero, false);

        var auto_close = false;
        if (IsHero)
        {
            // What is still owed is the price minus progress, for example 1000 minus 800 gives
            // 200, and the panel closes if 200 coins can be spent.
            if (InventoryHelper.CanAdd(invDto, eItemTypeId.Coin, -(cost - invDto.HeroGachaCoin)))
            {
                auto_close = true;
            }
        }
        else
        {
            if (InventoryHelper.CanAdd(invDto, eItemTypeId.Coin, -(cost - invDto.MonsterGachaCoin)))
            {
                auto_close = true;
            }
        }

        if (auto_close)
        {
            yield return new WaitForSeconds(0.4f);
            InputManager.Instance.Enabled = true;
            // Registered before closing, so when this panel pops, the gacha panel still on the
            // stack runs its start check.
            evOnPopped += () =>
                {
                    var gacha_ui = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_GACHA) as UIGacha;
                    if (gacha_ui != null)
                    {
                        gacha_ui.StartGacha_Check(false);
                    }
                };

            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_GACHA_INSTALLMENT_PAY);
        }

        // Re-enables input on the path that does not close; on the closing path it is already
        // enabled.
        InputManager.Instance.Enabled = true;
    }

    //////////////////////////////////////////////////////////////////////////
}
