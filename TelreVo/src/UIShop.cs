/*
 * Runs a shop panel that lists one kind of item (diamonds, coins or elixirs) and handles buying
 * them, plus social invite and share buttons. Diamond shops go through in-app purchases: Start
 * subscribes to PurchaseManager events, OnPreShow asks for the store's product list, and
 * OnReceiveProducts copies store prices into the shared shop data before the panel is filled. Coin
 * and elixir shops fill the panel at once from local shop data. While an in-app purchase is in
 * flight, IAPLock and SetModalWait block input until a success, failure or cancel event arrives.
 * OnPreShow also sets up the LINE, Facebook, connect and invite buttons, which depend on the
 * social invite campaign.
 */
using TelreVo;
using TelreVo.Extensions;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using static TelreVo.Game.Shared.ShopData;
using TelreVo.Net;
using TelreVo.Purchase;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIShop : UIPanel
{
	public delegate void OnPurchaseCancelled();

	/// <summary>
	/// Vertical distance between stacked buttons made by CreatePayButton.
	/// </summary>
	private const float ButtonYSpace = 215f;

	/// <summary>
	/// Gap added to the loading text's width to place the animated dots beside it.
	/// </summary>
	private const float loadPadding = 5f;

	public OnPurchaseCancelled onPurchaseCancelled;

	/// <summary>
	/// True while an in-app purchase is pending; OnInAppPurchase ignores clicks while it is set.
	/// </summary>
	public bool IAPLock;

	/// <summary>
	/// Makes sure the product list is applied only once, even if the store reports it again.
	/// </summary>
	private bool HasProcessedProducts;

	public GameObject ButtonTemplate;

	public GameObject TextLoading;

	public eItemTypeId ShopType;

	public UIShopPanel panel;

	public GameObject fbSharedImage;

	public GameObject lineSharedImage;

	public ex3DSprite SaleText;

	public UIFacebookLogin facebookLogin;

	private int coinsPerInvite;

	private int elixirsPerInvite;

	/// <summary>
	/// Position of the first pay button; later buttons are placed lower by ButtonYSpace each.
	/// </summary>
	private Vector3 ButtonAnchor = new Vector3(0f, 200f, -1f);

	/// <summary>
	/// Every invited id from the server reply, rebuilt on each GetShareStatus response.
	/// </summary>
	private List<string> inviteHistory = new List<string>();

	/// <summary>
	/// Ids from recent invites plus friends already playing; rebuilt on each GetShareStatus
	/// response.
	/// </summary>
	private List<string> excludeList = new List<string>();

	/// <summary>
	/// Makes sure PopulateButtons fills the panel only once for this instance.
	/// </summary>
	private bool populatedButton;

	/// <summary>
	/// Cycles the dots ".", "..", "...", "" every half second while TextLoading is active, then
	/// hides the dots once the loading text is turned off.
	/// </summary>
	private IEnumerator Animate()
	{
		GameObject animation = DrUtils.FindChildWithName(base.transform, "load_animation");
		animation.transform.position = new Vector3(TextLoading.renderer.bounds.size.x / 2f + loadPadding, animation.transform.position.y, animation.transform.position.z);
		UITextMeshShadow loadAnimation = animation.GetComponent<UITextMeshShadow>();
		string loadString = string.Empty;
		while (TextLoading.activeSelf)
		{
			loadString += ".";
			// A fourth dot makes the length 4, which resets the text to empty and restarts the
			// cycle.
			if (loadString.Length > 3)
			{
				loadString = string.Empty;
			}
			loadAnimation.SetText(loadString);
			yield return new WaitForSeconds(0.5f);
		}
		loadAnimation.SetActive(false);
	}

	public override void Start()
	{
		base.Start();
		// Only diamond shops wait for a store reply, so only they show the loading text and
		// animation.
		if (ShopType != eItemTypeId.Diamond)
		{
			TextLoading.SetActive(false);
		}
		else
		{
			StartCoroutine(Animate());
		}
		IAPLock = false;
		HasProcessedProducts = false;
		// Subscriptions made here are removed in OnDestroy under the same ShopType check.
		if (ShopType == eItemTypeId.Diamond)
		{
			PurchaseManager.Initialize();
			PurchaseManager.ProductListReceivedEvent += OnReceiveProducts;
			PurchaseManager.PurchaseSuccessfulEvent += OnInAppPurchaseSuccessful;
			PurchaseManager.PurchaseFailedEvent += OnInAppPurchaseFailed;
			PurchaseManager.PurchaseCancelledEvent += OnInAppPurchaseCancelled;
			PurchaseManager.ProductListRequestFailedEvent += OnReceiveProductsFailed;
		}
		// Replaces the base close handler so that closing the shop also fires onPurchaseCancelled.
		btnClose.RemoveEventHandler(_OnBtnCloseClick);
		btnClose.AddUniqueEventHandler(OnBtnCloseClick);
	}

	public void OnBtnCloseClick(UIButton btn)
	{
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
		if (onPurchaseCancelled != null)
		{
			onPurchaseCancelled();
		}
	}

	private void RefreshSaleTitle()
	{
		eCampaignId campaignid = CampaignHelper.ItemTypeToCampaignId(ShopType);
		// The sale banner shows if a campaign for this item type is active or, for diamonds only,
		// the player qualifies for the beginner campaign.
		bool count = CampaignManager.instance.HasCampaign(campaignid) || (ShopType == eItemTypeId.Diamond && CampaignManager.instance.HasBeginnerCampaign(Player.Instance.UserState.Dto));
		((Component)SaleText).gameObject.SetActive(count);
	}

	/// <summary>
	/// Hands campaign data to the panel, refreshes the sale banner, then appends every shop item of
	/// this shop's type. For diamonds this runs only after OnReceiveProducts has written store
	/// prices into the same shop data.
	/// </summary>
	private void GetLocalItems()
	{
		List<ShopItem> data = GameData.Instance.ShopData.data;
		eCampaignId campaignid = CampaignHelper.ItemTypeToCampaignId(ShopType);
		CampaignDto campaign = CampaignManager.instance.GetCampaign(campaignid);
		bool num = CampaignManager.instance.HasCampaign(campaignid);
		if (ShopType == eItemTypeId.Diamond)
		{
			num = num || CampaignManager.instance.HasCampaign(eCampaignId.BEGINNER_SALE);
			// The beginner sale campaign is added before the campaign for the shop type.
			panel.AddCampaignDto(CampaignManager.instance.GetCampaign(eCampaignId.BEGINNER_SALE));
		}
		panel.AddCampaignDto(campaign);
		RefreshSaleTitle();
		for (int i = 0; i < data.Count; i++)
		{
			ShopItem shopItem = data[i];
			if (shopItem.typeId != ShopType)
			{
				continue;
			}
			switch (shopItem.typeId)
			{
			case eItemTypeId.Coin:
				// Coin items are listed only if they are paid with diamonds; other coin offers are
				// skipped.
				if (shopItem.payType != eItemTypeId.Diamond)
				{
					continue;
				}
				break;
			}
			panel.Append(shopItem);
		}
		panel.HideUnderLine();
	}

	/// <summary>
	/// Diamond shops start an asynchronous store request, and the panel is filled later in
	/// OnReceiveProducts; coin and elixir shops are filled right away.
	/// </summary>
	private void PopulateButtons()
	{
		if (populatedButton)
		{
			return;
		}
		populatedButton = true;
		switch (ShopType)
		{
		case eItemTypeId.Diamond:
			panel.IsIAP = true;
			GetIAPItems();
			break;
		case eItemTypeId.Coin:
		case eItemTypeId.Elixir:
			panel.IsIAP = false;
			GetLocalItems();
			break;
		}
	}

	/// <summary>
	/// Makes a copy of ButtonTemplate under this panel, named by id so click handlers can read the
	/// id back. It is placed at ButtonAnchor minus ButtonYSpace times buttonIndex; index 2 gives y
	/// = 200 - 430 = -230.
	/// </summary>
	private void CreatePayButton(string id, string name, int buttonIndex, UIButton.ButtonEventHandler handler, bool bCampaign = false, string altname = "", int diamondCost = 0)
	{
		GameObject buttonObject = UnityEngine.Object.Instantiate(ButtonTemplate) as GameObject;
		UIButton button = buttonObject.GetComponent<UIButton>();
		buttonObject.transform.parent = base.transform;
		buttonObject.transform.localPosition = ButtonAnchor + Vector3.down * ButtonYSpace * buttonIndex;
		button.name = id;
		buttonObject.SetActive(true);
		button.SetText(name);
		button.evClick += handler;
		// For a campaign offer, shows the strike-through and the alternate label, if the template
		// has a UIOverrideText.
		if (bCampaign)
		{
			UIOverrideText overrideText = buttonObject.GetComponent<UIOverrideText>();
			if (overrideText != null)
			{
				overrideText.StrikeOut.gameObject.SetActive(true);
				overrideText.OverrideText.gameObject.SetActive(true);
				overrideText.OverrideText.SetText(altname);
			}
		}
		UIShopPrice shopPrice = buttonObject.GetComponent<UIShopPrice>();
		if (shopPrice != null)
		{
			shopPrice.Price.gameObject.SetActive(true);
			shopPrice.Diamond.gameObject.SetActive(true);
			shopPrice.Price.SetText(diamondCost.ToString());
			// If the price has an image sprite, it is set to the "puzzle_shop_Coin01" texture from
			// its atlas.
			if (shopPrice.imageSprite != null)
			{
				shopPrice.imageSprite.textureInfo = shopPrice.imageAtlas.GetTextureInfoByName("puzzle_shop_Coin01");
			}
		}
	}

	/// <summary>
	/// Collects the store product ids of every shop item paid by IAP, whatever this shop's type,
	/// and asks PurchaseManager for them; the answer comes back through OnReceiveProducts or
	/// OnReceiveProductsFailed.
	/// </summary>
	private void GetIAPItems()
	{
		List<ShopItem> data = GameData.Instance.ShopData.data;
		List<string> list = new List<string>();
		foreach (ShopItem item in data)
		{
			if (item.payType == eItemTypeId.IAP)
			{
				list.Add(ShopData.ShopIdToIAP(item.id));
			}
		}
		PurchaseManager.RequestProducts(list);
	}

	private void OnReceiveProducts(List<Product> products)
	{
		// Loading indicators are hidden on every product list, even a repeated one that is ignored
		// below.
		TextLoading.SetActive(false);
		GameObject gameObject = DrUtils.FindChildWithName(base.transform, "load_animation");
		gameObject.SetActive(false);
		if (HasProcessedProducts)
		{
			return;
		}
		HasProcessedProducts = true;
		Debug.Log((object)"[UIShop] OnReceiveProducts");
		// Products are sorted with ProductComparer before they are applied.
		products.Sort(new ProductComparer());
		List<ShopItem> data = GameData.Instance.ShopData.data;
		{
			foreach (Product product in products)
			{
				Debug.Log((object)("[UIShop] OnReceiveProducts - " + product.Id));
				eShopId eShopId = ShopData.IAPToShopId(product.Id);
				// Store ids are mapped back to shop ids; products with no matching shop item are
				// logged and skipped.
				ShopItem shopItem = data.Find((ShopItem e) => e.id == eShopId);
				if (shopItem == null)
				{
					Debug.Log((object)("[UIShop] Unable to find data for store item " + eShopId.ToString()));
					continue;
				}
				if (!string.IsNullOrEmpty(product.Price))
				{
					// The store price, when present, replaces the item's payAmount in the shared
					// shop data, so the panel shows store prices.
					shopItem.payAmount = float.Parse(product.Price);
				}
				if (!string.IsNullOrEmpty(product.CurrencyCode))
				{
					// Each product with a currency code sets the panel currency, so the last such
					// product decides it.
					panel.SetCurrency(product.CurrencyCode);
				}
				Debug.Log((object)"%%%%%%%%Start%%%%%%%%%");
				Debug.Log((object)shopItem.payAmount);
				Debug.Log((object)product.Price);
				Debug.Log((object)product.CurrencyCode);
				Debug.Log((object)"%%%%%%%%End%%%%%%%%%");
			}
		}
		// Fills the panel only now, after the prices have been applied.
		GetLocalItems();
	}

	private void OnReceiveProductsFailed(PurchaseError error)
	{
		// Unsubscribes itself, so the network error box is shown once per subscription.
		PurchaseManager.ProductListRequestFailedEvent -= OnReceiveProductsFailed;
		Localization localization = GameData.Instance.Localization;
		UIMessageBox.Open(localization.Get(eLocalizationId.Common_PanelAlert), localization.Get(eLocalizationId.Shop_Info_NetworkError), false, delegate
		{
		});
	}

	/// <summary>
	/// The button's name is sent as the store product id; input stays blocked until a success,
	/// failure or cancel event.
	/// </summary>
	private void OnInAppPurchase(UIButton src)
	{
		if (!IAPLock)
		{
			SetModalWait(enable: true);
			string name = ((UnityEngine.Object)src).name;
			PurchaseManager.Purchase(name);
		}
	}

	private void OnInAppPurchaseSuccessful(string productId)
	{
		// Maps the store id back to a shop item; if none matches, the purchase is not granted and
		// the method returns early.
		eShopId shopId = ShopData.IAPToShopId(productId);
		List<ShopItem> data = GameData.Instance.ShopData.data;
		ShopItem shopItem = data.Find((ShopItem e) => e.id == shopId);
		if (shopItem == null)
		{
			IAPLock = false;
			return;
		}
		PlayerDto dto = Player.Instance.UserState.Dto;
		// Adds the count given by GetShopItemCount, which receives the active campaigns, to the
		// player's inventory under the item's type, tagged "ClientIAP".
		InventoryHelper.AddHandleFreeVsPaid(((DtoBase)dto).Id, dto.Inventory, shopItem.typeId, InventoryHelper.GetShopItemCount(dto, CampaignManager.instance.GetActiveCampaigns(), shopItem), "ClientIAP");
		if (shopItem.typeId == eItemTypeId.Diamond)
		{
			AudioUtils.FireCustomEvent("DiamondPurchase");
		}
		// The first purchase stamps the beginner sale key with the current time, so the key exists
		// after any purchase, and the panel is refreshed.
		if (!((Dictionary<string, object>)(object)dto.CampaignParam).ContainsKey(eCampaignId.BEGINNER_SALE.ToString()))
		{
			((Dictionary<string, object>)(object)dto.CampaignParam).Add(eCampaignId.BEGINNER_SALE.ToString(), WorldClock.Instance.Now.ToIso8601String());
			panel.Refresh();
		}
		SetModalWait(enable: false);
		// Refreshes the sale banner, since the beginner campaign check can now give a different
		// result.
		RefreshSaleTitle();
	}

	/// <summary>
	/// Only a change of value does anything, so calling it twice with the same value leaves input
	/// alone.
	/// </summary>
	public void SetModalWait(bool enable)
	{
		if (IAPLock != enable)
		{
			IAPLock = enable;
			if (enable)
			{
				InputManager.Instance.Enabled = false;
			}
			else
			{
				InputManager.Instance.Enabled = true;
			}
		}
	}

	/// <summary>
	/// Lifts the input block before showing the failure message box, which has no cancel or close
	/// button.
	/// </summary>
	private void OnInAppPurchaseFailed(PurchaseError error)
	{
		SetModalWait(enable: false);
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, delegate(UIPanel e)
		{
			UIMessageBox messageBox = e as UIMessageBox;
			messageBox.extraInfo.SetActive(false);
			messageBox.title.SetText(GameData.Instance.Localization.Get(eLocalizationId.UIMessageBox_DefaultTitle), UITextIcon.eHintBubble.WHITE_BUBBLE);
			messageBox.text.SetText(GameData.Instance.Localization.Get(eLocalizationId.IAP_Failed), UITextIcon.eHintBubble.WHITE_BUBBLE);
			messageBox.btnCancel.SetActive(false);
			messageBox.btnClose.SetActive(false);
		});
	}

	/// <summary>
	/// Same as the failure path, with the purchase-cancelled title and text.
	/// </summary>
	private void OnInAppPurchaseCancelled(PurchaseError error)
	{
		SetModalWait(enable: false);
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, delegate(UIPanel e)
		{
			UIMessageBox messageBox = e as UIMessageBox;
			messageBox.extraInfo.SetActive(false);
			messageBox.title.SetText(GameData.Instance.Localization.Get(eLocalizationId.IAP_Cancelled_Title), UITextIcon.eHintBubble.WHITE_BUBBLE);
			messageBox.text.SetText(GameData.Instance.Localization.Get(eLocalizationId.IAP_Cancelled_Message), UITextIcon.eHintBubble.WHITE_BUBBLE);
			messageBox.btnCancel.SetActive(false);
			messageBox.btnClose.SetActive(false);
		});
	}

	/// <summary>
	/// Removes its own handler while the purchaser is open so repeated clicks do nothing, and puts
	/// it back in the purchaser callback. The button name must be the name of an eShopId member, or
	/// Enum.Parse throws.
	/// </summary>
	private void OnPurchase(UIButton src)
	{
		src.evClick -= OnPurchase;
		eShopId shopId = (eShopId)Enum.Parse(typeof(eShopId), ((UnityEngine.Object)src).name);
		UIPurchaser.OpenWithoutConfirmationBox(shopId, delegate
		{
			src.evClick += OnPurchase;
		});
	}

	/// <summary>
	/// Undoes the subscriptions made in Start for diamond shops and shuts PurchaseManager down.
	/// </summary>
	public override void OnDestroy()
	{
		if (ShopType == eItemTypeId.Diamond)
		{
			PurchaseManager.ProductListReceivedEvent -= OnReceiveProducts;
			PurchaseManager.PurchaseSuccessfulEvent -= OnInAppPurchaseSuccessful;
			PurchaseManager.PurchaseFailedEvent -= OnInAppPurchaseFailed;
			PurchaseManager.PurchaseCancelledEvent -= OnInAppPurchaseCancelled;
			PurchaseManager.Shutdown();
		}
		base.OnDestroy();
	}

	private void SetupButton1Invite()
	{
		if (FB.IsLoggedIn)
		{
		}
	}

	/// <summary>
	/// Fills the shop, then sets up the social buttons. The LINE button is refreshed as shared,
	/// which hides it. The Facebook button starts with zero rewards until GetShareStatus answers
	/// and updates it.
	/// </summary>
	public override void OnPreShow()
	{
		PopulateButtons();
		GameObject lineButtonObject = DrUtils.FindChildWithName(base.transform, "lineButton");
		if (lineButtonObject != null)
		{
			UIButton lineButton = lineButtonObject.gameObject.GetComponent<UIButton>();
			lineButton.AddUniqueEventHandler(OnLINEInviteClick);
			RefreshButtonShareStatus(lineButton.gameObject, shared: true, 0, 0, isLineInvite: true, lineSharedImage);
		}
		GameObject fbButtonObject = DrUtils.FindChildWithName(base.transform, "fbButton");
		if (fbButtonObject != null)
		{
			UIButton fbButton = fbButtonObject.gameObject.GetComponent<UIButton>();
			fbButton.AddUniqueEventHandler(OnFacebookInviteClick);
			RefreshButtonShareStatus(fbButton.gameObject, shared: false, 0, 0, isLineInvite: false, fbSharedImage);
		}
		GetShareStatus();
		GameObject connectButtonObject = DrUtils.FindChildWithName(base.transform, "connectButton");
		if (connectButtonObject != null)
		{
			// The connect area is used only while the social invite campaign exists. The login
			// button is shown only when the login state is not SHOW_LOGOUT.
			if (CampaignManager.instance.GetCampaign(eCampaignId.SOCIAL_INVITE) != null)
			{
				facebookLogin.Initialize(false, false);
				facebookLogin.currentState = facebookLogin.getFacebookButtonState();
				if (facebookLogin.currentState != UIFacebookLogin.eFacebookState.SHOW_LOGOUT)
				{
					facebookLogin.SetActive(true);
					facebookLogin.LoginTextObject.SetActive(true);
					facebookLogin.SetLoginButton(facebookLogin.currentState).AddUniqueEventHandler(OnFacebookLoginClick);
					facebookLogin.SetLoginButton(facebookLogin.currentState).SetActive(true);
				}
			}
			else
			{
				connectButtonObject.SetActive(false);
			}
		}
		GameObject inviteButtonObject = DrUtils.FindChildWithName(base.transform, "inviteButton");
		if (!(inviteButtonObject != null))
		{
			return;
		}
		// When the social invite campaign exists, the invite button's "bonusCoin" label shows the
		// diamond reward from the active campaigns; otherwise the button is hidden.
		if (CampaignManager.instance.GetCampaign(eCampaignId.SOCIAL_INVITE) != null)
		{
			UIButton inviteButton = inviteButtonObject.gameObject.GetComponent<UIButton>();
			inviteButton.AddUniqueEventHandler(OnInviteClick);
			GameObject bonusCoinObject = DrUtils.FindChildWithName(inviteButton.transform, "bonusCoin");
			if (!(bonusCoinObject != null))
			{
				return;
			}
			UITextMeshShadow bonusCoinText = bonusCoinObject.gameObject.GetComponent<UITextMeshShadow>();
			if (bonusCoinText != null)
			{
				bonusCoinText.SetText(SocialHelper.GetDiamondRewardAmount(CampaignManager.instance.GetActiveCampaigns()).ToString());
			}
		}
		else
		{
			inviteButtonObject.SetActive(false);
		}
	}

	private void OnInviteClick(UIButton src)
	{
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_INVITE, eGUI_Control.GUI_NORMAL, null, "TransitionCircleTeethMaximized");
	}

	/// <summary>
	/// Hides the login button only if Facebook reports a logged-in state after the login callback,
	/// whatever the result flag says.
	/// </summary>
	private void OnFacebookLoginClick(UIButton src)
	{
		Social.Instance.Login(delegate(bool result)
		{
			if (FB.IsLoggedIn)
			{
				src.gameObject.SetActive(false);
			}
		});
	}

	private void OnFacebookInviteClick(UIButton src)
	{
		Localization localization = GameData.Instance.Localization;
		// Without a Facebook login, a message box offers to log in. Each of its three outcomes
		// hides the box and closes panels to GUI_EMPTY.
		if (!FB.IsLoggedIn)
		{
			string title = localization.Get(eLocalizationId.Common_LoginFeed_Header);
			string message = localization.Get(eLocalizationId.Common_LoginFeed_Message);
			UIMessageBox.Open(title, message, true, delegate
			{
				Social.Instance.Login(delegate
				{
					UIMessageBox.Hide();
					GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL);
				});
			}, delegate
			{
				UIMessageBox.Hide();
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL);
			}, delegate
			{
				UIMessageBox.Hide();
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL);
			});
		}
		else
		{
			Social.Instance.InviteFriends(new List<string>(), 300, 1, delegate(List<string> friends, List<string> failedFriends)
			{
			});
		}
	}

	private void OnLINEInviteClick(UIButton src)
	{
		// The server share call is asynchronous; if it succeeds, the LINE button is refreshed as
		// shared, which hides it.
		Connection.Instance.Server.ShareViaLine(delegate(Response response)
		{
			SharedViaLineResponseDto sharedViaLineResponseDto = response.Object as SharedViaLineResponseDto;
			if (sharedViaLineResponseDto != null && sharedViaLineResponseDto.status == OperationStatus.Success)
			{
				RefreshButtonShareStatus(src.gameObject, shared: true, 0, 0, isLineInvite: true, lineSharedImage);
			}
		});
		Localization localization = GameData.Instance.Localization;
		// Builds the referral link from the player id with the "player_" prefix removed. The
		// message is URL-encoded before it is put in the LINE URL that Application.OpenURL opens.
		string inviteUrl = "https://www.puzzlegame.example/appstore?r=" + Player.Instance.UserState.Summary.PlayerId.Replace("player_", string.Empty) + "&c=line";
		string lineMessage = string.Format(localization.Get(eLocalizationId.Common_LineMessage), localization.Get(eCharacterId.CBS_CHAR_FOOD_HERO_001, 1), inviteUrl);
		lineMessage = DrUtils.UrlEncode(lineMessage);
		Application.OpenURL("http://line.me/R/msg/text/?" + lineMessage);
	}

	private void GetShareStatus()
	{
		// Asks the server for invite history and rewards, then rebuilds the invite lists and
		// updates the Facebook button.
		Connection.Instance.Server.GetFriendsInvited(delegate(Response response)
		{
			FriendsInvitedGetResponseDto friendsInvitedGetResponseDto = response.Object as FriendsInvitedGetResponseDto;
			// Checks this against null because the reply can arrive after the panel is destroyed.
			if (friendsInvitedGetResponseDto != null && this != null)
			{
				long ticks = WorldClock.Instance.Ticks;
				coinsPerInvite = SocialHelper.GetCoinRewardAmount(CampaignManager.instance.GetActiveCampaigns());
				elixirsPerInvite = SocialHelper.GetElixirRewardAmount(CampaignManager.instance.GetActiveCampaigns());
				inviteHistory.Clear();
				excludeList.Clear();
				for (int i = 0; i < friendsInvitedGetResponseDto.FriendsInvited.Count; i++)
				{
					inviteHistory.AddRange(friendsInvitedGetResponseDto.FriendsInvited[i].FacebookIds);
					// Friends invited less than this many ticks ago go on the exclude list,
					// together with all friends already playing.
					if (ticks - friendsInvitedGetResponseDto.FriendsInvited[i].TimeCreated < 25920000000000L)
					{
						excludeList.AddRange(friendsInvitedGetResponseDto.FriendsInvited[i].FacebookIds);
					}
				}
				excludeList.AddRange(friendsInvitedGetResponseDto.FriendsAlreadyOn);
				GameObject gameObject = DrUtils.FindChildWithName(base.transform, "fbButton", recursive: true);
				if (gameObject != null)
				{
					UIButton component = gameObject.gameObject.GetComponent<UIButton>();
					RefreshButtonShareStatus(((Component)component).gameObject, shared: false, coinsPerInvite, elixirsPerInvite, isLineInvite: false, fbSharedImage);
				}
			}
		}, null);
	}

	/// <summary>
	/// With no social invite campaign the button is always hidden. Otherwise the shared image is
	/// hidden, the button is shown only if not shared, and any "bonusCoin" and "bonusElixir" labels
	/// get the reward values.
	/// </summary>
	private void RefreshButtonShareStatus(GameObject shareButtonObject, bool shared, int coinReward, int elixirReward, bool isLineInvite, GameObject sharedImageObj)
	{
		if (CampaignManager.instance.GetCampaign(eCampaignId.SOCIAL_INVITE) == null)
		{
			shareButtonObject.SetActive(false);
			return;
		}
		if (sharedImageObj != null)
		{
			sharedImageObj.SetActive(false);
		}
		shareButtonObject.SetActive(!shared);
		// After the line above the shared image is inactive, so this check does not hide the LINE
		// button.
		if (isLineInvite && sharedImageObj.activeSelf)
		{
			shareButtonObject.SetActive(false);
		}
		GameObject bonusCoinObject = DrUtils.FindChildWithName(shareButtonObject.transform, "bonusCoin", recursive: true);
		if (bonusCoinObject != null)
		{
			UITextMeshShadow bonusCoinText = bonusCoinObject.gameObject.GetComponent<UITextMeshShadow>();
			if (bonusCoinText != null)
			{
				bonusCoinText.SetText(coinReward.ToString());
			}
		}
		GameObject bonusElixirObject = DrUtils.FindChildWithName(shareButtonObject.transform, "bonusElixir", recursive: true);
		if (bonusElixirObject != null)
		{
			UITextMeshShadow bonusElixirText = bonusElixirObject.gameObject.GetComponent<UITextMeshShadow>();
			if (bonusElixirText != null)
			{
				bonusElixirText.SetText(elixirReward.ToString());
			}
		}
	}
}
