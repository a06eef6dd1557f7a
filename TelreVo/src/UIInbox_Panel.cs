/*
 * Lists inbox messages fetched from the server and lets the player claim all of them at once.
 * FetchMessages rebuilds the list with one entry per message, and OnCreateEntity fills each entry
 * from the cached inbox by index. Claim-all sends one request, applies the returned state through
 * HandleResponse, builds a reward summary and fetches again when the box is closed. The cached
 * inbox is shared state: each place that changes it writes its message count into the player
 * summary's TotalMessages.
 */
using System;
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;
using TelreVo.Game.Shared;

public class UIInbox_Panel : UIListDynamic
{
    /// <summary>
    /// Holds the last fetched response. It is null until the first fetch returns.
    /// </summary>
    GetInboxResponseDto inbox;

    public UIButton claimAllBtn;
    public UITextMeshShadow textNoMessage;

    /// <summary>
    /// Guards Init. Clear resets it, and FetchMessages calls Clear, so each later Init repeats the
    /// setup and the fetch.
    /// </summary>
    bool init = false;

    public UIInbox_Panel()
    {

    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void Init()
    {
        base.Init();
        if (init == false)
        {
            claimAllBtn.SetText(eLocalizationId.MSG_BTN_CLAIM);
            init = true;
            FetchMessages();
            claimAllBtn.AddUniqueEventHandler(OnClaimAllBtnClicked);
        }
    }

    void OnClaimAllBtnClicked(UIButton src)
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null, null);
        var loc = GameData.Instance.Localization;
        // With no inbox loaded yet, the wait panel is closed and a connection error is shown
        // instead of sending the claim.
        if (inbox == null)
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            string title = loc.Get(eLocalizationId.MSG_BTN_CLAIM);
            string msg = loc.Get(eLocalizationId.MSG_INBOX_CONN_ERROR);
            UIMessageBox.Open(title, msg, true, () => { GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true); }, null, null);
            return;
        }

        // Captured before the request, so the number of claimed messages can be compared against
        // it afterwards.
        int totalMessages = Player.Instance.UserState.Summary.TotalMessages;

        Connection.Instance.Server.ClaimInboxItem("ClaimAll", (res) =>
        {
            var output = res.Object as InboxClaimItemResponseDto;
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            HandleResponse(output);
            if (output.Status != OperationStatus.Success)
            {
                return;
            }
            string title = loc.Get(eLocalizationId.MSG_BTN_CLAIM);
            string msg = string.Empty;
            // Example: 5 claimed with 3 reward entries lists 3 lines, then MSG_INBOX_CLAIM_MORE
            // with "2". If 5 is below a captured total of 8, the prolonged tip is appended as
            // well.
            if (output.totalInboxClaimed > 0)
            {
                msg = loc.Get(eLocalizationId.MSG_INBOX_CLAIM_SUCCESS);
                msg += "\n\n";
                for (int i = 0; i < output.ClaimedRewardList.Count; i++)
                {
                    if (output.ClaimedRewardList[i].itemType != eItemTypeId.Skill)
                    {
                        msg += loc.Get(output.ClaimedRewardList[i].itemType);
                    }
                    else
                    {
                        // Skill rewards use the key "MSG_NAME_" plus the skill id, which must
                        // exist as an eLocalizationId member because Enum.Parse throws otherwise.
                        msg += loc.Get((eLocalizationId)Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + output.ClaimedRewardList[i].skillId));
                    }
                    msg += " x " + output.ClaimedRewardList[i].itemAmount.ToString() + "\n";
                }
                if (output.totalInboxClaimed > output.ClaimedRewardList.Count)
                {
                    int spareClaimed = output.totalInboxClaimed - output.ClaimedRewardList.Count;
                    msg += loc.GetWithArgs(eLocalizationId.MSG_INBOX_CLAIM_MORE, spareClaimed.ToString());
                }
                if (output.totalInboxClaimed < totalMessages)
                {
                    msg += "\n\n" + loc.Get(eLocalizationId.MSG_INBOX_CLAIM_PROLONGED_TIP);
                }
            }
            else
            {
                // When nothing was claimed, the box shows only the tip.
                msg = loc.Get(eLocalizationId.MSG_INBOX_CLAIM_PROLONGED_TIP);
            }
            UIMessageBox.OpenWithCloseButtonOnly(title, msg, true, () =>
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
                    // Fetches again after the box closes so the list matches the server.
                    FetchMessages();
                });
        }, (res) =>
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            return false;
        });
    }

    /// <summary>
    /// On failure it shows an error and changes nothing. On success it replaces the inventory, the
    /// summary and the lunch box selection, each only when the response carries it. Any exception
    /// is only logged.
    /// </summary>
    public void HandleResponse(InboxClaimItemResponseDto response)
    {
        if (response.Status != OperationStatus.Success)
        {
            var loc = GameData.Instance.Localization;
            string title = loc.Get(eLocalizationId.MSG_ID_ERROR);
            string msg = loc.Get(eLocalizationId.MSG_INBOX_CONN_ERROR);
            UIMessageBox.Open(title, msg, true, () =>
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
                },
                null, null);
            return;
        }
        try
        {
            PlayerState player_state = Player.Instance.UserState;
            if (response.InventoryDto != null)
            {
                player_state.Dto.Inventory = response.InventoryDto;
            }
            if (response.Summary != null)
            {
                player_state.Summary = response.Summary;
            }
            if (response.LunchBoxSelection != null)
            {
                player_state.Dto.LunchBoxSelection = response.LunchBoxSelection;
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Refreshes the cached inbox and the count without rebuilding the list entries.
    /// </summary>
    public void UpdateTotalMessages()
    {
        Connection.Instance.Server.GetInboxContent("testRefreshToken", false, (res) =>
        {
            inbox = res.Object as GetInboxResponseDto;
            Player.Instance.UserState.Summary.TotalMessages = inbox.Messages.Count;
        },
        (res) =>
        {
            return false;
        });
    }

    public void FetchMessages()
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null, null);
        Localization loc = GameData.Instance.Localization;
        Connection.Instance.Server.GetInboxContent("testRefreshToken", false, (res) =>
        {
            // Clear also sets init back to false through the override.
            Clear();
            inbox = res.Object as GetInboxResponseDto;
            Player.Instance.UserState.Summary.TotalMessages = inbox.Messages.Count;
            for (int i = 0; i < inbox.Messages.Count; i++)
            {
                // Adds one list entry per message, and OnCreateEntity fills each one from
                // inbox.Messages at its index.
                Append();
            }
            gameObject.GetComponent<UIScrollView>().RefreshView();
            // An empty inbox hides claim-all and the HUD unread count and shows the no-message
            // text.
            if (inbox.Messages.Count <= 0)
            {
                claimAllBtn.SetActive(false);
                WorldHud.Instance.textTotalNewOrUnreadMessages.gameObject.SetActive(false);
                textNoMessage.SetText(loc.Get(eLocalizationId.MSG_INBOX_NO_MESSAGE));
            }
            else
            {
                WorldHud.Refresh();
                textNoMessage.SetText(string.Empty);
                if (!claimAllBtn.activeSelf())
                {
                    claimAllBtn.SetActive(true);
                }
            }
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
        },
        (res) =>
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            return false;
        });
        // Runs at once, before the response arrives. The callback refreshes the HUD again when
        // messages exist.
        WorldHud.Refresh();
    }

    public override void OnCreateEntity(UIEntity entity, int idx)
    {
        UIInbox_Item item = entity as UIInbox_Item;
        // Skips foreign entities, entities created before data arrives, and indexes past the
        // message count.
        if (item == null || inbox == null || idx >= inbox.Messages.Count)
        {
            return;
        }
        item.Initialize(this, inbox.Messages[idx]);
    }

    public override void OnRemoveEntity(UIEntity entity)
    {
        UIInbox_Item inbox_item = entity as UIInbox_Item;
        if (null == inbox_item)
        {
            return;
        }
        inbox_item.OnRemove();
    }

    public void Refresh()
    {
        scrollView.RefreshView();
    }

    /// <summary>
    /// Drops the message from the cached inbox, syncs TotalMessages and switches to the empty state
    /// at zero, then removes the entry. This needs a loaded inbox and an UIInbox_Item.
    /// </summary>
    public override bool Remove(UIEntity e)
    {
        UIInbox_Item toRemove = e as UIInbox_Item;
        inbox.Messages.Remove(toRemove.Message);
        Player.Instance.UserState.Summary.TotalMessages = inbox.Messages.Count;
        if (inbox.Messages.Count <= 0)
        {
            Localization loc = GameData.Instance.Localization;
            textNoMessage.SetText(loc.Get(eLocalizationId.MSG_INBOX_NO_MESSAGE));
            claimAllBtn.SetActive(false);
        }
        return base.Remove(e);
    }

    public void RefreshView()
    {
        scrollView.RefreshView(true);
    }

    public override void Clear()
    {
        init = false;
        base.Clear();
    }

    public int getInboxMessagesCount()
    {
        // Returns 0 when nothing has been fetched yet.
        if (inbox == null || inbox.Messages == null)
        {
            return 0;
        }
        return inbox.Messages.Count;
    }
}
