using System.Collections.Generic;
using Leaderboard.Tool;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using Xunit;

namespace TelreVo.Tests
{
    public class SharedDataTests
    {
        static PlayerSummaryDto Summary(string id, int cls)
        {
            return new PlayerSummaryDto { PlayerId = id, Class = cls, Language = "English" };
        }

        [Fact]
        public void LeaderboardAddKeepsFirstEntryOfARepeatedPlayerButWidensBounds()
        {
            var board = new LeaderboardWorld(eRankingId.GRK_WORLD, "2015-03-09T00:00:00.000Z", 10);

            var first = board.Add(Summary("p1", 1), 500);
            var again = board.Add(Summary("p1", 1), 900);
            board.Add(Summary("p2", 1), 100);

            Assert.Same(first, again);
            Assert.Equal(500, first.Rating);
            Assert.Equal(2, board.Dto.Entries.Count);
            Assert.Equal(100, board.LowestRating);
            Assert.Equal(900, board.HighestRating);
        }

        [Fact]
        public void LeaderboardProcessSortsTrimsAndRanksFromTheOffset()
        {
            var board = new LeaderboardWorld(eRankingId.GRK_WORLD, "2015-03-09T00:00:00.000Z", 3);
            board.Add(Summary("low", 5), 100);
            board.Add(Summary("tieLowClass", 1), 300);
            board.Add(Summary("top", 1), 700);
            board.Add(Summary("tieHighClass", 9), 300);
            board.RankOffset = 100;

            Assert.True(board.Process());

            var entries = board.Dto.Entries;
            Assert.Equal(new[] { "top", "tieHighClass", "tieLowClass" }, entries.ConvertAll(e => e.PlayerId));
            Assert.Equal(new[] { 101, 102, 103 }, entries.ConvertAll(e => e.Rank));

            // A negative offset counts as none.
            board.RankOffset = -5;
            board.OnProcess();
            Assert.Equal(1, entries[0].Rank);
        }

        [Fact]
        public void LeaderboardIsDoneAddingOnlyWhenFullAndTheNextRatingIsLower()
        {
            var world = new LeaderboardWorld(eRankingId.GRK_WORLD, "2015-03-09T00:00:00.000Z", 1);
            var friends = new LeaderboardBestFriends(eRankingId.GRK_FRIEND, "2015-03-09T00:00:00.000Z", 1);
            Assert.False(world.IsDoneAdding(0));

            world.Add(Summary("p1", 1), 400);
            friends.Add(Summary("p1", 1), 400);

            Assert.False(world.IsDoneAdding(400));
            Assert.True(world.IsDoneAdding(399));
            Assert.True(friends.IsDoneAdding(1000));
        }
    }
}
