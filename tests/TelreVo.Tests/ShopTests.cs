using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Server;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The shops, purchases, settings, language, privacy, coupons and campaigns, each from the game's start: the
	/// device's account on the server stand-in is a player who has picked a character and played the area tutorial,
	/// the game logs in and opens the world map, and the jobs are tapped from there.
	/// </summary>
	[Collection("Host")]
	public class ShopTests : IDisposable
	{
		GameServer server;
		Account account;

		public void Dispose()
		{
			server.Stop();
			// The login state stays the one LanguageLoader fades in (a static the game never clears).
			typeof(LoginGameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>
		/// Starts the game from MicroBootstrap against a new server stand-in, until the world map shows its HUD.
		/// </summary>
		void Start(params CampaignDto[] campaigns)
		{
			Host.Reset();
			for (string dir = AppContext.BaseDirectory; Host.ResourcesPath == null; dir = Path.GetDirectoryName(dir))
				if (File.Exists(Path.Combine(dir, "TelreVo.sln")))
					Host.ResourcesPath = Path.Combine(dir, "002_TelreVo", "Resources");
			Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "ShopTests" + Guid.NewGuid());
			Directory.CreateDirectory(Host.PersistentDataPath);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = new GameServer(Host.ResourcesPath, Path.Combine(Host.ResourcesPath, "..", "..", "stubs", "GameServer", "cdn"));
			server.Store.Campaigns.AddRange(campaigns);
			server.Start(port);
			File.WriteAllText(Path.Combine(Host.PersistentDataPath, "connection.json"), "{\"Url\":\"" + server.Url + "\",\"CdnUrl\":\"" + server.Url
				+ "cdn/\",\"WebHostUrl\":\"" + server.Url + "web\",\"Config\":\"Local\"}");
			account = Players.Create(new CreateUser { Username = "device", Password = "secret" }, server.Data, 1);
			PlayerHelper.SelectCharacter(account.Player, eCharacterId.CBS_CHAR_FOOD_HERO_001, server.Data.Tables.CharacterData);
			account.Summary.MainHero = InventoryHelper.GetCharacter(account.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001);
			PlayerHelper.OnFinishTutorial(account.Player, "ABS_AREA01_00");
			server.Store.Add(account);
			PlayerPreference.Set(PlayerPreference.ePreferences.credentials, "{\"username\":\"device\",\"password\":\"secret\"}");
			PlayerPreference.Set(PlayerPreference.ePreferences.playedTutorial, "1");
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
			Application.LoadLevel("MicroBootstrap");
			Assert.True(Host.RunUntil(() => GameStateManager.Instance != null && GameStateManager.Instance.current is WorldGameState && GameObject.Find("btnCoin") != null, 1800));
			Host.Run(120);
		}

		/// <summary>
		/// A finger's tap on the object, through the camera that sees its layer, as the host taps.
		/// </summary>
		static void Tap(Transform target)
		{
			Camera camera = null;
			foreach (Camera c in UnityEngine.Object.FindObjectsOfType<Camera>())
				if ((c.cullingMask & (1 << target.gameObject.layer)) != 0 && (camera == null || c.cullingMask != -1))
					camera = c;
			Vector3 point = camera.WorldToScreenPoint(target.position);
			Host.AddTouch(0, point, TouchPhase.Began, Vector2.zero);
			Host.Frame();
			Host.AddTouch(0, point, TouchPhase.Ended, Vector2.zero);
			Host.Run(10);
		}

		static void Tap(string name)
		{
			Tap(GameObject.Find(name).transform);
		}

		static T Open<T>(eGUI_Id id) where T : UIPanel
		{
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(id) != null && !GuiManager.Instance.isPanelTransitionPlaying, 300), id.ToString());
			return (T)GuiManager.Instance.GetUIPanel(id);
		}

		[Fact]
		public void ACoinPackBoughtWithDiamondsChangesTheInventoryOnBothSidesAndOneTooDearIsRefused()
		{
			Start();
			InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
			Assert.Equal(50, inventory.FreeDiamond);

			Tap("btnCoin");
			UIShopPanel packs = Open<UIShop>(eGUI_Id.GUI_COINSHOP).panel;
			Assert.True(Host.RunUntil(() => packs.GetEntityByIndex(1) != null, 60));
			Tap(((UIShopItem)packs.GetEntityByIndex(0)).btnPurchase.transform);
			Assert.True(Host.RunUntil(() => Player.Instance.UserState.Dto.Inventory.Coin == 1000, 600));
			inventory = Player.Instance.UserState.Dto.Inventory;
			Assert.Equal(40, inventory.FreeDiamond);
			Assert.Equal(new[] { 1000, 8000, 40 }, new[] { account.Player.Inventory.Coin, account.Player.Inventory.FreeCoin, account.Player.Inventory.FreeDiamond });

			Host.Run(120);
			Tap(((UIShopItem)packs.GetEntityByIndex(1)).btnPurchase.transform);
			UIPurchaser refusal = Open<UIPurchaser>(eGUI_Id.GUI_PURCHASER);
			Assert.Equal(string.Format(GameData.Instance.Localization.Get(eLocalizationId.UiPurchaser_PhTextDescript_2), StringUtils.EnumToTextIconFormat(eItemTypeId.Diamond)), refusal.text._text);
			Assert.False(refusal.btnOkay.activeSelf());
			Assert.Equal(40, account.Player.Inventory.FreeDiamond);
			Assert.Empty(Host.Exceptions);
		}
	}
}
