/*
 * Checks how leaderboards fill, sort and rank, and how the inventory helpers pick characters and
 * share out experience, all on data built in memory. Characters builds a CharacterData whose
 * levelProps are indexed by level. Owning turns id and level pairs into an InventoryDto, so the
 * inventory tests take their numbers straight from these two helpers.
 */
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
            // Only id, class and language are set. Class breaks rating ties when the board is
            // processed.
            return new PlayerSummaryDto { PlayerId = id, Class = cls, Language = "English" };
        }

        [Fact]
        public void LeaderboardAddKeepsFirstEntryOfARepeatedPlayerButWidensBounds()
        {
            var board = new LeaderboardWorld(eRankingId.GRK_WORLD, "2015-03-09T00:00:00.000Z", 10);

            // A second Add for p1 returns the first entry, still at 500, and adds no row. Its 900
            // still raises HighestRating.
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
            // Process keeps the top three by rating and puts the higher class first on a tie (9
            // before 1), so low is dropped. Ranks count up from RankOffset plus one, giving 101,
            // 102 and 103.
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
            // Both boards hold one entry. An empty world board is never done. Once full, it is
            // done only for a rating below its lowest (399, not 400), while the full friends board
            // reports done for any rating.
            var world = new LeaderboardWorld(eRankingId.GRK_WORLD, "2015-03-09T00:00:00.000Z", 1);
            var friends = new LeaderboardBestFriends(eRankingId.GRK_FRIEND, "2015-03-09T00:00:00.000Z", 1);
            Assert.False(world.IsDoneAdding(0));

            world.Add(Summary("p1", 1), 400);
            friends.Add(Summary("p1", 1), 400);

            Assert.False(world.IsDoneAdding(400));
            Assert.True(world.IsDoneAdding(399));
            Assert.True(friends.IsDoneAdding(1000));
        }
        // Ids 1 and 2 are fire heroes, 3 a water hero, 65 a fire monster; levelProps[0] is unused.
        static CharacterData Characters()
        {
            // The array spans every character id, and ids that are not set stay null.
            var props = new CharacterProperties[(int)eCharacterId.COUNT];
            props[1] = Character(eCharacterTypeId.CTY_CHAR_FOOD_HERO, eElementTypeId.ETY_FIRE, 10f, 20f, 30f);
            props[2] = Character(eCharacterTypeId.CTY_CHAR_SEALED_HERO, eElementTypeId.ETY_FIRE, 5f, 15f, 25f);
            props[3] = Character(eCharacterTypeId.CTY_CHAR_FOOD_HERO, eElementTypeId.ETY_WATER, 100f, 100f, 100f);
            props[65] = Character(eCharacterTypeId.CTY_CHAR_CANDY_MONSTER, eElementTypeId.ETY_FIRE, 200f, 200f, 200f);
            return new CharacterData { properties = props };
        }

        static CharacterProperties Character(eCharacterTypeId type, eElementTypeId element, params float[] attackByLevel)
        {
            // The empty first entry takes index 0, so the attack values land at levels 1, 2 and 3,
            // each with an enemy score of 10.
            var levels = new List<CharacterLevelProperties> { new CharacterLevelProperties() };
            foreach (float attack in attackByLevel)
            {
                levels.Add(new CharacterLevelProperties { attackPower = attack, enemyScore = 10f });
            }
            return new CharacterProperties { type = type, elementType = element, levelProps = levels };
        }

        static InventoryDto Owning(params int[] idAndLevel)
        {
            var inventory = new InventoryDto();
            // Arguments are read two at a time as id, then level. For example, Owning(1, 1, 2, 3)
            // gives id 1 at level 1 and id 2 at level 3.
            for (int i = 0; i < idAndLevel.Length; i += 2)
            {
                inventory.Characters.Add(new CharacterDto { Id = (eCharacterId)idAndLevel[i], Level = idAndLevel[i + 1], SkillLevel = 1 });
            }
            return inventory;
        }

        [Fact]
        public void InventoryBestCharacterIsTheStrongestOfTheElementAndKindAtItsOwnLevel()
        {
            var data = Characters();
            // Fire heroes 1 (level 1, attack 10) and 2 (level 3, attack 25) compete, and 2 wins
            // with the attack of its own level, 25. With heroes excluded, fire monster 65 wins.
            // With no dark character, the result is NULL with power -1.
            var inventory = Owning(1, 1, 2, 3, 3, 3, 65, 3);
            float power;

            Assert.Equal((eCharacterId)2, InventoryHelper.GetBestCharacter(inventory, eElementTypeId.ETY_FIRE, true, data, out power));
            Assert.Equal(25f, power);
            Assert.Equal((eCharacterId)65, InventoryHelper.GetBestCharacter(inventory, eElementTypeId.ETY_FIRE, false, data, out power));

            Assert.Equal(eCharacterId.NULL, InventoryHelper.GetBestCharacter(inventory, eElementTypeId.ETY_DARK, true, data, out power));
            Assert.Equal(-1f, power);

            // Ids 1, 2 and 3 count as heroes and 65 as the only monster.
            Assert.Equal(3, InventoryHelper.GetHeroCount(inventory, data));
            Assert.Equal(1, InventoryHelper.GetMonsterCount(inventory, data));
        }

        [Fact]
        public void InventoryExpRewardNeverHandsOutMoreThanTheEnemyScore()
        {
            // One fire attack by the main and two water attacks by the sub make three in all,
            // against character 1's enemy score of 10.
            var record = new AttackerRecordDto { CharId = (eCharacterId)1, SkillLevel = 1 };
            record.AttackersMain[(int)eElementTypeId.ETY_FIRE] = 1;
            record.AttackersSub[(int)eElementTypeId.ETY_WATER] = 2;
            Dictionary<eElementTypeId, int[]> result;

            InventoryHelper.CalculateEXPReward(new Dictionary<int, AttackerRecordDto> { { 0, record } }, out result, Characters());

            // 1 of 3 attacks rounds up to 4 of the 10 points; the sub share, 7, is cut to the 6 left.
            Assert.Equal(4, result[eElementTypeId.ETY_FIRE][0]);
            Assert.Equal(6, result[eElementTypeId.ETY_WATER][1]);
            // An element with no attacks still gets an entry, and it is 0.
            Assert.Equal(0, result[eElementTypeId.ETY_DARK][0]);
        }
    }
}
