/*
 * Builds a capped, ranked leaderboard inside a LeaderboardDto. Callers Add player summaries with a
 * rating and may ask IsDoneAdding whether more candidates can still matter. They then call
 * Process, which sorts once, trims the list to MaxEntries and stamps ranks. Subclasses change when
 * adding stops, or what happens on process and reset, through the virtual members;
 * LeaderboardBestFriends stops as soon as the list is full. Every instance shares the single
 * UpdateDate stamp taken when the class is first initialized.
 */
using System.Collections.Generic;
using System.Linq;
using TelreVo.Extensions;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace Leaderboard.Tool
{
    public abstract class Leaderboard
    {
        /// <summary>
        /// Static, so it is evaluated once at type initialization, and every leaderboard built
        /// afterwards reports that same time rather than its own creation time.
        /// </summary>
        public static string UpdateDate = System.DateTime.UtcNow.ToIso8601String();

        public Leaderboard(eRankingId type, string nextResetDate, int maxEntries, eLocalizationId title)
        {
            this.MaxEntries = maxEntries;

            // Starting at the opposite extremes lets the first Add set both bounds to its rating.
            this.LowestRating = int.MaxValue;
            this.HighestRating = int.MinValue;
            this.IsSorted = false;

            // Default order puts the highest rating first and breaks ties by the higher Class.
            this.Sorter = new SortDefaultDescending();

            this.Dto = new LeaderboardDto();
            this.Dto.Type = type;
            this.Dto.Title = title;
            this.Dto.Entries = new List<LeaderboardDto.Entry>();
            this.Dto.NextResetDate = nextResetDate;
            this.Dto.UpdateDate = UpdateDate;
        }

        public LeaderboardDto Dto { get; set; }

        public int MaxEntries { get; set; }
        public int LowestRating { get; set; }
        public int HighestRating { get; set; }

        public bool IsSorted { get; set; }
        /// <summary>
        /// Added to each 1-based rank in OnProcess; a negative value is treated as zero.
        /// </summary>
        public int RankOffset { get; set; }

        public IComparer<LeaderboardDto.Entry> Sorter { get; set; }

        public virtual void Clear()
        {
            Dto.Entries.Clear();
            this.LowestRating = int.MaxValue;
            this.HighestRating = int.MinValue;
        }

        public virtual LeaderboardDto.Entry Add(PlayerSummaryDto summary, int rating)
        {
            // The bounds are widened before the duplicate check, so a repeated player still moves
            // LowestRating and HighestRating even though its entry is not changed.
            if (rating < LowestRating) { LowestRating = rating; }
            if (rating > HighestRating) { HighestRating = rating; }

            var summaryPlayerId = summary.PlayerId;
            // Linear search by PlayerId; an existing entry is returned as is and keeps the rating
            // it was first added with.
            var entry = Dto.Entries.Find(e => e.PlayerId == summaryPlayerId);
            if (entry != null)
            {
                return entry;
            }

            entry = CreateEntry(summary, rating);

            this.Dto.Entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// True once the list is full and the next rating is below every rating seen so far.
        /// Example: MaxEntries 100, 100 entries, lowest 250: a next rating of 240 gives true, 250
        /// gives false.
        /// </summary>
        public virtual bool IsDoneAdding(int nextRating)
        {
            return this.Dto.Entries.Count >= this.MaxEntries &&
                   this.LowestRating > nextRating;
        }

        public bool Process()
        {
            var doNotify = OnProcess();
            return doNotify;
        }

        public bool Reset()
        {
            var needNotify = OnReset();
            return needNotify;
        }

        public void Sort()
        {
            // Sorting happens at most once until a caller sets IsSorted back to false.
            if (this.IsSorted)
            {
                return;
            }

            Dto.Entries.Sort(Sorter);
            this.IsSorted = true;
        }

        public virtual bool OnProcess()
        {
            this.Sort();

            var entries = Dto.Entries;

            // Entries beyond MaxEntries are dropped after sorting, so the ones ordered last are
            // removed.
            if (this.MaxEntries < entries.Count)
            {
                entries.RemoveRange(this.MaxEntries,
                    entries.Count - this.MaxEntries);
            }

            // Example: RankOffset 10 gives the first entry rank 11 and the second rank 12.
            int offset = System.Math.Max(this.RankOffset, 0);
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                entry.Rank = i + offset + 1;
            }

            return true;
        }

        public virtual bool OnReset()
        {
            return true;
        }

        public virtual void OnBeginProcess() { }
        public virtual void OnEndProcess() { }

        public LeaderboardDto.Entry CreateEntry(PlayerSummaryDto summary, int rating)
        {
            var entry = new LeaderboardDto.Entry();
            UpdateEntry(entry, summary, rating);
            return entry;
        }

        /// <summary>
        /// Copies identity, rating, language and hero fields from the summary; CreateEntry relies
        /// on this to fill a new entry.
        /// </summary>
        public virtual void UpdateEntry(LeaderboardDto.Entry e, PlayerSummaryDto summary, int rating)
        {
            e.PlayerId = summary.PlayerId;
            e.Class = summary.Class;
            e.Rating = rating;
            e.Language = summary.Language;

            e.MainCharacter = summary.MainHero;
            e.SubCharacter = summary.SubHero;
        }

        //  Removes players who are not in the list of active player summaries
        public static void RemoveDeletedUsers(
            LeaderboardDto lb,
            List<PlayerSummaryDto> activePlayerSummaries)
        {
            // Walks backward so RemoveAt never shifts an index not yet visited. Each entry does a
            // linear search of the active list.
            var entries = lb.Entries;
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                var entryPlayerId = entries[i].PlayerId;
                var activeEntry = activePlayerSummaries.Find(s => s.PlayerId == entryPlayerId);
                if (activeEntry == null) // player summary was deleted
                {
                    entries.RemoveAt(i);
                }
            }
        }

        public class SortDefaultDescending : IComparer<LeaderboardDto.Entry>
        {
            public int Compare(LeaderboardDto.Entry a, LeaderboardDto.Entry b)
            {
                // Descending by Rating, then by Class. Example: a rated 500 and b rated 300 give
                // -200, so a sorts first.
                int result = b.Rating - a.Rating;
                if (result != 0)
                {
                    return result;
                }

                return b.Class - a.Class;
            }
        }

        public class SortDefaultAscending : IComparer<LeaderboardDto.Entry>
        {
            public int Compare(LeaderboardDto.Entry a, LeaderboardDto.Entry b)
            {
                // Mirror of the descending comparer: lower rating first, then lower Class.
                int result = a.Rating - b.Rating;
                if (result != 0)
                {
                    return result;
                }

                return a.Class - b.Class;
            }
        }
    }

    public class LeaderboardBestFriends : Leaderboard
    {
        public LeaderboardBestFriends(eRankingId id, string nextResetDate, int maxEntries) :
               base(id, nextResetDate, maxEntries, eLocalizationId.BestFriendRankingListText)
        {
        }

        /// <summary>
        /// Ignores ratings: adding stops as soon as the list holds MaxEntries entries.
        /// </summary>
        override public bool IsDoneAdding(int nextRating)
        {
            return this.Dto.Entries.Count >= this.MaxEntries;
        }
    }
}
