/*
 * Displays one shop offer row (amount, price, icon, base bonus percentage and, when a campaign
 * raises the count, a struck-through base amount with a campaign bonus) and handles buying it. The
 * owning panel calls OnCreate to fill the row, and calls it again on refresh; it calls OnRemove
 * when the row goes away to detach the click and purchase handlers. A click buys either through
 * UIPurchaser for in-game items or through PurchaseManager for in-app purchases. In-app success
 * arrives through PurchaseManager's static PurchaseSuccessfulEvent, filtered by shop id. On
 * success, FlyItems sends icons from the row image to the HUD counter with input disabled, and the
 * WaitTime coroutine restores input afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TelreVo;
using TelreVo.Game;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Purchase;
using UnityEngine;

public class UIShopItem : UIButton
{
    public ex3DSprite StrikeOut;
    public UITextMeshShadow OverrideText;
    public UITextMeshShadow Price;
    public ex3DSprite imageSprite;
    public UITextMeshShadow Bonus;
    public UITextMeshShadow CampaignBonus;
    public UITextMeshShadow ItemNameLabel;
    public GameObject Underline;
    public UIGraphicNumber PriceText;
    public UIGraphicNumber SaleText;
    public ex3DSprite SaleIcon; //Staging Campaign Image
    public UIButton btnPurchase;

	public GameObject BeginnerIcon;

    eShopId ItemId { get; set; }
    ShopData.ShopItem ItemData { get; set; }
    UIShopPanel ParentPanel { get; set; }
    bool LastItem { get; set; }
    List<CampaignDto> ListCampaign { get; set; }

    /// <summary>
    /// For in-app items with a currency code, JPY gets a localized suffix after the number, and any
    /// other code is prefixed with the code and a space (for example "EUR 4.99"). Non-IAP items, or
    /// an empty currency, give the bare number formatted with the current culture.
    /// </summary>
    string GetPriceString(bool isIAP, string currency, float price)
    {
        string priceString = price.ToString();

        if (isIAP && !string.IsNullOrEmpty(currency))
        {
            if (currency == "JPY")
            {
                TelreVo.Localization loc = GameData.Instance.Localization;
                return priceString + loc.Get(eLocalizationId.EN_1025_SHOP_3000_YEN);
            }
            else
                return currency + " " + priceString;
        }
        else
            return priceString;
    }

    /// <summary>
    /// OnCreate also runs from UIShopPanel.Refresh, so each call resets visibility first and avoids
    /// stacking handlers. This lets a row that lost its campaign return to the plain layout.
    /// </summary>
    public void OnCreate(UIShopPanel parentPanel, ShopData.ShopItem itemData, List<CampaignDto> dto, bool isIAP, bool isLastItem, string currency)
    {
        int basePercent = 0;
        int campaignPercent = 0;

        label.gameObject.SetActive(false);
        OverrideText.gameObject.SetActive(false);

        ParentPanel = parentPanel;
        ItemId = itemData.id;
        ItemData = itemData;
        LastItem = isLastItem;
        ListCampaign = dto;

        if (isIAP)
        {
            btnPurchase.AddUniqueEventHandler(OnClickIAPItem);
            // The event is static, so removing before adding keeps one subscription per row
            // however often OnCreate runs. Without it, one purchase would fire the success handler
            // several times.
            PurchaseManager.PurchaseSuccessfulEvent -= OnInAppPurchaseSuccessful;
            PurchaseManager.PurchaseSuccessfulEvent += OnInAppPurchaseSuccessful;
        }
        else
        {
            btnPurchase.AddUniqueEventHandler(OnClickNonIAPItem);
        }

        StrikeOut.gameObject.SetActive(false);
        SaleText.gameObject.SetActive(false);

        // "{0:##,#}" with the invariant culture gives 33000 → "33,000"; an amount of 0 gives an
        // empty string.
        label.SetText(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:##,#}", itemData.itemAmount));
        Price.gameObject.SetActive(true);

        // Holds the plain item amount; both bonus percentages below use it as their baseline.
        campaignPercent = itemData.itemAmount;

        if (ItemNameLabel != null)
        {
            ItemNameLabel.SetText(itemData.name);
        }

        if (PriceText != null)
        {
            PriceText.SetNumber(itemData.itemAmount);
        }

        // The search for a child named "xLabel" is recursive, and that child is hidden when found.
        GameObject inventory = DrUtils.FindChildWithName(transform, "xLabel", true);
        if (inventory != null)
        {
            inventory.SetActive(false);
        }


        Price.SetText(GetPriceString(isIAP, currency, itemData.payAmount));

        // Item Icon setting.
        var emblemTexture = atlas.GetTextureInfoByName(ItemId.ToString());
        imageSprite.textureInfo = emblemTexture;
        imageSprite.useTextureOffset = true;

        // Campaign
        var campaignCount = InventoryHelper.GetShopItemCount(Player.Instance.UserState.Dto,
            ListCampaign, itemData);

        if (campaignCount > itemData.itemAmount) //Default on Campaign
        {
            // The campaign id only decides which badge shows: BEGINNER_SALE uses BeginnerIcon and
            // any other campaign uses SaleIcon.
            eCampaignId campaignId = InventoryHelper.GetShopItemCampaign(Player.Instance.UserState.Dto, CampaignManager.instance.GetActiveCampaigns(), itemData);

            if(campaignId == eCampaignId.BEGINNER_SALE)
            {
	            // BeginnerIcon is optional, so it is checked for null as in the other branches.
	            if ( BeginnerIcon != null ) BeginnerIcon.gameObject.SetActive(true);
	            SaleIcon.gameObject.SetActive(false);
            }
            else
            {
	            if ( BeginnerIcon != null ) BeginnerIcon.gameObject.SetActive(false);
                SaleIcon.gameObject.SetActive(true);
            }

            StrikeOut.gameObject.SetActive(true);
            SaleText.gameObject.SetActive(true);
            label.SetText(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:##,#}", campaignCount));

            if (PriceText != null)
            {
                PriceText.SetNumber(campaignCount);
            }


            if (SaleText != null)
            {
                SaleText.SetNumber(itemData.baseAmount);
                // The strike-out line is sized to the scaled width of the base-amount number so it
                // covers it exactly.
                StrikeOut.width = SaleText.width * SaleText.gameObject.transform.localScale.x;
            }

            OverrideText.SetText( string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:##,#}", itemData.baseAmount) );
            
            
            CampaignBonus.gameObject.SetActive(true);

            // Campaign bonus relative to baseAmount: with baseAmount 100, itemAmount 120 and
            // campaignCount 150, floor(30 / 100 * 100) gives "+ 30%".
            var rateC = Math.Floor(((double)campaignCount - campaignPercent) / itemData.baseAmount * 100);
            CampaignBonus.SetText(string.Format("+ {0}%", rateC));
        }
		
		else
		{
			if (BeginnerIcon != null)
				BeginnerIcon.gameObject.SetActive(false);
			SaleIcon.gameObject.SetActive(false);
			CampaignBonus.gameObject.SetActive(false);
		}

        // Runs for every row, using itemAmount rather than the campaign count: with baseAmount 100
        // and itemAmount 120 it gives "+ 20%".
        var rateB = Math.Floor(((double)campaignPercent - itemData.baseAmount) / itemData.baseAmount * 100);
        basePercent = (int)rateB;
        Bonus.SetText(string.Format("+ {0}%", basePercent));

        // The label ends hidden in every case; the visible amount comes from PriceText.
        label.gameObject.SetActive(false);

        if (Underline != null)
            Underline.gameObject.SetActive(!LastItem);

        if (WorldHud.Instance != null)
            WorldHud.Instance.RefreshSaleIcons();
    }

    /// <summary>
    /// Sets LastItem only on this row. OnCreate overwrites it from the panel's stored flag, so
    /// UIShopPanel.HideUnderLine is what survives a refresh.
    /// </summary>
    public void HideUnderline()
    {
        LastItem = true;
        if ( Underline != null )
            Underline.gameObject.SetActive(!LastItem);
    }

	#region Event Handling
    /// <summary>
    /// Both click handlers are removed because which one was added depends on isIAP. Leaving the
    /// static subscription would keep removed rows reacting to purchases.
    /// </summary>
    public void OnRemove()
    {
        btnPurchase.RemoveEventHandler(OnClickIAPItem);
        btnPurchase.RemoveEventHandler(OnClickNonIAPItem);

        PurchaseManager.PurchaseSuccessfulEvent -= OnInAppPurchaseSuccessful;
    }

    /// <summary>
    /// After the in-game purchase completes, plays the fly animation and logs
    /// "PURCHASE_&lt;id&gt;". It also logs "SALEPURCHASE_&lt;id&gt;" when the campaign-adjusted
    /// count, recomputed at that moment, differs from itemAmount.
    /// </summary>
    public void OnClickNonIAPItem(UIButton src)
    {
        UIPurchaser.OpenWithoutConfirmationBox(ItemId, delegate(eShopId purchased)
        {
            FlyItems();
            Analytics.LogEvent(AnalyticsEvent.Purchase.ToString().ToUpper() + "_" + ItemId.ToString());
            if (InventoryHelper.GetShopItemCount(Player.Instance.UserState.Dto,
                ListCampaign, ItemData) !=
                ItemData.itemAmount)
            {
                Analytics.LogEvent(AnalyticsEvent.SalePurchase.ToString().ToUpper() + "_" +
                     ItemId.ToString());
            }
        });
    }

    public void OnClickIAPItem(UIButton src)
    {
        // IAPLock is read from the parent UIShop; while it is set, clicks do nothing. This method
        // turns the modal wait on but does not turn it off.
        if (ParentPanel.IAPLock)
            return;

        ParentPanel.SetModalWait(true);
		PurchaseManager.Purchase(ShopData.ShopIdToIAP(ItemId));
    }

    // Event handler
    void OnInAppPurchaseSuccessful(string productId)
    {
        var purchasedItem = ShopData.IAPToShopId(productId);

        if (ItemId == purchasedItem)
        {
            FlyItems();
            Analytics.LogEvent(AnalyticsEvent.Purchase.ToString().ToUpper() + "_" + ItemId.ToString());
            if (InventoryHelper.GetShopItemCount(Player.Instance.UserState.Dto,
                ListCampaign, ItemData) !=
                ItemData.itemAmount)
            {
                Analytics.LogEvent(AnalyticsEvent.SalePurchase.ToString().ToUpper() + "_" +
                    ItemId.ToString());
            }
        }
    }

    /// <summary>
    /// Runs once per purchase from the first flying icon's callback. After the delay it moves the
    /// HUD target back from z -1201 to z -1, re-enables the input that FlyItems disabled, and
    /// refreshes the HUD.
    /// </summary>
    private System.Collections.IEnumerator WaitTime(Transform target, float duration = 1.0f)
    {
        yield return new WaitForSeconds(duration);

        Vector3 targetPos = target.localPosition;
        targetPos.z = -1.0f;
        target.localPosition = targetPos;
        TelreVo.InputManager.Instance.Enabled = true;

        WorldHud.Refresh();
    }

	#endregion

	#region Flying objects
	/// <summary>
	/// The icon count is the entry paired with the first threshold that is at least itemAmount. For
	/// example, coins: 33000 → 40 and 50000 → 50. An amount above every threshold keeps the default
	/// of 1, so 200000 coins flies one icon.
	/// </summary>
	void FlyItems()
	{
		const int MAX_COUNT = 60;
		
		int amount = 1;
		
		int[] thresholds = null;
		int[] amounts = null;
		
		GameObject flyingObjectPref = null;
		Transform target = null;
		UIGraphicNumber targetText = null;
		
		InventoryDto playerInv = null;
		
		UIGraphicNumber reduceText = null;

        if (imageSprite == null)
            return;

        if (WorldHud.Instance == null || WorldHud.Instance.diamondGroup == null || WorldHud.Instance.diamondGroup.transform == null)
            return;

        if (Player.Instance == null)
            return;

		playerInv = Player.Instance.UserState.Dto.Inventory;

		switch (ItemData.typeId)
		{
			case eItemTypeId.Coin:
			{
				flyingObjectPref = Resources.Load("UI/World/FlyingCoin") as GameObject;
				target = WorldHud.Instance.coinGroup.transform;
				targetText = target.transform.Find("Value").gameObject.GetComponent<UIGraphicNumber>();
				

				thresholds = new int[] {3000,33000, 67000 , 170000};
				amounts = new int[] {30, 40, 50, 60};

				reduceText = WorldHud.Instance.textDiamond;
			}
			break;
			
			case eItemTypeId.Elixir:
			{
				flyingObjectPref = Resources.Load("UI/World/FlyingElixir") as GameObject;
				target = WorldHud.Instance.elixirGroup.transform;
				thresholds = new int[] {5,15,50};
				amounts = new int[] {5, 10, 30};

				reduceText = WorldHud.Instance.textDiamond;
			}
			break;
			
			case eItemTypeId.Diamond:
			{
				flyingObjectPref = Resources.Load("UI/World/FlyingDiamond") as GameObject;
				target = WorldHud.Instance.diamondGroup.transform;
				targetText = target.transform.Find("Value").gameObject.GetComponent<UIGraphicNumber>();
				
				thresholds = new int[] {10, 52, 108, 280, 580, 1225};
				amounts = new int[] {10, 20, 30, 40, 50, 60};				
			}
			break;
		}

		for (int i = 0; i < thresholds.Length; ++i)
		{
			if (ItemData.itemAmount <= thresholds[i])
			{
				amount = amounts[i];
				break;
			}
		}

		Vector3 startWorldPos = imageSprite.transform.position;
		Vector3 endWorldPos = target.position;
		// The HUD target itself is moved to z -1201 for the animation; WaitTime puts it back to
		// -1.
		endWorldPos.z = -1201.0f;
		target.position = endWorldPos;

		amount = Mathf.Clamp(amount, 0, MAX_COUNT);
		if (amount > 0)
		{
			// Input stays off until the first icon's callback starts WaitTime, which re-enables
			// it.
			TelreVo.InputManager.Instance.Enabled = false;
		}

		for (int i = 0; i < amount; ++i)
		{
            WorldElement worldElement = World.Instance.AddWorldElement(flyingObjectPref, startWorldPos, null);

            bool isFirstItem = i == 0;
			// (i % 2 - 0.5) * 2 is -1 for even i and +1 for odd i, so icons alternate sides and
			// spread wider as i grows. With amount 10 and i 3, the offset is 3 * 1/10 * 500 = 150,
			// plus an integer jitter from -50 to 49.
			float x = i * ((i % 2 - 0.5f) * 2.0f /amount) * 500.0f
					  + UnityEngine.Random.Range(-50, 50);
			float y = UnityEngine.Random.Range(-666, 666);

			worldElement.Play(Vector3.up * y + Vector3.right * x, endWorldPos - Vector3.forward * 100,
							  UnityEngine.Random.Range(0.5f, 0.666f), 0.5f,
                () =>
                {
                    // Only the first icon's completion plays the sound, updates the counter from
                    // the player's inventory at that moment and starts WaitTime, so these happen
                    // once per purchase.
                    if (isFirstItem)
                    {
                        AudioUtils.FireCustomEvent("GachaInstallmentKaching");
                        switch (ItemData.typeId)
                        {
                            case eItemTypeId.Coin:
                                {
                                    if (targetText != null && playerInv != null)
                                        targetText.SetNumber(playerInv.Coin + playerInv.FreeCoin);
                                }
                                break;
                            case eItemTypeId.Elixir:
                                {
                                    target.GetComponent<UIHudElixirGroup>().Refresh();
                                }
                                break;
                            case eItemTypeId.Diamond:
							{
								if (targetText != null && playerInv != null)
									targetText.SetNumber(playerInv.Diamond + playerInv.FreeDiamond);
							}
							break;
                        }
                        // Only set for coin and elixir purchases, so the diamond counter is also
                        // refreshed for those; diamond purchases update it through targetText.
                        if (reduceText != null)
						{
							reduceText.SetNumber(playerInv.Diamond + playerInv.FreeDiamond);
						}

						StartCoroutine(WaitTime(target, 1.1f));
                    }
                }
            );
		}
	}

	#endregion
}
