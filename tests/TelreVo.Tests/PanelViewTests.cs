using System;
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

		// Panels that act on their opener's data or ask the server as they open (a draw, its result, the lunch box's
		// like count); the jobs' tests open them (GachaTests).
		static readonly eGUI_Id[] OpenedWithTheirCallersData = { eGUI_Id.GUI_GACHA_IN_PORGRESS, eGUI_Id.GUI_GACHA_RESULT, eGUI_Id.GUI_LUNCH_BOX };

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

			// A player on the world map: the tables, an offline player in the start state, the Main scene's views.
			LoaderState loaded = LoaderState.Loading;
			GameData.Instance.StartLoadFromServer(null, args => loaded = args.State);
			Assert.True(Host.RunUntil(() => loaded == LoaderState.Idle, 100));
			GameData.Instance.LoadClientOnlyData();
			Player.CreateInstance();
			Player.Instance.InitializeFromServerLocal(Player.CreateLocalPlayerState());
			new GameObject("WorldClock").AddComponent<WorldClock>();
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Main/Main"));
			GuiManager gm = GuiManager.Instance;
			Host.Run(2);

			int opened = 0;
			foreach (GuiEnumMapping row in Resources.Load<GuiNameTable>("UI/_GuiNameTable").nameTable)
			{
				if (!File.Exists(Path.Combine(Host.ResourcesPath, "UI", row.name + ".view")) || Array.IndexOf(OpenedWithTheirCallersData, row.id) >= 0)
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
