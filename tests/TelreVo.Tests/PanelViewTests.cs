using System;
using System.Linq;
using System.IO;
using TelreVo;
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
				if (Directory.Exists(Path.Combine(dir, "002_TelreVo", "Resources")))
					return Path.Combine(dir, "002_TelreVo", "Resources");
			throw new DirectoryNotFoundException("002_TelreVo/Resources");
		}

		/// <summary>
		/// Panels that open only with what their caller gives them (a stage and its result, the friend blocks, the player, the world map); the
		/// issue tests open them through their callers.
		/// </summary>
		static readonly string[] OpenedByCallers = { "AREA_CLEAR", "CHARACTER_LEVEL_UP", "CHARACTER_LEVELUP_POPUP", "CONTINUE_STAGE", "FRIEND_BLOCK_SELECTION", "HIGHSCORE", "PLAYER_RANK_UP", "RESULT", "STAGE_GOAL", "STAGE_UPGRADE", "STAMP", "START_STAGE", "TREASURE_GET" };

		[Fact]
		public void EveryShippedPanelOpensAndCloses()
		{
			Host.Reset();
			Host.ResourcesPath = ResourcesDir();
			Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "PanelViewTests" + Guid.NewGuid());
			Host.SystemLanguage = SystemLanguage.English;
			GameData.CreateInstance();
			GameData.Instance.fontSizeTable = Resources.Load<FontSizeTable>("UI/Font/_FontSizeTable");
			new GameObject("Resources").AddComponent<ResourcesManager>();
			GameData.Instance.CheckPreferredLanguage();
			Assert.True(Host.RunUntil(() => ResourcesManager.Instance.IsLanguageBundleReady(GameData.Instance.currentLanguage), 600));
			Assert.True(GameData.Instance.Initialize());
			LoaderState state = LoaderState.Loading;
			GameData.Instance.StartLoadFromServer(null, args => state = args.State);
			Assert.True(Host.RunUntil(() => state == LoaderState.Idle, 100));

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

			int opened = 0;
			foreach (GuiEnumMapping row in Resources.Load<GuiNameTable>("UI/_GuiNameTable").nameTable)
			{
				if (!File.Exists(Path.Combine(Host.ResourcesPath, "UI", row.name + ".view")) || OpenedByCallers.Contains(row.name))
					continue;
				gm.OpenUIPanel(row.id);
				Host.Run(60);
				UIPanel panel = gm.GetPanelInStack(row.id);
				Assert.True(panel != null && panel.gameObject.activeSelf, row.name);
				gm.CloseUIPanel(row.id);
				Host.Run(60);
				Assert.True(gm.GetPanelInStack(row.id) == null, row.name);
				opened++;
			}
			Assert.True(opened >= 3);
			Assert.Empty(Host.Exceptions);
		}
	}
}
