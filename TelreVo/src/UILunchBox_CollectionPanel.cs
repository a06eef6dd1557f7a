/*
 * Scrolling grid of owned characters for the lunch box screen, cached in ten lists split by
 * element and by hero or non-hero. GatherData builds these lists once from the inventory and marks
 * as hidden any character already placed in a lunch box. Refresh selects the list for the current
 * option and element, appends newly owned characters, and rebuilds the cells only when something
 * changed. Pickup, drop, cancel and auto-set flip isHidden on an entry, then call
 * RefreshVisiableList to insert or remove cells in place. ShowCharacterIndicator dims the two
 * center slots during a drag and highlights whichever slot the pointer is over.
 */
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using System;
using System.Collections.Generic;

public class UILunchBox_CollectionPanel : UIGrid
{
	public bool DataGathered {get;set;}
	/// <summary>
	/// Makes the first Refresh build the cells even when the option and element match their
	/// defaults.
	/// </summary>
	private bool IsInitialized = false;

	[System.NonSerialized]
	public UILunchBox.DisplayOption CurDisplayOption;
	[System.NonSerialized]
	public eElementTypeId DisplayElementType = eElementTypeId.NULL;

	// Temporary class to save some data to create item
	private class ItemData
	{
		public eCharacterId charId;
		public int level;
		public int skillLevel;
		/// <summary>
		/// True while the character sits in a lunch box slot or is being dragged; hidden entries
		/// keep their place in the list but get no cell.
		/// </summary>
		public bool isHidden;
	}

	// SubItemType = MainType + 5 = ElementType + (isHero?0:5)
	private List<ItemData>[] itemDataList = new List<ItemData>[10];

	public UILunchBox_ToggleIcon toggleIconTemplate;

	/// <summary>
	/// The dragged copy whose pickup-update event is subscribed while the slot indicators show; it
	/// is unsubscribed and cleared when they hide.
	/// </summary>
	private UIEntity dragCharItem;
	/// <summary>
	/// Visibility of the no-sub-character text and pointer before a drag, restored when the
	/// indicator is hidden.
	/// </summary>
	private bool wasNoSubCharTextActive;
	private bool wasNoSubCharPointerActive;


	public override void Start()
	{
		// GatherData returns at once after its first run, so Start and Refresh can both call it in
		// either order.
		GatherData();
		GetComponent<UIScrollView>().RefreshView( false );
	}

	void GatherData()
	{
		if(DataGathered) return;

		// Get collection data
		for(int i=0; i<itemDataList.Length; i++)
		{
			// Existing lists are cleared in place, so a repeat gather after DataGathered is set
			// false does not duplicate entries.
			if(itemDataList[i] == null)
			{
				itemDataList[i] = new List<ItemData>();
			}
			else
			{
				itemDataList[i].Clear();
			}
		}

		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		CharacterData cd					= GameData.Instance.CharacterData;
		List<LunchBoxItemDto> boxItemList	= GuiManager.Instance.GetUILunchBox().lunchBoxSel;

		for(int i=0; i<inventory.Characters.Count; i++)
		{
			CharacterProperties properties = cd.GetProperties(inventory.Characters[i].Id);
			eElementTypeId element = properties.elementType;
			// Food and sealed hero types go to the hero bucket; every other type goes to the
			// non-hero bucket.
			bool isHero = properties.type == eCharacterTypeId.CTY_CHAR_FOOD_HERO || properties.type == eCharacterTypeId.CTY_CHAR_SEALED_HERO;

			ItemData data = new ItemData();
			data.charId					= inventory.Characters[i].Id;
			data.level					= inventory.Characters[i].Level;
			data.skillLevel				= inventory.Characters[i].SkillLevel;
			// A character already in any lunch box, as main or sub, starts hidden so it does not
			// show in the grid and a slot at once.
			data.isHidden				= boxItemList.Exists( (LunchBoxItemDto dto) => { return (dto.MainCharacter == data.charId || dto.SubCharacter == data.charId); });
			
			// Add to data container
			int index = GetItemDataListIndex(element, isHero);
			itemDataList[index].Add( data );
		}

		DataGathered = true;
	}

