/*
 * Friend leaderboard panel. On show, Refresh either replays a stored response or asks the server
 * for the friend ranking behind a wait panel. Either way the data goes through HandleResponse,
 * which fills the ranking list and toggles the world-ranking, top-100, result and login controls.
 * It also updates the milestone progress, may open a rank-result popup and, when the response asks
 * for it, opens the world leaderboard on top. Button handlers are attached with
 * AddUniqueEventHandler and detached in OnPopped. Dto is not cleared on pop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Extensions;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;

public class UILeaderboardFriends : UILeaderboard
{
    public UIButton hideOnLoginBtn;
    public ex3DSprite hideOnLoginActive;
    public ex3DSprite hideOnLoginInactive;
    public UIButton worldRankingBtn;
    public UIButton rewardBtn;
    public GameObject worldInvite;
    public UIButton top100Btn;
    public UILeaderboard_Panel rankingList;
    public GameObject milestoneReward;
    public UIProgressBar milestoneRewardProgress;
    public UITextMeshShadow milestoneRewardLabel;
    public UITextMeshShadow milestoneRewardAmount;
    public UITextMeshShadow milestoneReqFriends;
    public GameObject resultLabel;

    public override void Initialize(GetLeaderboardResponseDto dto = null)
    {
        base.Initialize(dto);

        hideOnLoginBtn.AddUniqueEventHandler(OnClickShowOnLoginBtn);
        // The two sprites show opposite states of the show-on-login setting, so exactly one of
        // them is active.
        hideOnLoginActive.gameObject.SetActive(!Friends.IsShowLeaderboardOnLoginEnabled());
        hideOnLoginInactive.gameObject.SetActive(Friends.IsShowLeaderboardOnLoginEnabled());
        rewardBtn.AddUniqueEventHandler(OnClickRewardBtn);

        // These are placeholders until a response arrives: the milestone notice for one friend,
        // empty progress and requirement text, and a hidden reward amount and top-100 button.
        resultLabel.SetActive(false);
        milestoneRewardLabel.SetText(GameData.Instance.Localization.GetWithArgs(eLocalizationId.MightyKnights_LeaderboardMileStoneNotice, "1"));
        milestoneRewardProgress.value = 0;
        milestoneReqFriends.SetText(string.Empty);
        milestoneRewardAmount.SetActive(false);
        top100Btn.SetActive(false);

        top100Btn.AddUniqueEventHandler(OnClickTop100Btn);
    }

    public override void OnListMove()
    {
        base.OnListMove();
    }

    public override void OnShow()
    {
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();

        // A stored response is replayed without a network call; only a null Dto leads to a
        // friend-ranking request.
        if (Dto != null)
            HandleResponse(Dto);
        else
            GetLeaderboard(eRankingId.GRK_FRIEND);
    }

    public override void OnFocus()
    {
        base.OnFocus();
    }

    public override void OnPopped()
    {
        base.OnPopped();

        Friends.Clear();

        // The world-ranking handler is attached in ShowWorldRankingButton rather than in
        // Initialize, so it is re-added by the next handled response.
        hideOnLoginBtn.evClick -= OnClickShowOnLoginBtn;
        worldRankingBtn.evClick -= OnClickWorldRankingBtn;
        rewardBtn.evClick -= OnClickRewardBtn;
        top100Btn.evClick -= OnClickTop100Btn;
        rankingList.Clear();
    }

    private void GetLeaderboard(eRankingId id)
    {
        // The wait panel opens with the previous panel kept active and is closed in both the
        // success and the error callback.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

        Connection.Instance.Server.GetLeaderboard(id,
        (response) =>
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

            // The payload is cast to the leaderboard DTO; base.HandleResponse then stores it as
            // Dto.
            var dto = (GetLeaderboardResponseDto)response.Object;
            HandleResponse(dto);
        },
        (error) =>
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

            return HandleError(error);
        });
    }

    protected override void HandleResponse(GetLeaderboardResponseDto respDto)
    {
        base.HandleResponse(respDto);

        // This runs before the null check, so the list and the world-ranking button are reset even
        // for a null response.
        rankingList.Initialize(Dto, this);
        ShowWorldRankingButton();

        if (Dto == null)
            return;

        TryShowRankPopup();
        // The login toggle shows while a ranking is running; the top-100 button and the result
        // label show only for a finished ranking.
        hideOnLoginBtn.SetActive(!Dto.IsResult);
        top100Btn.SetActive(Dto.IsResult);
        resultLabel.SetActive(Dto.IsResult);
        UpdateMilestoneReward();

        if (Dto != null && Dto.ShowWorldRankingResult)
        {
            // The world leaderboard opens over this panel, and the world-ranking button is hidden
            // once that panel is initialized.
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WORLD_LEADERBOARD, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE,
                (panel) =>
                {
                    UILeaderboardWorld rankingPanel = (UILeaderboardWorld)panel;
                    rankingPanel.Initialize();

                    worldRankingBtn.SetActive(false);
                });
        }
    }

    private bool HandleError(ErrorResponse error)
    {
        // It does no handling of its own and returns true for every error; the error callback
        // hands that value back to the server call.
        return true;
    }

    private void OnClickShowOnLoginBtn(UIButton src)
    {
        // This flips the stored preference and mirrors the new value into the two sprites, using
        // the same mapping as Initialize.
        bool isEnabled = !Friends.IsShowLeaderboardOnLoginEnabled();
        Friends.ShowLeaderboardOnLogin(isEnabled);

        hideOnLoginActive.gameObject.SetActive(!isEnabled);
        hideOnLoginInactive.gameObject.SetActive(isEnabled);
    }

    private void OnClickWorldRankingBtn(UIButton src)
    {
        if (Dto == null)
            return;

        DateTime start = Dto.WorldRankingStartDate.FromIso8601String();

        // Before the start date, an info popup shows the start and end dates. After it, an
        // unclaimed or pending invite shows the invitation popup, whose callback opens the world
        // leaderboard. With no invite, the world leaderboard opens directly. Both openings purge
        // the previous panels and turn on the friend-rank button.
        if (WorldClock.Instance.Now < start)   // Show normal popup
        {
            UIWorldRankingInfo.OpenNormal(start, Dto.WorldRankingEndDate.FromIso8601String());
        }
        else if (LeaderboardHelper.HasUnclaimedWorldRankingInvite(Dto.Summary) || LeaderboardHelper.HasPendingWorldRankingInvite(Dto.Summary)) // Show invitation popup
        {
            UIWorldRankingInvitationNotification.OpenNormal(start, Dto.WorldRankingEndDate.FromIso8601String(), () =>
            {
                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WORLD_LEADERBOARD, eGUI_Control.GUI_PURGE_PREVIOUS,
                        (panel) =>
                        {
                            UILeaderboardWorld rankingPanel = (UILeaderboardWorld)panel;
                            rankingPanel.Initialize();
                            rankingPanel.ShowFriendRankButton = true;
                        });
            });
        }
        else
        {
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WORLD_LEADERBOARD, eGUI_Control.GUI_PURGE_PREVIOUS,
                    (panel) =>
                    {
                        UILeaderboardWorld rankingPanel = (UILeaderboardWorld)panel;
                        rankingPanel.Initialize();
                        rankingPanel.ShowFriendRankButton = true;
                    });
        }
    }

    private void OnClickRewardBtn(UIButton src)
    {
        if (Dto == null)
            return;

        UILeaderboardRewardInfo info = (UILeaderboardRewardInfo)GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_RANKING_REWARD_INFO);
        // The info panel only stores this table here and renders it in its OnPreShow.
        info.Initialize(Dto.Leaderboard.RewardsTable);
    }

    private void OnClickTop100Btn(UIButton src)
    {
        // This re-initializes the list from the same Dto; no new request is made.
        rankingList.Initialize(Dto, this);
    }

    private void ShowWorldRankingButton()
    {
        // The button is visible only during a running ranking. Because the handler is re-added on
        // every response, it comes back after OnPopped removed it.
        worldRankingBtn.SetActive( (Dto != null && !Dto.IsResult) );
        worldRankingBtn.AddUniqueEventHandler(OnClickWorldRankingBtn);

        if (Dto != null)
        {
            // The invite badge shows for an active ranking, an unclaimed invite or a pending
            // invite.
            bool hasInvite = LeaderboardHelper.HasActiveWorldRanking(Dto.Summary) || LeaderboardHelper.HasUnclaimedWorldRankingInvite(Dto.Summary) || LeaderboardHelper.HasPendingWorldRankingInvite(Dto.Summary);
            worldInvite.SetActive(hasInvite);
        }
    }

    private void UpdateMilestoneReward()
    {
        // The group is hidden first, so the null, result and empty-milestone cases all leave it
        // hidden.
        milestoneReward.SetActive(false);
        if (Dto == null || Dto.IsResult)
            return;

        List<LeaderboardDto.MilestoneReward> milestoneRewards = Dto.Leaderboard.MilestoneRewards;
        if (milestoneRewards == null || milestoneRewards.Count == 0)
            return;

        milestoneReward.SetActive(true);
        milestoneRewardAmount.SetActive(true);
        // This gives the progress as a percentage. For example, 3 counted players with a next
        // milestone of 5 gives 100 × (3 / 5f) = 60, and a requirement of 5 − 3 = 2. At 5 or more
        // players the value reaches 100 and the complete text is used. The float cast keeps 3 / 5
        // from becoming integer 0.
        milestoneRewardProgress.value = 100 * (Dto.Leaderboard.MilestoneRewardPlayerCount / ((float)Dto.Leaderboard.NextMilestoneMinPlayerCount));

        Localization loc = GameData.Instance.Localization;
        int requireCount = 0;
        if (milestoneRewardProgress.value < 100) {
            requireCount = Dto.Leaderboard.NextMilestoneMinPlayerCount - Dto.Leaderboard.MilestoneRewardPlayerCount;
        }
        string txt = milestoneRewardProgress.value >= 100 ? loc.Get(eLocalizationId.MightyKnights_Comp_Complete) : loc.GetWithArgs(eLocalizationId.MightyKnights_LeaderboardMileStoneReq, requireCount);
        milestoneReqFriends.SetText(txt);
        // The amount shown is the first reward of the first rewards-table entry.
        milestoneRewardAmount.SetText(Dto.Leaderboard.RewardsTable.Entries[0].Rewards[0].Amount.ToString());
    }

    private void TryShowRankPopup()
    {
        // The popup is only for result responses. It gets the player's index in the entries list,
        // not a Rank field, and it is skipped when the player is not listed.
        if (Dto == null || !Dto.IsResult)
            return;

        string playerId = Player.Instance.UserState.Summary.PlayerId;
        int rankPos = Dto.Leaderboard.Entries.FindIndex(e => e.PlayerId == playerId);
        if (rankPos < 0)
            return;
        
        UIFriendRankResultPopup.Open(Dto, rankPos);
        return;
    }
}
