/*
 * Leaderboard titled with the stage event ranking text, whose stop rule matches the base one: a
 * full list and a next rating below the lowest seen.
 */
using Leaderboard.Tool;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace Leaderboard.Tool
{
    public class LeaderboardWorld : Leaderboard
    {
        public LeaderboardWorld(eRankingId id, string nextResetDate, int maxEntries) :
               base(id, nextResetDate, maxEntries, eLocalizationId.StageEventRankingListText)
        {
        }

        override public bool IsDoneAdding(int nextRating)
        {
            return this.Dto.Entries.Count >= this.MaxEntries &&
                   this.LowestRating > nextRating;
        }
    }
}
