/*
 * A dynamic list of UIShopItem rows, backed by a list of shop items, each with a last-row flag
 * kept at the same index. Append records the item and adds a list entry. OnCreateEntity, and
 * Refresh for existing rows, hand each row its item, the shared campaign list, the IAP mode and
 * the currency. IAPLock and SetModalWait forward to the UIShop component on the parent object.
 */
using System.Collections.Generic;
using System.Linq;
using TelreVo;
using TelreVo.Game;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;

public class UIShopPanel : UIListDynamic
{
    public bool IAPLock
    {
        get
        {
            // Requires the parent GameObject to carry a UIShop component.
            return gameObject.transform.parent.gameObject.GetComponent<UIShop>().IAPLock;
        }
    }

    public void SetModalWait(bool value)
    {
        gameObject.transform.parent.gameObject.GetComponent<UIShop>().SetModalWait(value);
    }

    List<Pair<ShopData.ShopItem, bool>> ItemData { get; set; }
    List<CampaignDto> ListDto { get; set; }

    public bool IsIAP { get; set; }

    string CurrencySign { get; set; }

    public void SetCurrency(string currency)
    {
        CurrencySign = currency;
    }

    #region Events
    public override void Awake()
    {
        ItemData = new List<Pair<ShopData.ShopItem, bool>>();
        ListDto = new List<CampaignDto>();

        // Prices use "USD" until SetCurrency is called.
        CurrencySign = "USD";
        base.Awake();

        Init();
    }
    #endregion

    public void AddCampaignDto(CampaignDto dto)
    {
        if(dto != null)
        {
            // Null campaigns are ignored. Every row receives this same list instance, so campaigns
            // added later are seen by rows when they recompute counts.
            ListDto.Add(dto);
        }
    }

    public void Append(ShopData.ShopItem itemData)
    {
        // The index in ItemData matches the list entry index, which OnCreateEntity relies on; the
        // flag starts false, meaning the underline is shown.
        ItemData.Add(new Pair<ShopData.ShopItem, bool>(itemData, false));
        base.Append();
    }

    public override void OnCreateEntity(UIEntity entity, int idx)
    {
        var item = (entity as UIShopItem);
        if (null == item)
            return;

        item.OnCreate(this, ItemData[idx].First, ListDto, IsIAP, ItemData[idx].Second, CurrencySign);
    }

    public override void OnRemoveEntity(UIEntity entity)
    {
        var item = (entity as UIShopItem);
        if (null == item)
            return;

        item.OnRemove();
    }

    /// <summary>
    /// Only flags the last stored item; rows already on screen change on their next OnCreate or
    /// Refresh.
    /// </summary>
    public void HideUnderLine()
    {
        if( ItemData.Count > 0 )
            ItemData[ItemData.Count-1].Second = true;
    }

    public void Refresh()
    {
        // Stops entirely at the first entity that is not a UIShopItem, rather than skipping it.
        for ( int i=0; i<_itemList.Count; ++i )
        {
            UIShopItem item = (GetEntityByIndex(i) as UIShopItem);
            if ( null == item )
                return;

            item.OnCreate(this, ItemData[i].First, ListDto, IsIAP, ItemData[i].Second, CurrencySign);
        }
    }

    private class Pair<T1,T2>
    {
        public Pair(T1 t1, T2 t2)
        {
            First = t1;
            Second = t2;
        }

        public T1 First { get; set; }
        public T2 Second { get; set; }
    };
}
