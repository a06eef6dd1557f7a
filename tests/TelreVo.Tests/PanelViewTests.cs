using System;
using System.Linq;
using System.IO;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The shipped panel views: every eGUI_Id of UI/_GuiNameTable whose view is under Resources/UI opens on
	/// GuiManager, with the game's data and language loaded as at the start, and closes again.
	/// </summary>
	[Collection("Host")]
	public class PanelViewTests
	{
		static string ResourcesDir()
		{
			for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
				if (Directory.Exists(Path.Combine(dir, "TelreVo", "Resources")))
					return Path.Combine(dir, "TelreVo", "Resources");
			throw new DirectoryNotFoundException("TelreVo/Resources");
		}

		/// <summary>
		/// Panels that open only with what their caller gives them (a stage and its result, the stage's blocks, a friend, a
		/// list, a message, a board's rewards, an overtake, the world map's HUD, a stage's offer, a draw and its result, a
		/// level cap, the lunch box asking the server); other tests open them through their callers.
		/// </summary>
		static readonly string[] OpenedByCallers = { "CONFIRM_INBOX_REWARD", "CLAIM_FRIEND_CHAR_XP", "FRIEND_BLOCK_SELECTION", "FRIEND_DETAILS", "FRIEND_LIST", "FRIEND_RANKING_OVERTAKE", "FRIEND_RANKING_REWARD_INFO", "FRIEND_REQUEST", "INBOX", "WORLD_RANKING_REWARD_INFO", "SECRET_SHOP",
			"CHARACTER_MAX_LV_UP", "GACHA", "GACHA_IN_PORGRESS", "GACHA_RESULT", "LUNCH_BOX",
			"AREA_CLEAR", "CHARACTER_LEVEL_UP", "CHARACTER_LEVELUP_POPUP", "CONTINUE_STAGE", "HIGHSCORE", "PLAYER_RANK_UP", "RESULT", "ROULETTE", "STAGE_GOAL", "STAGE_SUMMARY", "STAGE_UPGRADE", "STAMP", "START_STAGE", "TREASURE_GET", "EVENT_MAIN", "EVENT_RANK_RESULT_POPUP",
			"MULTIPLAYER_LOBBY", "MULTIPLAYER_PASSCODE_INPUT", "MULTIPLAYER_ROOM", "MULTIPLAYER_SELECT_ELEMENT", "MULTIPLAYER_SELECT_ROLE", "MULTIPLAYER_RESULT_SCORE" };

		// The game's data, language and player as at the start, and the GUI with its camera and input.
		static GuiManager StartGui()
		{
			Host.Reset();
			Host.ResourcesPath = ResourcesDir();
			Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "PanelViewTests" + Guid.NewGuid());
			Host.SystemLanguage = SystemLanguage.English;
			GameData.CreateInstance();
			GameData.Instance.fontSizeTable = Resources.Load<FontSizeTable>("UI/Font/_FontSizeTable");
			// The language bundle is keyed by the connection's CDN address, as at the start.
			Connection.Instance.Initialize();
			new GameObject("Resources").AddComponent<ResourcesManager>();
			GameData.Instance.CheckPreferredLanguage();
			Assert.True(Host.RunUntil(() => ResourcesManager.Instance.IsLanguageBundleReady(GameData.Instance.currentLanguage), 600));
			Assert.True(GameData.Instance.Initialize());
			// The game data and a player in the start state with a first character, as the world map has them.
			LoaderState state = LoaderState.Loading;
			GameData.Instance.StartLoadFromServer(null, args => state = args.State);
			Assert.True(Host.RunUntil(() => state == LoaderState.Idle, 100));
			GameData.Instance.LoadClientOnlyData();
			Player.CreateInstance();
			Player.Instance.InitializeFromServerLocal(Player.CreateLocalPlayerState());
			PlayerHelper.SelectCharacter(Player.Instance.UserState.Dto, eCharacterId.CBS_CHAR_FOOD_HERO_001, GameData.Instance.CharacterData);
			Player.Instance.UserState.Summary.MainHero = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001);
			new GameObject("GameStateManager").AddComponent<GameStateManager>();
			// No campaigns yet, as at the start (another test's may linger in the static manager).
			typeof(CampaignManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);

			Camera cam = new GameObject("UICamera").AddComponent<Camera>();
			cam.gameObject.AddComponent<FluidUICamera>();
			new GameObject("Curves").AddComponent<CurveHelper>();
			InputManager input = new GameObject("Input").AddComponent<InputManager>();
			input.uiCamera = cam;
			GameObject guiGo = new GameObject("Gui");
			guiGo.SetActive(false);
			GuiManager gm = guiGo.AddComponent<GuiManager>();
			gm.cameras = new Camera[] { cam };
			guiGo.SetActive(true);
			Host.Run(2);
			return gm;
		}

		[Fact]
		public void EveryShippedPanelOpensAndCloses()
		{
			GuiManager gm = StartGui();
			int opened = 0;
			foreach (GuiEnumMapping row in Resources.Load<GuiNameTable>("UI/_GuiNameTable").nameTable)
			{
				if (!File.Exists(Path.Combine(Host.ResourcesPath, "UI", row.name + ".view")) || OpenedByCallers.Contains(row.name))
					continue;
				gm.OpenUIPanel(row.id);
				Host.Run(60);
				UIPanel panel = gm.GetPanelInStack(row.id);
				Assert.True(panel != null && panel.gameObject.activeSelf, row.name);
				gm.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL);
				Host.Run(60);
				Assert.True(gm.GetPanelInStack(row.id) == null, row.name);
				opened++;
			}
			Assert.True(opened >= 3);
			Assert.Empty(Host.Exceptions);
		}

		/// <summary>
		/// The message box kept for reuse: a close-only box's close button opens a plain box on the same panel as it pops,
		/// which shows its OK button and whose OK runs its own handler.
		/// </summary>
		[Fact]
		public void AMessageBoxOpenedAgainOnItsPanelShowsAndRunsItsOwnButtons()
		{
			GuiManager gm = StartGui();
			gm.PreloadUIPanel(eGUI_Id.GUI_MESSAGE_BOX);
			bool okRan = false;
			UIMessageBox closeOnly = UIMessageBox.OpenWithCloseButtonOnly("Inbox", "Claimed.", true,
				() => UIMessageBox.Open("Notice", "Next.", true, () => okRan = true));
			Host.Run(60);
			StagePlayTests.Tap(closeOnly.btnClose.transform);
			Host.Run(60);
			UIMessageBox box = gm.GetPanelInStack(eGUI_Id.GUI_MESSAGE_BOX) as UIMessageBox;
			Assert.Same(closeOnly, box);
			Assert.True(box.btnOkay.gameObject.activeInHierarchy);
			StagePlayTests.Tap(box.btnOkay.transform);
			Host.Run(60);
			Assert.True(okRan);
			Assert.Empty(Host.Exceptions);
		}

		/// <summary>
		/// Text labels: an upper-anchored label hangs below its origin, a colour asked before the first text is the text's,
		/// and a floating label pops its first text and pops again for a second one while the first fades.
		/// </summary>
		[Fact]
		public void LabelsAnchorColourAndPopTheirTextAsAsked()
		{
			StartGui();
			exAtlas atlas = Resources.Load<exAtlas>("UI/Atlas/Blank");
			UITextIcon label = new GameObject("label").AddComponent<UITextIcon>();
			label.atlas = atlas;
			label._anchor = TextAnchor.UpperCenter;
			label.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
			label.SetText("First line\nsecond line");
			BoxCollider2D box = label.GetComponent<BoxCollider2D>();
			Assert.True(box.size.y > 0 && box.center.y == -box.size.y / 2);
			UITextMeshShadow[] meshes = label.GetComponentsInChildren<UITextMeshShadow>();
			Assert.NotEmpty(meshes);
			Assert.All(meshes, m => Assert.Equal(UITextMeshShadow.SkinColor.WhiteNoShadow, m.skinColor));

			UIFloatingTextIcon pop = new GameObject("pop").AddComponent<UIFloatingTextIcon>();
			pop.textObject = new GameObject("popText").AddComponent<UITextIcon>();
			pop.textObject.atlas = atlas;
			pop.textObject.transform.parent = pop.transform;
			pop.SetText("+10");
			Assert.Equal(UIFloatingTextIcon.State.Show, pop.state);
			Host.Run(40);
			Assert.Equal(UIFloatingTextIcon.State.Hide, pop.state);
			pop.SetText("+20");
			Assert.Equal(UIFloatingTextIcon.State.Show, pop.state);
			Assert.Empty(Host.Exceptions);
		}

		/// <summary>
		/// A right-aligned label of two lines, one with an icon: both lines end at the same x, the icon's gap counted.
		/// </summary>
		[Fact]
		public void ARightAlignedLabelEndsALineWithAnIconWhereItsOtherLinesEnd()
		{
			StartGui();
			UITextIcon label = new GameObject("label").AddComponent<UITextIcon>();
			label.atlas = Resources.Load<exAtlas>("UI/Atlas/Blank");
			label._alignment = TextAlignment.Right;
			label.SetText("Cost ^FONTPIC_ITY_COIN^\nTotal");
			ex3DSprite icon = label.GetComponentsInChildren<ex3DSprite>(true).Single(s => s.name == "textIcon");
			UITextMeshShadow second = label.GetComponentsInChildren<UITextMeshShadow>().Single(m => m.GetText() == "Total");
			Assert.Equal(second.transform.localPosition.x + second.GetSize().x, icon.transform.localPosition.x + icon.width, 3);
			Assert.Empty(Host.Exceptions);
		}
	}
}
