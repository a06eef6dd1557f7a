/*
 * Panel of the player's balances: each OnPreShow sets the title and writes the paid and free
 * diamond and coin counts from the current inventory as plain numbers.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UIPurchaseHistory : UIPanel
{
	public UITextMeshShadow textTitle;	
	public UITextMeshShadow coinText;
	public UITextMeshShadow freeCoinText;
	public UITextMeshShadow elixirText;
	public UITextMeshShadow freeElixirText;
	public UITextMeshShadow diamondText;
	public UITextMeshShadow freeDiamondText;
		
	public override void OnPreShow()
	{
		base.OnPreShow();

		textTitle.SetText(eLocalizationId.PURCHASE_HISTORY_USER_ITEMS,800f);
		
		var playerInventory = Player.Instance.UserState.Dto.Inventory;
		diamondText.SetText(playerInventory.Diamond.ToString());
		freeDiamondText.SetText(playerInventory.FreeDiamond.ToString());
		coinText.SetText(playerInventory.Coin.ToString());
		freeCoinText.SetText(playerInventory.FreeCoin.ToString());				
	}
}
