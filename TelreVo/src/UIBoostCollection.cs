/*
 * Grid of boost items whose Start refreshes its scroll view and that exposes its item count and an
 * index lookup which returns null out of range.
 */
using UnityEngine;

public class UIBoostCollection : UIGrid
{
    public override void Start()
    {
        GetComponent<UIScrollView>().RefreshView();
    }

    public int GetBoostCount()
    {
        return _list.Count;
    }

    public UIBoostCollection_Item GetBoostByIndex(int idx)
    {
        if (idx < 0 || idx >= _list.Count)
        {
            return null;
        }
        // The as cast gives null when the entry is not a UIBoostCollection_Item.
        return _list[idx] as UIBoostCollection_Item;
    }
}
