/*
 * World leaderboard panel. Refresh replays a stored response or, through ResetLeaderboard,
 * requests the world ranking. That request is gated by enableRefresh, so only one runs until
 * Initialize or a list move re-arms it. HandleResponse fills the list. During a running ranking it
 * shows the estimated rank, the profile picture and an element-tinted frame; for a finished one it
 * shows the result label and a rank popup once per end date. OnPopped detaches handlers and clears
 * Dto, so the next show starts fresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;

public class UILeaderboardWorld : UILeaderboard
{
    public UIButton top100Btn;
    public UIButton rewardBtn;
    public UIButton friendRankingBtn;
    public UILeaderboard_Panel rankingList;
    public GameObject rankGroup;
    public UIRank rankDisplay;
    public SpriteRenderer profilePicture;
    public ex3DSprite profileFrameBorder;
    public GameObject resultLabel;
    public GameObject joinTxt;

    /// <summary>
    /// This gates ResetLeaderboard: Initialize and OnListMove set it, and each reset that goes
    /// ahead clears it.
    /// </summary>
    private bool enableRefresh;
    /// <summary>
    /// The friend panel sets this when it opens this one; it keeps the friend-ranking button
    /// visible for result responses.
    /// </summary>
    public bool ShowFriendRankButton { get; set; }

    public override void Initialize(GetLeaderboardResponseDto dto = null)
    {
        base.Initialize(dto);

        top100Btn.AddUniqueEventHandler(OnClickTop100Btn);
        friendRankingBtn.AddUniqueEventHandler(OnClickFriendRankingBtn);
        rewardBtn.AddUniqueEventHandler(OnClickRewardBtn);

        resultLabel.SetActive(false);
        top100Btn.SetActive(false);
        enableRefresh = true;
    }

    public override void OnListMove()
    {
        base.OnListMove();
        enableRefresh = true;
    }

    public override void OnShow()
    {
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();

        if (Dto != null)
            HandleResponse(Dto);
        else
            ResetLeaderboard();
    }

    public override void OnFocus()
    {
        base.OnFocus();
    }

    public override void OnPopped()
    {
        base.OnPopped();

        Friends.Clear();

        top100Btn.evClick -= OnClickTop100Btn;
        friendRankingBtn.evClick -= OnClickFriendRankingBtn;
        rewardBtn.evClick -= OnClickRewardBtn;
        rankingList.Clear();
        // Clearing Dto makes the next Refresh take the request path instead of replaying.
        Dto = null;
    }

    private void GetLeaderboard(eRankingId id)
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

        Connection.Instance.Server.GetLeaderboard(id,
        (response) =>
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

            var dto = (GetLeaderboardResponseDto)response.Object;
            HandleResponse(dto);
        },
        (error) =>
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

            return HandleError(error);
        });
    }

    private void ResetLeaderboard()
    {
        // For example, pressing top-100 twice with no list move in between makes the second press
        // return here.
        if (!enableRefresh)
            return;

        enableRefresh = false;
        // A result response already held is shown again without a new request.
        if (Dto != null && Dto.IsResult) {
            rankingList.Initialize(Dto, this);
            return;
        }

        GetLeaderboard(eRankingId.GRK_WORLD);
    }

    protected override void HandleResponse(GetLeaderboardResponseDto respDto)
    {
        base.HandleResponse(respDto);

        rankingList.Initialize(Dto, this);

        List<LeaderboardDto.Entry> entries = respDto.Leaderboard.Entries;
        // The top-100 button is shown only when the player appears in the returned entries.
        int rankIndex = entries.FindIndex(e => e.PlayerId == Player.Instance.UserState.Summary.PlayerId);

        if (rankIndex < 0)
            top100Btn.SetActive(false);
        else
            top100Btn.SetActive(true);

        // The join text is the default; a running ranking replaces it with the rank group.
        joinTxt.SetActive(true);
        rankGroup.SetActive(false);

        if (Dto != null && !Dto.IsResult)
        {
            rankGroup.SetActive(true);
            joinTxt.SetActive(false);
            rankDisplay.Initialize(Dto.EstimatedWorldRank);

            Social.LoadFacebookProfilePicture(Dto.Summary.FacebookId, profilePicture, 256, 256);
            SetProfileFrameColor(Dto.Summary.MainHero);
        }

        if (Dto != null && Dto.IsResult)
        {
            // For results, the friend-ranking button shows only when ShowFriendRankButton is set.
            friendRankingBtn.SetActive(false || ShowFriendRankButton);
            resultLabel.SetActive(true);
            TryShowRankPopup();
        }
    }

    private bool HandleError(ErrorResponse error)
    {
        return true;
    }

    private void OnClickFriendRankingBtn(UIButton src)
    {
        UILeaderboard rankingPanel = (UILeaderboard)GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_BEST_FRIEND_LEADERBOARD, eGUI_Control.GUI_PURGE_PREVIOUS);
        rankingPanel.Initialize();
    }

    private void OnClickTop100Btn(UIButton src)
    {
        ResetLeaderboard();
    }

    private void OnClickRewardBtn(UIButton src)
    {
        if (Dto == null)
            return;

        UILeaderboardRewardInfo info = (UILeaderboardRewardInfo)GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WORLD_RANKING_REWARD_INFO);
        info.Initialize(Dto.Leaderboard.RewardsTable);
    }

    private void SetProfileFrameColor(CharacterDto mainChar)
    {
        eElementTypeId mainElementTypeId = GameData.Instance.CharacterData.GetCharacterElementType(mainChar.Id);
        Color wrapperColor = ElementColor.GetWrapperColor(mainElementTypeId);

        HSLColor modifiedColor = HSLColor.FromRGBA(wrapperColor);
        // Lowering lightness by 0.145 makes the frame a darker shade of the main hero's element
        // color.
        modifiedColor.l -= 0.145f;
        profileFrameBorder.color = modifiedColor.ToRGBA();
    }

    private void TryShowRankPopup()
    {
        if (Dto == null || !Dto.IsResult || Dto.WorldRankingEndDate == null)
            return;

        // The popup shows once per ranking end date. The date is saved before the entry lookup, so
        // a player missing from the list is not retried for the same date.
        if (PlayerPreference.HasKey(PlayerPreference.ePreferences.worldResultRankPopupDate) &&
            Dto.WorldRankingEndDate.CompareTo(PlayerPreference.Get(PlayerPreference.ePreferences.worldResultRankPopupDate)) == 0)
            return;

        PlayerPreference.Set(PlayerPreference.ePreferences.worldResultRankPopupDate, Dto.WorldRankingEndDate);
       
        string playerId = Player.Instance.UserState.Summary.PlayerId;
        LeaderboardDto.Entry entry = Dto.Leaderboard.Entries.Find(e => e.PlayerId == playerId);

        if (entry == null)
            return;
        
        // This passes the entry's Rank field, not its list position.
        UIRankResultPopup.Open(entry.Rank, eRankingId.GRK_WORLD);
    }
}
