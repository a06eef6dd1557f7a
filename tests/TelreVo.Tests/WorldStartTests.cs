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
		/// The avatar's move onto a map from another area: on the first area it ends at once, and on a later area each
		/// flight from the previous area ends once, however many flights that map has had.
		/// </summary>
		[Fact]
		public void AnAvatarMoveFromAnotherAreaEndsOnceEachTime()
		{
			GameStart.NewDataDir("WorldStartTests");
			GameServer server = GameStart.Server();
			GameStart.Player(server, null, "ABS_AREA01_00");
			GameStart.RegisterScenes("MicroBootstrap", "Boot", "SplashLoader", "Loader", "Main");
			try
			{
				Application.LoadLevel("MicroBootstrap");
				Assert.True(Host.RunUntil(() => GameStateManager.Instance != null && GameStateManager.Instance.current is WorldGameState, 1800));
				Assert.True(Host.RunUntil(() => !World.Instance.waitForSetup && World.Instance.areaManager.GetAreaMap("ABS_AREA02_00") != null, 600));
				UIAvatarMain avatar = World.Instance.avatarManager.mainAvatar;
				int ended = 0;
				avatar.MoveEndedEvent += a => ended++;

				avatar.MoveTo(World.Instance.areaManager.GetAreaMap("ABS_AREA01_00"), eEventAreaId.NULL, eEventAreaId.SBS_AREA01_NEW_STAGE01);
				Assert.Equal(1, ended);
				UIAreaMap area2 = World.Instance.areaManager.GetAreaMap("ABS_AREA02_00");
				for (int flight = 2; flight <= 3; flight++)
				{
					avatar.MoveTo(area2, eEventAreaId.NULL, eEventAreaId.SBS_AREA02_NEW_STAGE01);
					Host.Run(900);
					Assert.Equal(flight, ended);
				}
				Assert.Empty(Host.Exceptions);
			}
			finally
			{
				server.Stop();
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
