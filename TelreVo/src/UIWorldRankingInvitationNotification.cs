/*
 * Offers the player a world ranking invitation, either to claim from the inbox or to join
 * directly. Initialize checks the player summary first: with neither an unclaimed nor a pending
 * invite it closes at once. Otherwise the unclaimed invite takes precedence, which shows the inbox
 * view with a claim button, and the join view is used only for a pending invite. Closing runs the
 * caller's cancel callback. Joining asks the server, stores the returned ranking dates on the
 * summary, and opens either the info panel, when the league starts later, or the world
 * leaderboard.
 */
using System;
using UnityEngine;

using TelreVo;
using TelreVo.Extensions;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;
using TelreVo.Game.Shared;
using Object = UnityEngine.Object;

public class UIWorldRankingInvitationNotification : UIPanel
{
    public UITextMeshShadow period;
    public UITextMeshShadow detailedPeriod;
    public Transform detailedPeriodAnchor;
    public ex3DSprite infoIcon;
    public GameObject inboxNotification;
    public GameObject joinNotification;
    public UIButton joinBtn;
    public UIButton claimBtn;
    public UIButton closeBtn;
    public SpriteRenderer bannerCharacter;
    /// <summary>
    /// Set by Initialize and invoked only from the close button.
    /// </summary>
    private Action cancelCallback;

    public static void OpenNormal( DateTime startDate, DateTime endDate, Action cancelCallback )
    {
        var panel = ( UIWorldRankingInvitationNotification )GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_WORLD_RANKING_INVITATION_NOTIFICATION, eGUI_Control.GUI_NORMAL );
        panel.Initialize( startDate, endDate, cancelCallback );

        AudioUtils.FireCustomEvent( "StarterHeroSelect" );
    }

    public void Initialize( DateTime startDate, DateTime endDate, Action cancelCallback )
    {
        this.cancelCallback = cancelCallback;

        var player = Player.Instance.UserState.Summary;
        bool unclaimedRankingInvitation = LeaderboardHelper.HasUnclaimedWorldRankingInvite( player );
        bool pendingRankingInvitation = LeaderboardHelper.HasPendingWorldRankingInvite( player );
        // Neither invite exists, so the panel closes before any button handler is attached.
        if( !unclaimedRankingInvitation && !pendingRankingInvitation )
        {
            GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true );
            return;
        }

        closeBtn.AddUniqueEventHandler( OnClickCloseBtn );
        if( unclaimedRankingInvitation )
        {
            inboxNotification.SetActive( true );
            joinNotification.SetActive( false );
            claimBtn.AddUniqueEventHandler( OnClickClaimBtn );
        }
        else
        {
            inboxNotification.SetActive( false );
            joinNotification.SetActive( true );
            joinBtn.AddUniqueEventHandler( OnClickJoinBtn );
        }

        var localization = GameData.Instance.Localization;
        var localStartDate = startDate.ToLocalTime();
        var localEndDate = endDate.ToLocalTime();
        if( detailedPeriod != null )
        {
            var startLocDate = localization.GetDay( localStartDate );
            var endLocDate = localization.GetDay( localEndDate );
            string str = localization.GetWithArgs( eLocalizationId.STR_WR_START_END_MSG, startLocDate, endLocDate, localEndDate.ToString( "HH:mm" ) );
            detailedPeriod.SetText( str );
        }
        if( period != null )
        {
            string str = string.Format( "{0} {1} - {2}", localization.Get( eLocalizationId.STR_WR_CURRENT_LEAGUE ), localStartDate.ToString( "MM/dd" ), localEndDate.ToString( "MM/dd" ) );
            period.SetText( str );
        }
        if( bannerCharacter != null )
        {
            bannerCharacter.sprite = ResourcesManager.Load<Sprite>( "Characters/CBS_CHAR_FOOD_HERO_022/Images/Face_1.png" );
        }
    }

    public override void OnPushed()
    {
        base.OnPushed();
    }

    /// <summary>
    /// Removes all three handlers, since either the claim or the join handler may have been
    /// attached. Also releases the banner sprite.
    /// </summary>
    public override void OnPopped()
    {
        base.OnPopped();

        closeBtn.evClick -= OnClickCloseBtn;
        claimBtn.evClick -= OnClickClaimBtn;
        joinBtn.evClick -= OnClickJoinBtn;
        if(bannerCharacter != null)
        {
            ResourcesManager.Unload(bannerCharacter.sprite);
        }
    }

    private void OnClickCloseBtn(UIButton src)
    {
        GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true );
        if( cancelCallback != null )
            cancelCallback();
    }

    /// <summary>
    /// Closes this panel and opens the inbox with GUI_PURGE_ALL so that the invite can be claimed
    /// there.
    /// </summary>
    private void OnClickClaimBtn(UIButton src)
    {
        GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true );
        GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_INBOX, eGUI_Control.GUI_PURGE_ALL );
    }

    private void OnClickJoinBtn(UIButton src)
    {
        GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true );
        JoinWorldRanking();
    }

    #region Handle Server Response
    /// <summary>
    /// The wait panel stays open until the server replies. Any reply, success or failure, closes
    /// it.
    /// </summary>
    private static void JoinWorldRanking()
    {
        GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE );
        Connection.Instance.Server.JoinWorldRanking(
            response =>
            {
                GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
                var rsp = ( JoinWorldRankingResponseDto )response.Object;
                if( rsp == null || rsp.Status != OperationStatus.Success )
                {
                    return;
                }

                // The summary takes all four date strings from the reply, including the pending
                // league dates.
                var summary = Player.Instance.UserState.Summary;
                summary.WorldRankingStartDate = rsp.WorldRankingStartDate;
                summary.WorldRankingEndDate = rsp.WorldRankingEndDate;
                summary.PendingWorldRankingStartDate = rsp.PendingWorldRankingStartDate;
                summary.PendingWorldRankingEndDate = rsp.PendingWorldRankingEndDate;

                // Without a start date there is no league to show, so nothing more opens.
                if( string.IsNullOrEmpty( summary.WorldRankingStartDate ) )
                {
                    return;
                }

                var start = summary.WorldRankingStartDate.FromIso8601String();
                // Compares the ISO 8601 start with WorldClock. A league that has not begun shows
                // its period, and one that has already begun opens the leaderboard.
                if( WorldClock.Instance.Now < start )
                {
                    UIWorldRankingInfo.OpenNormal( start, summary.WorldRankingEndDate.FromIso8601String() );
                }
                else
                {
                    GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_WORLD_LEADERBOARD, eGUI_Control.GUI_NORMAL, panel =>
                        {
                            ((UILeaderboardWorld)panel).Initialize( null );
                        }
                    );
                }
            },
            error =>
            {
                GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
                return true;
            }
            );
    }
    #endregion
}
