using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public static class RankingHelper
{
    /// <summary>
    /// Treats the last Weekly entry as the latest, so the list is expected in ascending date order.
    /// A null or empty list yields a fresh Stats, never null.
    /// </summary>
    public static PlayerScoreDto.Stats GetLatestWeeklyStats(PlayerScoreDto score)
    {
        if (score.Weekly == null || score.Weekly.Count == 0)
        {
            return new PlayerScoreDto.Stats();
        }

        return score.Weekly[score.Weekly.Count - 1];
    }

    public static PlayerScoreDto.Stats FindStatsByDateId(List<PlayerScoreDto.Stats> statsList, string statsDateId)
    {
        // Scans oldest first and returns the first record whose Id sorts at or after statsDateId
        // by ordinal-like string compare. ISO-8601 ids sort by date, so this finds a record for
        // that week or later. Returns null when none qualify.
        for (int i = 0; i < statsList.Count; ++i)
        {
            PlayerScoreDto.Stats newRecord = statsList[i];

            if (string.Compare(newRecord.Id, statsDateId) >= 0)
            {
                return newRecord;
            }
        }

        return null;
    }

    public static PlayerScoreDto.Stats FindWeeklyStats(PlayerScoreDto score, string statsId)
    {
        return FindStatsByDateId(score.Weekly, statsId);
    }

    public static PlayerScoreDto.Stats FindWorldStats(PlayerScoreDto score, string statsId)
    {
        return FindStatsByDateId(score.World, statsId);
    }

    public static PlayerScoreDto.Stats FindStageStats(PlayerScoreDto score, eStageId stageId)
    {
        // Null score gives null; a score with a null Stages list would throw here.
        return score != null ? score.Stages.Find((PlayerScoreDto.Stats s) => s.StageId == stageId) : null;
    }

    public static PlayerScoreDto.Stats FindCandyStats(PlayerScoreDto score, string statsId)
    {
        return FindStatsByDateId(score.Candy, statsId);
    }
}
