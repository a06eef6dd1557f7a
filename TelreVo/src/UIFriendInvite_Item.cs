/*
 * Renders one inbox message as a list row. Every message gets the sender and a fixed 200-high
 * background, and claim-item messages also show the item count and a collect button. Collecting
 * asks the server to claim the item. On success the player summary and inventory are replaced from
 * the reply, the row is removed and the HUD refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Net;

public class UIFriendInvite_Item : UIEntity
{
	public UITextMeshShadow from;
	public UITextMeshShadow count;

	public SpriteRenderer profilePicture;

	public UIButton btnInvite;

	public exSpriteBase bg;

	public UIFriendInvite_Panel Panel { get; set; }
	public MessageDto Message { get; set; }

	public void Initialize(UIFriendInvite_Panel panel, MessageDto message)
	{
		this.Panel = panel;
		this.Message = message;

		InitializeBaseMessage();

		switch (Message.MessageType)
		{
			case eInboxMessageType.CLAIM_ITEM:
				InitializeClaimItem();
				break;
			case eInboxMessageType.TEXT:
				InitializeTextItem();
				break;
		}
	}

	public void Remove()
	{
		Panel.Remove(this);
		Panel.Refresh();
	}

	private void InitializeBaseMessage()
	{
		count.gameObject.SetActive(false);
		btnInvite.gameObject.SetActive(false);


		from.SetText(Message.MessageFrom);

		bg.height = 200;

		BoxCollider2D box = gameObject.collider2D as BoxCollider2D;

		if (box != null)
		{
			box.size = new Vector2(800, 200);
		}
	}

	private void InitializeClaimItem()
	{
		if (Message.MessageType == eInboxMessageType.TEXT)
			return;

		count.gameObject.SetActive(true);
		btnInvite.gameObject.SetActive(true);

		btnInvite.SetText(eLocalizationId.LANG_COLLECT_REWARD);
		count.SetText(Message.ItemCount.ToString());

		// Unsubscribing before subscribing means re-initializing the same row attaches only one
		// click handler.
		btnInvite.evClick -= ClickHandler;
		btnInvite.evClick += ClickHandler;
	}

	private void InitializeTextItem()
	{

	}

	void ClickHandler(UIButton btn)
	{
		Connection.Instance.Server.ClaimInboxItem(Message.MessageContentKey, delegate (Response res)
		{
			InboxClaimItemResponseDto response = res.Object as InboxClaimItemResponseDto;

			if (response.Status == OperationStatus.Success)
			{
				Player.Instance.UserState.Summary = response.Summary;

				// The summary is stored and shown before the row is removed; the inventory then
				// follows and the HUD refreshes again. A failed claim only logs and keeps the row.
				WorldHud.Refresh();

				Remove();

				Player.Instance.UserState.Dto.Inventory = response.InventoryDto;

				WorldHud.Refresh();
			}
			else
			{
				Debug.Log("FAIL" + Message.MessageContentKey);
			}
		});
	}
}