	public void ClearNewFlags(eCharacterId currMainCharId = eCharacterId.NULL, eCharacterId currSubCharId = eCharacterId.NULL)
	{
		UILunchBox ul = GuiManager.Instance.GetUILunchBox();
		if(ul == null || ul.newFlags == null ) return;

		if(currMainCharId != eCharacterId.NULL && ul.newFlags.Characters.Contains(currMainCharId))
		{
			ul.centerBox.leftEle.RemoveNewFlag();
		}

		if(currSubCharId != eCharacterId.NULL && ul.newFlags.Characters.Contains(currSubCharId) )
		{
			ul.centerBox.rightEle.RemoveNewFlag();
		}

		// Every cell with a visible badge is cleared from the new-character flags, then every
		// entry of the current list, hidden ones included, so the whole filter counts as seen.
		for (int i = 0; i < _list.Count; i++)
		{
			UILunchBox_CollectionItem item = _list[i] as UILunchBox_CollectionItem;
			if( ! item.newText.transform.parent.gameObject.activeSelf )
			{
				continue;
			}

			// Decoration cells have a NULL character id and are skipped.
			if(item.characterIcon.characterId != eCharacterId.NULL)
			{
				ul.newFlags.UpdateNewCharacter(item.characterIcon.characterId, false);
			}
		}

		List<ItemData> itemData = GetCurrentItemDataList();
		for(int i=0; i<itemData.Count; i++)
		{
			ul.newFlags.UpdateNewCharacter(itemData[i].charId, false);
		}
	}

	public override void OnChildrenMove(Vector2 pos)
	{
		// children never move around
	}

	/// Setup contents based on selected display option
	public void Refresh(UILunchBox.DisplayOption display_opt, eElementTypeId ele_type)
	{
		// The previous option and element are kept so a change can still be detected after the
		// fields are overwritten below.
		UILunchBox.DisplayOption prevOption = CurDisplayOption;
		eElementTypeId prevElementType = DisplayElementType;

		this.CurDisplayOption = display_opt;
		this.DisplayElementType = ele_type;

		GatherData();

		bool shouldRefreshScroll = false;
		int newCharFocusIndex = -1;

		// In medal shop mode nothing is merged; Init later hides the panel.
		if(CurDisplayOption != UILunchBox.DisplayOption.medalShop)
		{
			InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
			bool isHero = CurDisplayOption == UILunchBox.DisplayOption.heroes;
			List<ItemData> itemData = GetCurrentItemDataList();

			// Filter characters owned but missing in collection list
			List<CharacterDto> newList = inventory.Characters.FindAll
			(
				charDto=>
				{
					CharacterData cd    = GameData.Instance.CharacterData;
					CharacterProperties properties = cd.GetProperties(charDto.Id);
					bool charIsHero = CharacterData.IsHero(properties.type);

					if(properties.elementType != DisplayElementType || charIsHero != isHero)
					{
						return false;
					}

					// Only characters of the displayed element and hero kind that are not yet
					// cached count as new.
					return ! itemData.Exists(data=> data.charId == charDto.Id);
				}
			);

			// If we have new characters to add
			if(newList.Count > 0)
			{
				shouldRefreshScroll = true;

				// Save character data to remembered data
				for(int j=0; j<newList.Count; j++)
				{
					ItemData newData = new ItemData();
					newData.charId					= newList[j].Id;
					newData.level					= newList[j].Level;
					newData.skillLevel				= newList[j].SkillLevel;
					// New arrivals are appended visible at the end of the cached list.
					newData.isHidden				= false;

					itemData.Add(newData);
				}

				// Check if there is any new characters grabbed in the match to focus
				List<eCharacterId> newCharList = GuiManager.Instance.GetUILunchBox().newFlags.Characters;

				// Counts visible entries up to the first flagged one. Example: entries [visible,
				// hidden, visible and flagged] take the index from -1 to 0, keep it at 0, then
				// raise it to 1 and break, so focus goes to the second cell. With no flagged entry
				// it ends at the last visible cell.
				for(int j=0; j<itemData.Count; j++)
				{
					// Should not count as index
					if(! itemData[j].isHidden)
					{
						newCharFocusIndex++;
					}

					// Compare with newly added characters list
					if(newCharList.Contains( itemData[j].charId ))
					{
						break;
					}
				}
			}
		}


		// Cells are rebuilt only on a changed option or element, on new characters, or on the
		// first call; otherwise existing cells and their scroll position stay.
		bool shouldClear = ((prevOption != CurDisplayOption) || (prevElementType != ele_type) || shouldRefreshScroll);
		if(shouldClear || !IsInitialized)
		{
			Clear();

			Init();

			gameObject.GetComponent<UIScrollView>().RefreshView( true );

			if(newCharFocusIndex != -1)
			{
				// Focus runs after RefreshView so the index refers to the freshly built cells.
				scrollView.FocusToIndex(newCharFocusIndex, 1f);
			}
		}
	}

