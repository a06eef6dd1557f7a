/*
 * Static date and capacity helpers for weekly friend rankings and world rankings. Times come from
 * WorldClock ticks read as UTC, dates travel as ISO-8601 strings, and every offset and span is
 * read from the shared Config, which starts as a default RankingConfigDto.
 */
using Leaderboard.Tool;
using TelreVo.Extensions;
using TelreVo.Game.ServiceModel.Dtos;

public static class LeaderboardHelper
{
    public static int MaxWorldEntries = 100;
    public static int MaxWeeklyEntries = (int)TelreVo.Game.Shared.GameDefinitions.DEF_FRIEND_MAX_COUNT + 1;
    public static RankingConfigDto Config = new RankingConfigDto();

    public static int FakePlayerCount = 3;

    public static System.DateTime GetUtcNow()
    {
        return new System.DateTime(WorldClock.Instance.Ticks, System.DateTimeKind.Utc);
    }

    public static string GetStartOfWeek(System.DateTime date)
    {
        // Monday of the week containing the date, shifted by Config.WeekStartOffset, returned as
        // an ISO-8601 string.
        return date.StartOfWeek(System.DayOfWeek.Monday).Add(Config.WeekStartOffset).ToIso8601String();
    }

    public static string GetStartOfWeekStatsId()
    {
        return GetStartOfWeek(GetUtcNow());
    }

    public static bool IsBestFriendRankingEndOfWeek(PlayerSummaryDto summary)
    {
        // False for a null summary; otherwise true once now is past the stored best-friend end
        // date.
        return summary != null && GetUtcNow() > summary.BestFriendRankingEndDate.FromIso8601String();
    }

    public static void GetWorldDates(
            string friendRankingResetDate,
            out System.DateTime worldStartDate,
            out System.DateTime worldResetDate)
    {
        // The world start is the friend reset plus WorldStartOffset; the world reset follows one
        // WorldTimeSpan later.
        worldStartDate = friendRankingResetDate.FromIso8601String().Add(Config.WorldStartOffset);
        worldResetDate = worldStartDate.Add(Config.WorldTimeSpan);
    }

    public static System.DateTime GetResetDate(System.DateTime endDate)
    {
        return endDate.Add(Config.ResetDelayTimeSpan);
    }

    public static System.DateTime GetResetDate(string endDate)
    {
        return GetResetDate(endDate.FromIso8601String());
    }

    public static string AdvanceWeeklyEndDate(string currentEndDate)
    {
        var today = GetUtcNow().ToIso8601String();

        var newEnd = currentEndDate;
        // Steps forward one WeekTimeSpan at least once, then repeats while the result still sorts
        // before now. Example: end on day 1, a 7-day span, now on day 16: day 8, then day 15, then
        // day 22, which is returned. The string compare assumes both sides use the same ISO-8601
        // format.
        do
        {
            var newEndDateTime = newEnd.FromIso8601String();
            newEnd = newEndDateTime.Add(Config.WeekTimeSpan).ToIso8601String();
        }
        while (newEnd.CompareTo(today) < 0);

        return newEnd;
    }

    public static string GetWeeklyStartDate(string currentEndDate)
    {
        var endDateTime = currentEndDate.FromIso8601String();
        return endDateTime.Add(-Config.WeekTimeSpan).ToIso8601String();
    }

    public static bool HasActiveWorldRanking(PlayerSummaryDto summary)
    {
        if (string.IsNullOrEmpty(summary.WorldRankingStartDate) || string.IsNullOrEmpty(summary.WorldRankingEndDate))
        {
            return false;
        }
        // The current week runs from one WeekTimeSpan before BestFriendRankingEndDate up to that
        // date. The world ranking must start strictly after the week's start and end no later than
        // its end.
        var minStartDate = GetWeeklyStartDate(summary.BestFriendRankingEndDate);
        return summary.WorldRankingStartDate.CompareTo(minStartDate) > 0 &&
            summary.WorldRankingEndDate.CompareTo(summary.BestFriendRankingEndDate) <= 0;
    }

    public static bool HasUnclaimedWorldRankingInvite(PlayerSummaryDto summary)
    {
        if (string.IsNullOrEmpty(summary.UnclaimedWorldRankingInviteEndDate))
        {
            return false;
        }
        var expiredDate = summary.UnclaimedWorldRankingInviteEndDate.FromIso8601String();
        // An invite counts only while now is strictly before its end date.
        return GetUtcNow() < expiredDate;
    }

    public static bool HasPendingWorldRankingInvite(PlayerSummaryDto summary)
    {
        if (string.IsNullOrEmpty(summary.PendingWorldRankingStartDate) || string.IsNullOrEmpty(summary.PendingWorldRankingEndDate))
        {
            return false;
        }
        var pendingEndDate = summary.PendingWorldRankingEndDate.FromIso8601String();
        return GetUtcNow() < pendingEndDate;
    }
}
