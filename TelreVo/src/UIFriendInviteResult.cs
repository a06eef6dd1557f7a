/*
 * Shows the outcome of a Facebook invite. The opener fills the subtitle, coin and elixir texts and
 * the sent and failed id lists. On first show the texts go to the labels and the lists to the
 * embedded result panel, which builds an entry per friend. Its button opens the invited-friends
 * list.
 */
using TelreVo;
using Facebook.MiniJSON;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
public class UIFriendInviteResult : UIPanel
{
    public UITextMeshShadow title;
    public UITextMeshShadow subtitle;
    public UITextMeshShadow subtitleLabel;

    public UITextMeshShadow rewardDesc;

    public UIFriendInviteResult_Panel resultPanel;

    public UITextMeshShadow coinLabel;
    public UITextMeshShadow elixirLabel;

    public UIButton inviteBtn;

    /// <summary>
    /// Preformatted texts from the opener. They must be set before the first show, because
    /// OnPreShow runs its setup only once.
    /// </summary>
    public string tmpSub;
    public string tmpCoin;
    public string tmpElixir;

    public List<string> friends;
    public List<string> failedFriends;

    private bool init;

    public override void OnPreShow()
    {
        if (init)
            return;

        init = true;

        subtitle.SetText(tmpSub);

        subtitleLabel.SetText(eLocalizationId.LANG_INVITE_FRIENDS_PAGE2_LABLE);

        rewardDesc.SetText(eLocalizationId.LANG_INVITE_FRIENDS_RESULT_DESCRIPTION);

        coinLabel.SetText(tmpCoin);
        elixirLabel.SetText(tmpElixir);

        inviteBtn.AddUniqueEventHandler(OnFriendInvitedList);

        base.OnPreShow();

        // Runs after the base show, passing the lists to resultPanel so ProccessInfo appends their
        // items.
        GetFriendsInviteResult();
    }

    private void OnFriendInvitedList(UIButton src)
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIENDS_INVITED);
    }

    private void GetFriendsInviteResult()
    {
        resultPanel.friends = friends;
        resultPanel.failedFriends = failedFriends;
        resultPanel.ProccessInfo();
    }


    public override void OnFocus()
    {
        base.OnFocus();
    }

    public override void OnClose()
    {

    }

    public override void OnPopped()
    {
        base.OnPopped();
    }
}