	public override void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force)
	{
		// Move it down a little to show part of what next line presents
		if(verticalAligned)
		{
			cur_pos.y -= 50f;
		}
		else
		{
			cur_pos.x += 50f;
		}

		base.SetViewRect(cur_pos, view_rect, force);

		// Move "Medal Auto Set" button to the end of list
		UILunchBox lb					= GuiManager.Instance.GetUILunchBox();
		if(lb == null ) return;
		
		UIButton btn					= lb.btnAutoSet;
		// The auto-set button is reparented beside the item template so it scrolls with the cells.
		btn.transform.parent			= itemObject.transform.parent;

		if(_list.Count == 0)
		{
			// With no cells, the button takes the template's own position, the first slot.
			btn.transform.localPosition	= itemObject.transform.localPosition;
			return;
		}

		UIEntity lastEnt				= _list[_list.Count - 1];
		Vector3 btnPos					= lastEnt.transform.localPosition;
		// The button sits one collider width right of the last cell; for example, a last cell at x
		// 400 with width 120 puts it at x 520.
		btnPos.x 						+= (lastEnt.collider2D as BoxCollider2D).size.x;
		btn.transform.localPosition 	= btnPos;
		btn.transform.rotation			= Quaternion.identity;

		// We need to remove button from sprite clip so it can be displayed properly
		if(btn.buttonSprite.clip != null)
		{
			btn.buttonSprite.clip.Remove(btn.buttonSprite);
		}

		if( scrollView != null )
		{
			Vector2 contSize	= scrollView.ContentSize;
			if(verticalAligned)
			{
				// Content grows by one and a half button sizes so the scroll range reaches past
				// the button.
				contSize.y			+= (btn.collider2D as BoxCollider2D).size.y * 1.5f;
			}
			else
			{
				contSize.x			+= (btn.collider2D as BoxCollider2D).size.x * 1.5f;
			}
			scrollView.ContentSize	= contSize;
		}
	}

	public override void Init()
	{
		if(CurDisplayOption == UILunchBox.DisplayOption.medalShop) 
		{
			// IsInitialized is left unchanged on this path.
			SetActive( false );
			return;
		}

		SetActive( true );

		// Localize new text
		string newstr	= GameData.Instance.Localization.Get(eLocalizationId.GUI_NEW);
		// The localized format string is filled with an empty argument to get the bare label.
		newstr			= string.Format(newstr, string.Empty);
			
		UILunchBox ul					= GuiManager.Instance.GetUILunchBox();
		// Decoration mode appends no cells here.
		if(CurDisplayOption != UILunchBox.DisplayOption.decorations)
		{
			List<eCharacterId> charList		= ul.newFlags.Characters;
			List<ItemData> itemData			= GetCurrentItemDataList();

			for (int i = 0; i < itemData.Count; i++)
			{
				ItemData data = itemData[i];
				// Hidden entries get no cell, so cell order follows the visible entries' order in
				// the cached list; RefreshVisiableList relies on that order.
				if(data.isHidden) continue;

				// Create item
				GameObject newItem					= Append();
				
				// Initialize item
				UILunchBox_CollectionItem item		= newItem.GetComponent<UILunchBox_CollectionItem>();
				item.Set( data.charId, data.level, data.skillLevel );
				item.SetNewText(charList, newstr);
				item.AddUniqueEventHandler(OnItemClick);
			}
		}

		IsInitialized					= true;
	}

	// Show or hide items based on current data saved in itemDataList[]
	public void RefreshVisiableList()
	{
		List<ItemData> itemData			= GetCurrentItemDataList();
		// refreshIndex walks the cells while i walks the data, and it advances only for entries
		// that keep or gain a cell, so the two stay aligned.
		int refreshIndex				= 0;
		for (int i = 0; i < itemData.Count; i++)
		{
			ItemData data = itemData[i];
			UILunchBox_CollectionItem item		= null;
			bool wasAdded						= false;
			if(_list.Count <= refreshIndex)
			{
				// Append if not added to list
				if(data.isHidden) continue;

				item							= Append().GetComponent<UILunchBox_CollectionItem>();
				wasAdded						= true;
			}
			else
			{
				// When needs to show - should insert it first
				item = _list[refreshIndex] as UILunchBox_CollectionItem;
				// A mismatch means this entry has no cell at this position: a visible entry gets
				// one inserted, a hidden one is skipped without advancing.
				if(item.characterIcon.characterId != data.charId)
				{
					if(data.isHidden) continue;

					item						= Insert(refreshIndex).GetComponent<UILunchBox_CollectionItem>();
					wasAdded					= true;
				}
				else if(data.isHidden)
				{
					// When needs to hide
					Remove(item);
					// Removing shifts the next cell into refreshIndex, so the index is not
					// advanced.
					continue;
				}
			}

			// Update item contents if added
			if(wasAdded)
			{
				item.Set(data.charId, data.level, data.skillLevel);

				// if the newly added character is currently placed character, remove new flag now
				UILunchBox ul = GuiManager.Instance.GetUILunchBox();
				// A re-added cell for the character now in the main or sub slot clears that slot's
				// badge.
				if(data.charId == ul.currentMainCharId)
				{
					ul.centerBox.leftEle.RemoveNewFlag();
				}
				else if(data.charId == ul.currentSubCharId)
				{
					ul.centerBox.rightEle.RemoveNewFlag();
				}

				// Re-added cells start without a badge.
				item.SetNewText(false, string.Empty);
				item.AddUniqueEventHandler(OnItemClick);
			}
			
			++refreshIndex;
		}

		GetComponent<UIScrollView>().RefreshClipping();
	}

	public void RefreshNewFlags()
	{
		if(CurDisplayOption == UILunchBox.DisplayOption.medalShop) return;

		UILunchBox ul					= GuiManager.Instance.GetUILunchBox();

		// Show new text if something new is grabbed
		if(CurDisplayOption != UILunchBox.DisplayOption.decorations)
		{
			List<eCharacterId> charList		= ul.newFlags.Characters;
			for (int i = 0; i < _list.Count; i++)
			{
				UILunchBox_CollectionItem item		= _list[i] as UILunchBox_CollectionItem;
				// Only cells of the current mode are updated; the empty text keeps the label
				// already set.
				if(item.characterIcon.characterId == eCharacterId.NULL) continue;

				item.SetNewText(charList, string.Empty);
			}
		}
		else
		{
			for (int i = 0; i < _list.Count; i++)
			{
				UILunchBox_CollectionItem item		= _list[i] as UILunchBox_CollectionItem;
				if(item.boostIcon.boostId == eSkillId.NULL) continue;

				item.SetNewText(ul.newFlags.Decorations, string.Empty);
			}
		}
	}

	public void SetColor(Color c, eElementTypeId ele_type)
	{
		if(CurDisplayOption == UILunchBox.DisplayOption.decorations)
		{
			// Set color of panel
			for (int i = 0; i < _list.Count; i++)
			{
				UILunchBox_CollectionItem item	= _list[i] as UILunchBox_CollectionItem;
				if(item != null)
				{
					if(item.bg != null)
					{
						item.bg.color		= c;
					}
					
					if(item.toggleIcon != null)
					{
						item.toggleIcon.gameObject.SetActive( i == 0 ); // i == 0 : None Info object
						item.toggleIcon.bg.Set(ele_type, false);
					}
				}
			}
		}
	}

	public void OnDropInLunchbox(eCharacterId oldChar)
	{
		// Don't do anything if it's already empty
		if(oldChar == eCharacterId.NULL) return;

		// When character is returned to panel
		List<ItemData> itemData			= GetCurrentItemDataList();
		// A character of another element or kind is not in the current list, so no cell changes,
		// but the indicator is still reset.
		ItemData data					= itemData.Find(_data=>_data.charId == oldChar);
		if(data != null)
		{
			data.isHidden				= false;

			// Refresh view
			RefreshVisiableList();
		}

		// Restore indicator
        ShowCharacterIndicator(false);
	}

	// MediaShop: Called when auto-set medal button is pressed at Medal shop
	public void OnAutoSetLunchbox(eElementTypeId elementType, bool isHero, eCharacterId charToPanel, eCharacterId charToLunchbox)
	{
		// The same character going in and out means nothing changes.
		if(charToPanel == charToLunchbox) return;

		// Uses the given element and kind rather than the displayed ones, yet RefreshVisiableList
		// walks only the displayed list.
		int index						= GetItemDataListIndex(elementType, isHero);
		List<ItemData> itemDataList		= this.itemDataList[index];

		// When auto-setting, character that should be removed from container should be shown
		ItemData data					= itemDataList.Find(_data=>_data.charId == charToPanel);
		if(data != null)
		{
			data.isHidden				= false;
		}

		// When auto-setting, character that should be added to container should be hidden
		data							= itemDataList.Find(_data=>_data.charId == charToLunchbox);
		if(data != null)
		{
			data.isHidden				= true;
		}

		// Refresh view
		RefreshVisiableList();
		
		// Restore indicator
        ShowCharacterIndicator(false);
	}

	public override UIEntity OnPickup()
	{
		UILunchBox_CollectionItem item = targetEntity as UILunchBox_CollectionItem;
		
		if( item != null && itemObject != null )
		{
			// A decoration cell with a NULL boost, the medal shop entry, cannot be dragged.
			if(!item.isCharacter && item.boostIcon.boostId == eSkillId.NULL)
			{
				return null;
			}

			item.SetNewText(false, string.Empty);
			
			// Create a pseudo item when we pick up
			GameObject drop = GameObject.Instantiate(itemObject.gameObject) as GameObject;
			drop.transform.parent = null;
			drop.transform.localRotation = Quaternion.identity;
			drop.SetActive(true);

			BoxCollider2D col = drop.GetComponent<BoxCollider2D>();
			if (col != null) Destroy(col);

			UILunchBox_CollectionItem drop_item	= drop.GetComponent<UILunchBox_CollectionItem>();
			drop_item.SetNewText(false, string.Empty);	// Hide new text always

			// Update current data
			// Pick up rules
			//				Collection Panel						Lunch Box Panel
			// to CurrData	[remove from list]						[put new one in it]
			// to NewFlag	[remove from list]						[put replaced one out]
			UILunchBox lb = GuiManager.Instance.GetUILunchBox();
			if(item.isCharacter)				// character
			{
				eCharacterId charId = item.characterIcon.characterId;
				drop_item.Set(charId, item.characterIcon.level, item.characterIcon.skillLevel);

				if(lb != null)
				{
					lb.newFlags.Characters.Remove(charId);
					lb.RefreshNewCharacterCount();
					RefreshNewFlags();
				}

				// Hide Character
				List<ItemData> itemData			= GetCurrentItemDataList();
				ItemData data					= itemData.Find(_data=>_data.charId == charId);
				// Find is expected to succeed because the picked cell was built from this list;
				// hiding the entry removes its cell while dragged.
				data.isHidden					= true;

				// Refresh view
				RefreshVisiableList();
				ShowCharacterIndicator( true, drop_item );
			}
			else								// decoration
			{
				eSkillId boostId	= item.boostIcon.boostId;
				int amount			= item.boostIcon.amount;
				drop_item.Set(boostId, amount);

				if(lb != null )
				{
					lb.centerBox.CheckDuplicatedDecoration(boostId, amount);

					lb.newFlags.UpdateNewDecoration(boostId, amount, false);
					lb.RefreshNewDecorationCount();
					RefreshNewFlags();

					//  Let decoSlot handle duplicated slots
					lb.centerBox.decoSlot.Refresh(boostId, drop_item);
				}
			}

			// Set transparent
			if(drop_item.bg != null)
			{
				drop_item.bg.gameObject.SetActive(false);
			}
			
			return drop_item;
		}

		return null;
	}

	public override void OnCancelPickup (UIEntity drop_ent)
	{
		base.OnCancelPickup(drop_ent);

		UILunchBox_CollectionItem item					= drop_ent.GetComponent<UILunchBox_CollectionItem>();
		UILunchBox ul									= GuiManager.Instance.GetUILunchBox();

		// Reset decoration slot
		if(ul != null) ul.centerBox.decoSlot.Refresh(eSkillId.NULL);

		// Restore hidden item
		List<ItemData> itemData						= GetCurrentItemDataList();
		// For a decoration drag the character id is NULL, so no entry is expected to match and
		// only the slot and indicator are reset.
		ItemData data								= itemData.Find(_data=>_data.charId == item.characterIcon.characterId);
		if(data != null)
		{
			data.isHidden							= false;

			RefreshVisiableList();
		}
		
		// Restore indicator
        ShowCharacterIndicator(false);
	}
	
	void OnItemClick(UIButton btn)
	{
		UILunchBox_CollectionItem item	= btn as UILunchBox_CollectionItem;
		if(item == null) return;

		UILunchBox lb = GuiManager.Instance.GetUILunchBox();
		if( lb == null) return;

		if(!item.isCharacter)							// decoration
		{
			if(item.boostIcon.boostId == eSkillId.NULL) // Handle Factory Boost
			{
				lb.SetMedalShopMode(true);
			}
			else
			{
				UIDecoration ui						= GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DECORATION) as UIDecoration;
				if(ui != null) 
				{
					ui.infoMode						= true;
					ui.Set(item.boostIcon.boostId, item.boostIcon.amount);
				}
				
				lb.newFlags.UpdateNewDecoration(item.boostIcon.boostId, item.boostIcon.amount, false);
				lb.RefreshNewDecorationCount();
				RefreshNewFlags();
			}
		}
		else											// character
		{
			// Opening the info panel marks the character seen: its badge hides, it leaves the new
			// flags, and the count and other badges refresh.
			UIInfo ui						= GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_INFO) as UIInfo;
			ui.SetCharacter(item.characterIcon.characterId);
			
			item.SetNewText(false, string.Empty);
			
			lb.newFlags.Characters.Remove(item.characterIcon.characterId);
			lb.RefreshNewCharacterCount();
			RefreshNewFlags();
		}
	}
	
	void ResizeBoostIcon(UILunchBox_CollectionItem item)
	{
		Vector2 item_size								= item.GetComponent<BoxCollider2D>().size;
		ex3DSprite spr									= item.boostIcon.sprite;
		// Only oversized sprites shrink, scaled by the longer side; for example, 200x100 in a
		// 100x100 cell gives 100/200 = 0.5.
		if(spr.width <= item_size.x && spr.height <= item_size.y) return;
		
		float sc										= (spr.width > spr.height) ? item_size.x / spr.width : item_size.y / spr.height;
		spr.transform.localScale						= new Vector3(sc, sc, 1f);
	}

	// Returns index of lists
	private int GetItemDataListIndex(eElementTypeId elemType, bool isHero)
	{
		// SubItemType = MainType + 5 = ElementType + (isHero?0:5)
		return (int)elemType - 1 + (isHero?0:5);
	}

	// Returns list of current display
	private List<ItemData> GetCurrentItemDataList()
	{
		// Any option other than heroes, decorations included, selects the non-hero bucket.
		bool isHero		= (CurDisplayOption == UILunchBox.DisplayOption.heroes);
		int index		= GetItemDataListIndex(DisplayElementType, isHero);			
		return itemDataList[index];
	}

	public void ShowCharacterIndicator(bool show, UIEntity item = null)
	{
		// While dragging, both slot portraits drop to half alpha, and both indicators reset to the
		// default state.
		Color c 			= show?new Color(1f,1f,1f,0.5f):Color.white;
		UILunchBox ul		= GuiManager.Instance.GetUILunchBox();
		ul.centerBox.leftEle.characterIcon.sprite.color = c;
		ul.centerBox.rightEle.characterIcon.sprite.color = c;
        ul.centerBox.mainSlotIndicator.gameObject.SetActive(show);
        ul.centerBox.subSlotIndicator.gameObject.SetActive(show);
        ul.centerBox.mainSlotIndicator.SetState((int)UIMultiStateIcon.State.DEFAULT);
        ul.centerBox.subSlotIndicator.SetState((int)UIMultiStateIcon.State.DEFAULT);

		if(show)
		{
			dragCharItem = item;
			// Removing before adding keeps exactly one subscription if show is called twice for
			// the same item.
			dragCharItem.OnPickupUpdateEvent -= OnCharacterPickupUpdateEvent;
			dragCharItem.OnPickupUpdateEvent += OnCharacterPickupUpdateEvent;

			// Hide sub slot message and pointer too
			wasNoSubCharTextActive = ul.txtNoSubChar.gameObject.activeSelf;
			wasNoSubCharPointerActive = ul.btnSubCharPointer.transform.parent.parent.gameObject.activeSelf;

			ul.txtNoSubChar.gameObject.SetActive(false);
			ul.btnSubCharPointer.transform.parent.parent.gameObject.SetActive(false);
		}
		else
		{
			if(dragCharItem != null)
			{
				dragCharItem.OnPickupUpdateEvent -= OnCharacterPickupUpdateEvent;
				dragCharItem = null;
			}

			ul.txtNoSubChar.gameObject.SetActive( wasNoSubCharTextActive );
			ul.btnSubCharPointer.transform.parent.parent.gameObject.SetActive( wasNoSubCharPointerActive );
		}
	}

	// UIEntity.OnPickupUpdateEvent
    private void OnCharacterPickupUpdateEvent(Vector2 pos)
    {
        UILunchBox ul = GuiManager.Instance.GetUILunchBox();

		bool leftSelected = false;
		bool rightSelected = false;

		// The sub slot is tested first and only when its icon is active, so when both slots
		// overlap the point only the sub slot lights.
		if(ul.centerBox.rightEle.characterIcon.isActiveAndEnabled && ul.centerBox.rightEle.collider2D.OverlapPoint(pos))
		{
			rightSelected = true;
		}
		if(!rightSelected && ul.centerBox.leftEle.collider2D.OverlapPoint(pos))
		{
			leftSelected = true;
		}

        ul.centerBox.mainSlotIndicator.SetState(leftSelected ? 1 : 0);
        ul.centerBox.subSlotIndicator.SetState(rightSelected? 1 : 0);
    }
}
