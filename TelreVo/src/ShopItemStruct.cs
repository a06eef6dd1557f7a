using UnityEngine;

/// <summary>
/// An image for a shop item whose icon is not in an atlas, found by the item's id.
/// </summary>
[System.Serializable]
public class ShopItemStruct
{
	public string locId;
	public Sprite sprite;
}
