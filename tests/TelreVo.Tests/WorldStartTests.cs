using System;
using System.Reflection;
using TelreVo.Game.Shared;
using TelreVo.Server;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The first character: a later start (the boot tutorial played) logs in to the server stand-in, the world map
	/// asks for the first character, the panel's clip sends the pick, and the server's player, the first lunch box
	/// and the map then have it.
	/// </summary>
	[Collection("Host")]
	public class WorldStartTests
	{
		[Fact]
		public void TheFirstCharacterIsPickedSentAndTheMapOpens()
		{
			GameStart.NewDataDir("WorldStartTests");
			GameServer server = GameStart.Server();
			PlayerPreference.Set(PlayerPreference.ePreferences.playedTutorial, "1");
			GameStart.RegisterScenes("MicroBootstrap", "Boot", "SplashLoader", "Loader", "Main");
			try
			{
				Application.LoadLevel("MicroBootstrap");
				Assert.True(Host.RunUntil(() => GuiManager.Instance != null && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_SELECTION) != null, 1800));
				Assert.False(Player.Instance.UserState.HasSelectedMainCharacter());
				Assert.False(World.Instance.areaManager.gameObject.activeSelf);

				Assert.True(Host.RunUntil(() => Player.Instance.UserState.HasSelectedMainCharacter(), 900));
				eCharacterId chosen = Player.Instance.UserState.Dto.LunchBoxSelection[0].MainCharacter;
				Assert.Contains(chosen, UICharSelect.characters);
				Assert.Equal(chosen, server.Store.Find(Connection.Instance.Username).Summary.MainHero.Id);
				Assert.True(Host.RunUntil(() => World.Instance.areaManager.gameObject.activeSelf && !World.Instance.waitForSetup, 300));
				Assert.Empty(Host.Exceptions);
			}
			finally
			{
				server.Stop();
				// The login state stays the one LanguageLoader fades in (a static the game never clears); later tests load languages.
				typeof(LoginGameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
		}

		/// <summary>
		/// The service down: the login's first request fails on the loading screen, which shows the game's offline message
		/// box; its retry, once the server stand-in listens, resends the request and the game logs in to the world map.
		/// </summary>
		[Fact]
		public void WithTheServiceDownTheOfflineMessageRetriesOnceItIsUp()
		{
			GameStart.NewDataDir("WorldStartTests");
			GameServer server = GameStart.Server();
			server.Stop();
			PlayerPreference.Set(PlayerPreference.ePreferences.playedTutorial, "1");
			GameStart.RegisterScenes("MicroBootstrap", "Boot", "SplashLoader", "Loader", "Main");
			try
			{
				Application.LoadLevel("MicroBootstrap");
				Assert.True(Host.RunUntil(() => GuiManager.Instance != null && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_MESSAGE_BOX) != null && !GuiManager.Instance.isPanelTransitionPlaying, 1800));
				Assert.IsType<OfflineRetryGameState>(GameStateManager.Instance.GetStateInStack(typeof(OfflineRetryGameState)));

				server.Start(new Uri(server.Url).Port);
				StagePlayTests.Tap("btnOkay");
				Assert.True(Host.RunUntil(() => GuiManager.Instance != null && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_SELECTION) != null, 1800));
				Assert.Equal(Connection.eStage.online, Connection.Instance.Status);
				Assert.True(TelreVo.InputManager.Instance != null);
				Assert.Empty(Host.Exceptions);
			}
			finally
			{
				server.Stop();
				typeof(LoginGameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
		}
	}
}
