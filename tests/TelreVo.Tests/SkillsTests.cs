/*
 * Checks three factories that build game objects from ids and data: gimmick props picked by
 * gimmick id and optionally filled from json, skills built from the part id of their
 * SkillProperties entry with a fallback class, and unlock conditions driven by real board ticks.
 * The board comes from BoardStageTests.BuildBoard. The skill test also needs a character pool and
 * a GameData instance before it installs its own SkillData table. The Host collection keeps xUnit
 * from running these tests in parallel with the other tests that share the host's global objects.
 */
using System.Collections.Generic;
using System.IO;
using TelreVo.Game.Shared;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    [Collection("Host")]
    public class SkillsTests
    {
        /// <summary>
        /// Builds the smallest SkillProperties that Skill.Create is fed here: index 0 of LevelProps
        /// is left null and the one rank-1 level sits at index 1, the level every Create call below
        /// passes.
        /// </summary>
        static SkillProperties Props(eSkillId id, eSkillPartId partId)
        {
            var level = new SkillLevelProperties { Rank = 1, ReqRankGaugeValue = 100f, Params = new List<SkillParam> { new SkillParam { Value = "1" } } };
            return new SkillProperties { Id = id, PartId = partId, LevelProps = new List<SkillLevelProperties> { null, level } };
        }

        [Fact]
        public void GimmickPropsAreTheClassNamedAfterTheGimmickIdOrTheNullProps()
        {
            // Without json the props class is made by name in Assembly-CSharp; with json it is read
            // into that class.
            Assert.IsType<GimmickProps_GBS_SWITCH_FLOOR_00>(GimmickProperties.Create(eGimmickId.GBS_SWITCH_FLOOR_00));
            // The json sets the trigger type, a trigger value and one flight entry. The asserts
            // read each back from the typed props.
            var ufo = Assert.IsType<GimmickProps_GBS_UFO_FLYER_00>(GimmickProperties.Create(eGimmickId.GBS_UFO_FLYER_00,
                "{\"TriggerType\":\"TRIGGER_JET_COUNT\",\"TriggerValue\":12,\"FlightProps\":[{\"FlySpeed\":3.5,\"IdleDuration\":1}]}"));
            Assert.Equal(eUFOTriggerTypeId.TRIGGER_JET_COUNT, ufo.TriggerType);
            // The json integer 12 comes back as the float 12f.
            Assert.Equal(12f, ufo.TriggerValue);
            Assert.Equal(3.5f, Assert.Single(ufo.FlightProps).FlySpeed);

            // A block gimmick has no props class: it gets the NULL props.
            Assert.IsType<GimmickProps_NULL>(GimmickProperties.Create(eGimmickId.BTY_GMK_LOCK));
        }

        [Fact]
        public void ASkillIsTheClassOfItsPartIdAndAPartWithoutOneFallsBackToTheVerticalLine()
        {
            // Only its setup is needed here; the returned board is ignored.
            BoardStageTests.BuildBoard();
            GameObject poolGo = new GameObject("CharacterPool");
            // The pool's object is inactive while the component is added, so Unity defers the
            // component's Awake until SetActive(true). By then both template parents are set.
            poolGo.SetActive(false);
            CharacterPool pool = poolGo.AddComponent<CharacterPool>();
            pool.heroTemplatesParentTransform = new GameObject("Heroes").transform;
            pool.monsterTemplatesParentTransform = new GameObject("Monsters").transform;
            poolGo.SetActive(true);
            pool.Initialize();
            // GameData starts from the bundled game data file that the resources hold.
            string dir = Path.Combine(Path.GetTempPath(), "SkillsTests");
            Directory.CreateDirectory(Path.Combine(dir, "GameData"));
            File.WriteAllText(Path.Combine(dir, "GameData", "GameData.txt"), "");
            string persistent = Host.PersistentDataPath;
            Host.ResourcesPath = dir;
            Host.PersistentDataPath = dir;
            GameData.CreateInstance();
            // The host paths are restored straight after, so later tests in the collection see
            // their previous values.
            Host.ResourcesPath = null;
            Host.PersistentDataPath = persistent;
            // The table is indexed by skill id and sized to COUNT. Ids left unset stay null.
            var all = new SkillProperties[(int)eSkillId.COUNT];
            all[(int)eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_010] = Props(eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_010, eSkillPartId.SPP_JET_CROSS_DIAGONAL_LINE);
            // This entry's part id has no Skill class of its own, so Create falls back to the
            // vertical-line skill.
            all[(int)eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_011] = Props(eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_011, eSkillPartId.ATTR_REFIELD_AT_MY_BLOCK_SKILL_INFO);
            all[(int)eSkillId.SPP_JET_VERTICAL_LINE] = Props(eSkillId.SPP_JET_VERTICAL_LINE, eSkillPartId.SPP_JET_VERTICAL_LINE);
            GameData.Instance.SkillData = new SkillData { Properties = all };

            Assert.IsType<Skill_SPP_JET_CROSS_DIAGONAL_LINE>(Skill.Create(eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_010, 1, false, false));
            Skill fallback = Skill.Create(eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_011, 1, false, false);
            Assert.IsType<Skill_SPP_JET_VERTICAL_LINE>(fallback);
            // The fallback takes the props of the SPP_JET_VERTICAL_LINE entry, not those of the
            // skill that was asked for.
            Assert.Same(all[(int)eSkillId.SPP_JET_VERTICAL_LINE], fallback.Props);
            // HERO_012 has no entry in the table, so Create returns null.
            Assert.Null(Skill.Create(eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_012, 1, false, false));
        }

        [Fact]
        public void MulticolorJetConditionCountsTheBoardsJetsAndUnlocksAtTheRequiredCount()
        {
            Board board = BoardStageTests.BuildBoard();
            var manager = new UnlockManager();
            // The condition needs two jets. The json sets ElementCount to 0.
            UnlockCondition condition = manager.AddConditionWithProps(eUnlockRequireType.URT_MULTICOLOR_JET_COUNT, "{\"ReqJetCount\":2,\"ElementCount\":0}");
            Assert.IsType<UnlockCondition_URT_MULTICOLOR_JET_COUNT>(condition);
            int partial = 0, unlocked = 0;
            condition.PartialConditionMetEvent += () => partial++;
            condition.UnlockEvent += () => unlocked++;

            // Each round makes one jet from four blocks of a single colour: fire in the first
            // round, water in the second.
            BlockId[] ids = { BlockId.BBS_FIRE, BlockId.BBS_WATER };
            for (int jet = 0; jet < ids.Length; ++jet)
            {
                Assert.False(manager.AllUnlocked());
                BoardStageTests.Place(board, 2, 2, ids[jet]);
                BoardStageTests.Place(board, 2, 3, ids[jet]);
                BoardStageTests.Place(board, 3, 3, ids[jet]);
                BoardStageTests.Place(board, 3, 4, ids[jet]);
                // 240 ticks of 1/60 s give each round four seconds of board time, with one host
                // frame per tick.
                for (int i = 0; i < 240; ++i)
                {
                    board.Tick(1f / 60f);
                    Host.Frame();
                }
                // The first placed cell is empty again, so the round's blocks were cleared before
                // the next round reuses the same cells.
                Assert.Null(board.GetSlot(2, 2).block);
            }

            Assert.True(condition.IsUnlocked);
            Assert.True(manager.AllUnlocked());
            // Two jets against a requirement of 2 give one partial event per jet and a single
            // unlock.
            Assert.Equal(1, unlocked);
            Assert.Equal(2, partial);
        }

        [Fact]
        public void CharMoveBottomConditionAddsUpArrivalsOnTheBottomRowAcrossTicks()
        {
            Board board = BoardStageTests.BuildBoard();
            var manager = new UnlockManager();
            // The json asks for two bottom-row arrivals by the candy monster that is placed on the
            // stage below.
            UnlockCondition condition = manager.AddConditionWithProps(eUnlockRequireType.URT_CHAR_MOVE_BOTTOM_COUNT, "{\"charId\":\"CBS_CHAR_CANDY_MONSTER_001\",\"count\":2}");
            Assert.IsType<UnlockCondition_URT_CHAR_MOVE_BOTTOM_COUNT>(condition);
            StageMonster monster = new GameObject("Monster").AddComponent<StageMonster>();
            monster.characterId = eCharacterId.CBS_CHAR_CANDY_MONSTER_001;
            Stage.Current.Monsters.Add(monster);
            BoardVfx.Instance.cameraShake = new GameObject("CameraShake").AddComponent<CameraShake>();
            BoardVfx.Instance.midCenterAnchor = new GameObject("MidCenterAnchor").AddComponent<exScreenPosition>();

            // The monster reaches the bottom row, climbs off it, and reaches it again a few ticks later.
            int[] rows = { 0, 0, 3, 3, 0 };
            for (int i = 0; i < rows.Length; ++i)
            {
                // Rows 0, 0, 3, 3, 0 give two arrivals, at steps 0 and 4. Step 1 stays on row 0
                // and is not counted again, so progress ends at 2 even though the monster is on
                // row 0 three times.
                monster.Position = board.GetSlot(2, rows[i]).Position;
                // Each step runs the stage logic once with zero elapsed time.
                Stage.Current.Logic.AddTime(0f);
            }

            Assert.Equal(2f, condition.GetCurrentProgress());
            Assert.True(condition.IsUnlocked);
        }
    }
}
