/*
 * Lets the player accept or decline a friend request from an inbox message. Initialize stores the
 * sender and asks for the best-friend list to choose between the diamond-reward OK (OKChocolate)
 * and the plain OK (OKWrapper). Cancel switches between the info view and a warning view that
 * shows closeness and a coin amount. OK sends the request to the server, as a decline when the
 * warning view is up. On a successful reply the wait panel and this panel close, the inbox item is
 * removed, and a message box reports the result.
 */
using TelreVo;
using TelreVo.Game;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using System.Collections.Generic;
using UnityEngine;


public class UIConfirmFriendRequest : UIPanel
{
    public UIButton btnOk;
    public UIButton btnCancel;

    public GameObject OKChocolate;
    public GameObject OKWrapper;

    public UITextMeshShadow getAmount;
    public UITextMeshShadow playerName;
    public UITextIcon textDescription;
    public UITextIcon textExplanation;
    public GameObject infoGameObject;
    public GameObject warningGameObject;
    public UnityEngine.SpriteRenderer profilePicture;
    public UIClosenessIcon Closeness01;
    public UIClosenessIcon Closeness02;
    public UIClosenessIcon Closeness03;
    public UITextMeshShadow price;

    public UITextIcon textWarning;
    public UITextIcon textProceed;

    private string friendName;
    private UIInbox_Item inboxItem;
    private string friendPlayerId;
    /// <summary>
    /// Remembers the result of the best-friend check, so leaving the warning view can restore the
    /// diamond OK.
    /// </summary>
    private bool isGetDiamond;
    private string facebookProfilePictureId;

    private UIInbox_Panel InboxPanel;

    public void Initialize(UIInbox_Item inboxItem, MessageDto message, string facebookProfilePictureId, UIInbox_Panel inboxPanel)
    {
        this.inboxItem = inboxItem;
        this.friendPlayerId = message.MessageFromId;
        this.friendName = message.MessageFrom;
        this.facebookProfilePictureId = facebookProfilePictureId;
        this.InboxPanel = inboxPanel;

        infoGameObject.SetActive(true);
        warningGameObject.SetActive(false);

        Social.LoadFacebookProfilePicture(facebookProfilePictureId, profilePicture);
 
        isGetDiamond = false;
        // With fewer best friends than DEF_BEST_FRIEND_REWARD_MAX_COUNT the diamond reward shows;
        // otherwise the plain OK shows. The second callback closes the wait panel.
        Friends.GetBestFriends(friends =>
        {
            if (friends.Count < (int)GameDefinitions.DEF_BEST_FRIEND_REWARD_MAX_COUNT)
            {
                isGetDiamond = true;
                OKChocolate.SetActive(true);
                OKWrapper.SetActive(false);
            }
            else
            {
                OKWrapper.SetActive(true);
                OKChocolate.SetActive(false);
            }
        }, ()=>{
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
        });

        GuiManager.Instance.ForceFetchQueuedPanel(true);
    }

    public override void OnPreShow()
    {
        base.OnPreShow();

        var localization = GameData.Instance.Localization;
        playerName.SetText(friendName);
        textDescription.SetText(string.Format(localization.Get(eLocalizationId.Social_Points_10)), UITextIcon.eHintBubble.WHITE_BUBBLE);
        textExplanation.SetText(string.Format(localization.Get(eLocalizationId.Generic_Label_22)), UITextIcon.eHintBubble.WHITE_BUBBLE);

        // Depends on which OK variant is active at show time: the reward version shows the diamond
        // amount, and the plain one gets the Friend_Label_3 label.
        if (OKChocolate.activeSelf)
        {
            getAmount.SetText(GameDefinitions.DEF_BEST_FRIEND_REWARD_DIAMOND_AMT.ToString());
        }
        else
        {
            btnOk.label.SetText(eLocalizationId.Friend_Label_3);
        }

        btnCancel.label.SetText(eLocalizationId.Friend_Label_4);

        AudioUtils.FireCustomEvent("DiamondPurchase");
    }

    public override void OnPushed()
    {
        base.OnPushed();

        btnOk.AddUniqueEventHandler(OnBtnOkClick);
        btnCancel.AddUniqueEventHandler(OnBtnCancelClick);
    }

    public override void OnPopped()
    {
        base.OnPopped();
        btnOk.evClick -= OnBtnOkClick;
        btnCancel.evClick -= OnBtnCancelClick;
    }

    private void OnBtnOkClick(UIButton src)
    {
        var cancel = false;
        // A hidden info view means the warning view is up, so OK then sends a decline.
        if (!infoGameObject.activeSelf)
        {
            cancel = true;
        }

        ConfirmFriendRequest(cancel);
    }

