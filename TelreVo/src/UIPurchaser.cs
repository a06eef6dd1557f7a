/*
 * Confirms and performs a shop purchase paid with an in-game currency. The static Open methods
 * look up the shop item, open the purchaser panel and copy the shop id, pay type, item and refresh
 * flag into it before Show builds the texts and chooses between the OK and go-to-shop buttons.
 * OpenWithoutConfirmationBox skips the panel entirely when the cost can be taken from the
 * inventory. PurchaseItemUsingDiamond sends the request behind a wait panel, reloads player state
 * from the reply, and for character items hands off to ClaimCharacter, which queues the gacha
 * result panels. Close invokes any cancel callback still set and then clears the stored callbacks.
 */
using System;
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;
using TelreVo;

public class UIPurchaser : UIPanel
{
	public UIButton btnOkay;
    public UIButton btnGoToShop;

	public UITextIcon text;
	public UITextIcon title;

	eItemTypeId payType;
    eShopId shopId;
    ShopData.ShopItem shopItem;

	public OnPurchaseOK onPurchaseOK;
	public OnPurchaseCancelled onPurchaseCancelled;
	public OnPurchaseError onPurchaseError;

	/// <summary>
	/// When true, a purchase confirmed from this panel skips WorldHud.Refresh, because OnBtnOKClick
	/// passes the negation of this flag as worldRefresh.
	/// </summary>
	bool disableWorldRefresh;

	public override void OnPushed()
	{
		// Swaps the base close handler for OnBtnCloseClick, so the close button goes through Close
		// and its cancel callback.
		btnClose.RemoveEventHandler( _OnBtnCloseClick );
		btnClose.AddUniqueEventHandler( OnBtnCloseClick );
		btnOkay.AddUniqueEventHandler( OnBtnOKClick );
		btnGoToShop.AddUniqueEventHandler(OnBtnGoToShopClick);
	}

	public override void OnPopped()
	{
		btnClose.evClick -= OnBtnCloseClick;
		btnOkay.evClick -= OnBtnOKClick;
		btnGoToShop.evClick -= OnBtnGoToShopClick;
	}

