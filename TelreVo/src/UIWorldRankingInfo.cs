/*
 * Opens the world ranking info panel and fills its league period from UTC start and end dates
 * converted to local time. The detailed line uses localized day names and the end time as HH:mm.
 * The short line reads "label MM/dd - MM/dd". A banner sprite is loaded when shown and unloaded in
 * OnPopped.
 */
using System;
using UnityEngine;

public class UIWorldRankingInfo : UIPanel
{
    public UITextMeshShadow period;
    public UITextMeshShadow detailedPeriod;
    public SpriteRenderer bannerCharacter;

    public static void OpenNormal(DateTime startDate, DateTime endDate)
    {
        var player = Player.Instance.UserState.Summary;
        // The variant with the timestamp notification opens when the player has an active ranking,
        // an unclaimed invite or a pending invite.
        bool addTimestampNoti = LeaderboardHelper.HasActiveWorldRanking(player) || LeaderboardHelper.HasUnclaimedWorldRankingInvite(player) || LeaderboardHelper.HasPendingWorldRankingInvite(player);
        var worldRowPanel = (UIWorldRankingInfo) GuiManager.Instance.OpenUIPanel(addTimestampNoti ? eGUI_Id.GUI_WORLD_RANKING_INFO_WITH_TIMESTAMP_NOTI : eGUI_Id.GUI_WORLD_RANKING_INFO, eGUI_Control.GUI_NORMAL);

        var localization = GameData.Instance.Localization;
        var localStartDate = startDate.ToLocalTime();
        var localEndDate = endDate.ToLocalTime();
        if( worldRowPanel.detailedPeriod != null )
        {
            var startLocDate = localization.GetDay( localStartDate );
            var endLocDate = localization.GetDay( localEndDate );
            string str = localization.GetWithArgs( TelreVo.Game.Shared.eLocalizationId.STR_WR_START_END_MSG, startLocDate, endLocDate, localEndDate.ToString( "HH:mm" ) );
            worldRowPanel.detailedPeriod.SetText( str );
        }
        if( worldRowPanel.period != null )
        {
            string str = string.Format( "{0} {1} - {2}", localization.Get( TelreVo.Game.Shared.eLocalizationId.STR_WR_CURRENT_LEAGUE ), localStartDate.ToString( "MM/dd" ), localEndDate.ToString( "MM/dd" ) );
            worldRowPanel.period.SetText( str );
        }
        // Each text and the banner are optional in the prefab, so they are filled only where
        // present.
        if(worldRowPanel.bannerCharacter != null)
        {
            worldRowPanel.bannerCharacter.sprite = ResourcesManager.Load<Sprite>("Characters/CBS_CHAR_FOOD_HERO_022/Images/Face_1.png");
        }
    }

    public override void OnPreShow()
    {
        base.OnPreShow();
    }

    public override void OnShow()
    {
    }

    /// <summary>
    /// Releases the sprite that OpenNormal loaded for the banner.
    /// </summary>
    public override void OnPopped()
    {
        base.OnPopped();

        if(bannerCharacter != null)
        {
            ResourcesManager.Unload(bannerCharacter.sprite);
        }
    }
}
