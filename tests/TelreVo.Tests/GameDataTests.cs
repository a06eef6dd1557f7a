using System;
using System.Collections.Generic;
using System.IO;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    /// <summary>
    /// The shipped data (002_TelreVo/Resources, written by tools/MakeData) through the game's own
    /// loaders: the language step, the game-data step and the client-only data.
    /// </summary>
    [Collection("Host")]
    public class GameDataTests : IDisposable
    {
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "TelreVoData" + Guid.NewGuid().ToString("N"));

        public GameDataTests()
        {
            Host.Reset();
            Directory.CreateDirectory(dataPath);
            Host.PersistentDataPath = dataPath;
        }

        public void Dispose()
        {
            Host.Reset();
            Host.ResourcesPath = null;
            Host.SystemLanguage = SystemLanguage.English;
            Directory.Delete(dataPath, true);
        }

        static GameData Load()
        {
            string root = Directory.GetCurrentDirectory();
            while (!File.Exists(Path.Combine(root, "TelreVo.sln")))
                root = Path.GetDirectoryName(root);
            Host.ResourcesPath = Path.Combine(root, "002_TelreVo", "Resources");
            GameData.CreateInstance();
            GameData.Instance.fontSizeTable = ScriptableObject.CreateInstance<FontSizeTable>();
            GameData.Instance.fontSizeTable.fontTable = new List<FontEnumMapping>();
            new GameObject("Resources").AddComponent<ResourcesManager>();
            Connection.Instance.Initialize();

            LanguageLoader language = new LanguageLoader(5f);
            language.Initialize();
            Assert.True(Host.RunUntil(() => { language.Update(); return language.Progress >= 1f; }, 600));
            Assert.False(language.HasFailed);
            LoaderState state = LoaderState.Loading;
            GameData.Instance.StartLoadFromServer(null, args => state = args.State);
            Assert.True(Host.RunUntil(() => state == LoaderState.Idle, 100));
            GameData.Instance.LoadClientOnlyData();
            return GameData.Instance;
        }

        [Fact]
        public void TheLoadersReadEveryTableTheLanguageOfTheDeviceAndTheShop()
        {
            Host.SystemLanguage = SystemLanguage.Korean;
            GameData data = Load();

            Assert.Equal(eLanguages.ko, data.currentLanguage);
            Assert.Equal("ACQUIRE_CHARACTER_BUY_HEADER", data.Localization.Get(eLocalizationId.ACQUIRE_CHARACTER_BUY_HEADER));
            Assert.Equal("LoginFailed me", data.Localization.GetWithArgs(eLocalizationId.LoginFailed, "me"));
            Assert.Equal("MSG_GEN_FB_NO_LOGIN_NO_GIFT_CLAIM_TXT", data.Localization.Get(eLocalizationId.COUNT - 1));
            Assert.Equal("UNDEF", data.Localization.Get(eLocalizationId.COUNT));

            Assert.Equal((int)eCharacterId.COUNT, data.CharacterData.properties.Length);
            Assert.Equal((int)eSkillId.COUNT, data.SkillData.Properties.Length);
            Assert.Equal((int)eRewardPackId.COUNT, data.RewardPackData.rewardPackProperties.Length);
            Assert.Equal(9, data.StageData.Stages.Count);
            Assert.Equal(13, data.StageData.JetScoreTable.Length);
            Assert.Equal(30, data.StampData.rows.Count);
            Assert.Equal(5, data.SnipeBonusData.rows.Count);
            Assert.Equal(2, GameData.LoadProtoBuf<HintData>("GameData/Hints").data.Count);

            // Area 1: each stage after the first unlocks by clearing the one before (the last, the bonus stage, by a
            // mission), and has its row.
            List<EventArea> unlocks = data.ProgressionData.areas.Find(a => a.areaId == eAreaId.ABS_AREA01_00).unlocks.FindAll(u => u.eventType == eEventAreaTypeId.EAT_STAGE);
            Assert.Equal(7, unlocks.Count);
            for (int i = 2; i < unlocks.Count - 1; i++)
                Assert.Equal(new[] { unlocks[i - 1].eventId }, unlocks[i].unlockRequirements[0].param);
            Assert.All(unlocks, u => Assert.NotNull(data.StageData.FindStage((eStageId)Enum.Parse(typeof(eStageId), u.eventId))));

            // Both gachas list all five elements.
            foreach (bool heroes in new[] { true, false })
            {
                List<eCharacterId> gacha = GachaHelper.GetGachaList(new PlayerDto(), new List<ProgressionDto>(), heroes, data.CharacterData, data.ProgressionData);
                Assert.Equal(5, new HashSet<eElementTypeId>(gacha.ConvertAll(data.CharacterData.GetCharacterElementType)).Count);
            }

            // A row for every shop tab.
            List<ShopData.ShopItem> shop = data.ShopData.data;
            Assert.Equal(15, shop.Count);
            foreach (Predicate<ShopData.ShopItem> tab in new Predicate<ShopData.ShopItem>[] {
                i => i.typeId == eItemTypeId.Coin, i => i.typeId == eItemTypeId.Diamond && i.payType == eItemTypeId.IAP,
                i => i.typeId == eItemTypeId.Elixir, i => i.availablePreStage, i => i.availableMultiplayerPreStage,
                i => i.continueStageFlag, i => i.continueMultiplayerStageFlag, i => i.availableMedalShop, i => i.availableSecretShop })
                Assert.Contains(shop, tab);
        }

        static T Template<T>(string name) where T : StageCharacter
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            T character = go.AddComponent<T>();
            character.face = new GameObject("Face").AddComponent<SpriteRenderer>();
            character.face.transform.parent = go.transform;
            return character;
        }

        [Fact]
        public void TheBootTutorialStageIsCreatedFromTheShippedData()
        {
            // The scene's part (board, pool, a hero block and the null monster skill) as bare objects.
            BoardStageTests.BuildBoard();
            GameObject poolGo = new GameObject("CharacterPool");
            poolGo.SetActive(false);
            CharacterPool pool = poolGo.AddComponent<CharacterPool>();
            pool.heroTemplatesParentTransform = new GameObject("Heroes").transform;
            pool.monsterTemplatesParentTransform = new GameObject("Monsters").transform;
            pool.baseHeroTemplate = Template<StageHero>("Hero");
            pool.baseMonsterTemplate = Template<StageMonster>("Monster");
            poolGo.SetActive(true);
            pool.Initialize();
            Host.RegisterAsset("Blocks/BTY_HERO", () =>
            {
                GameObject go = new GameObject("HeroBlock");
                go.SetActive(false);
                HeroBlock block = go.AddComponent<HeroBlock>();
                block.anchor = go.transform;
                block.sprite = go.AddComponent<SpriteRenderer>();
                return go;
            });
            Host.RegisterAsset("Skills/MonsterSkill_NULL", () => new GameObject("MonsterSkill").AddComponent<MonsterSkill_NULL>().gameObject);
            GameData data = Load();
            // The offline player as ServerPlayerStateLoader makes it.
            Player.CreateInstance();
            Player.Instance.InitializeFromServerLocal(Player.CreateLocalPlayerState());
            Player.Instance.UserState.InitializeStageLunchBox();
            Friends.InitializeDefaultFriendBlock();

            Stage stage = Stage.Create(eStageId.SBS_AREA01_TUTORIAL_STAGE01);

            // The tutorial's lunch box: a hero of each element, at level 0; the leader's skill and
            // the friend's are the classes their part ids name; the skill bar's own is the jet.
            for (BlockId block = BlockId.BBS_FIRE; block <= BlockId.BBS_LIGHT; block++)
                Assert.Equal(0, pool.GetHeroTemplate(block, CharacterRole.Main).level);
            foreach (Skill skill in new[] { stage.SkillBar.Skill, stage.FriendSkill })
            {
                StageHero owner = pool.GetHeroTemplate(skill == stage.FriendSkill ? BlockId.BBS_FRIEND : stage.MyBlockId, CharacterRole.Main);
                Assert.Same(data.SkillData.GetProperties(owner.CharProps.skillId), skill.Props);
                Assert.Equal("Skill_" + skill.Props.PartId, skill.GetType().Name);
            }
            Assert.Equal(3, Assert.Single(stage.MonsterWaves).Monsters.Count);
            Assert.IsType<Skill_SPP_JET_VERTICAL_LINE>(Skill.Create(eSkillId.TRACE_TARGET, 1, false, false));

            // The legend hero the area tutorial flies in is the sealed hero of the area 1 stamps.
            Assert.Equal(eCharacterTypeId.CTY_CHAR_SEALED_HERO, data.CharacterData.GetProperties(TutorialController.LEGEND_TRUCE_HEROID).type);
            Assert.Contains(data.StampData.rows, r => r.volume == 1 && r.rewardId == TutorialController.LEGEND_TRUCE_HEROID.ToString());
        }
    }
}
