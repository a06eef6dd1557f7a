/*
 * Shows the event inbox as a scrolling list and keeps its candy ticket and message totals in step
 * with the main event panel and CandyEventManager. Init hooks Claim All and calls FetchMessages,
 * which rebuilds the list with one Append per message; OnCreateEntity then binds each row to
 * inbox.Messages at its index. Rows report single claims through HandleResponse and
 * RefreshClaimAllBtn. Claim All claims everything in one request and fetches the inbox again once
 * its message box is closed.
 */
using UnityEngine;

using System;

using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIEventInbox_Panel : UIListDynamic
{
	public UIButton btnClaimAll;
	public UIGraphicNumber graphicTotalCandyTicket;
	public UITextMeshShadow textNoMessage;

	/// <summary>
	/// Sum of ItemCount over the fetched messages, lowered as single claims succeed;
	/// RefreshClaimAllBtn hides Claim All once it reaches zero.
	/// </summary>
	private int totalCandyTicket = 0;
	private int totalInboxMessages = 0;

	public bool isInit { get; private set; }
	public UIEventMain mainPanel { get; private set; }

	private GetInboxResponseDto inbox;

	public void Init(UIEventMain p)
	{
		mainPanel = p;

		if (!btnClaimAll.activeSelf()){
			btnClaimAll.SetActive(true);
			btnClaimAll.SetText (eLocalizationId.CLAIM_ALL);
		}
		btnClaimAll.AddUniqueEventHandler (OnBtnClaimAllClicked);

		totalCandyTicket = 0;

		FetchMessages ();
	}

	/// <summary>
	/// Called after one row's claim and subtracts that row's count: a total of 30 with reduce 10
	/// shows "+20", while reaching zero or below hides Claim All. The message count drops by one
	/// both here and in CandyEventManager, and the empty-inbox text appears when none remain.
	/// </summary>
	public void RefreshClaimAllBtn (int reduce)
	{
		totalCandyTicket -= reduce;
		if(totalCandyTicket > 0) {
			graphicTotalCandyTicket.SetNumber ("+" + totalCandyTicket);
		} else {
			btnClaimAll.SetActive(false);
		}
		mainPanel.RefreshPlayButton (false);

		//Update totalMessage
		--totalInboxMessages;
		--CandyEventManager.Instance.TotalMessages;
		mainPanel.RefreshInboxMessageAmount(totalInboxMessages);
		//If totalMessages is zero then put text "No Message"
		if (totalInboxMessages <= 0)
		{
			if(!textNoMessage.activeSelf())
			{
				textNoMessage.SetActive(true);
			}
			textNoMessage.SetText (GameData.Instance.Localization.Get (eLocalizationId.INBOX_IS_EMPTY));
		}
	}

	public void FetchMessages()
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

		Localization loc = GameData.Instance.Localization;
		Connection.Instance.Server.GetInboxContent("testRefreshToken", true, (res) =>
			{
				// Clear runs only in the success callback, so a failed fetch keeps the old rows.
				// It also zeroes totalCandyTicket before the loop adds each message's count.
				Clear();

				inbox = res.Object as GetInboxResponseDto;
				for(int i = 0; i < inbox.Messages.Count; ++i)
				{
					Append();
					totalCandyTicket += inbox.Messages[i].ItemCount;
				}
				gameObject.GetComponent<UIScrollView>().RefreshView(false);

				totalInboxMessages = inbox.Messages.Count;

				// Show total candy ticket and message.
				mainPanel.RefreshInboxMessageAmount(totalInboxMessages);
				CandyEventManager.Instance.TotalMessages = totalInboxMessages;
				if (totalInboxMessages <= 0)
				{
					btnClaimAll.SetActive(false);

					if(!textNoMessage.activeSelf())
					{
						textNoMessage.SetActive(true);
					}
					textNoMessage.SetText (loc.Get (eLocalizationId.INBOX_IS_EMPTY));
				}
				else
				{
					textNoMessage.SetText (string.Empty);
					if(!btnClaimAll.activeSelf())
					{
						btnClaimAll.SetActive(true);
					}
					graphicTotalCandyTicket.SetNumber ("+" + totalCandyTicket);
				}

				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			},
			(res) =>
			{
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
				return false;
			}
		);
	}
		
	public override void OnCreateEntity(UIEntity entity, int idx)
	{
		UIEventInbox_Item slot = entity as UIEventInbox_Item;
		if (slot == null)
			return;
		
		slot.Initialize(this, inbox.Messages[idx]);
	}

	public override void OnRemoveEntity(UIEntity entity)
	{
		UIEventInbox_Item inboxItem = entity as UIEventInbox_Item;
		if (null == inboxItem)
			return;

		inboxItem.OnRemove();
	}

	public void Refresh()
	{
		scrollView.RefreshView(false);
	}

	public void RefreshView()
	{
		scrollView.RefreshView(true);
	}

	/// <summary>
	/// Hides Claim All and the empty text; FetchMessages shows the right one again after
	/// rebuilding.
	/// </summary>
	public override void Clear()
	{
		isInit = false;

		totalCandyTicket = 0;

		btnClaimAll.SetActive (false);

		textNoMessage.SetActive (false);

		base.Clear();
	}

	private void OnBtnClaimAllClicked(UIButton src)
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

		Localization loc = GameData.Instance.Localization;
		// No inbox has been fetched yet, so there is nothing to claim, and a failure message is
		// shown instead of calling the server.
		if (inbox == null)
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			string title = loc.Get (eLocalizationId.CLAIM_ALL);
			string body = loc.Get (eLocalizationId.FAILED_TO_SEND_DATA_TO_SERVER);
			UIMessageBox.Open(title, body, true, () => {
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
			});
			return;
		}

		Connection.Instance.Server.ClaimInboxItem ("ClaimAllEvent", (res) => {
			InboxClaimItemResponseDto response = res.Object as InboxClaimItemResponseDto;
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

			HandleResponse(response);
			if (response.Status != OperationStatus.Success)
				return;

			string title = loc.Get (eLocalizationId.CLAIM_ALL);
			// totalCandyTicket still holds the pre-claim sum here, since FetchMessages only runs
			// after the box is closed.
			string body = loc.Get (eLocalizationId.CLAIM_ALL_REWARDS_DESC) + "\n" + loc.Get (eItemTypeId.CandyTicket) + " x" + totalCandyTicket;
			UIMessageBox.OpenWithCloseButtonOnly(title, body, true, () => {
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);

				FetchMessages();

				mainPanel.RefreshPlayButton (false);	// 이벤트를 업데이트 한다
			});
		},
		(res) =>{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
    		return false;
		});
	}

	/// <summary>
	/// A failed status shows an error box and leaves player state untouched. On success each
	/// non-null part of the response replaces the matching player data, and any exception is logged
	/// rather than thrown.
	/// </summary>
	public void HandleResponse(InboxClaimItemResponseDto response)
	{
		if(response.Status != OperationStatus.Success) {
			Localization loc = GameData.Instance.Localization;
			string title = loc.Get (eLocalizationId.ERROR);
			string body = loc.Get (eLocalizationId.FAILED_TO_SEND_DATA_TO_SERVER);
			UIMessageBox.Open(title, body, true, () => {
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
			});
			return;
		}

		try {
			var playerState = Player.Instance.UserState;

			if (response.InventoryDto != null)
				playerState.Dto.Inventory = response.InventoryDto;
			if (response.Summary != null)
				playerState.Summary = response.Summary;
			if (response.LunchBoxSelection != null)
				playerState.Dto.LunchBoxSelection = response.LunchBoxSelection;
		} catch(System.Exception e) {
			UnityEngine.Debug.Log (e.ToString());
		}
	}

}
