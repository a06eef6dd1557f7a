/*
 * Lists the current candy event shop offers, one per offer group: the unpurchased entry with the
 * lowest number. UpdateEventShop builds that list from shop data and the player's purchase
 * records, and Init appends one list entry per offer. After a purchase, GetNextShopItem swaps in
 * the group's following offer, or rebuilds everything when the group has none left.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using static TelreVo.Game.Shared.ShopData;


public class UIEventShop_Panel : UIListDynamic 
{
	//============================= Member variables =============================//
	public List<EventShop> itemList;
	Dictionary<string, List<EventShop>> candyEventShop;

	//============================ Public member methods =========================//
	public bool isInit{ get; private set; 	}

	public override void Init()
	{
		// An empty list is rebuilt from shop data; a kept list, e.g. after Clear, is only
		// re-appended, and isInit prevents a second append.
		if(itemList == null || itemList.Count == 0)
		{
			UpdateEventShop();

			for(int i=0; i<itemList.Count; i++)
			{
				Append();
			} 

			isInit = true;
		}
		else
		{
			if(!isInit)
			{
				for(int i=0; i<itemList.Count; i++)
				{
					Append();
				} 
				
				isInit = true;
			}
		}
	}

	public override void OnCreateEntity(UIEntity entity, int idx)
	{
		var item = entity as UIEventShop_Item;
		if (item == null)
			return;

		item.Initialize(this, itemList[idx]);
	}

	public override void OnRemoveEntity(UIEntity entity)
	{
		var e = entity as UIEventShop_Item;
		if (null == e)
			return;
        
		e.OnRemove();
	}

	public override void OnUpdate(float deltaT)
	{
		base.OnUpdate(deltaT);
		// Passes the view size to every live entry each frame so rank effects follow scrolling;
		// slots without an entity are skipped.
		for (int i = 0; i < _itemList.Count; ++i) 
		{
			var item = _itemList[i];
			var e = (UIEventShop_Item)item.entity;
			if( null != e )
				e.HandleRank4Vfx(scrollView.ViewSize);
		}
	}

	public void Refresh()
	{
		scrollView.RefreshView(false);
	}

	public EventShop GetNextShopItem(EventShop purchasedEventShop)
	{
		EventShop nextItem = purchasedEventShop;
		candyEventShop = GameData.Instance.ShopData.GetCandyEventShop();
		List<EventShop> eventShopList;
		// If the group is not found or the number cannot be parsed, the purchased offer is
		// returned unchanged; otherwise number "2", for example, looks for "3" in the same group.
		if(candyEventShop.TryGetValue(purchasedEventShop.GroupShopId, out eventShopList))
		{
			int item_number;
			bool isSuccess = int.TryParse(purchasedEventShop.Number, out item_number);
			if(!isSuccess)
				return purchasedEventShop;
			
			item_number++;
			
			bool foundNextItem = false;
			for(int i = 0; i < eventShopList.Count; i++)
			{
				int compare_number;
				isSuccess = int.TryParse(eventShopList[i].Number, out compare_number);
				if(!isSuccess)
					continue;
				
				if(compare_number == item_number)
				{
					foundNextItem = true;
					nextItem = eventShopList[i];

					// The purchased offer's slot, matched by item id, takes the next offer, so a
					// later rebuild of that entry shows it.
					int itemIndex = itemList.FindIndex((EventShop p)=>{return p.Item.id==purchasedEventShop.Item.id;});
					if( itemIndex!=-1)
						itemList[itemIndex] = eventShopList[i];

					break;
				}
			}
			
			// With no next offer, the list is emptied and Init runs UpdateEventShop again from
			// purchase records.
			if(!foundNextItem)
			{
				itemList.Clear();
				Clear ();
				Init();
			} 
		}
		
		return nextItem;
	}

	void UpdateEventShop()
	{
		TelreVo.Game.ServiceModel.Dtos.InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		itemList = new List<EventShop>();
		candyEventShop = GameData.Instance.ShopData.GetCandyEventShop();
		for(int i=0; i<candyEventShop.Count; i++)
		{
			var pairShop = candyEventShop.ElementAt(i);
			string key = pairShop.Key;
			List<EventShop> list = pairShop.Value;
			int min = 999;
			int findIndex = -1;
			for(int j=0; j<list.Count; j++)
			{
				// Purchases are recorded as group key, underscore and number, e.g. "K_2".
				string search = key + "_" + list[j].Number;
				if(inventory.EventShopPurchased.FindIndex((string p) => {return p==search;}) != -1)
					continue;
				
				int iNum;
				bool success = int.TryParse(list[j].Number, out iNum);
				if(!success)
					continue;
				
				if(iNum < min)
				{
					findIndex = j;
					min = iNum;
					
					// min starts at 999, so numbers of 999 or more are never chosen, and number 1
					// is taken as the lowest and ends the scan. Groups whose entries are all
					// bought add nothing.
					if(iNum == 1)
						break;
				}
			}
			
			if(findIndex == -1)
				continue;
			
			itemList.Add(list[findIndex]);
		}
	}

	public void RefreshView()
	{
		scrollView.RefreshView(true);
	}

	public override void Clear ()
	{
		isInit = false;
		base.Clear ();
	}
}
