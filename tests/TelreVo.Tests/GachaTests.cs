using System;
using System.Collections.Generic;
using System.Reflection;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Server;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The character jobs from the world map of a returning player (the server stand-in holds the account; the game
	/// starts from MicroBootstrap on its scene views): a gacha draw, the collection, a boost, the lunch box, a decoration.
	/// </summary>
	[Collection("Host")]
	public class GachaTests : IDisposable
	{
		GameServer server;
		Account account;

		public void Dispose()
		{
			server.Stop();
			// The login state is a static the game never clears (as in WorldStartTests).
			typeof(LoginGameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>
		/// Starts the game for an account that has picked its first hero and played the area tutorial; setup changes
		/// the account first. Returns when the world map is up.
		/// </summary>
		void Start(Action<Account> setup = null)
		{
			GameStart.NewDataDir("GachaTests");
			server = GameStart.Server();
			account = GameStart.Player(server, setup, "ABS_AREA01_00");
			// The lunch box keeps the like count it fetched for the rest of the process.
			typeof(UILunchBox).GetField("currentLikeCount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
			Boot();
		}

		/// <summary>
		/// The game from MicroBootstrap, each scene built from its views as the host builds it, to the world map.
		/// </summary>
		static void Boot()
		{
			GameStart.RegisterScenes("MicroBootstrap", "Boot", "SplashLoader", "Loader", "Main", "NormalStage");
			Application.LoadLevel("MicroBootstrap");
			Assert.True(Host.RunUntil(() => GameStateManager.Instance != null && GameStateManager.Instance.current is WorldGameState, 1800));
			Assert.True(Host.RunUntil(() => !World.Instance.waitForSetup, 600));
			Host.Run(60);
		}

		/// <summary>
		/// A finger on the shown object of that path (matched from its end), as the host's tap puts it.
		/// </summary>
		static void Tap(string path, int frames = 60)
		{
			Tap(Find(path), frames);
		}

		static void Tap(Transform t, int frames = 60)
		{
			Vector2 p = ScreenPoint(t);
			Host.AddTouch(0, p, TouchPhase.Began, Vector2.zero);
			Host.Frame();
			Host.AddTouch(0, p, TouchPhase.Ended, Vector2.zero);
			Host.Run(frames);
		}

		static Transform Find(string path)
		{
			string[] parts = path.Split('/');
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				Transform n = t;
				int i = parts.Length - 1;
				for (; i >= 0 && n != null && n.name == parts[i]; i--, n = n.parent) { }
				if (i < 0 && t.gameObject.activeInHierarchy)
					return t;
			}
			throw new Xunit.Sdk.XunitException("no " + path);
		}

		// Through the camera that shows the object's layer: the UI's, or the map's.
		static Vector2 ScreenPoint(Transform t)
		{
			string camera = t.gameObject.layer == LayerMask.NameToLayer("Gui") ? "UICamera" : "WorldCamera";
			return GameObject.Find(camera).GetComponent<Camera>().WorldToScreenPoint(t.position);
		}

		static void Drag(Transform from, string to)
		{
			Vector2 start = ScreenPoint(from), end = ScreenPoint(Find(to));
			Host.AddTouch(0, start, TouchPhase.Began, Vector2.zero);
			Host.Frame();
			for (int i = 1; i <= 10; i++)
			{
				Host.AddTouch(0, Vector2.Lerp(start, end, i / 10f), TouchPhase.Moved, Vector2.zero);
				Host.Frame();
			}
			Host.AddTouch(0, end, TouchPhase.Ended, Vector2.zero);
			Host.Run(30);
		}

		static void OpenLunchBox()
		{
			Tap("mainAvatar/body/box");
			Assert.True(Host.RunUntil(() => Open(eGUI_Id.GUI_LUNCH_BOX), 600));
		}

		static bool Open(eGUI_Id id)
		{
			UIPanel p = GuiManager.Instance.GetPanelInStack(id);
			return p != null && p.gameObject.activeSelf;
		}

		[Fact]
		public void AHeroDrawPaidInDiamondsJoinsTheInventoryAndTheLunchBoxAndAMonsterDrawWithoutDiamondsIsRefused()
		{
			Start();
			OpenLunchBox();
			Tap("LunchBox(Clone)/btnGacha");
			Assert.True(Host.RunUntil(() => Open(eGUI_Id.GUI_GACHA), 600));
			Tap("btnStartGacha");
			Tap("btnDiamondPay");
			Tap("MessageBox(Clone)/btnOkay");
			Assert.True(Host.RunUntil(() => Open(eGUI_Id.GUI_GACHA_RESULT), 1800));
			Assert.Equal(2, account.Player.Inventory.Characters.Count);
			eCharacterId drawn = account.Player.Inventory.Characters[1].Id;
			Assert.Equal(50 - 15, account.Player.Inventory.FreeDiamond);
			Assert.Equal(drawn, Player.Instance.UserState.Dto.Inventory.Characters[1].Id);
			Assert.Contains(account.Player.LunchBoxSelection, item => item.MainCharacter == drawn);

			Host.Run(600);
			Tap("Result(Clone)/btnClose", 600);
			Tap("MessageBox(Clone)/btnOkay", 300);
			Tap("btnGoBack");
			Tap("btnMonsterGacha");
			Tap("btnStartGacha");
			// 30000 coins come to 45 diamonds, more than the 35 left: the message sends to the shop instead.
			Assert.True(Open(eGUI_Id.GUI_MESSAGE_BOX));
			Assert.Equal(35, account.Player.Inventory.FreeDiamond);
			Assert.Equal(2, account.Player.Inventory.Characters.Count);
		}

		[Fact]
		public void ADrawThatBringsTheCollectionToThreeRanksRaisesTheHeroesLevelCap()
		{
			Start(a =>
			{
				bool isNew;
				GachaHelper.AddCharacter(a.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_002, server.Data.Tables, out isNew);
			});
			Tap("WorldHud/btnGacha");
			Tap("btnHeroGacha");
			Tap("btnStartGacha");
			Tap("btnDiamondPay");
			Tap("MessageBox(Clone)/btnOkay");
			Assert.True(Host.RunUntil(() => Open(eGUI_Id.GUI_GACHA_RESULT), 1800));
			Assert.Equal(3, account.Player.Inventory.Characters.Count);
			Host.Run(600);
			Tap("Result(Clone)/btnClose", 600);
			Tap("MessageBox(Clone)/btnOkay", 300);
			// The cap table's step at 3 ranks: heroes 5 to 7, the first panel of the kinds it raised.
			UICharacterMaxLvUp maxLvUp = (UICharacterMaxLvUp)GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_MAX_LV_UP);
			Assert.Equal(eCharacterTypeId.CTY_CHAR_FOOD_HERO, maxLvUp.characterType);
			Assert.Equal(5, maxLvUp.preMaxLv);
			Assert.Equal(7, maxLvUp.maxLv);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void TheCollectionShowsOwnedAndUnownedCharactersAndTheCardOfOne()
		{
			Start();
			Tap("WorldHud/btnMenu");
			Tap("btnCollection");
			Assert.True(Host.RunUntil(() => Open(eGUI_Id.GUI_COLLECTION), 600));
			Tap("btnHero");
			UICollection collection = (UICollection)GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_COLLECTION);
			List<UICollection_CharacterItem> items = new List<UICollection_CharacterItem>(collection.characterPanel.characters.GetComponentsInChildren<UICollection_CharacterItem>());
			UICollection_CharacterItem owned = items.Find(i => i.id == eCharacterId.CBS_CHAR_FOOD_HERO_001 && i.displayRank == 1);
			Assert.Equal(UICollection_CharacterItem.eCollectionStat.AVAILABLE, owned.collectionStat);
			Assert.Equal(UICollection_CharacterItem.eCollectionStat.CLICKABLE, items.Find(i => i.id == eCharacterId.CBS_CHAR_FOOD_HERO_002 && i.displayRank == 1).collectionStat);

			Tap(owned.transform);
			Assert.True(collection.characterDetail.gameObject.activeSelf);
			Assert.Equal("MSG_NAME_CBS_CHAR_FOOD_HERO_001", collection.characterDetail.cardInfo.charNameText.GetText());
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void AnEggAssignedToACharacterLeavesTheInventoryForTheCharacter()
		{
			Start(a => a.Player.Inventory.CharacterBoosts.Add(new BoostDto { Id = eSkillId.SBS_LegendSpice, Amount = 1 }));
			OpenLunchBox();
			Tap("centerBox/leftEle");
			Tap("assignBoostPanel/boostItem");
			Tap("MessageBox(Clone)/btnOkay", 120);

			CharacterDto hero = InventoryHelper.GetCharacter(account.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001);
			Assert.Equal(0, InventoryHelper.GetBoostAmount(account.Player.Inventory.CharacterBoosts, eSkillId.SBS_LegendSpice));
			Assert.Equal(1, InventoryHelper.GetBoostAmount(hero.Boosts, eSkillId.SBS_LegendSpice));
			Assert.Equal(0, InventoryHelper.GetBoostAmount(Player.Instance.UserState.Dto.Inventory.CharacterBoosts, eSkillId.SBS_LegendSpice));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ALunchBoxChangeIsSavedForTheNextStartAndLikesBringTheirDecoration()
		{
			Start(a =>
			{
				bool isNew;
				GachaHelper.AddCharacter(a.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_002, server.Data.Tables, out isNew);
				PlayerHelper.AutoAddCharacterToLunchBox(a.Player.LunchBoxSelection, eCharacterId.CBS_CHAR_FOOD_HERO_002, server.Data.Tables.CharacterData);
				Account fan = Players.Create(new CreateUser { Username = "fan", Password = "fan" }, server.Data, 2);
				fan.Likes.LikedPlayerIds.Add(a.Summary.PlayerId);
				server.Store.Add(fan);
			});
			OpenLunchBox();
			// A player's like reaches the likes decoration's first level, which comes with its panel.
			Assert.True(Host.RunUntil(() => Open(eGUI_Id.GUI_DECORATION_NOTHING), 300));
			Assert.Equal(1, InventoryHelper.GetBoostAmount(account.Player.Inventory.DecorationBoosts, eSkillId.DECORATION_LIKES_BOOST));
			Tap("btnOk");
			Tap("allElementBtns[1]");
			Tap("btnLeaderSet");
			Tap("LunchBox(Clone)/btnClose");
			Tap("MessageBox(Clone)/btnOkay", 180);
			Assert.Equal(eElementTypeId.ETY_TREE, account.Player.LunchBoxSelection[0].ElementType);
			Assert.Equal(eCharacterId.CBS_CHAR_FOOD_HERO_002, account.Summary.MainHero.Id);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ADecorationBoughtWithAMedalAndDraggedOntoTheLunchBoxIsSavedWithIt()
		{
			Start(a => a.Player.Inventory.Medal = 1);
			OpenLunchBox();
			Tap("btnMedals");
			UILunchBox lunchBox = GuiManager.Instance.GetUILunchBox();
			Tap(lunchBox.medalShop.GetBoostByIndex(0).transform);
			Tap("btnPurchase", 120);
			Assert.Equal(1, InventoryHelper.GetBoostAmount(account.Player.Inventory.DecorationBoosts, eSkillId.DECORATION_SCORE_BOOST));
			Assert.Equal(0, account.Player.Inventory.Medal);

			Drag(lunchBox.medalShop.GetBoostByIndex(0).transform, "centerBox");
			Tap("LunchBox(Clone)/btnClose");
			Tap("MessageBox(Clone)/btnOkay", 180);
			Assert.Equal(eSkillId.DECORATION_SCORE_BOOST, account.Summary.DecorationSelection[0].BoostId);
			Assert.Empty(Host.Exceptions);
		}
	}
}
