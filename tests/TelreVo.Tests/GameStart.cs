using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Server;
using UnityEngine;

namespace TelreVo.Tests
{
	/// <summary>
	/// The game started as the host starts it, for the tests that run it from its start: the game's Resources folder, a new
	/// data dir, the server stand-in on a free port with the data dir's connection.json pointing at it, and each scene
	/// built from its views.
	/// </summary>
	static class GameStart
	{
		/// <summary>
		/// Resets the host onto the game's Resources folder and a new data dir named after the test.
		/// </summary>
		public static void NewDataDir(string test)
		{
			Host.Reset();
			for (string dir = AppContext.BaseDirectory; Host.ResourcesPath == null; dir = Path.GetDirectoryName(dir))
				if (File.Exists(Path.Combine(dir, "TelreVo.sln")))
					Host.ResourcesPath = Path.Combine(dir, "TelreVo", "Resources");
			Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), test + Guid.NewGuid());
			Directory.CreateDirectory(Host.PersistentDataPath);
		}

		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// A server stand-in with its CDN folder; setup fills it before it starts. The data dir's connection.json points
		/// the game at it.
		/// </summary>
		public static GameServer Server(Action<GameServer> setup = null)
		{
			GameServer server = new GameServer(Host.ResourcesPath, Path.Combine(Host.ResourcesPath, "..", "..", "stubs", "GameServer", "cdn"));
			if (setup != null)
				setup(server);
			server.Start(FreePort());
			File.WriteAllText(Path.Combine(Host.PersistentDataPath, "connection.json"), "{\"Url\":\"" + server.Url + "\",\"FallbackUrl\":\"" + server.Url
				+ "\",\"CdnUrl\":\"" + server.Url + "cdn/\",\"FallbackCdnUrl\":\"" + server.Url + "cdn/\",\"WebHostUrl\":\"" + server.Url + "web\",\"Config\":\"Local\"}");
			return server;
		}

		/// <summary>
		/// The device's account (device/secret) as the server keeps it once its first hero is picked and the tutorials named
		/// are played; setup changes it before it is stored. The game holds its credentials and has played the boot tutorial.
		/// </summary>
		public static Account Player(GameServer server, Action<Account> setup, params string[] tutorials)
		{
			Account account = Players.Create(new CreateUser { Username = "device", Password = "secret" }, server.Data, 1);
			PlayerHelper.SelectCharacter(account.Player, eCharacterId.CBS_CHAR_FOOD_HERO_001, server.Data.Tables.CharacterData);
			account.Summary.MainHero = InventoryHelper.GetCharacter(account.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001);
			foreach (string tutorial in tutorials)
				PlayerHelper.OnFinishTutorial(account.Player, tutorial);
			if (setup != null)
				setup(account);
			server.Store.Add(account);
			PlayerPreference.Set(PlayerPreference.ePreferences.playedTutorial, "1");
			PlayerPreference.Set(PlayerPreference.ePreferences.credentials, "{\"username\":\"device\",\"password\":\"secret\"}");
			return account;
		}

		/// <summary>
		/// Each scene is its views (in name order), as the host builds it.
		/// </summary>
		public static void RegisterScenes(params string[] scenes)
		{
			foreach (string scene in scenes)
			{
				string name = scene;
				Host.RegisterScene(name, () =>
				{
					string[] files = Directory.GetFiles(Path.Combine(Host.ResourcesPath, "Scenes", name), "*.view");
					Array.Sort(files, StringComparer.Ordinal);
					foreach (string file in files)
					{
						GameObject view = Resources.Load<GameObject>("Scenes/" + name + "/" + Path.GetFileNameWithoutExtension(file));
						((GameObject)UnityEngine.Object.Instantiate(view)).name = view.name;
					}
				});
			}
		}
	}
}
