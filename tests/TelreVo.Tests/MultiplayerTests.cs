/*
 * These tests drive the game's multiplayer code without devices, against a GameServer whose relay
 * rooms the games find through connection.json. The constructor resets the host onto the game's
 * Resources folder and a fresh data dir, starts the server on a free loopback port, and writes a
 * connection.json naming only its Url. Dispose stops that server. The first two tests work one
 * MultiplayerManager by hand and switch its current player between the two ends. The UI and stage
 * tests borrow StagePlayTests to reach the map or stage 1, and dispose it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TelreVo.Multiplayer;
using TelreVo.Multiplayer.Bluetooth;
using TelreVo.Multiplayer.Photon;
using TelreVo.Server;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// Multiplayer: games meet in the rooms of the server stand-in's relay, named by its connection.json.
	/// </summary>
	[Collection("Host")]
	public class MultiplayerTests : IDisposable
	{
		/// <summary>
		/// Each test gets its own instance under xUnit, so each test starts its own server here and
		/// stops it in Dispose.
		/// </summary>
		readonly GameServer server;

		public MultiplayerTests()
		{
			Host.Reset();
			// This walks up from the test binary's folder until one holds TelreVo.sln. If no
			// folder up to the root holds it, dir becomes null and Path.Combine throws, so the
			// constructor fails.
			for (string dir = AppContext.BaseDirectory; Host.ResourcesPath == null; dir = Path.GetDirectoryName(dir))
				if (File.Exists(Path.Combine(dir, "TelreVo.sln")))
					Host.ResourcesPath = Path.Combine(dir, "TelreVo", "Resources");
			// The Guid suffix gives every test its own data dir, so preferences and files never
			// carry over between tests.
			Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "MultiplayerTests" + Guid.NewGuid());
			Directory.CreateDirectory(Host.PersistentDataPath);
			// Port 0 lets the OS pick a free port. The probe is stopped at once so the server can
			// bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// No CDN folder is passed, and the connection.json below names no CDN or web address,
			// unlike GameStart.Server.
			server = new GameServer(Host.ResourcesPath, null);
			server.Start(port);
			File.WriteAllText(Path.Combine(Host.PersistentDataPath, "connection.json"), "{\"Url\":\"" + server.Url + "\"}");
		}

		public void Dispose()
		{
			server.Stop();
		}

		[Fact]
		public void AGuestJoinsTheHostsRoomThroughTheRelayAndTheHostTakesItIntoItsLobbyAndGame()
		{
			var go = new GameObject("Multiplayer");
			go.AddComponent<BtManager>();
			// The asserts read devices through BtManager.Instance, so a BtManager sits on the same
			// object as the MultiplayerManager.
			MultiplayerManager manager = go.AddComponent<MultiplayerManager>();
			PtManager host = manager.PtManager;
			// The host end is the manager's own PtManager. The guest end is a separate PtManager
			// with no manager of its own.
			var guest = new PtManager();
			var connected = new List<string>();
			manager.onPlayerConnected = player => connected.Add(player.PlayerId);
			string guestSawHost = null;
			guest.onPtEventDeviceConnected = (id, address) => guestSawHost = id;
			// The guest's incoming broadcasts are handed straight to its lobby-joined handler.
			guest.onPtEventReceivedBroadcast = guest.receivePhotonLobbyPlayerJoined;

			const string hostId = "S^host01", guestId = "C^guest1";
			// The nearby bytes are the manager's VERSION, then "player_host", then the host id,
			// joined in that order. Both ends pass the same bytes to CreateOrJoinRoom.
			byte[] nearby = MultiplayerManager.AppendBytes(MultiplayerManager.AppendBytes(
				BtStreamHelper.PackInt(manager.VERSION), BtStreamHelper.PackString("player_host")), BtStreamHelper.PackString(hostId));

			manager.CurrentPlayer.PlayerId = hostId;
			manager.CurrentPlayer.OverwriteBroadcastDataForPlayer(MultiplayerManager.GetBytes("host data"));
			host.CreateOrJoinRoom(true, nearby);
			// The host's device is kept so it can be put back when the host acts again.
			NetworkDevice hostDevice = manager.CurrentPlayer.Device;

			// Both ends share this process's one MultiplayerManager, so its current player is
			// switched to whichever end acts.
			manager.CurrentPlayer.PlayerId = guestId;
			// The device is cleared before the guest's broadcast data is written. The device that
			// leaves is kept as the guest's, so the two ends hold different devices.
			manager.CurrentPlayer.Device = null;
			manager.CurrentPlayer.OverwriteBroadcastDataForPlayer(MultiplayerManager.GetBytes("guest data"));
			NetworkDevice guestDevice = manager.CurrentPlayer.Device;
			guest.CreateOrJoinRoom(false, nearby);
			// One update lets the guest send its join before the host runs.
			guest.Update();

			manager.CurrentPlayer.PlayerId = hostId;
			manager.CurrentPlayer.Device = hostDevice;
			// Two host frames let the host take the guest in, with the host's id and device
			// restored first.
			Host.Run(2);

			manager.CurrentPlayer.PlayerId = guestId;
			manager.CurrentPlayer.Device = guestDevice;
			// A second guest update picks up what the host sent back, such as the host's device
			// and the room's two players.
			guest.Update();

			Assert.Equal(hostId, host.CurrentRoom.Name);
			Assert.Equal(2, guest.CurrentRoom.Players.Count);
			// Only the guest is reported as connected; the host never counts itself.
			Assert.Equal(new[] { guestId }, connected);
			Assert.Equal(BtManager.ECONNECTION_STATE.ECS_CLIENT, BtManager.Instance.getDevice(guestId).ConnectionState);
			Assert.Equal(hostId, guestSawHost);
			Assert.Equal("host data", MultiplayerManager.GetString(BtManager.Instance.getDevice(hostId).BroadcastData));
			Assert.Contains(manager.LobbyPlayers, player => player.PlayerId == guestId && player.IsConfirmed);

			// The host's message to the server, itself, stays home: the game handles it beside each send.
			Action<byte[]> received = host.onPtEventDataReceived;
			int own = 0;
			host.onPtEventDataReceived = data => own++;
			host.DataSendToSpecific(hostId, new byte[] { 0 });
			Host.Run(2);
			host.onPtEventDataReceived = received;
			// A send to the host's own id comes back zero times through the relay.
			Assert.Equal(0, own);

			// The host starts the shop: the lobby's players are the game's (the stage's rockets are made of them).
			manager.CurrentPlayer.MultiplayerRole = NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER;
			manager.StartShop((int)TelreVo.Game.Shared.eStageId.SBS_MULTIPLAYER_STAGE01);
			Assert.Equal(manager.LobbyPlayers, manager.GamePlayers);
			Assert.Contains(manager.GamePlayers, player => player.PlayerId == guestId);

			guest.Stop();
			host.Stop();
		}

		[Fact]
		public void APlayersFriendPictureMoveReachesTheHostAndTheHostsBroadcastReachesTheOthers()
		{
			var go = new GameObject("Multiplayer");
			go.AddComponent<BtManager>();
			MultiplayerManager manager = go.AddComponent<MultiplayerManager>();
			var moves = new List<int>();
			// Slots are recorded in arrival order, so the expected list is the host's 7 and then
			// the guest's 9.
			manager.onGameEventMoveFriendPic = (player, slot) => moves.Add(slot);

			// The host takes a guest's move and shows it on its own board.
			manager.CurrentPlayer.MultiplayerRole = NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER;
			// Each message is built as a string, turned into bytes with GetBytes, and fed to the
			// matching receive path.
			string toHost = manager.CurrentPlayer.sendSpecificIngameMoveFriendPic("S^host01", 7);
			manager.OnBluetoothReceivedSpecific("C^guest1", MultiplayerManager.GetBytes(toHost));
			// A guest takes the host's broadcast of a move.
			string toAll = manager.CurrentPlayer.sendBroadcastIngameMoveFriendPic("C^guest1", 9);
			manager.OnBluetoothReceivedBroadcast("S^host01", MultiplayerManager.GetBytes(toAll));

			Assert.Equal(new[] { 7, 9 }, moves);
		}

		/// <summary>
		/// A nearby player as its broadcast data gives it: heroes 001 and 002 at level 11, skill level 1.
		/// </summary>
		static NetworkPlayer BroadcastPlayer(string id, NetworkPlayer.EMULTIPLAYER_ROLE role)
		{
			var player = new NetworkPlayer { PlayerId = id, MultiplayerRole = role };
			// The arguments run id, passcode, "-1", stage and name, then hero, level and skill
			// level for the main hero and then the sub hero.
			player.OverwriteBroadcastDataForPlayer(NetworkPlayer.ConstructBroadcastData(id, NetworkPlayer.DEFAULT_PASSCODE, "-1", (int)TelreVo.Game.Shared.eStageId.SBS_MULTIPLAYER_STAGE01, "player",
				(int)TelreVo.Game.Shared.eCharacterId.CBS_CHAR_FOOD_HERO_001, 11, 1, (int)TelreVo.Game.Shared.eCharacterId.CBS_CHAR_FOOD_HERO_002, 11, 1));
			return player;
		}

		[Fact]
		public void ARoomShowsItsHostsHeroesByTheirSkills()
		{
			// The stage setup lives in StagePlayTests. It is disposed in finally so later tests in
			// the Host collection start without its objects.
			StagePlayTests stagePlay = new StagePlayTests();
			try
			{
				stagePlay.StartToMap();
				GameObject panel = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/MULTIPLAYER_ROOM"));
				// The first UIMultiplayerRoom_Item in the panel is used, inactive ones included.
				UIMultiplayerRoom_Item item = panel.GetComponentsInChildren<UIMultiplayerRoom_Item>(true)[0];
				item.Initialize(BroadcastPlayer("S^host01", NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER));
				// Both heroes have skill level 1, and both faces are asserted to be Face_1.
				Assert.Equal("Face_1", item.charMain.sprite.name);
				Assert.Equal("Face_1", item.charSub.sprite.name);
				UIMultiplayerRocket rocket = UnityEngine.Object.FindObjectOfType<UIAreaMap>().rocketItem;
				rocket.SetCharacter(TelreVo.Game.Shared.eCharacterId.CBS_CHAR_FOOD_HERO_001, 11, 1, TelreVo.Game.Shared.eCharacterId.CBS_CHAR_FOOD_HERO_002, 11, 1);
				Assert.Equal("Face_1", rocket.charSub.sprite.name);
				Assert.Empty(Host.Exceptions);
			}
			finally
			{
				stagePlay.Dispose();
			}
		}

		/// <summary>
		/// This makes a named child object under parent, adds one component of type T and returns
		/// that component.
		/// </summary>
		static T Part<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go.AddComponent<T>();
		}

		[Fact]
		public void ALobbySlotLeftByItsPlayerShowsNoneOfItsPicture()
		{
			StagePlayTests stagePlay = new StagePlayTests();
			try
			{
				stagePlay.StartToMap();
				GameObject go = new GameObject("slot");
				// The object stays inactive while its fields are filled. Unity then runs the
				// item's Awake and OnEnable only at SetActive(true), when every reference is set.
				go.SetActive(false);
				var item = go.AddComponent<UIMultiplayerLobby_Item>();
				item.rocketAnim = go.AddComponent<Animation>();
				item.charMain = Part<SpriteRenderer>(go, "charMain");
				item.charSub = Part<SpriteRenderer>(go, "charSub");
				item.profilePicture = Part<SpriteRenderer>(go, "profilePicture");
				item.rocketSprite = Part<ex3DSprite>(go, "rocketSprite");
				item.rocketBelt = Part<ex3DSprite>(go, "rocketBelt");
				item.ribbon = Part<ex3DSprite>(go, "ribbon");
				item.profileOutline = Part<ex3DSprite>(go, "profileOutline");
				item.rocketOverlay = Part<ex3DSprite>(go, "rocketOverlay");
				item.textPlayerNumber = Part<UITextMeshShadow>(go, "textPlayerNumber");
				item.textPlayerName = Part<UITextMeshShadow>(go, "textPlayerName");
				item.textHost = Part<UITextMeshShadow>(go, "textHost");
				item.bubbleOK = Part<Transform>(go, "bubbleOK").gameObject;
				item.bubbleX = Part<Transform>(go, "bubbleX").gameObject;
				item.bubbleDot = Part<Transform>(go, "bubbleDot").gameObject;
				go.SetActive(true);
				item.Initialize();

				item.LoadPlayer(BroadcastPlayer("C^guest1", NetworkPlayer.EMULTIPLAYER_ROLE.EMR_CLIENT), 2);
				Assert.True(item.profilePicture.gameObject.activeSelf && item.bubbleDot.activeSelf && item.rocketOverlay.gameObject.activeSelf);
				// The same slot 2 is loaded again with null. The picture, the dot bubble and the
				// overlay must all turn off.
				item.LoadPlayer(null, 2);
				Assert.False(item.profilePicture.gameObject.activeSelf || item.bubbleDot.activeSelf || item.rocketOverlay.gameObject.activeSelf);
				Assert.Empty(Host.Exceptions);
			}
			finally
			{
				stagePlay.Dispose();
			}
		}

		[Fact]
		public void TheResultsRankingBarShowsItsRankAndItsChest()
		{
			GameObject panel = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/MULTIPLAYER_RESULT_SCORE"));
			UIMultiplayerResultRankingBar bar = panel.GetComponent<UIMultiplayerResultScore>().PrefabRankingBar;
			bar.gameObject.SetActive(true);
			// TextRankingArray is zero-based, so rank 5 reads from index 4 and shows "5th".
			bar.ShowTreasureChest(5, (int)UIMultiplayerResultRankingBar.TreasureBoxRewardType.ERT_WOOD, false);
			Assert.True(bar.GroupTreasureBox.activeInHierarchy);
			Assert.Equal("5th", bar.TextRankingArray[4].GetComponentInChildren<TextMesh>().text);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void APlayerWhoDiedLosesItsDeathPenaltyFromTheScoreThatRanksIt()
		{
			// The dead player cleared more blocks (10 against 8) and carries DeadPenalty 1. It is
			// expected to rank second, with a TotalScore of 5.
			var request = new TelreVo.Game.ServiceModel.Dtos.MultiplayerStageClear
			{
				StageId = TelreVo.Game.Shared.eStageId.SBS_MULTIPLAYER_STAGE01,
				resultData = new List<TelreVo.Game.ServiceModel.Dtos.MultiplayerStageClear.ResultData>
				{
					new TelreVo.Game.ServiceModel.Dtos.MultiplayerStageClear.ResultData { PlayerID = "dead", PlayerIndex = 0, BlockClearCount = 10, DeadPenalty = 1 },
					new TelreVo.Game.ServiceModel.Dtos.MultiplayerStageClear.ResultData { PlayerID = "alive", PlayerIndex = 1, BlockClearCount = 8 },
				}
			};
			var reply = new TelreVo.Game.ServiceModel.Dtos.MultiplayerStageClearResponseDto();
			// The reply is filled through ref, and null is passed as the third argument.
			PlayerHelper.CalculateMultiplayerReward(request, ref reply, null);
			Assert.Equal(new[] { "alive", "dead" }, reply.result.ConvertAll(r => r.PlayerId));
			Assert.Equal(5, reply.result[1].TotalScore);
		}

		[Fact]
		public void TheBossHealthTheAuthorityVerifiedIsTakenWithoutBeingSentBackAsTheLocalPlayersHit()
		{
			StagePlayTests stagePlay = new StagePlayTests();
			try
			{
				stagePlay.StartStage1();
				StageMonster monster = Stage.Current.Monsters[0];
				int hits = 0;
				Stage.Current.Logic.MonsterDamagedEvent += (m, attacker, damage, meta) => hits++;
				MultiplayerStageGameState state = new MultiplayerStageGameState(TelreVo.Game.Shared.eStageId.SBS_MULTIPLAYER_STAGE01);
				// IsFightingBoss is set through reflection, so the sync below runs as in a boss
				// fight.
				typeof(MultiplayerStageGameState).GetProperty("IsFightingBoss").SetValue(state, true);
				float health = monster.Health;
				// The health entry targets the monster by its starting slot. For a health of 100
				// the entry carries 95, and the monster must end at 95.
				state.syncHealthForEntry(new MultiplayerStageGameState.MPBossHealthSyncEntry { SlotId = monster.StartingSlotIndex, CurrentHealth = (int)health - 5 }, null);
				Assert.Equal(health - 5, monster.Health);
				// No damage event is raised, so the synced health is never reported back as the
				// local player's hit.
				Assert.Equal(0, hits);
			}
			finally
			{
				stagePlay.Dispose();
			}
		}

		[Fact]
		public void AWaveWhoseMonstersAreKilledOnTheirWayInEndsItsIntroOnceTheSharedBossIsDown()
		{
			StagePlayTests stagePlay = new StagePlayTests();
			try
			{
				stagePlay.StartStage1();
				WaveSequencer sequencer = new WaveSequencer();
				sequencer.Begin();
				// The loop runs over a copy, so it is unaffected if dying changes Monsters.
				foreach (StageMonster monster in Stage.Current.Monsters.ToArray())
					monster.DieForReal();
				Stage.Current.MultiplayerBossDefeated = true;
				// At most 600 frames run. Each frame ticks the sequencer by Time.deltaTime and
				// then advances the host by one frame.
				for (int i = 0; i < 600 && !sequencer.IsDone; i++)
				{
					sequencer.Tick(Time.deltaTime);
					Host.Frame();
				}
				Assert.True(sequencer.IsDone);
			}
			finally
			{
				stagePlay.Dispose();
			}
		}
	}
}
