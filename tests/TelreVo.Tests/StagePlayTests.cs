using System;
using System.Reflection;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Server;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The world map, a stage's start, play and result, run from the game's start against the server stand-in: the
	/// player is one the server keeps with its first character and the area tutorial behind it, and each test taps
	/// as a finger does.
	/// </summary>
	[Collection("Host")]
	public class StagePlayTests : IDisposable
	{
		internal readonly GameServer server;
		internal readonly Account account;

		public StagePlayTests()
		{
			GameStart.NewDataDir("StagePlayTests");
			server = GameStart.Server();
			account = GameStart.Player(server, null, "ABS_AREA01_00", "GUI_START_STAGE");
			GameStart.RegisterScenes("MicroBootstrap", "Boot", "SplashLoader", "Loader", "Main", "NormalStage");
		}

		public void Dispose()
		{
			server.Stop();
			// Statics the game never clears in one run: the login state, the campaigns shown once a session.
			typeof(LoginGameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(CampaignManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>
		/// From MicroBootstrap to the world map, its area and stage buttons set up.
		/// </summary>
		internal void StartToMap()
		{
			Application.LoadLevel("MicroBootstrap");
			Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIStageButton>() != null, 1800));
			Host.Run(180);
		}

		/// <summary>
		/// A finger's tap on the active object of that name, through the camera that sees its layer.
		/// </summary>
		internal static void Tap(string name)
		{
			Transform target = null;
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
				if (t.name == name && t.gameObject.activeInHierarchy)
					target = t;
			Tap(target);
		}

		internal static void Tap(Transform target)
		{
			Assert.NotNull(target);
			// The camera that sees its layer and the fewest others (the UI camera before the world's).
			Camera camera = null;
			foreach (Camera c in UnityEngine.Object.FindObjectsOfType<Camera>())
				if ((c.cullingMask & (1 << target.gameObject.layer)) != 0 && (camera == null || (uint)c.cullingMask < (uint)camera.cullingMask))
					camera = c;
			Vector3 point = camera.WorldToScreenPoint(target.position);
			Host.AddTouch(0, point, TouchPhase.Began, Vector2.zero);
			Host.Frame();
			Host.AddTouch(0, point, TouchPhase.Ended, Vector2.zero);
			Host.Run(10);
		}

		[Fact]
		public void TheMapRefusesALockedStageAndGivesAClearedStagesReward()
		{
			PlayerHelper.OnClearStage(account.Progression, eStageId.SBS_AREA01_NORMAL_STAGE01, server.Data.Tables, server.Data.Tables.ProgressionData, server.Data.Tables.RewardPackData);
			PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression).CollectedCoinReward = true;
			int coins = account.Player.Inventory.Coin + account.Player.Inventory.FreeCoin;
			StartToMap();

			Tap("stage03");
			Host.Run(60);
			Assert.Null(GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_START_STAGE));

			UIRewardButton reward = World.Instance.areaManager.GetAreaMap("ABS_AREA01_00").rewardNodes[0];
			Tap("reward1");
			Assert.True(Host.RunUntil(() => !reward.gameObject.activeSelf, 300));
			Host.Run(180);
			Assert.Equal(coins + 200, account.Player.Inventory.Coin + account.Player.Inventory.FreeCoin);
			Assert.Equal(coins + 200, Player.Instance.UserState.Dto.Inventory.Coin + Player.Instance.UserState.Dto.Inventory.FreeCoin);
			Assert.Empty(Host.Exceptions);
		}
	
		[Fact]
		public void AStageStartsWithABoostBoughtAndAnElixirSpent()
		{
			ProgressionStageDto stage = PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression);
			stage.CollectedCoinReward = true;
			stage.Attempts = 1;
			InventoryDto inventory = account.Player.Inventory;
			int coins = inventory.Coin + inventory.FreeCoin;
			int elixir = PlayerHelper.GetTotalElixir(account.Player);
			StartToMap();

			Tap("stage01");
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_START_STAGE) != null, 300));
			Host.Run(120);
			Tap(Array.Find(UnityEngine.Object.FindObjectsOfType<UIBoostCollection_Item>(), b => b.boostId == eSkillId.BoosterSep_CharXP).transform);
			Assert.Contains(eSkillId.BoosterSep_CharXP, Player.Instance.UserState.PreStageBoostSelection);
			Tap("btnPlay");
			Assert.True(Host.RunUntil(() => stage.Attempts == 2, 300));
			Assert.Equal(coins - 500, inventory.Coin + inventory.FreeCoin);
			Assert.Equal(elixir - 1, PlayerHelper.GetTotalElixir(account.Player));
		}
	
		/// <summary>
		/// From the map into stage 1 (its goal panel tapped away), until the stage is playing.
		/// </summary>
		internal void StartStage1()
		{
			ProgressionStageDto stage = PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression);
			stage.CollectedCoinReward = true;
			stage.Attempts = 1;
			ToStageGoal("stage01");
			Tap("begin");
			// A second try is offered the secret shop first.
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_SECRET_SHOP) != null, 600));
			Host.Run(120);
			Tap(GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_SECRET_SHOP).btnClose.transform);
			Assert.True(Host.RunUntil(() => TelreVo.Stage.Current.State == StageState.Play, 1800));
		}

		/// <summary>
		/// From the map through the stage's start panel to its goal panel.
		/// </summary>
		void ToStageGoal(string stageButton)
		{
			StartToMap();
			Tap(stageButton);
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_START_STAGE) != null, 300));
			Host.Run(120);
			Tap("btnPlay");
			Assert.True(Host.RunUntil(() => GuiManager.Instance != null && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_STAGE_GOAL) != null, 1200));
			Host.Run(120);
		}

		/// <summary>
		/// Every monster that comes is knocked down by a hit and finished by a tap, until the won stage's level-up shows.
		/// </summary>
		internal static void KnockDownEveryMonster()
		{
			Assert.True(Host.RunUntil(() =>
			{
				foreach (TelreVo.StageMonster m in TelreVo.Stage.Current.Monsters.ToArray())
					if (!m.IsDead && TelreVo.Stage.Current.State == StageState.Play)
						m.InflictDamage(null, null, 100000f, m.Position, new DamageMetadata());
					else if (m.IsDead)
						m.OnTouch();
				return GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_LEVEL_UP) != null;
			}, 6000));
		}

		/// <summary>
		/// Every monster that comes is knocked down and finished as the player's hits and taps would; the panels after
		/// the won stage's level-up are closed as a player would, up to the result.
		/// </summary>
		static void WinStageToResult()
		{
			KnockDownEveryMonster();
			for (int i = 0; i < 40 && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_RESULT) == null; i++)
			{
				Host.Run(120);
				UIPanel top = Array.Find(UnityEngine.Object.FindObjectsOfType<UIPanel>(), p => p.btnClose != null && p.btnClose.gameObject.activeInHierarchy);
				if (top != null)
					Tap(top.btnClose.transform);
			}
			Assert.NotNull(GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_RESULT));
		}

		[Fact]
		public void AWonStageGivesItsRewardsAndOpensTheNextStage()
		{
			StartStage1();
			KnockDownEveryMonster();
			// The XP levels up the lunch box's hero; its popup counts up to the new level.
			int level = InventoryHelper.GetCharacter(account.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001).Level;
			Assert.True(level > 1);
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_LEVELUP_POPUP) is UICharacterLevelUpPopup popup
				&& popup.textLevel.GetText().Trim() == level.ToString(), 1200));
			WinStageToResult();
			Assert.True(PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE02, account.Progression) != null);
			// The lineup runs past the downed monsters, each paying its share of the stage's coins into the label.
			TextMesh coins = ((UIResult)GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_RESULT)).textCoin.GetComponent<TextMesh>();
			Assert.True(Host.RunUntil(() => coins.text == TelreVo.Stage.Current.Coins.ToString() && coins.text != "0", 900));
			Tap("btnBack");
			Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIStageButton>() != null, 1800));
			Host.Run(180);
			Assert.True(World.Instance.GetStageButton(eStageId.SBS_AREA01_NORMAL_STAGE02.ToString()).available);
			Assert.Empty(Host.Exceptions);
		}
	
		[Fact]
		public void TappingThroughTheLevelUpPopupShowsEveryCharacterThatLevelled()
		{
			// A second hero as the lunch box's tree main levels up with the first.
			InventoryHelper.CreateCharacter(account.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_002, 1);
			account.Player.LunchBoxSelection.Find(b => b.ElementType == eElementTypeId.ETY_TREE).MainCharacter = eCharacterId.CBS_CHAR_FOOD_HERO_002;
			StartStage1();
			KnockDownEveryMonster();
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_LEVELUP_POPUP) != null, 1200));
			UICharacterLevelUpPopup popup = (UICharacterLevelUpPopup)GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_LEVELUP_POPUP);
			Assert.Equal(eCharacterId.CBS_CHAR_FOOD_HERO_001, popup.charIcon.characterId);
			// Once it has opened, a first tap ends the first hero's count and a second falls in the pause before the next one.
			Host.Run(90);
			Tap(popup.tapInput.transform);
			Tap(popup.tapInput.transform);
			Assert.True(Host.RunUntil(() => popup.charIcon.characterId == eCharacterId.CBS_CHAR_FOOD_HERO_002, 300));
			Assert.Empty(Host.Exceptions);
		}
	
		[Fact]
		public void AMissionReachedInAStageBringsUpTheAreasBonusStageOnTheMap()
		{
			// A mission of one group, counted by the stage's unlock condition and sent with its clear.
			account.Player.Mission = new MissionDto { Id = eMissionId.GMS_DAILY_MISSION_001, unlockReqType = eUnlockRequireType.URT_JET_COUNT, unlockValues = new[] { "1" }, requiredValue = 1 };
			StartStage1();
			DragToMatch();
			WinStageToResult();
			Assert.True(account.Player.Mission.currentValue >= 1);
			Assert.NotNull(PlayerHelper.GetStageDto(eStageId.SBS_AREA01_BONUS_STAGE01, account.Progression));
			Host.Run(600);
			Tap("btnBack");
			Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIStageButton>() != null, 1800));
			UIStageButton bonus = World.Instance.GetStageButton(eStageId.SBS_AREA01_BONUS_STAGE01.ToString());
			// Hidden as the map loads, then brought up by the submarine sequence.
			Host.Run(30);
			Assert.False(bonus.gameObject.activeInHierarchy);
			Assert.True(Host.RunUntil(() => bonus.gameObject.activeInHierarchy, 1200));
			Assert.Empty(Host.Exceptions);
		}
	
		/// <summary>
		/// Drags a block onto a neighbour where it makes a group of four or more of its kind, as a player picks one.
		/// </summary>
		static void DragToMatch()
		{
			Board board = TelreVo.Stage.Current.Board;
			foreach (Slot picked in board.Slots)
				for (int d = 0; picked != null && picked.block != null && picked.block.Type == BlockType.BTY_HERO && d < HexUtils.MaxNeighbours; d++)
				{
					Slot target = board.GetSlot(HexUtils.GetNeighbour(picked.hc, d));
					if (target == null || target.block == null || target.block.Id == picked.block.Id || GroupSize(board, target, picked) < 4)
						continue;
					Camera camera = TelreVo.Hud.Instance.camera2d;
					Vector2 from = camera.WorldToScreenPoint(picked.transform.position), to = camera.WorldToScreenPoint(target.transform.position);
					Host.AddTouch(0, from, TouchPhase.Began, Vector2.zero);
					Host.Frame();
					for (int i = 1; i <= 10; i++, Host.Frame())
						Host.AddTouch(0, Vector2.Lerp(from, to, i / 10f), TouchPhase.Moved, (to - from) / 10f);
					Host.AddTouch(0, to, TouchPhase.Ended, Vector2.zero);
					Host.Run(60);
					return;
				}
			Assert.Fail("no move makes a group");
		}

		/// <summary>
		/// The group picked's block would join at target, were the two swapped.
		/// </summary>
		static int GroupSize(Board board, Slot target, Slot picked)
		{
			Func<Slot, BlockId> kind = s => s == target ? picked.block.Id : s == picked ? target.block.Id : s.block != null && s.block.Type == BlockType.BTY_HERO ? s.block.Id : BlockId.NULL;
			System.Collections.Generic.List<Slot> group = new System.Collections.Generic.List<Slot> { target };
			for (int i = 0; i < group.Count; i++)
				for (int d = 0; d < HexUtils.MaxNeighbours; d++)
				{
					Slot n = board.GetSlot(HexUtils.GetNeighbour(group[i].hc, d));
					if (n != null && !group.Contains(n) && kind(n) == picked.block.Id)
						group.Add(n);
				}
			return group.Count;
		}

		[Fact]
		public void AStagesGoalLinesUpFourOfItsMonstersAndCountsTheRest()
		{
			PlayerHelper.OnClearStage(account.Progression, eStageId.SBS_AREA01_NORMAL_STAGE01, server.Data.Tables, server.Data.Tables.ProgressionData, server.Data.Tables.RewardPackData);
			PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression).CollectedCoinReward = true;
			ToStageGoal("stage02");
			// Stage 2's two waves bring five monsters: four stand in the line-up, the fifth is counted on the token.
			UIWaveLineUp lineUp = TelreVo.Hud.Instance.GetWaveLineUp();
			Assert.True(lineUp.home.gameObject.activeInHierarchy);
			Assert.Equal("1", lineUp.excessCounter.GetText());
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void AStagePlaysUntilItsTimeRunsOutAndIsLost()
		{
			StartStage1();
			TelreVo.Stage stage = TelreVo.Stage.Current;
			float time = stage.PlayTimer.TimeLeft;
			DragToMatch();
			Assert.True(stage.Score > 0);
			Assert.True(stage.PlayTimer.TimeLeft < time);
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CONTINUE_STAGE) != null, 5400));
			Host.Run(60);
			Tap("btnClose");
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_RESULT) != null, 1200));
			Assert.Null(PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE02, account.Progression));
			Assert.Equal(2, PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression).Attempts);
		}
	
		[Fact]
		public void AChargedSkillFiresAndItsJetsHitTheMonster()
		{
			// A leader whose skill (a cross of jets) shows the generic block visual and the dust circles.
			PlayerHelper.SelectCharacter(account.Player, eCharacterId.CBS_CHAR_FOOD_HERO_002, server.Data.Tables.CharacterData);
			StartStage1();
			Host.Run(60);
			TelreVo.Stage stage = TelreVo.Stage.Current;
			TelreVo.StageMonster monster = stage.Monsters[0];
			// Filled as the skill tutorial fills it, then fired by its button.
			stage.SkillBar.Charge(float.MaxValue);
			Host.Run(30);
			Tap("activateButton");
			Assert.True(Host.RunUntil(() => stage.SkillBar.Skill.IsActive, 300));
			Assert.True(Host.RunUntil(() => monster.Health < monster.maxHealth, 1200));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ACountedSkillTakesNoMoreTapsThanItsCount()
		{
			// A skill of one tap, one column wide; a second tap while its last laser plays clears nothing.
			StartStage1();
			TelreVo.Stage stage = TelreVo.Stage.Current;
			SkillLevelProperties level = new SkillLevelProperties { Rank = 1, ReqRankGaugeValue = 100f,
				Params = new System.Collections.Generic.List<SkillParam> { new SkillParam { Value = "1" }, new SkillParam { Value = "1" } } };
			GameData.Instance.SkillData.Properties[(int)eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_011] = new SkillProperties { Id = eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_011,
				PartId = eSkillPartId.SPP_JET_VERTICAL_COUNT, LevelProps = new System.Collections.Generic.List<SkillLevelProperties> { null, level } };
			Assert.True(Host.RunUntil(() => stage.Board.IsIdle, 600));
			TelreVo.Skill skill = stage.CreateBlockSkill(eSkillId.SBS_SKILL00_CHAR_FOOD_HERO_011, 1);
			skill.Activate(1, HexCoord.Zero);
			Slot second = stage.Board.GetSlot(5, 2);
			Block kept = second.block;
			Camera camera = TelreVo.Hud.Instance.camera2d;
			foreach (Slot slot in new[] { stage.Board.GetSlot(1, 2), second })
			{
				Host.AddTouch(0, camera.WorldToScreenPoint(slot.transform.position), TouchPhase.Began, Vector2.zero);
				Host.Frame();
				Host.AddTouch(0, camera.WorldToScreenPoint(slot.transform.position), TouchPhase.Ended, Vector2.zero);
				Host.Run(5);
			}
			Assert.Same(kept, second.block);
			Assert.True(Host.RunUntil(() => !skill.IsActive, 120));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void APaidContinueClosesItsPanelAndPlayGoesOn()
		{
			InventoryDto inventory = account.Player.Inventory;
			int diamonds = inventory.Diamond + inventory.FreeDiamond;
			StartStage1();
			TelreVo.Stage stage = TelreVo.Stage.Current;
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CONTINUE_STAGE) != null, 5400));
			Host.Run(60);
			Tap("btnContinue");
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_PURCHASER) != null, 300));
			Host.Run(60);
			Tap("btnOkay");
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_CONTINUE_STAGE) == null, 600));
			Assert.Equal(diamonds - 5, inventory.Diamond + inventory.FreeDiamond);
			float time = stage.PlayTimer.TimeLeft;
			DragToMatch();
			Assert.Equal(StageState.Play, stage.State);
			Assert.True(stage.PlayTimer.TimeLeft < time);
		}

		[Fact]
		public void PauseHoldsTheStageAndItsQuitGoesBackToTheMap()
		{
			StartStage1();
			Host.Run(60);
			TelreVo.Stage stage = TelreVo.Stage.Current;
			Tap("btnSettings");
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_SETTING) != null, 300));
			float time = stage.PlayTimer.TimeLeft;
			Host.Run(10);
			Assert.Equal(time, stage.PlayTimer.TimeLeft);
			Tap("btnClose");
			Host.Run(120);
			Assert.True(stage.PlayTimer.TimeLeft < time);
			Tap("btnSettings");
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_SETTING) != null, 300));
			Host.Run(60);
			Tap("btnQuit");
			Host.Run(60);
			Tap("btnOkay");
			Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIStageButton>() != null, 1800));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void TenStarsFreeTheAreasSealedHeroFromItsStamp()
		{
			// Ten star sticks over area 1's first stages, and the stamps they reached, as StageClear leaves them.
			foreach (eStageId id in new[] { eStageId.SBS_AREA01_NORMAL_STAGE01, eStageId.SBS_AREA01_NORMAL_STAGE02, eStageId.SBS_AREA01_NORMAL_STAGE03, eStageId.SBS_AREA01_MIDBOSS_STAGE01 })
			{
				PlayerHelper.OnClearStage(account.Progression, id, server.Data.Tables, server.Data.Tables.ProgressionData, server.Data.Tables.RewardPackData);
				ProgressionStageDto stage = PlayerHelper.GetStageDto(id, account.Progression);
				stage.StarStickCount = id == eStageId.SBS_AREA01_MIDBOSS_STAGE01 ? 1 : 3;
				stage.CollectedCoinReward = true;
			}
			for (int stars = 1; stars <= 10; stars++)
				account.Player.StampDto.achieved.Add(new StampItem { StarAmount = stars });
			StartToMap();

			Tap("sealedHero1");
			Assert.True(Host.RunUntil(() => InventoryHelper.GetCharacter(account.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_006) != null, 600));
			Assert.NotEqual(0, account.Player.StampDto.achieved.Find(a => a.StarAmount == 10).ClaimTicks);
			Assert.NotNull(InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_006));
			Assert.Empty(Host.Exceptions);
		}
	
		[Fact]
		public void StageOnesChestComesOutAfterThreeGroupsAndIsWonByThreeBlasts()
		{
			// A new player's stage 1: three groups removed (bomb blasts in a corner) drop its chest, three blasts on it win it.
			StartStage1();
			TelreVo.Stage stage = TelreVo.Stage.Current;
			int frame = 0;
			Assert.True(Host.RunUntil(() =>
			{
				StageTreasure chest = UnityEngine.Object.FindObjectOfType<StageTreasure>();
				if (++frame % 90 == 0 && stage.State == StageState.Play && (chest == null || !chest.IsLocked))
				{
					Slot slot = chest == null ? stage.Board.activeSlots[0] : stage.Board.GetSlot(chest.Hc);
					stage.Logic.SpawnBomb(BlockType.BTY_BOMB, BlockId.BBS_BOMB, slot);
					slot.block.OnRelease();
				}
				return stage.GotTreasureBox;
			}, 3600));
			KnockDownEveryMonster();
			Assert.True(PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression).TreasureChest);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void FourBombsMatchedLeaveARouletteBombThatGoesOffByItself()
		{
			// Four bombs of one kind side by side match as one group; its removal leaves a roulette bomb, which spins its
			// colours and goes off by itself.
			StartStage1();
			TelreVo.Stage stage = TelreVo.Stage.Current;
			for (int r = 0; r < 4; r++)
			{
				stage.Logic.SpawnBomb(BlockType.BTY_BOMB, BlockId.BBS_BOMB, stage.Board.GetSlot(3, r));
				stage.Board.GetSlot(3, r).block.IsInPlace = true;
			}
			RouletteBombBlock roulette = null;
			Assert.True(Host.RunUntil(() => (roulette = UnityEngine.Object.FindObjectOfType<RouletteBombBlock>()) != null, 600));
			Assert.True(Host.RunUntil(() => roulette.IsDestroyed, 900));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ADownedMonsterTappedPaysItsCoinsAndIsFinished()
		{
			// Taps are taken on a stage of rank 1 (its chest, leader flag and a star, as StageClear keeps them).
			ProgressionStageDto progress = PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression);
			progress.TreasureChest = progress.AllMonsterDefeated = true;
			progress.StarStickCount = 1;
			StartStage1();
			TelreVo.Stage stage = TelreVo.Stage.Current;
			// The first wave's one monster down and finished ends its wave; the second's two come.
			Assert.True(Host.RunUntil(() =>
			{
				foreach (TelreVo.StageMonster m in stage.Monsters.ToArray())
					if (!m.IsDead && stage.State == StageState.Play && stage.Monsters.Count == 1)
						m.InflictDamage(null, null, 100000f, m.Position, new DamageMetadata());
					else if (m.IsDead)
						m.OnTouch();
				return stage.Monsters.Count == 2 && stage.State == StageState.Play;
			}, 1800));
			TelreVo.StageMonster monster = stage.Monsters[0];
			monster.InflictDamage(null, null, 100000f, monster.Position, new DamageMetadata());
			Host.Run(180);
			int coins = stage.Coins;
			Tap(monster.touchCollider.transform);
			Assert.True(Host.RunUntil(() => stage.Coins > coins, 300));
			for (int i = 0; i < 4 && !monster.IsCollected; i++)
				Tap(monster.touchCollider.transform);
			Assert.True(monster.IsCollected);
			Assert.Empty(Host.Exceptions);
		}
	}
}
