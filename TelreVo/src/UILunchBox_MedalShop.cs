/*
 * Builds and maintains the medal-shop strip of the lunch box screen. The strip is a scrolling list
 * of owned decoration boosts, with one entry per owned level, followed by decorations that can be
 * bought with medals. GatherData fills itemList from the inventory and shop data, and Refresh then
 * reconciles that list with the row objects in _list, appending, inserting or removing rows so
 * that only visible entries have a row. Decoration-slot events and drag pickups toggle isHidden
 * and call Refresh, while a purchase inserts a new owned entry and scrolls to it. Owned rows have
 * their bg destroyed and set to null, and every other method uses that to tell them apart from
 * shop rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using TelreVo.Game.ServiceModel.Dtos;
using static TelreVo.Game.Shared.ShopData;
using TelreVo.Game.Shared;

public class UILunchBox_MedalShop : UIBoostCollection
{
    public UILunchBox_ToggleIcon toggleIconTemplate;
	public bool AllowAutoScroll { get; set; }	
    
    /// <summary>
    /// Enables auto-scroll for the first Refresh, rebuilds itemList, then subscribes to lunch box
    /// events; each handler is removed before it is added, so calling Init again still leaves a
    /// single subscription.
    /// </summary>
    public override void Init()
    {
		AllowAutoScroll = true;
		GatherData ();		
		UILunchBox ui = GuiManager.Instance.GetUILunchBox ();
		
		if (ui != null)
		{
			FluidUIPanel fp = ui.GetComponent<FluidUIPanel> ();
			fp.OrientationChangedEvent -= OnOrientationChangedEvent;
			fp.OrientationChangedEvent += OnOrientationChangedEvent;

			ui.centerBox.decoSlot.OnAddDecorationEvent -= OnAddDecorationEvent;
			ui.centerBox.decoSlot.OnAddDecorationEvent += OnAddDecorationEvent;

			ui.centerBox.decoSlot.OnRemoveDecorationEvent -= OnRemoveDecorationEvent;
			ui.centerBox.decoSlot.OnRemoveDecorationEvent += OnRemoveDecorationEvent;
		}
    }

    /// <summary>
    /// Appends a row cleared with SetNULL and lays an instance of the toggle icon template, titled
    /// LB_MS_TITLE, over it; its clicks go to the same handler as shop rows.
    /// </summary>
    void AddToggleButton()
    {
        GameObject toggleRow = Append();

        UIBoostCollection_Item item = toggleRow.GetComponent<UIBoostCollection_Item>();

        item.SetNULL();

        UILunchBox_ToggleIcon icon = UnityEngine.Object.Instantiate(toggleIconTemplate) as UILunchBox_ToggleIcon;
        icon.gameObject.SetActive(true);
        icon.SetText(eLocalizationId.LB_MS_TITLE);
        icon.SetParent(item.transform);

        item.AddUniqueEventHandler(OnBtnBoostClick);
    }

	/// <summary>
	/// Rebuilds itemList from scratch, owned boosts first, each expanded to levels 1..Amount, so
	/// Amount 3 yields levels 1, 2 and 3. A level is hidden when the decoration selection already
	/// holds that boost at that amount. Entries of one boost stay contiguous, which
	/// OnPurchaseSuccessEvent relies on.
	/// </summary>
	void GatherData()
	{
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		itemList.Clear();
		List<DecorationDto> decoSelection = Player.Instance.UserState.Summary.DecorationSelection;		
		List<BoostDto> shopDecoData = Player.Instance.UserState.Dto.Inventory.DecorationBoosts;
		
		foreach (var boost_item in inventory.DecorationBoosts)
		{
			for (int lv = 1; lv <= boost_item.Amount; ++lv)
			{
				ItemData item = new ItemData();
				item.boostId = boost_item.Id;
				item.level = lv;
				item.isHidden = decoSelection.Find(dto => dto.BoostId == boost_item.Id && dto.Amount == lv) != null;
				itemList.Add(item);
			}
		}

		// Shop entries follow, one per shop item flagged for the medal shop; each itemId must be
		// an eSkillId name or Enum.Parse throws. The level is the next one to buy (2 owned gives
		// 3), and the entry is hidden while its cost is zero or less.
		List<ShopItem> shopItems = GameData.Instance.ShopData.data.FindAll(delegate (ShopItem item) { return item.availableMedalShop == true; });
		for (int i = 0; i < shopItems.Count; ++i)
		{
			ShopItem inItem = shopItems[i];
			eSkillId skillId = (eSkillId)Enum.Parse(typeof(eSkillId), inItem.itemId);
			int boostAmount = InventoryHelper.GetBoostAmount(shopDecoData, skillId);
			int payCost = TelreVo.Game.Shared.InventoryHelper.GetDecorationBoostCost(Player.Instance.UserState.Dto.Inventory, skillId, GameData.Instance.ShopData);									
			ItemData item = new ItemData();
			item.boostId = skillId;
			item.level = boostAmount+1;
			item.isHidden =  (payCost <= 0);
			item.isShopItem = true;
			itemList.Add(item);
		}				
	}

	/// <summary>
	/// One logical entry of the list, which has a row only while isHidden is false; level is the
	/// owned level for owned entries and the next level for sale for shop entries.
	/// </summary>
	class ItemData
	{
		public eSkillId		boostId;
		public int			level = -1;
		public bool			isShopItem;		
		public bool			isHidden;
	}

	List<ItemData>			itemList = new List<ItemData>();


	/// <summary>
	/// Invoked by the decoration panel after a purchase opened from OnBtnBoostClick: re-evaluates
	/// the shop entry's visibility from its new cost, then adds a visible owned entry for the
	/// bought level and scrolls to it.
	/// </summary>
	public void OnPurchaseSuccessEvent(eSkillId boostId, int level)
	{
		ItemData scrollItem = new ItemData ();
		scrollItem.boostId = boostId;
		scrollItem.level = level;
		scrollItem.isHidden = false;


		// 해당 되는 상점 아이템 처리
		ItemData alreadyHidden = itemList.Find (delegate(ItemData data) {
			return (data.boostId == boostId && data.isShopItem == true);
		});
		
		if (alreadyHidden != null)
		{
			int payCost = TelreVo.Game.Shared.InventoryHelper.GetDecorationBoostCost (Player.Instance.UserState.Dto.Inventory, alreadyHidden.boostId, GameData.Instance.ShopData);
			alreadyHidden.isHidden = (payCost <= 0);
		}

		// 구매하여 최근에 구매한 목록의 스크롤뷰로 이동		
		int index = itemList.FindIndex (delegate(ItemData data) {
			return (data.boostId == boostId && data.isShopItem == false);
		});

		// No owned entry of this boost exists yet, so the new one goes to the front.
		if (index == -1)
		{
			itemList.Insert(0,scrollItem);
			ScrollToItem(scrollItem);
			return;
		}

		// Scans from the first owned entry of this boost to the first entry of another boost and
		// inserts there: [A1, A2, B1, shopA] with A3 bought becomes [A1, A2, A3, B1, shopA]; if
		// nothing follows, the entry is appended.
		for (int i=index; i<itemList.Count; ++i)
		{
			if(itemList[i].boostId != boostId)
			{
				itemList.Insert(i,scrollItem);
				ScrollToItem(scrollItem);
				return;
			}
		}

		itemList.Add (scrollItem);
		ScrollToItem (scrollItem);
	}

	//스크롤뷰에 포커스
	private void ScrollToItem(ItemData item)
	{
		if (scrollView == null)
			return;

		// 슈퍼부스터는 제외
		if (item.boostId == eSkillId.SUPER_BOOSTER)
						return;
		
		// 스크롤 이동
		int scrIdx = 0;
		// The focus index counts only visible entries before the target, because hidden entries
		// have no row: for [A1 hidden, A2, B1] and target B1 it is 1.
		for (int i =0; i<itemList.Count; ++i)
		{
			if(itemList[i] == item)
				break;

			if(!itemList[i].isHidden)
				++scrIdx;				
		}	
		scrollView.FocusToIndex (scrIdx, 1.0f);
	}

	void OnAddDecorationEvent(eSkillId boostId, int level)
	{
		SetItemHidden (boostId, level, true);	
		AudioUtils.FireCustomEvent ("PlayBtn");
	}
	
	void OnRemoveDecorationEvent(eSkillId boostId, int level)
	{	
		SetItemHidden (boostId, level, false);		
		AudioUtils.FireCustomEvent ("PlayBtn");
	}

	/// <summary>
	/// With the default isShopItem of false, the slot add and remove events only touch owned
	/// entries, and level must equal the row's amount; Refresh runs even when nothing matches.
	/// </summary>
	void SetItemHidden(eSkillId boostId, int level, bool hide, bool isShopItem=false)
	{		
		ItemData data = itemList.Find (delegate(ItemData item) {
			return (item.isShopItem == isShopItem && item.boostId == boostId && item.level == level);
		});
		
		if (data != null)
			data.isHidden = hide;
		
		Refresh ();		
	}

	/// <summary>
	/// Copies the local position and rotation of the template's divider child onto the divider
	/// child of every existing row.
	/// </summary>
	void OnOrientationChangedEvent(UnityEngine.DeviceOrientation orientation)
	{
		Transform itemDiver = itemObject.transform.FindChild("divider");
		for (int i=0; i<_list.Count; ++i)
		{			
			Transform divider = _list[i].transform.FindChild("divider");			
			divider.localPosition = itemDiver.localPosition;
			divider.localRotation = itemDiver.localRotation;
		}
	}			
    
	/// <summary>
	/// Walks itemList while index tracks the row position in _list; hidden entries never advance
	/// index. A matching row is reused, a mismatched one gets a new row inserted before it, and a
	/// matching row whose entry is now hidden is removed.
	/// </summary>
	public void Refresh()
    {
		UILunchBox ui =  GuiManager.Instance.GetUILunchBox ();

		NewFlags newFlags = ui.newFlags;
		List<BoostDto> shopDecoData = Player.Instance.UserState.Dto.Inventory.DecorationBoosts;

		string newStr = GameData.Instance.Localization.Get(eLocalizationId.LOB_NEW);
		// Fills any placeholder in the localized new label with an empty string.
		newStr = string.Format (newStr, "");

		int index = 0;

		for (int i = 0; i < itemList.Count; ++i)			
		{
			ItemData itemData = itemList [i];

			UIBoostCollection_Item item = null;
			bool isAppendItem = false;

			if(_list.Count <= index)
			{
				if(itemData.isHidden)
					continue;

				item = Append().GetComponent<UIBoostCollection_Item>();
				isAppendItem = true;
			}
			else
			{
				item = _list[index] as UIBoostCollection_Item;
				// Owned entries match only a row with the same boost, an amount equal to the level
				// and no bg; shop entries match on boost alone because their level can change in
				// place.
				if((itemData.isShopItem == false &&
				    (item.boostId != itemData.boostId || item.amount != itemData.level || item.bg != null))
				    ||
				   (itemData.isShopItem == true &&
				    item.boostId != itemData.boostId))				    
				{
					if(itemData.isHidden)
						continue;

					item = Insert(index).GetComponent<UIBoostCollection_Item>();
					isAppendItem = true;
				} 
				else
				{
					if(itemData.isHidden)
					{
						Remove(item);
						continue;
					}
				}
			}			

			if(isAppendItem)
			{
				item.Set(itemData.boostId, itemData.level);
				item.useAltOnDownAnim = !itemData.isShopItem;
				ResizeBoostIcon(item);
				
				// Owned rows lose their background and cost display; the null bg is the marker
				// other methods test to identify them.
				if(itemData.isShopItem == false)
				{
					//아이콘 배경 제거
					GameObject.Destroy(item.bg.gameObject);
					item.bg = null;
					
					// 코스트를 안보이게 처리
					item.costText.transform.parent.gameObject.SetActive(false);
					GameObject.Destroy(item.costText.gameObject);
					item.costText = null;

					item.AddUniqueEventHandler(OnPurchasedItemClick);						
				}
				else
				{
					// Shop rows cannot be dropped, and clicking one opens the purchase panel.
					item.enableDrop = false;
					item.AddUniqueEventHandler(OnBtnBoostClick);						
				}
			}

			if (itemData.isShopItem == false)
			{
				bool hasNew = (newFlags.Decorations != null) && 
					(newFlags.Decorations.Find ((BoostDto b) => { return b.Id == itemData.boostId && b.Amount == itemData.level; }) != null);
				item.SetNew (hasNew, newStr);
			}
			else
			{				
					int boostAmount = InventoryHelper.GetBoostAmount(shopDecoData, itemData.boostId);					
					int payCost = TelreVo.Game.Shared.InventoryHelper.GetDecorationBoostCost (Player.Instance.UserState.Dto.Inventory, itemData.boostId, GameData.Instance.ShopData);				

					item.payCost = payCost;					
					// Buying stays enabled only while fewer than DEF_SHOP_MEDAL_DECO_MAX_VAR_COUNT
					// are owned.
					item.isEnabled = boostAmount < GameDefinitions.DEF_SHOP_MEDAL_DECO_MAX_VAR_COUNT;										

					// Visibility is recomputed from the live cost on every pass.
					itemData.isHidden = (payCost <= 0);

					// When the owned count has changed, the row is re-set to the new next level,
					// e.g. from 3 to 4 after a third purchase, and its icon is resized again.
					if(boostAmount+1 != itemData.level)
					{						
						itemData.level = boostAmount+1;
						item.Set (itemData.boostId, itemData.level);
						ResizeBoostIcon(item);							
					}				

					bool hasNew = newFlags.MedalShopItems.Find ((BoostDto b) => { return b.Id == itemData.boostId && b.Amount == itemData.level; }) != null;
					item.SetNew (hasNew, string.Empty);					

					item.costText.SetText(payCost.ToString());
					item.costText.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
			}			
			++index;
		}		

		GetComponent<UIScrollView>().RefreshClipping();
		
		// Only the first Refresh after Init scrolls: with 10 rows it focuses index 6, and with
		// fewer than 4 rows it does nothing.
		if(AllowAutoScroll)
		{
			AllowAutoScroll = false;

		    if(scrollView != null && _list.Count >= 4)
				scrollView.FocusToIndex(_list.Count-4, 1f);
		}
    }

	/// <summary>
	/// Clicking an owned row opens the decoration panel in info mode over the lunch box, clears
	/// that level's decoration new flag and redraws the new badges of owned rows.
	/// </summary>
	void OnPurchasedItemClick( UIButton btn )
	{
		UIBoostCollection_Item item = btn as UIBoostCollection_Item ;
		if( item == null )
			return ;			
		
		UILunchBox ui =  GuiManager.Instance.GetUILunchBox ();
		if (ui == null)
			return;

		UIDecoration deco = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DECORATION, 
		                                                    eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIDecoration;
		if(deco != null)
		{
			deco.infoMode = true;
			deco.Set(item.boostId, item.amount);
		}

		ui.newFlags.UpdateNewDecoration (item.boostId, item.amount, false);
		ui.RefreshNewDecorationCount ();

		RefreshPurchasedNewFlags ();
	}

    /// <summary>
    /// Clicking a shop row opens the decoration panel in purchase mode and clears the row's
    /// medal-shop new flag; the purchase callback is removed then added so the panel holds one
    /// subscription.
    /// </summary>
    void OnBtnBoostClick( UIButton btn )
    {
        UIBoostCollection_Item item = btn as UIBoostCollection_Item ;
        if( item == null )
            return ;

		UILunchBox ui =  GuiManager.Instance.GetUILunchBox ();
		if (ui == null)
			return;

		// 구매 팝업을 연다
        UIDecoration deco = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DECORATION, 
                                                            eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIDecoration;
		if(deco != null)
		{
			deco.infoMode = false;
			deco.Set(item.boostId, item.amount);

			item.SetNew(false, string.Empty);
			ui.newFlags.UpdateMedalShopItems(item.boostId, item.amount, false);
			ui.RefreshNewDecorationCount ();
        
			deco.OnPurchaseSuccessEvent -= OnPurchaseSuccessEvent;
			deco.OnPurchaseSuccessEvent += OnPurchaseSuccessEvent;
		}		
	}

	/// <summary>
	/// Scales the icon sprite down to fit and never up, bounded by the row's collider or by 150×150
	/// for shop rows; the ratio uses the larger side, so a 300×200 sprite in a 150 bound gets 0.5,
	/// and a sprite that fits is reset to scale 1.
	/// </summary>
	void ResizeBoostIcon(UIBoostCollection_Item item)
	{
		Vector2 size = item.GetComponent<BoxCollider2D>().size;
		
		if(item.bg != null)
		{
			size.x = size.y = 150;
		}
		
		ex3DSprite sprite = item.icon.sprite;
		if(sprite.width <= size.x && sprite.height <= size.y)
		{
			sprite.transform.localScale = Vector3.one;
			return;
		}
		
		float scale = (sprite.width > sprite.height)? size.x/sprite.width : size.y/sprite.height;
		sprite.transform.localScale = new Vector3 (scale, scale, 1);
	}

	/// <summary>
	/// Updates new badges on owned rows only (bg null), matching each row's boost and amount
	/// against the lunch box's decoration new flags.
	/// </summary>
	void RefreshPurchasedNewFlags()
	{
		UILunchBox ui =  GuiManager.Instance.GetUILunchBox ();		
		List<BoostDto> shopBoosts = ui.newFlags.Decorations;
		
		for (int j = 0; j < _list.Count; ++j)
		{
			UIBoostCollection_Item inv_item = _list[j] as UIBoostCollection_Item;		

			if(inv_item.bg != null)
				continue;			

			bool hasNew = (shopBoosts != null) && 
				(shopBoosts.Find ((BoostDto b) => { return b.Id == inv_item.boostId && b.Amount == inv_item.amount; }) != null);
			inv_item.SetNew (hasNew, string.Empty);		
		}
	}
	
	/// <summary>
	/// Clears the stored new flag for every row whose badge is showing, skipping rows with a NULL
	/// boost or amount 0: shop rows clear medal-shop flags and owned rows clear decoration flags.
	/// </summary>
	public void ClearNewFlags()
	{
		UILunchBox ui =  GuiManager.Instance.GetUILunchBox ();
		if (ui == null || ui.newFlags == null)
			return;
		
		for (int i = 0; i < _list.Count; ++i)
		{
			UIBoostCollection_Item item = _list[i] as UIBoostCollection_Item;
			if(!item.newText.transform.parent.gameObject.activeSelf)
				continue;
			
			if(item.icon.boostId != eSkillId.NULL && item.icon.amount != 0)
			{
				if(item.bg != null)
				{
					ui.newFlags.UpdateMedalShopItems (item.icon.boostId, item.icon.amount, false);
				}
				else
				{
					ui.newFlags.UpdateNewDecoration (item.icon.boostId, item.icon.amount, false);					
				}
			}			
		}
	}

	// ITEM PICKING IS COMBINED TO THE ORIGINAL 
	
	public override UIEntity OnPickup()
	{
		// Dragging starts only from owned rows, while NULL and shop rows return null. The source
		// entry is hidden, so Refresh removes its row. A detached copy of the row template,
		// stripped of collider, cost display, divider and new badge and set to the picked boost
		// and amount, is returned as the dragged item.
		UIBoostCollection_Item item = (targetEntity as UIBoostCollection_Item);
		if (item != null && itemObject != null)
		{
			if(item.boostId == eSkillId.NULL || item.bg != null)
				return null;
			
			SetItemHidden(item.boostId, item.amount, true);
			item.SetNew(false, string.Empty);
			
			GameObject go = UnityEngine.Object.Instantiate(itemObject.gameObject) as GameObject;
			go.transform.parent = null;
			go.transform.localRotation = Quaternion.identity;
			go.SetActive(true);
			
			BoxCollider2D box = go.GetComponent<BoxCollider2D>();
			if(box != null)
			{
				UnityEngine.Object.Destroy(box);
			}

			UIBoostCollection_Item draggedItem = go.GetComponent<UIBoostCollection_Item> ();
			draggedItem.SetNew (false, string.Empty);
			
			UnityEngine.Object.Destroy(draggedItem.costText.transform.parent.gameObject);
			
			GameObject divider = draggedItem.FindChild ("divider");
			if (divider != null)
			{
				UnityEngine.Object.Destroy(divider);
			}
			
			UILunchBox ui =  GuiManager.Instance.GetUILunchBox ();			
			
			eSkillId boostId = item.boostId;
			int amount = item.amount;			

			draggedItem.Set(boostId, amount);
			if(ui != null)
			{
				// The lunch box checks for a duplicate placement, clears the new flag, recounts
				// and passes the dragged item to the decoration slot's Refresh.
				ui.centerBox.CheckDuplicatedDecoration(boostId, amount);
				ui.newFlags.UpdateNewDecoration(boostId, amount, false);						
				ui.RefreshNewDecorationCount ();
				
				ui.centerBox.decoSlot.Refresh(boostId, draggedItem);
			}
			
			if(draggedItem.bg != null)
				draggedItem.bg.gameObject.SetActive(false); 
							
			return draggedItem;
		}
		
		return null;
	}
	
	/// <summary>
	/// Cancelling a drag makes the source entry visible again and refreshes the decoration slot
	/// with no item.
	/// </summary>
	public override void OnCancelPickup(UIEntity drop_ent)
	{
		base.OnCancelPickup (drop_ent);
		UIBoostCollection_Item targetItem = drop_ent as UIBoostCollection_Item;
		SetItemHidden(targetItem.boostId, targetItem.amount, false);		
		
		UILunchBox ui = GuiManager.Instance.GetUILunchBox ();		
		if (ui != null)			
			ui.centerBox.decoSlot.Refresh (eSkillId.NULL, null);
	}
}
