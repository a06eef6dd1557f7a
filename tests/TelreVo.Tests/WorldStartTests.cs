using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
			Host.Reset();
			for (string dir = AppContext.BaseDirectory; Host.ResourcesPath == null; dir = Path.GetDirectoryName(dir))
				if (File.Exists(Path.Combine(dir, "TelreVo.sln")))
					Host.ResourcesPath = Path.Combine(dir, "002_TelreVo", "Resources");
			Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "WorldStartTests" + Guid.NewGuid());
			Directory.CreateDirectory(Host.PersistentDataPath);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			GameServer server = new GameServer(Host.ResourcesPath, Path.Combine(Host.ResourcesPath, "..", "..", "stubs", "GameServer", "cdn"));
			server.Start(port);
			File.WriteAllText(Path.Combine(Host.PersistentDataPath, "connection.json"), "{\"Url\":\"" + server.Url + "\",\"FallbackUrl\":\"" + server.Url
				+ "\",\"CdnUrl\":\"" + server.Url + "cdn/\",\"FallbackCdnUrl\":\"" + server.Url + "cdn/\"}");
			PlayerPreference.Set(PlayerPreference.ePreferences.playedTutorial, "1");
			// Each scene is its views, as the host builds it.
			foreach (string scene in new[] { "MicroBootstrap", "Boot", "SplashLoader", "Loader", "Main" })
			{
				string name = scene;
				Host.RegisterScene(name, () =>
				{
					foreach (string file in Directory.GetFiles(Path.Combine(Host.ResourcesPath, "Scenes", name), "*.view"))
					{
						GameObject view = Resources.Load<GameObject>("Scenes/" + name + "/" + Path.GetFileNameWithoutExtension(file));
						((GameObject)UnityEngine.Object.Instantiate(view)).name = view.name;
					}
				});
			}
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
	}
}