    private void OnBtnCancelClick(UIButton src)
    {
        // From the info view, Cancel does not decline. It opens the warning view, swaps the
        // diamond OK for the plain one, and moves Friend_Label_4 onto OK while Cancel takes
        // LABEL_CANCEL.
        if (infoGameObject.activeSelf)
        {
            ShowWarningMessage();
            if (OKChocolate.activeSelf)
            {
                OKChocolate.SetActive(false);
                OKWrapper.SetActive(true);
            }
            btnOk.label.SetText(eLocalizationId.Friend_Label_4);
            btnCancel.label.SetText(eLocalizationId.LABEL_CANCEL);
        }
        else
        {
            // From the warning view, Cancel restores the info view and the OK variant saved in
            // isGetDiamond.
            warningGameObject.SetActive(false);
            infoGameObject.SetActive(true);
            if (isGetDiamond)
            {
                OKChocolate.SetActive(true);
                OKWrapper.SetActive(false);
            }
            else
            {
                OKWrapper.SetActive(true);
                OKChocolate.SetActive(false);
                btnOk.label.SetText(eLocalizationId.Friend_Label_3);
            }
            btnCancel.label.SetText(eLocalizationId.Friend_Label_4);
        }      
    }

    private void ConfirmFriendRequest(bool cancel)
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
        // Opens the wait panel over this one, then sends the message key, the sender id and the
        // cancel flag. A null or non-success reply and the error callback both end in
        // ShowRetryMessage.
        Connection.Instance.Server.ConfirmFriendRequest(inboxItem.Message.MessageContentKey, friendPlayerId, cancel, response =>
        {

            var responseDto = ((ConfirmFriendRequestResponseDto)response.Object);

            if (responseDto == null || responseDto.Status != OperationStatus.Success)
            {
                ShowRetryMessage();
            }
            else
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CONFIRM_FRIEND_REQUEST);

                inboxItem.Remove();

                var localization = GameData.Instance.Localization;
                var titleText = string.Format(localization.Get(eLocalizationId.LABEL_OK));

                // Declining someone who is not already a friend shows Friend_Label_8. An accept,
                // or a decline when the server reports they are already friends, takes the success
                // message.
                if (cancel && !responseDto.IsAlreadyFriend)
                {
                    UIMessageBox.Open(titleText, string.Format(localization.Get(eLocalizationId.Friend_Label_8)), false, () =>
                        {
                            GuiManager.Instance.CloseUIPanel();
                        });
                }
                else
                {
                    AudioUtils.FireCustomEvent("DiamondPurchase");

                    // Already-friend replies use Message_SuccessfulFriend; all other replies
                    // format Generic_Label_3 with an empty string.
                    var bodyText = responseDto.IsAlreadyFriend ? localization.Get(eLocalizationId.Message_SuccessfulFriend) : string.Format(localization.Get(eLocalizationId.Generic_Label_3), string.Empty);
                    UIMessageBox.OpenWithProfilePicture(titleText, bodyText, facebookProfilePictureId, friendName, false, () =>
                    {
                        // Dismissing the box rebuilds the inbox panel with Clear then Init, and
                        // clears Friends before closing the top panel.
                        InboxPanel.Clear();
                        InboxPanel.Init();
                        Friends.Clear();
                        GuiManager.Instance.CloseUIPanel();
                    });
                }
            }
        }, errorResponse =>
        {
            ShowRetryMessage();
            return true;
        });
    }

    private void ShowWarningMessage()
    {
        infoGameObject.SetActive(false);
        warningGameObject.SetActive(true);

        var friend = Friends.Find(friendPlayerId);
        // The coin count defaults to the rented-friend value; a found Facebook friend uses the
        // Facebook value instead.
        var COUNT = (int)GameDefinitions.DEF_FRIEND_RENTED_CLOSENESS_REWARD_COIN_COUNT;
        if (friend != null)
        {
            // Each icon lights when TheirCloseness exceeds its index, so 2 lights the first two
            // icons and hides the third. An unknown friend leaves the icons as they were.
            Closeness01.SetTheirCloseness(friend.Dto.TheirCloseness > 0);
            Closeness02.SetTheirCloseness(friend.Dto.TheirCloseness > 1);
            Closeness03.SetTheirCloseness(friend.Dto.TheirCloseness > 2);
            COUNT = (friend.Dto.IsFacebookFriend) ? (int)GameDefinitions.DEF_FRIEND_FB_CLOSENESS_REWARD_COIN_COUNT : (int)GameDefinitions.DEF_FRIEND_RENTED_CLOSENESS_REWARD_COIN_COUNT;
        }

        price.SetActive(true);
        price.SetText("+" + COUNT);

        var localization = GameData.Instance.Localization;
        textWarning.SetText(string.Format(localization.Get(eLocalizationId.Social_Points_6)), UITextIcon.eHintBubble.WHITE_BUBBLE);
        textProceed.SetText(string.Format(localization.Get(eLocalizationId.Social_Points_8)), UITextIcon.eHintBubble.WHITE_BUBBLE);
    }

    /// <summary>
    /// Shows no message; it only closes the wait panel and this panel.
    /// </summary>
    private void ShowRetryMessage()
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_CONFIRM_FRIEND_REQUEST);
    }
}
