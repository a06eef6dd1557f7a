/*
 * Popup for a world-ranking invitation taken from an inbox claim response. Initialize must run
 * before the panel is shown: it stores the dates and builds the localized texts for the invitation
 * status. OnPreShow then applies those texts. The OK handler is added when the panel is pushed and
 * removed when it is popped. OK either opens the invitation notification for a valid invite or
 * closes the panels for an ended one.
 */
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using System;
using TelreVo.Extensions;

public class UIWorldRankingInboxInvite : UIPanel
{
    public UIButton btnOk;

    public UITextIcon textDescription;
    public UITextIcon textBotDescription;
    public UITextMeshShadow textEnd;
    public UITextMeshShadow textDate;
    public UITextMeshShadow textNextDate;
    public UITextIcon textDescriptionExpired;

    DateTime startDatetime;
    DateTime endDatetime;

    string description;
    string botDescription;
    string nextDateDescription;
    string dateString;

    bool isShowEnd;

    InboxClaimItemResponseDto.eInvitationStatus invitationStatus;

    public void Initialize(DateTime startDatetime, DateTime endDatetime, InboxClaimItemResponseDto response)
    {
        this.startDatetime = startDatetime;
        this.endDatetime = endDatetime;
        this.invitationStatus = response.invitationStatus;
        var loc = GameData.Instance.Localization;

        // Dates are displayed in local time as MM/dd, while the stored fields keep the values as
        // passed in.
        var localStartDatetime = startDatetime.ToLocalTime();
        var localEndDatetime = endDatetime.ToLocalTime();

        switch(invitationStatus)
        {
            case InboxClaimItemResponseDto.eInvitationStatus.STAT_VALID:
                description = loc.GetWithArgs(eLocalizationId.MSG_WR_REWARD_INVITE_DESCRIPTION);
                dateString = string.Format("{0} {1} - {2}", loc.Get(eLocalizationId.LABEL_WORLD_RANKING_DURATION), localStartDatetime.ToString("MM/dd"), localEndDatetime.ToString("MM/dd"));
                isShowEnd = false;
                break;
            case InboxClaimItemResponseDto.eInvitationStatus.STAT_EXPIRED:
                description = loc.GetWithArgs(eLocalizationId.MSG_WR_REWARD_INVITE_DESCRIPTION_ENDED, localStartDatetime.ToString("MM/dd"), localEndDatetime.ToString("MM/dd"));
                // The dates of the next period are parsed from ISO 8601 strings in the response.
                var nextStartDate = DateTimeExtension.FromIso8601String(response.NextWorldRankingStartDate).ToLocalTime();
                var nextEndDate = DateTimeExtension.FromIso8601String(response.NextWorldRankingEndDate).ToLocalTime();
                nextDateDescription = loc.GetWithArgs(eLocalizationId.MSG_WR_REWARD_INVITE_DESCRIPTION_ENDED_NEXT_PERIOD, nextStartDate.ToString("MM/dd"), nextEndDate.ToString("MM/dd"));
                botDescription = loc.GetWithArgs(eLocalizationId.MSG_WR_REWARD_INVITE_DESCRIPTION_ENDED_BOT);
                isShowEnd = true;
                break;
            // Other statuses only clear isShowEnd, so the description texts keep any earlier
            // values.
            default:
                isShowEnd = false;
                break;
        }
    }

    public override void OnPushed()
    {
        base.OnPushed();
        btnOk.AddUniqueEventHandler(OnBtnOkClick);
    }

    public override void OnPopped()
    {
        base.OnPopped();
        // Pairs with the handler added in OnPushed.
        btnOk.evClick -= OnBtnOkClick;
    }

    public override void OnPreShow()
    {
        base.OnPreShow();
        textEnd.SetActive(isShowEnd);

        textDescription.SetText(description, UITextIcon.eHintBubble.WHITE_BUBBLE);
        
        // A valid invite shows the date range, and an ended one shows the next period and the
        // bottom text.
        if (!isShowEnd)
        { 
            textDate.SetText(dateString);
        }
        else
        {
            textNextDate.SetText(nextDateDescription);
            textBotDescription.SetText(botDescription, UITextIcon.eHintBubble.WHITE_BUBBLE);
        }

        AudioUtils.FireCustomEvent("StarterHeroSelect");
    }

    void OnBtnOkClick(UIButton src)
    {
        if (!isShowEnd)
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
            // Passes the stored dates, not their local-time copies.
            UIWorldRankingInvitationNotification.OpenNormal(startDatetime, endDatetime, () => { });
        }
        else
        {
            // The ended case closes the wait panel as well as the current panel.
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL);
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
        }
    }
}
