/*
 * Runs the inbox screen. Before showing, it snapshots the player's total coins, plays the HUD
 * inbox idle animation, and fills the message panel and labels. On close it compares the coins
 * against that snapshot to decide on a gacha prompt, then either refreshes the HUD or hides the
 * unread badge and plays the slide animation.
 */
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;

public class UIInbox : UIPanel
{
	public UIInbox_Panel msgPanel;
	public UITextMeshShadow title;
	public UITextMeshShadow count;
	public UITransitionFade fade;

    public GameObject InboxGroup;

	private int totalCoin = 0;

	public override void OnPreShow ()
	{
		// The snapshot is taken only while totalCoin is still zero, so reopening keeps the
		// earliest value; a snapshot of zero coins is retaken on the next show.
		if(totalCoin == 0)
		{
			InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
			totalCoin = inventory.FreeCoin + inventory.Coin;
		}
        
	    InboxGroup = WorldHud.Instance.btnInbox.transform.Find("InboxGroup").gameObject;
	    InboxGroup.GetComponent<UIInbox_Animation>().inboxIdleAnim();
		
		msgPanel.Init();

		TelreVo.Localization localization = GameData.Instance.Localization;
		string valueCountInbox = string.Format(localization.Get(TelreVo.Game.Shared.eLocalizationId.LOC_INBOX_COUNT), TelreVo.Game.Shared.GameDefinitions.DEF_INBOX_SIZE_MAX.ToString());
		title.SetText(TelreVo.Game.Shared.eLocalizationId.LOC_WORLD_INBOX_TITLE);
		count.SetText(valueCountInbox, 650);

		base.OnPreShow();
	}

	public override void OnFocus()
	{
		base.OnFocus();
	}

	public override void OnPopped()
	{
		base.OnPopped();
		GuiManager.Instance.ForceFetchQueuedPanel(false);
	}
	#region close button callback
	public override void OnClose()
	{
        msgPanel.Clear();
		msgPanel.UpdateTotalMessages();
		int totalMsg = msgPanel.getInboxMessagesCount();

		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		int tempTotalCoin = inventory.FreeCoin + inventory.Coin;
		// Passes the coins gained while the inbox was open: 300 before and 800 now gives 500.
		if(PlayerHelper.CheckShouldPromptGacha(Player.Instance.UserState.Dto, tempTotalCoin - totalCoin))
			PlayerHelper.CheckCanGacha(true);

		// With messages left the HUD refreshes normally; with none, the badge is zeroed and
		// hidden.
		if(totalMsg > 0)
		{
			WorldHud.Refresh();
		}
		else
		{
			WorldHud.Instance.textTotalNewOrUnreadMessages.SetText("0");
			WorldHud.Instance.textTotalNewOrUnreadMessages.gameObject.SetActive(false);
			
			InboxGroup = WorldHud.Instance.btnInbox.transform.Find("InboxGroup").gameObject;
            InboxGroup.GetComponent<UIInbox_Animation>().inboxSlideAnim();
		}
	}
	#endregion

}