	/// <summary>
	/// If the shop id is not found, it returns without opening anything or calling any callback.
	/// </summary>
	public static void OpenWithConfirmationBox(eShopId shop_id, OnPurchaseOK okCallback, OnPurchaseError errorCallback = null, OnPurchaseCancelled cancelCallback = null, bool disableWorldRefresh = false)
	{
        var shop_item = GameData.Instance.ShopData.FindById(shop_id);
        if (shop_item == null)
            return;

        var pay_type = shop_item.payType;
        int cost = (int)shop_item.payAmount;

		// The fields are set inside the open callback before Show, because Show reads shopItem and
		// the OK button later uses shopId.
		GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_PURCHASER, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, ( p ) => 
		{
			UIPurchaser up = p as UIPurchaser;
			if( up == null )
				return;
			
			up.shopId = shop_id;
            up.payType = pay_type;
            up.shopItem = shop_item;
			up.disableWorldRefresh = disableWorldRefresh;

			up.Show(pay_type, cost, okCallback, errorCallback, cancelCallback);
		});
	}

	public static void OpenWithoutConfirmationBox(eShopId shop_id, OnPurchaseOK okCallback = null, OnPurchaseError errorCallback = null, OnPurchaseCancelled cancelCallback = null, bool disableWorldRefresh = false) 
	{
        var shop_item = GameData.Instance.ShopData.FindById(shop_id);
        if (shop_item == null)
            return;

        var pay_type = shop_item.payType;
        int cost = (int)shop_item.payAmount;

		InventoryDto inventoryDto = Player.Instance.UserState.Dto.Inventory;
		// CanAdd is asked whether adding the negated cost to the pay-type currency is allowed. If
		// it is, the purchase runs at once with no panel, and the cancel callback is never used.
		if( InventoryHelper.CanAdd( inventoryDto, pay_type, -cost ) )
		{
			PurchaseItemUsingDiamond (shop_id, disableWorldRefresh, okCallback, errorCallback);
			return;
		}

        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_PURCHASER, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, (p) =>
        {
			UIPurchaser up = p as UIPurchaser;
			if( up == null )
				return;
			
			up.shopId = shop_id;
            up.payType = pay_type;
            up.shopItem = shop_item;
			up.disableWorldRefresh = disableWorldRefresh;

			up.Show(pay_type, cost, okCallback, errorCallback, cancelCallback);
		});
	}

	public void Show( eItemTypeId pay_type, int cost, OnPurchaseOK okCallback, OnPurchaseError errorCallback = null, OnPurchaseCancelled cancelCallback = null )
	{
		onPurchaseOK = okCallback;
		onPurchaseError = errorCallback;
		onPurchaseCancelled = cancelCallback;
		
		InventoryDto inventoryDto = Player.Instance.UserState.Dto.Inventory;

		TelreVo.Localization localization = GameData.Instance.Localization;
		
		string payTypeText = string.Empty;
		string itemTypeText = string.Empty;

		// The currency name becomes an inline icon when one exists, and otherwise falls back to
		// localized text.
		if( StringUtils.CheckHasTextIconFormat( pay_type ) )
			payTypeText = StringUtils.EnumToTextIconFormat( pay_type );
		else
			payTypeText = localization.Get(pay_type);

        // Character items keep "enumName;level" in itemId, split on ';'. Skill items keep the
        // skill enum name there. Enum.Parse and int.Parse throw if the parts do not match.
        if (StringUtils.CheckHasTextIconFormat(shopItem.typeId))
            itemTypeText = StringUtils.EnumToTextIconFormat(shopItem.typeId);
        else if (shopItem.typeId == eItemTypeId.Skill)
        {
            var skillId = (eSkillId)System.Enum.Parse(typeof(eSkillId), shopItem.itemId);
            itemTypeText = localization.Get(skillId);
        }
        else if (shopItem.typeId == eItemTypeId.Character)
        {
			title._characterSize = 50;
            var arr = shopItem.itemId.Split(new char[] { ';' });
            var charId = (eCharacterId)System.Enum.Parse(typeof(eCharacterId), arr[0]);
            var charLevel = int.Parse(arr[1]);

            itemTypeText = localization.Get(charId, charLevel);
        }
		else
			itemTypeText = localization.Get(pay_type);

        string titleText;

		// Skill purchases use the skill name alone as the title. Other items are wrapped in a
		// prompt whose format differs for Diamond payments.
		if( shopItem.typeId == eItemTypeId.Skill )
		{
            titleText = itemTypeText;
		}
		else
		{
        	var payTextLocalizationId = pay_type == eItemTypeId.Diamond ? eLocalizationId.UiPurchaser_PhTitleTextPromt_5 : eLocalizationId.UiPurchaser_PhTitleTextPromt_13;
			titleText = string.Format(localization.Get(payTextLocalizationId), itemTypeText);
		}

		title.SetText( titleText, UITextIcon.eHintBubble.WHITE_BUBBLE );
		
		// The same affordability test as in OpenWithoutConfirmationBox decides the branch. The
		// affordable branch shows the cost with its currency and the quantity from
		// GetShopItemCount.
		if( InventoryHelper.CanAdd( inventoryDto, pay_type, -cost ) )
		{
            int availableQuantity = InventoryHelper.GetShopItemCount(Player.Instance.UserState.Dto, CampaignManager.instance.GetActiveCampaigns(), shopItem);

			string descriptionTextFormat = localization.Get(eLocalizationId.UiPurchaser_PhTextDescript_9);

			text.SetText( string.Format( descriptionTextFormat, cost + " " + payTypeText, availableQuantity + " " + itemTypeText ), UITextIcon.eHintBubble.WHITE_BUBBLE );
			
			btnOkay.SetActive( true );
            btnGoToShop.SetActive(false);
		}
		else
		{
			string textFormat = localization.Get(eLocalizationId.UiPurchaser_PhTextDescript_2);
			
			btnOkay.SetActive( false );
			text.SetText( string.Format( textFormat, payTypeText ), UITextIcon.eHintBubble.WHITE_BUBBLE );

            // This uses the payType field rather than the pay_type parameter; the Open methods set
            // both to the same value. For DiamondFree or IAP, no shop button is offered.
            if (payType == eItemTypeId.DiamondFree || payType == eItemTypeId.IAP)
            {
                btnGoToShop.SetActive(false);
                return;
            }
            else
            {
				btnGoToShop.SetActive(true);
            }
		}
	}

    /// <summary>
    /// Adds the bought character to the local player state and queues the gacha screens. oldCharDto
    /// is the record from before the purchase, or null if the character was not owned, so zero
    /// skill values mean the character is new.
    /// </summary>
    static void ClaimCharacter(eCharacterId charId, CharacterDto oldCharDto)
    {
        int preSkillXp = (oldCharDto != null) ? oldCharDto.SkillXp : 0;
        int preSkillLv = (oldCharDto != null) ? oldCharDto.SkillLevel : 0;
        bool isNewChar = oldCharDto == null;

        var playerDto = Player.Instance.UserState.Dto;

        bool isReplace;
        GachaHelper.AddCharacter(playerDto, charId, GameData.Instance, out isReplace);

        var charDto = InventoryHelper.GetCharacter(playerDto.Inventory, charId);

        int skillLevel = charDto.SkillLevel;

        var props = GameData.Instance.CharacterData.GetProperties(charId);
        var skillData = GameData.Instance.SkillData;
        int preRank = skillData.GetVisualRank(props.skillId, preSkillLv);
        int curRank = skillData.GetVisualRank(props.skillId, skillLevel);
        // A new character always produces a record. Otherwise a record is made only when the
        // visual rank changes; for example, skill level 4 to 5 yields a record only if
        // GetVisualRank returns different ranks for the two levels.
        bool forceGachaResult = (preSkillLv == 0) ? true : preRank != curRank;


        if (forceGachaResult) {
            UICollection.gachaRecords.Add(new GachaSkillRankRecord() {
                characterId = charId,
                preSkillLv = preSkillLv,
                curSkillLv = skillLevel,
                visualRank = curRank,
            });
        }

        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, (panel) => {
            // The empty panel acts as a backdrop; when it gains focus, the queued result panels
            // are pulled in.
            panel.evOnFocus += delegate {
                GuiManager.Instance.ForceFetchQueuedPanel();
            };
        }, "TransitionCircleTeethBg", (t) => {
            UITransitionPackageWithBg tp = t as UITransitionPackageWithBg;

            if (tp != null)
                tp.gachaBg.Refresh(CharacterData.IsHero(props.type) ? 1 : 2);
        });

        // This is true for any record in gachaRecords, not just one added by this call.
        bool open_collection = UICollection.gachaRecords != null && UICollection.gachaRecords.Count > 0;

        if (open_collection) {
            GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_COLLECTION, eGUI_Control.GUI_NORMAL, p => {
                p.enableTransitionIn = false;
                p.enableTransitionOut = false;
                p.evOnPopped += delegate {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, true);
                    GuiManager.Instance.ForceFetchQueuedPanel(false);
                };
            });
        }

        GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_GACHA_RESULT, eGUI_Control.GUI_NORMAL, (p) => {
            UIGacha_Result pop = p as UIGacha_Result;
            if (pop != null) {
                pop.characterId = charId;
                pop.isNew = isNewChar;
                pop.preSkillXp = preSkillXp;
                pop.preSkillLv = preSkillLv;
                pop.skillLv = charDto.SkillLevel;
                pop.skillXp = charDto.SkillXp;
                pop.displayCharacterIcon = true;
                pop.disableHideBtnClose = true;

				// Exactly one queued panel closes the backdrop: the collection panel when it was
				// queued, otherwise this result panel.
				if (open_collection == false) {
					p.evOnPopped += delegate {
						GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, true);
						GuiManager.Instance.ForceFetchQueuedPanel(false);
					};
				}
            }
        });
    }

	/// <summary>
	/// Character details are captured before the request, so ClaimCharacter can compare the old
	/// record with the one rebuilt from the server reply. Unknown shop ids return silently.
	/// </summary>
	public static void PurchaseItemUsingDiamond(eShopId shopId, bool worldRefresh, OnPurchaseOK okCallback, OnPurchaseError errorCallback) 
	{
        var shop_item = GameData.Instance.ShopData.FindById(shopId);
        if (shop_item == null)
            return;

        eCharacterId charId = 0;
        CharacterDto charDto = null;

        if (shop_item.typeId == eItemTypeId.Character)
        {
            var arr = shop_item.itemId.Split(new char[] { ';' });
            charId = (eCharacterId)System.Enum.Parse(typeof(eCharacterId), arr[0]);
            var playerDto = Player.Instance.UserState.Dto;

            charDto = InventoryHelper.GetCharacter(playerDto.Inventory, charId);
        }

		GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE );
		Connection.Instance.Server.Purchase( shopId, delegate(Response res) 
		{
			// The wait panel is closed on both paths. A reply that is not a successful
			// GetPlayerResponseDto does nothing further and calls no callback.
			GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
			GetPlayerResponseDto getPlayerResponseDto = res.Object as GetPlayerResponseDto;
			if( getPlayerResponseDto != null && getPlayerResponseDto.Status == OperationStatus.Success )
			{
				AudioUtils.FireCustomEvent("DiamondPurchase");
				// Player state is reloaded before the OK callback and ClaimCharacter run, so both
				// see the updated inventory.
				Player.Instance.InitializeFromServerLocal( getPlayerResponseDto );

				if (worldRefresh == true)
				{
					WorldHud.Refresh();
				}

                if (okCallback != null)
                    okCallback(shopId);

                if (shop_item.typeId == eItemTypeId.Character)
                    ClaimCharacter(charId, charDto);
			}
		}, delegate(ErrorResponse response) 
		{
			GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
			// An error callback that returns true suppresses the generic message box. The handler
			// itself always returns true.
			if( errorCallback != null && errorCallback() )
				return true;
			UIMessageBox msgBox = UIMessageBox.Open(GameData.Instance.Localization.Get(eLocalizationId.UiPurchaser_UiPurchaserPopUpTitle), GameData.Instance.Localization.Get(eLocalizationId.UiPurchaser_UiPurchaserPopUpMessages), true, null, null, null);
			if( msgBox != null )
				msgBox.btnCancel.SetActive( false );
			return true;
		});
	}
	
	public void OnBtnOKClick(UIButton sender)
	{
		// On success, the panel's OK callback runs and then Close. On error, onPurchaseError
		// decides, and a missing callback returns false so the message box appears.
		PurchaseItemUsingDiamond( shopId, !disableWorldRefresh, delegate(eShopId sid) {
			if (onPurchaseOK != null)
				onPurchaseOK (sid);
			Close ();
		}, delegate() {
			if (onPurchaseError != null)
				return onPurchaseError ();
			return false;
		} );
	}

	/// <summary>
	/// Unlike OnBtnOKClick, this closes the panel after any reply, including a non-success status,
	/// and never claims characters. It is not attached to a button in OnPushed.
	/// </summary>
	public void OnBtnOKClick_Old(UIButton sender)
	{
		GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE );
		Connection.Instance.Server.Purchase( shopId, delegate(Response res) 
		{
			GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
			GetPlayerResponseDto getPlayerResponseDto = res.Object as GetPlayerResponseDto;
			if( getPlayerResponseDto != null && getPlayerResponseDto.Status == OperationStatus.Success )
			{
                AudioUtils.FireCustomEvent("DiamondPurchase");
				Player.Instance.InitializeFromServerLocal( getPlayerResponseDto );

				if (disableWorldRefresh == false)
				{
					WorldHud.Refresh();
				}

                if (onPurchaseOK != null)
                    onPurchaseOK(shopId);
			}

            Close();
		}, delegate(ErrorResponse response) 
		{
			GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
			if( onPurchaseError != null && onPurchaseError() )
				return true;
			UIMessageBox msgBox = UIMessageBox.Open(GameData.Instance.Localization.Get(eLocalizationId.UiPurchaser_UiPurchaserPopUpTitle), GameData.Instance.Localization.Get(eLocalizationId.UiPurchaser_UiPurchaserPopUpMessages), true, null, null, null);
			if( msgBox != null )
				msgBox.btnCancel.SetActive( false );
			return true;
		});
	}

	private void OnBtnGoToShopClick(UIButton sender)
	{
		// The pending OK callback is dropped; only the cancel callback carries over, and the shop
		// forwards it through its own onPurchaseCancelled.
		this.onPurchaseOK = null;

		eGUI_Id shopId = eGUI_Id.GUI_NULL;

		// Pay types other than Elixir, Coin and Diamond leave GUI_NULL. The hard cast below
		// requires the opened panel to be a UIShop.
		switch (this.payType)
		{
			case eItemTypeId.Elixir:
				shopId = eGUI_Id.GUI_ELIXIRSHOP;
				break;
			case eItemTypeId.Coin:
				shopId = eGUI_Id.GUI_COINSHOP;
				break;
			case eItemTypeId.Diamond:
				shopId = eGUI_Id.GUI_DIAMONDSHOP;
				break;
			default:
				break;
		}

        GuiManager.Instance.OpenUIPanel(shopId, eGUI_Control.GUI_PURGE_PREVIOUS, (panel) => {
			UIShop shop = (UIShop)panel;
			shop.onPurchaseCancelled = delegate {
				if (onPurchaseCancelled != null)
					onPurchaseCancelled ();
			};
		});
	}

	/// <summary>
	/// Close also runs after a successful OK, so any cancel callback still set fires then too. Both
	/// callbacks are cleared afterwards.
	/// </summary>
	public void Close()
	{
		GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_PURCHASER, eGUI_Control.GUI_NORMAL, true );
		if (onPurchaseCancelled != null)
			onPurchaseCancelled();
		onPurchaseCancelled = null;
		onPurchaseOK = null;
	}

	public void OnBtnCloseClick(UIButton sender)
	{
		Close();
	}

	/// <summary>
	/// OnPurchaseError returns true when it has handled the failure itself, which suppresses the
	/// default message box.
	/// </summary>
	public delegate void OnPurchaseOK( eShopId shop_id );
	public delegate void OnPurchaseCancelled();
	public delegate bool OnPurchaseError();
}
