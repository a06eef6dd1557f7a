using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

#if UNITY_IPHONE
#endif

using TelreVo.Multiplayer.Photon;
using TelreVo.Multiplayer.Bluetooth;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Multiplayer;
using TelreVo.Game.Shared;
using System.Timers;

namespace TelreVo.Multiplayer
{	
	public class MultiplayerManager : MonoBehaviour
	{
		public enum EMESSAGE_SEQUENCE
		{
			EMB_NULL = 0,
			EMP_LOBBY_REQUEST_JOIN,			//server room create
			EMS_LOBBY_REQUEST_JOIN,			//client room create		
			EMS_LOBBY_PLAYER_JOINED,			//photon impl
			EMP_LOBBY_PLAYER_JOINED,			//photon impl
			EMB_LOBBY_PLAYER_JOIN_FULL,		//Bluetooth message
			EMB_LOBBY_PLAYER_DETAIL,			//Bluetooth message
			EMB_LOBBY_PLAYER_LEAVING,		//Bluetooth message request
			EMB_LOBBY_PLAYER_LEAVE,			//Bluetooth message broadcast
			EMB_LOBBY_CS_UPDATE_BCDATA,		//Bluetooth message request
			EMB_LOBBY_SA_UPDATE_BCDATA,		//Bluetooth message broadcast
			EMB_LOBBY_CA_READY_TO_SHOP,		//Bluetooth message request
			EMB_LOBBY_SA_SHOW_SHOP,			//Bluetooth message broadcast & no Ack needed
			EMB_LOBBY_SA_PLAYER_DETAIL, 		//Bluetooth message broadcast & Ack needed
			EMB_INGAME_SA_GAME_START,		//Bluetooth broadcast poking message
			EMB_INGAME_CS_GAME_LOADED,		//Bluetooth message non broadcast & Ack directly with Start
			EMB_INGAME_CS_ATTACK_BOSS,		//Bluetooth message non broadcast
			EMB_INGAME_SA_ATTACK_BOSS,		//Bluetooth message all broadcast
			EMB_INGAME_CS_BOSS_ATTACKED,		//Bluetooth message non broadcast
			EMB_INGAME_SA_BOSS_ATTACKED,		//Bluetooth message all broadcast
			EMB_INGAME_CS_MONSTER_HEALTH,	//Bluetooth message
			EMB_INGAME_SA_MONSTER_HEALTH,		//Bluetooth message
			EMB_INGAME_CS_MONSTERS_DMGS,	//Bluetooth message
			EMB_INGAME_SA_MONSTER_HEALTH_INFLICT,//Bluetooth message
			EMB_INGAME_CS_MONSTER_KILLED,	//Bluetooth message
			EMB_INGAME_SA_MONSTER_KILLED,	//Bluetooth message
			EMB_INGAME_CS_WAVE_READY,		//Bluetooth message
			EMB_INGAME_SA_WAVE_START,		//Bluetooth message
			EMB_INGAME_CS_WAVE_TAKE,		//Bluetooth message
			EMB_INGAME_SA_WAVE_TAKEN,		//Bluetooth message
			EMB_INGAME_CS_PLAYER_HEALTH,	//Bluetooth message
			EMB_INGAME_SA_PLAYER_HEALTH,	//Bluetooth message
			EMB_INGAME_CS_PLAYER_DIE,		//Bluetooth message
			EMB_INGAME_SA_PLAYER_DIE,		//Bluetooth message
			EMB_INGAME_CS_PLAYER_HEALING,	//Bluetooth message
			EMB_INGAME_SA_PLAYER_HEALING,	//Bluetooth message
			EMB_INGAME_CS_PLAYER_HEALED,		//Bluetooth message
			EMB_INGAME_SA_PLAYER_HEALED,		//Bluetooth message
			EMB_INGAME_CS_WAIT_CONTINUE,		//Bluetooth message
			EMB_INGAME_SA_WAIT_CONTINUE,		//Bluetooth message
			EMB_INGAME_CS_PAID_HEAL,			//Bluetooth message
			EMB_INGAME_SA_PAID_HEAL,			//Bluetooth message
			EMB_INGAME_CS_PLAYER_SKILL_LAUNCH,	//Bluetooth message
			EMB_INGAME_SA_PLAYER_SKILL_ROSTER,	//Bluetooth message
			EMB_INGAME_SA_PLAYER_SKILL_END,		//Bluetooth message
			EMB_INGAME_SA_WAVE_END,
			EMB_ENDGAME_SA_PLAYER_RESULT_SCORE,	//Bluetooth message broadcast
			EMB_ENDGAME_SA_SERVER_RESULT_SCORE,	//Bluetooth message broadcast
			EMB_ENDGAME_SA_PLAYER_ALL_DIE,		//Bluetooth message
			EMB_ENDGAME_CS_READY_RESULT,		//Bluetooth message
			EMB_ENDGAME_SA_READY_RESULT,		//Bluetooth message
			EMB_ENDGAME_SA_GAME_BTWORLD,
			EMS_INGAME_CS_CPRS_INT,
			EMS_INGAME_CS_FRIENDPIC_MOVE,
			EMS_INGAME_SA_FRIENDPIC_MOVE,
        }

		public static string[]		MessageSequence			= {
			"EMB_NULL", 						"EMP_LOBBY_REQUEST_JOIN",		"EMSL_CS_REQ_JOIN",
			"EMSL_SA_PLY_JOIN",					"EMB_LOBBY_PLAYER_JOINED",		"EMB_SA_LOBBY_PLAYER_JOINFULL",
			"EMB_SA_LOBBY_PLAYER_DETAIL", 		"EMB_LOBBY_PLAYER_LEAVING",		"EMB_LOBBY_PLAYER_LEAVE",
			"EMB_LOBBY_CS_UPDATE_BCDATA",		"EMB_LOBBY_SA_UPDATE_BCDATA", 	"EMB_LOBBY_CA_READY_TO_SHOP",
			"EMB_LOBBY_SA_SHOW_SHOP", 			"EMB_LOBBY_SA_PLAYER_DETAIL",	"EMB_INGAME_SA_GAME_START",
			"EMB_INGAME_CS_GAME_LOADED",		"EMB_INGAME_CS_ATTACK_BOSS",	"EMB_INGAME_SA_ATTACK_BOSS",
			"EMB_INGAME_CS_BOSS_ATTACKED",		"EMB_INGAME_SA_BOSS_ATTACKED","EMB_INGAME_CS_MONSTER_HEALTH",
			"EMB_INGAME_SA_MONSTER_HEALTH",		"EMB_INGAME_CS_MONSTERS_DMGS","EMB_INGAME_SA_MONSTER_HEALTH",
			"EMB_INGAME_CS_MONSTER_KILLED",		"EMB_INGAME_SA_MONSTER_KILLED","EMB_INGAME_CS_WAVE_READY",
			"EMB_INGAME_SA_WAVE_START",			"EMB_INGAME_CS_WAVE_TAKE",		"EMB_INGAME_SA_WAVE_TAKEN",
			"EMB_INGAME_CS_PLAYER_HEALTH",		"EMB_INGAME_SA_PLAYER_HEALTH",	"EMB_INGAME_CS_PLAYER_DIE",
			"EMB_INGAME_SA_PLAYER_DIE",			"EMB_INGAME_CS_PLAYER_HEALING",	"EMB_INGAME_SA_PLAYER_HEALING",
			"EMB_INGAME_CS_PLAYER_HEALED",		"EMB_INGAME_SA_PLAYER_HEALED",	"EMB_INGAME_CS_WAIT_CONTINUE",
			"EMB_INGAME_SA_WAIT_CONTINUE",		"EMB_INGAME_CS_PAID_HEAL",		"EMB_INGAME_SA_PAID_HEAL",
			"EMB_INGAME_CS_PLAYER_SKILL_LAUNCH","EMB_INGAME_SA_PLAYER_SKILL_ROSTER","EMB_INGAME_SA_PLAYER_SKILL_END","EMB_INGAME_SA_WAVE_END",
			"EMB_ENDGAME_SA_PLAYER_RESULT_SCORE","EMB_ENDGAME_SA_SERVER_RESULT_SCORE","EMB_ENDGAME_SA_PLAYER_ALL_DIE",
			"EMB_ENDGAME_CS_READY_RESULT",		"EMB_ENDGAME_SA_READY_RESULT","EMB_ENDGAME_SA_GAME_BTWORLD",
			"EMSI_CS_CPRS_INT",					"EMSI_CS_FPIC_MOVE",			"EMSI_SA_FPIC_MOVE"
		};

		private static System.Timers.Timer			photonUpdateTimer;
		public int					VERSION = 1;

		public NetworkPlayer		CurrentPlayer			{get;set;}
		public List<NetworkPlayer> 	ConnectedPeers			{get;private set;}
		public List<NetworkPlayer>	LobbyPlayers			{get;private set;}
		public List<NetworkPlayer>	GamePlayers				{get;private set;}
		public List<NetworkPlayer>	AllPlayers				{get;private set;}
		public List<string>			LeftPlayers				{get;private set;}
		public bool					ServerLeft				{get;private set;}
		public bool					WaitingForContinue		{get;set;}
		public bool					PopupPlayerLeft			{get;set;}
		public List<NetworkPlayer>	WaitingPlayers			{get;set;}
		public int					MinimumPeers			{get;set;}
		public int					MaximumPeers			{get;set;}
		public static MultiplayerManager	Instance			{get;private set;}

		// ServerEvents
		public System.Action<NetworkPlayer> onPlayerConnected { get; set; }
		public System.Action<NetworkPlayer> onPlayerDisconnected { get; set; }
		public System.Action<NetworkPlayer, int> onPlayerJoined { get; set; }
		public System.Action<NetworkPlayer> onPlayerLeft { get; set; }
		
		// LobbyEvents
		public System.Action<NetworkPlayer> onLobbyEventPlayerJoinFull { get; set; }
		public System.Action onLobbyEventPlayerJoinHostLeft { get; set; }
		public System.Action<NetworkPlayer, int, int> onLobbyEventPlayerDetail { get; set; }
		public System.Action<NetworkPlayer, bool> onLobbyEventReadyToShop { get; set; }
		public System.Action<List<NetworkPlayer>> onLobbyEventExtraAllPlayerReadyToShop { get; set; }
		public System.Action<NetworkPlayer, byte[]> onEventUpdateBroadcastData { get; set; }
		public System.Action<List<NetworkPlayer>> onEventShowShop { get; set; }
		
		// GameEvent
		public System.Action<List<NetworkPlayer>> onEventGameStarted { get; set; }
		public System.Action<List<NetworkPlayer>> onEventGameBacktoworld { get; set; }
		public System.Action<NetworkPlayer, int[]> onGameEventMonsterDamagedServerOnly { get; set; }
		public System.Action<NetworkPlayer, int[]> onGameEventMonsterHealthSync { get; set; }
		public System.Action<NetworkPlayer, int, int, int> onGameEventMonsterKilled { get; set; }
		public System.Action<NetworkPlayer, int> onGameEventWaveStart { get; set; }
		public System.Action<NetworkPlayer, int, int, int> onGameEventWaveTakeServerOnly { get; set; }
		public System.Action<NetworkPlayer, int, int, int> onGameEventWaveTaken { get; set; }
		public System.Action<NetworkPlayer> onGameEventShowResult { get; set; }
		public System.Action<NetworkPlayer> onGameEventPlayerDie { get; set; }
		public System.Action<NetworkPlayer> onGameEventPlayerRequestHelp { get; set; }
		public System.Action<NetworkPlayer, NetworkPlayer, int, int> onGameEventPlayerHealing { get; set; }
		public System.Action<NetworkPlayer, NetworkPlayer> onGameEventPlayerReadyToCollect { get; set; }
		public System.Action<NetworkPlayer> onGameEventPlayerHealed { get; set; }
		public System.Action<NetworkPlayer, NetworkPlayer> onGameEventPlayerCollected { get; set; }
		public System.Action<NetworkPlayer, int, int> onGameEventPlayerHpChanged { get; set; }
		public System.Action<List<MultiplayerStageGameState.MPBossHealthSyncEntry>> onGameEventAttackBoss { get; set; }
		public System.Action<List<MultiplayerStageGameState.MPBossHealthSyncEntry>> onGameEventBossAttacked { get; set; }
		public System.Action<List<MultiplayerStageGameState.MPBossHealthSyncEntry>> onGameEventMonsterSyncHealth { get; set; }
		public System.Action<NetworkPlayer, int> onGameEventPlayerHealthServerOnly { get; set; }
		public System.Action<Dictionary<string, int>> onGameEventPlayerHealthSync { get; set; }
		public System.Action<NetworkPlayer, int> onGameEventMoveFriendPic { get; set; }
		public System.Action<List<NetworkPlayer>> onGameEventSkillEnd { get; set; }
		public System.Action<List<MultiplayerFriendResultState.ResultScoreData>> onEndgameEventPlayerResultScore { get; set; }
		public System.Action<List<MultiplayerFriendResultState.ResultScoreData>> onEndgameEventServerResultScore { get; set; }

		private float fForceShowResult = 0.0f;
		private float fForceShowResultMax = 5.0f;
		
		// Advanced Fields
		public PtManager PtManager				{get;private set;}

		public List<FriendDetailsDto> NewMultiplayerBestFriends { get; set; }

		// byte string conversion utilities
		public static byte[] GetBytes (string szData)
		{
			return BtStreamHelper.GetBytes(szData);
		}
		
		public static string GetString (byte[] byData)
		{
			return BtStreamHelper.GetString(byData);
		}
		
		public static byte[] AppendBytes (byte[] byFirst, byte[] bySecond)
		{
			return BtStreamHelper.AppendBytes(byFirst, bySecond);
		}

		public static string[] SplitString (string szData)
		{
			char[] token	= {'~'};
			return szData.Split (token);
		}

		public static bool MatchKey(string key, string message)
		{
			return BtStreamHelper.MatchKey(key, message);
		}
		//------------------------------------------------------------------------------------
		// Public Methods
		//------------------------------------------------------------------------------------
		private void Awake()
		{
			if(Instance == null)
			{
				Instance = this;
				Initialize();
			}			
			
			CreateNewPlayerList();
			
			MinimumPeers = 2;
			MaximumPeers = 5;
			
			Debug.Log("MultiplayerManager.Awake");
		}
		
		// Update is called once per frame
		public void Update ()
		{
			PtManager.Update();
		}
	
		public void TestNearby()
		{
			NearbyDevices.Instance.OnConnected = (bool isOk) => {
				NearbyDevices.Instance.Subscribe();
				NearbyDevices.Instance.Publish(System.Text.Encoding.UTF8.GetBytes("hello"));
			};
			
			NearbyDevices.Instance.OnPublish = () => {
			};

			NearbyDevices.Instance.OnSubscribe = () => {
			};

			NearbyDevices.Instance.OnMessage = (bool isOk, byte[] payload) => {
				if(isOk)
				{	
					NearbyDevices.Instance.Unsubscribe();
				}
			};

			// Initialize advanced NearbyConnection plugin
			NearbyDevices.Instance.Initialize();
		}
	
		public byte[] NearbyDataBroadcast { get; private set; }
		public Dictionary<string, byte[]> NearbyDataCollected { get; private set; }
	
		public void NearbyStart(bool isServer, byte[] byBroadcastData)
		{
			string szPlayerId = Player.Instance.UserState.Summary.PlayerId;
			string szDeviceId = CurrentPlayer.PlayerId;

			if(isServer)
			{
				int iOffset = 0;
				byte[] byVersion = BtStreamHelper.PackInt(VERSION);
				byte[] byPlayerId = BtStreamHelper.PackString(szPlayerId);
				byte[] byDeviceId = BtStreamHelper.PackString(szDeviceId);
				byte[] byData = new byte[byVersion.Length + byPlayerId.Length + byDeviceId.Length + byBroadcastData.Length];
				
				BtStreamHelper.WriteBytes(ref byData, ref iOffset, byVersion);
				BtStreamHelper.WriteBytes(ref byData, ref iOffset, byPlayerId);
				BtStreamHelper.WriteBytes(ref byData, ref iOffset, byDeviceId);
				BtStreamHelper.WriteBytes(ref byData, ref iOffset, byBroadcastData);
				
				NearbyDataBroadcast = byData;
				CurrentPlayer.MultiplayerRole = NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER;

				CurrentPlayer.OverwriteBroadcastDataForPlayer(byBroadcastData);
			}
			else
			{
				NearbyDataBroadcast = null;
				CurrentPlayer.MultiplayerRole = NetworkPlayer.EMULTIPLAYER_ROLE.EMR_CLIENT;

				CurrentPlayer.OverwriteBroadcastDataForPlayer(byBroadcastData);
			}			
			
			NearbyDataCollected = new Dictionary<string, byte[]>();
			NearbyDevices.Instance.OnConnected = onNearbyConnected;
			NearbyDevices.Instance.OnPublish = onNearbyPublish;
			NearbyDevices.Instance.OnSubscribe = onNearbySubscribe;
			NearbyDevices.Instance.OnMessage = onNearbyMessage;
			NearbyDevices.Instance.Initialize();
		}

		public void NearbyStop()
		{
			if(NearbyDataBroadcast != null)
			{
				NearbyDevices.Instance.Unpublish(NearbyDataBroadcast);
				NearbyDataBroadcast = null;
			}
			NearbyDevices.Instance.Unsubscribe();
			NearbyDevices.Instance.Shutdown();
		}
		
		private void onNearbyConnected(bool bOk)
		{
			if(bOk)
			{
				if(NearbyDataBroadcast != null)
				{
					NearbyDevices.Instance.Publish(NearbyDataBroadcast);
				}
				else
				{
					NearbyDevices.Instance.Subscribe();
				}
			}
		}
		
		private void onNearbyPublish()
		{
		}
		
		private void onNearbySubscribe()
		{
		}
		
		private void onNearbyMessage(bool isFound, byte[] pbyPayload)
		{
			DebugPrintNetworkPlayer(ConnectedPeers);
			DebugPrintNetworkPlayer(LobbyPlayers);
			DebugPrintNetworkPlayer(GamePlayers);
			
			int iOffset = 0;
			int iVersion = BtStreamHelper.ReadInt(pbyPayload, ref iOffset);
			if(iVersion != VERSION)	  
			{
				return;
			}

			string szPlayerId = BtStreamHelper.ReadString(pbyPayload, ref iOffset);
			string szDeviceId = BtStreamHelper.ReadString(pbyPayload, ref iOffset);

			string szPrevPlayerId = findPreviousBroadcastedPlayerId(szPlayerId);
			if(szPrevPlayerId != null)
			{
				NearbyDataCollected.Remove(szPrevPlayerId);
				
				NetworkPlayer pRemovePlayer = ConnectedPeers.Find((NetworkPlayer p)=> { return p.PlayerId == szPrevPlayerId; });
				if(pRemovePlayer == null || pRemovePlayer.IsConfirmed)
				{
					return;
				}
				ConnectedPeers.Remove(pRemovePlayer);
				
				if(!isFound)
				{				
					if(onPlayerConnected != null)
					{
						onPlayerConnected(null);
					}
					
					return;
				}
			}
			byte[] byData = BtStreamHelper.ReadBytes(pbyPayload, ref iOffset, (pbyPayload.Length - iOffset));

			NearbyDataCollected.Add(szDeviceId, pbyPayload);
			
			NetworkPlayer player = createNetworkPlayer(szDeviceId, ConnectedPeers, true, NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER);
			player.OverwriteBroadcastDataForPlayer(byData);
			
			if (onPlayerConnected != null)
			{
				onPlayerConnected(player);
			}
		}

		private string findPreviousBroadcastedPlayerId(string szRoomIdToFind)
		{
			foreach(KeyValuePair<string, byte[]> packet in NearbyDataCollected)
			{
				byte[] pbyPayload = packet.Value;

				int iOffset = 0;
				int iVersion = BtStreamHelper.ReadInt(pbyPayload, ref iOffset);	
				
				string szMapPlayerId 	= BtStreamHelper.ReadString(pbyPayload, ref iOffset);

				if(szMapPlayerId.Equals(szRoomIdToFind))
				{
					return packet.Key;					
				}
			}
			
			return null;
		}

		//------------------------------------------------------------------------------------
		// Multiplayer Sound Control
		//------------------------------------------------------------------------------------
		public void StartMultiplayerMapMusic (bool bStopPlaylist)
		{
			if(AudioUtils.OnlyPlaylistController.PlaylistName == "bgm.of.full.course.main")
			{
				AudioUtils.PlayInSequence(bStopPlaylist, new string[]{"BGM_MAP_MULTIPLAYER_00"});
			}
			else
			{
				AudioUtils.OnlyPlaylistController.ChangePlaylist("bgm.of.full.course.main", false);
				AudioUtils.PlayInSequence(bStopPlaylist, new string[]{"BGM_MAP_MULTIPLAYER_00"});
			}
			AudioUtils.FadeInPlaylist();
		}
		public void StopMultiplayerMapMusic()
		{
			AudioUtils.FadeOutPlaylist();
		}
		public void StartMapMusic (bool bStopPlaylist)
		{
			if(AudioUtils.OnlyPlaylistController.PlaylistName == "bgm.of.full.course.main")
			{				
				AudioUtils.PlayInSequence(bStopPlaylist, new string[]{"BGM_MAP_DEFAULT_00"});
			}
			else
			{
				AudioUtils.OnlyPlaylistController.ChangePlaylist("bgm.of.full.course.main", false);
				AudioUtils.PlayInSequence(bStopPlaylist, new string[]{"BGM_MAP_DEFAULT_00"});
			}
			AudioUtils.FadeInPlaylist();
		}
		
		//------------------------------------------------------------------------------------
		// NetworkPlayer
		//------------------------------------------------------------------------------------
		private void CreateNewPlayerList()
		{
			CurrentPlayer.UnconfirmPlayer();
		
			ConnectedPeers 	= new List<NetworkPlayer>();
			LobbyPlayers 	= new List<NetworkPlayer>();
			GamePlayers		= new List<NetworkPlayer>();
			
			AllPlayers		= new List<NetworkPlayer>();
			AllPlayers.Add(CurrentPlayer);
			
			LeftPlayers		= new List<string>();
			
			TestCleanupCallbacks();
			DebugPrintDelegateChain();
		}
		
		private void TestCleanupCallbacks()
		{
			DebugPrintDelegateChain();
			
			// ServerEvents
			onPlayerConnected 					= null;
			onPlayerDisconnected 				= null;
			onPlayerJoined 						= null;
			onPlayerLeft 						= null;
			
			// LobbyEvents
			onLobbyEventPlayerJoinFull 			= null;
			onLobbyEventPlayerJoinHostLeft		= null;
			onLobbyEventPlayerDetail 			= null;
			onLobbyEventReadyToShop 			= null;
			onLobbyEventExtraAllPlayerReadyToShop= null;
			onEventUpdateBroadcastData			= null;
			onEventShowShop						= null;
			
			// GameEvent
			onEventGameStarted 					= null;
			onEventGameBacktoworld				= null;
			onGameEventMonsterDamagedServerOnly	= null;
			onGameEventMonsterHealthSync		= null;
			onGameEventMonsterKilled			= null;
			onGameEventWaveStart				= null;
			onGameEventWaveTakeServerOnly		= null;
			onGameEventWaveTaken				= null;
			onGameEventShowResult				= null;
			onGameEventPlayerDie				= null;
			onGameEventPlayerRequestHelp		= null;
			onGameEventPlayerHealing			= null;
			onGameEventPlayerReadyToCollect		= null;
			onGameEventPlayerHealed				= null;
			onGameEventPlayerCollected			= null;			
			onGameEventPlayerHpChanged			= null;
			onGameEventPlayerHealthServerOnly	= null;
			onGameEventPlayerHealthSync			= null;
			onGameEventMoveFriendPic			= null;
			onGameEventSkillEnd					= null;
			onEndgameEventPlayerResultScore		= null;
			onEndgameEventServerResultScore		= null;
		}

		// MULTIPLAYER
		public void NotifyPlayerLeft(NetworkPlayer pPlayer)
		{
			if(!World.IsMultiplayer) { return; }
			if(!MultiplayerPopupPlayerLeft(pPlayer.PlayerId)) { return; }

			Localization lc = GameData.Instance.Localization;
			string szPlayerName = pPlayer.GetPlayerNameByIndex(true);
			string szMessage = string.Format(lc.Get(eLocalizationId.Multiplayer_Player_Left), szPlayerName);
			string szTitle = "-";
			string szBtnText = GameData.Instance.Localization.Get(eLocalizationId.LABEL_OK);
			string szCloseTxt = GameData.Instance.Localization.Get(eLocalizationId.LABEL_CANCEL);

			if(pPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER ||
				pPlayer.PlayerId == MultiplayerManager.Instance.CurrentPlayer.PlayerId)
			{
				ServerLeft = true;
				PopupPlayerLeft = false;

				// player
				UIMessageBox.Open(szTitle, szMessage, false, 
				()=> { // ok
						GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
						MultiplayerManager.Instance.GoToMain(()=>{ 
							MultiplayerManager.Instance.DisconnectAll();
						});
				}, 
				()=> { // cancel
						MultiplayerManager.Instance.GoToMain(()=>{ 
							MultiplayerManager.Instance.DisconnectAll();
						});
				}, null, 
				szBtnText, szCloseTxt, false);
			
			}
			else if(!ServerLeft
				&& pPlayer != MultiplayerManager.Instance.CurrentPlayer)
			{
				UIMessageBox.Open(szTitle, szMessage, false, 
				()=> { // ok
						GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
				}, 
				()=> { // cancel
				}, null, 
				szBtnText, szCloseTxt, false);			
			}
		}

		public byte[] DisconnectAndReconnect(bool bDisconnect, string sPasscode, int iSelectedLevel)
		{
			if(bDisconnect)
			{
				Instance.DisconnectAll();
			}
			
			string szFacebookId = Player.Instance.UserState.Summary.FacebookId;
			if(szFacebookId == null || szFacebookId.Length == 0) { szFacebookId = "-1"; }
			
			string szPlayerId = Player.Instance.UserState.Summary.PlayerId;
			
			string szGameIdPasscode = "-1";
			if(sPasscode != null)
			{
				szGameIdPasscode = sPasscode.ToString();
			}
			if(World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.JOIN)
			{
				szGameIdPasscode = "-1";
			}
			
			byte[] byBroadcastData = NetworkPlayer.ConstructBroadcastDataFromLunchboxCharacter(szPlayerId, szGameIdPasscode, szFacebookId, iSelectedLevel);
			
			if(World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.JOIN)
			{
				Instance.StartConnection(false, byBroadcastData);
			}
			else
			{
				Instance.StartConnection(true, byBroadcastData);
			}

			return byBroadcastData;
		}
		
		public void GoToMain(System.Action completeCallback = null)
		{
			WorldGameState state = new WorldGameState();

			Shutdown();
			Player.Instance.UserState.MultiplayerRefreshPlayerDto();

			if(SequenceManager.Instance != null && NewMultiplayerBestFriends != null && NewMultiplayerBestFriends.Count > 0)
			{
				GUIOpenSequence multiplayerSummarySeq = new GUIOpenSequence(eGUI_Id.GUI_NULL);
				multiplayerSummarySeq.StartAction = () => {
					GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, (p) => {
						UIMessageBox msgBox = p as UIMessageBox;

						string szTitle = GameData.Instance.Localization.Get(eLocalizationId.Dlg_Title_NewMultiplayerBestFriends);
						string szMessage = GameData.Instance.Localization.Get(eLocalizationId.Dlg_Msg_NewMultiplayerBestFriends);
						string szOkBtnText = GameData.Instance.Localization.Get(eLocalizationId.LABEL_OK);

						string szText = string.Empty;
						for (int i = 0; i < NewMultiplayerBestFriends.Count; i++)
						{
							if (i > 0)
							{
								szText += "\n";
							}
							szText += NewMultiplayerBestFriends[i].Name;
						}

						msgBox._Show(szTitle, szMessage, szText, szOkBtnText);
						msgBox.btnClose.SetActive(false);
						msgBox.SetActive(false);

						NewMultiplayerBestFriends = null;
					});
				};
				SequenceManager.Instance.InsertSequence(multiplayerSummarySeq);
			}

			GameStateManager.Instance.LoadStageMultiplayerSelection ("Main", state,
															new Color32(255, 238, 216, 255),
															false,
															completeCallback);
		}
		
		public void GoToMultiplayerMain(System.Action completeCallback = null)
		{
			World.IsMultiplayer = true;
			Startup();						
			photonUpdateTimer.Enabled = true;
			
			MultiplayerWorldGameState state = new MultiplayerWorldGameState();
			GameStateManager.Instance.LoadStageMultiplayerSelection ("MultiplayerMain", state,
				new Color32(255, 238, 216, 255),
				false,
				() => {
					if(completeCallback != null)
					{
						completeCallback();
					}
					photonUpdateTimer.Enabled = false;
				});
		}
		
		public void LoadStage(eStageId stageId, int skillRank2DiamondCost, int skillRank3DiamondCost)
		{
			MultiplayerStageGameState state = new MultiplayerStageGameState(stageId);

			state.Preloaded += () => {
				Stage.Current.Logic.SkillRank2DiamondCost = skillRank2DiamondCost;
				Stage.Current.Logic.SkillRank3DiamondCost = skillRank3DiamondCost;
			};

			photonUpdateTimer.Enabled = true;			
			GameStateManager.Instance.LoadStageMultiplayerSelection ("NormalStage", state, 
																new Color32(255, 238, 216, 255),
																false,
																()=>{
																	photonUpdateTimer.Enabled = false;
																});
		}
		
		
		//------------------------------------------------------------------------------------
		// Public misc
		//------------------------------------------------------------------------------------
		public void Initialize()
		{
			Debug.Log("MultiplayerManager.Initialize");
			CurrentPlayer = new NetworkPlayer();
			PtManager = new PtManager();			
			photonUpdateTimer = new System.Timers.Timer(100);
			photonUpdateTimer.Elapsed += new ElapsedEventHandler(OnServicePhoton);
			photonUpdateTimer.Enabled = false;
			
			PtManager.onPtEventDeviceConnected += OnBluetoothDeviceConnected;
			PtManager.onPtEventDeviceDisconnected += OnBluetoothDeviceDisconnected;
			PtManager.onPtEventDataReceived += OnBluetoothDataReceived;
			PtManager.onPtEventAndroidDiscoverability += OnBluetoothAndroidDiscoverabilityChanged;
			PtManager.onPtEventReceivedSpecific += OnBluetoothReceivedSpecific;
			PtManager.onPtEventReceivedBroadcast += OnBluetoothReceivedBroadcast;
		}		
		
		public void Startup()
		{
			PopupPlayerLeft = true;
			CreateNewPlayerList();
			PtManager.Start();		
		}
		public void Shutdown()
		{
			PopupPlayerLeft = false;
			CreateNewPlayerList();
			PtManager.Stop();
		}
		
		public void DisconnectAll()
		{
			BtManager.Instance.DisconnectAll();
			CreateNewPlayerList();
			
			NearbyStop();
			
			bool result = PtManager.OpLeaveRoom();
		}

		public void StartConnection( bool isServer, byte[] pbyBroadcastData )
		{
			BtManager.Instance.OpenForConnection = true;
			
			ServerLeft = false;
			
			if(isServer)
			{
				CurrentPlayer.MultiplayerRole = NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER;
			}
			else
			{
				CurrentPlayer.MultiplayerRole = NetworkPlayer.EMULTIPLAYER_ROLE.EMR_CLIENT;
			}

			CurrentPlayer.PlayerId = BtManager.GenerateDeviceId(isServer);

			ConnectedPeers.Clear();
			LobbyPlayers.Clear();
			GamePlayers.Clear();
			AllPlayers.Clear();
			LeftPlayers.Clear();

			AllPlayers.Add(CurrentPlayer);
			LobbyPlayers.Add(CurrentPlayer);

			// start up server discoverability and client detection
			NearbyStart(isServer, pbyBroadcastData);
			if(isServer)
			{
				PtManager.CreateOrJoinRoom(isServer, NearbyDataBroadcast);
			}
		}
		
		public void StartShop(int iStageId)
		{
			SendActStartShop(iStageId);
		}
		
		public void DisconnectUnconfirmedPeers()
		{
			Debug.Log("MultiplayerManager.DisconnectUnconfirmedPeers: " + ConnectedPeers.Count);
			DebugPrintNetworkPlayer(ConnectedPeers);
			for(int i = 0; i < ConnectedPeers.Count; i++)
			{
				NetworkPlayer player = ConnectedPeers[i];
				if (!player.IsConfirmed)
				{
					player.disconnect();
					ConnectedPeers.Remove(player);
					i--;
				}
			}
			DebugPrintNetworkPlayer(LobbyPlayers);
			for(int i = 0; i < LobbyPlayers.Count; i++)
			{
				NetworkPlayer player = LobbyPlayers[i];
				if (!player.IsConfirmed)
				{
					player.disconnect();
					LobbyPlayers.Remove(player);
					i--;
				}
			}
			
			DebugPrintNetworkPlayer(GamePlayers);
			for(int i = 0; i < GamePlayers.Count; i++)
			{
				NetworkPlayer player = GamePlayers[i];
				if (!player.IsConfirmed)
				{
					player.disconnect();
					GamePlayers.Remove(player);
					i--;
				}
			}
			DebugPrintNetworkPlayer(AllPlayers);
			for(int i = 0; i < AllPlayers.Count; i++)
			{
				NetworkPlayer player = AllPlayers[i];
				if (!player.IsConfirmed)
				{
					player.disconnect();
					AllPlayers.Remove(player);
					i--;
				}
			}
		}
		
		public void SendActLeaveGame()
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadLobbyPlayerLeave(CurrentPlayer);
				receiveBroadLobbyPlayerLeave(CurrentPlayer.PlayerId, byMessage);
			}
			else
			{
				pServer.sendSpecLobbyPlayerLeaving(pServer.PlayerId, CurrentPlayer.PlayerId);
			}
		}

		public void SendActUpdateBroadcastData(byte[] byBroadcastData)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			
			//I am server or I am pServer already left, go broadcast myself
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER 
				|| pServer.PlayerId.Equals(CurrentPlayer.PlayerId))
			{
				byte[] byPlayerId = BtStreamHelper.PackString(CurrentPlayer.PlayerId);
				byte[] byMessage = new byte[byPlayerId.Length + byBroadcastData.Length];
				
				int iOffset = 0;
				BtStreamHelper.WriteBytes(ref byMessage, ref iOffset, byPlayerId);
				BtStreamHelper.WriteBytes(ref byMessage, ref iOffset, byBroadcastData);
				
				byte[] byParam = pServer.sendBroadUpdateBroadcastData(byMessage);
				receiveBroadUpdateBroadcastData(CurrentPlayer.PlayerId, byParam);
			}
			else
			{
				pServer.sendSpecUpdateBroadcastData(pServer.PlayerId, CurrentPlayer.PlayerId, byBroadcastData);
			}
		}
		
		public void SendActReadyToShop(bool bReady)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			byte[] byMessage = CurrentPlayer.sendAllLobbyReadyToShop(pServer.PlayerId, CurrentPlayer.PlayerId, bReady);
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				receiveAllLobbyReadyToShop(CurrentPlayer.PlayerId, byMessage);
			}
		}

		public void SendActStartShop(int iStageId)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{				
				byte[] byMessage = CurrentPlayer.sendBroadLobbyShowShop(iStageId);
				receiveBroadLobbyShowShop(CurrentPlayer.PlayerId, byMessage);
			}
		}

		public void SendEventReadyToStart()
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }			
			DebugPrintNetworkPlayer(ConnectedPeers);
			DebugPrintNetworkPlayer(LobbyPlayers);
			DebugPrintNetworkPlayer(GamePlayers);	
			byte[] byMessage = CurrentPlayer.sendSpecLobbyGameLoaded(pServer.PlayerId);
			receiveSpecLobbyGameLoaded(CurrentPlayer.PlayerId, byMessage);
		}

		public void SendActIngamePlayerDie(MultiplayerFriendResultState.ResultScoreData myResultData)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngamePlayerDie(CurrentPlayer.PlayerId);
				if(byMessage != null)
				{
					receiveBroadIngamePlayerDie(CurrentPlayer.PlayerId, byMessage);
				}		
			}
			else
			{
				CurrentPlayer.sendSpecIngamePlayerDie(pServer.PlayerId, CurrentPlayer.PlayerId, myResultData);
			}
		}
		
		public void SendActIngameReadyToShowResult( MultiplayerFriendResultState.ResultScoreData myResultData )
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				CurrentPlayer.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_WAIT_RESULT;
				bool isAllPlayerReady = CheckAllPlayerState(NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_WAIT_RESULT,
															GamePlayers);
				if(isAllPlayerReady || fForceShowResult >= fForceShowResultMax) 
				{
					fForceShowResult = 0.0f;
					byte[] byMessage = CurrentPlayer.sendBroadEndgameReadyToShowResult();
					receiveBroadEndgameReadyToShowResult(CurrentPlayer.PlayerId, byMessage);
				}
				else
				{
					fForceShowResult++;
				}
			}
			else
			{
				pServer.sendSpecEndgameReadyToShowResult(pServer.PlayerId, myResultData);
			}
		}

		public void SendEventPlayerRequestHelp()
		{
		}

		public void SendActIngameAttackBoss(List<MultiplayerStageGameState.MPBossHealthSyncEntry> attacks)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngameAttackBoss(attacks);
				receiveBroadIngameAttackBoss(CurrentPlayer.PlayerId, byMessage);
			}
			else
			{
				byte[] byMessage = CurrentPlayer.sendSpecIngameAttackBoss(pServer.PlayerId, attacks);
				receiveSpecIngameAttackBoss(CurrentPlayer.PlayerId, byMessage);
			}
		}

		public void SendActIngameAttackBossVerified(List<MultiplayerStageGameState.MPBossHealthSyncEntry> attacks)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngameBossAttacked(attacks);
				receiveBroadIngameBossAttacked(CurrentPlayer.PlayerId, byMessage);
			}
			else
			{
				CurrentPlayer.sendSpecIngameBossAttacked(pServer.PlayerId, attacks);
			}
		}
		
		public void SendActIngameMonsterHealthSync(List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngameMonsterHealthSync(entries);
				receiveBroadIngameMonsterHealthSync(CurrentPlayer.PlayerId, byMessage);
			}
			else
			{
				byte[] byMessage = CurrentPlayer.sendSpecIngameMonsterHealthSync(pServer.PlayerId, entries);
				receiveSpecIngameMonsterHealthSync(CurrentPlayer.PlayerId, byMessage);
			}
		}

		public void SendActMonsterKilled(int iMonsterId, int iWaveId, int iNextWaveId)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}

			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			byte[] byMessage = pServer.sendSpecIngameMonsterKilled(pServer.PlayerId, iMonsterId, iWaveId, iNextWaveId);
			receiveSpecIngameMonsterKilled(CurrentPlayer.PlayerId, byMessage);
		}
		
		public void SendActReadyToSpawnWave(int iWaveId)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}

			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			byte[] byMessage = pServer.sendSpecIngameWaveReady(pServer.PlayerId, iWaveId);
			receiveSpecIngameWaveReady(CurrentPlayer.PlayerId, byMessage);
		}
		
		public void SendActHealFriend(string szFriendId, int iBlockCount)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngamePlayerHealing(iBlockCount, CurrentPlayer.PlayerId, szFriendId);
				if(byMessage != null)
				{
					receiveBroadIngamePlayerHealing(CurrentPlayer.PlayerId, byMessage);
				}
			}
			else
			{
				CurrentPlayer.sendSpecIngamePlayerHealing(pServer.PlayerId, iBlockCount, CurrentPlayer.PlayerId, szFriendId);
			}
		}

		public void SendActHealed()
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngamePlayerHealed(CurrentPlayer.PlayerId);
				receiveBroadIngamePlayerHealed(CurrentPlayer.PlayerId, byMessage);
			}
			else
			{
				CurrentPlayer.sendSpecIngamePlayerHealed(pServer.PlayerId, CurrentPlayer.PlayerId);
			}
		}

		public void SendActWaitForContinue(bool bWait)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}

			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				NetworkPlayer player = WaitingPlayers.Find((NetworkPlayer p)=>p.PlayerId.Equals(CurrentPlayer.PlayerId));
				if (bWait) {
					if (player == null){
						WaitingPlayers.Add(CurrentPlayer);
					}
				} else {
					WaitingPlayers.Remove(CurrentPlayer);
				}
				
				byte[] byMessage = CurrentPlayer.sendBroadIngameWaitForContinue(WaitingPlayers);
				receiveBroadIngameWaitForContinue(CurrentPlayer.PlayerId, byMessage);
			}
			else
			{
				CurrentPlayer.sendSpecIngameWaitForContinue(pServer.PlayerId, bWait);
			}
		}
		
		public void SendActPaidHeal(string szPlayerId)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngamePaidHeal(szPlayerId);
				receiveBroadIngamePaidHeal(szPlayerId, byMessage);
			}
			else
			{
				CurrentPlayer.sendSpecIngamePaidHeal(pServer.PlayerId, szPlayerId);
			}
		}
		
		public void SendActSpecPlayerHealth(int iMyHealth)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			byte[] byMessage = CurrentPlayer.sendSpecIngamePlayerHealth(pServer.PlayerId, iMyHealth);
			receiveSpecIngamePlayerHealth(CurrentPlayer.PlayerId, byMessage);
		}
		
		public void SendActBroadPlayerHealth(Dictionary<string, int> pDictPlayersHealth)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}

			if(CurrentPlayer.MultiplayerRole != NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)	{		return;		}
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			byte[] byMessage = CurrentPlayer.sendBroadIngamePlayerHealth(pDictPlayersHealth);
			receiveBroadIngamePlayerHealth(CurrentPlayer.PlayerId, byMessage);
		}
		
		public void SendEventSlotPopped(List<HexCoord> slots)
		{
		}
		
		public void SendEventMoveFriendPic(int iTargetSlotId)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}

			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			string byMessage = pServer.sendSpecificIngameMoveFriendPic(pServer.PlayerId, iTargetSlotId);
			receiveSpecificIngameMoveFriendPic(CurrentPlayer.PlayerId, byMessage);
		}
		
		// EVENT_GIMMICK
		// broadcasting
		public void SendActSkillLaunch()
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				MultiplayerStageFriendController.Instance.SkillComboHud.SkillLaunch(CurrentPlayer);
				byte[] byMessage = CurrentPlayer.sendBroadIngameSkillLaunch();
				if(byMessage != null)
				{
					receiveBroadIngameSkillLaunch(CurrentPlayer.PlayerId, byMessage);
				}
			}
			else
			{
				CurrentPlayer.sendSpecIngameSkillLaunch(pServer.PlayerId);
			}
		}

		public void SendActSkillEnd()
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngameSkillEnd();
				if(byMessage != null)
				{
					receiveBroadIngameSkillEnd(CurrentPlayer.PlayerId, byMessage);
				}
			}
		}

		public bool SendActEndGamePlayerResultScore(MultiplayerFriendResultState.ResultScoreData myResult)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return false;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			bool isAllPlayerReady = CheckAllPlayerState(NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_WAIT_RESULT, GamePlayers);
			if(isAllPlayerReady && CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				List< MultiplayerFriendResultState.ResultScoreData > resultList = new List<MultiplayerFriendResultState.ResultScoreData>();
				MultiplayerStageFriend[] stageFriends = MultiplayerStageFriendController.Instance.stageFriends;
				foreach (MultiplayerStageFriend p in stageFriends) {
					if(p != null && p.ResultData != null) {
						resultList.Add(p.ResultData);
					}
				}
				byte[] byMessage = CurrentPlayer.sendBroadEndgamePlayerResultScore(resultList);
				if(byMessage != null) {
					receiveBroadEndgamePlayerResultScore(CurrentPlayer.PlayerId, byMessage);
				}
				return true;
			}
			return false;
		}
		public bool SendActEndGameServerResultScore(List< MultiplayerFriendResultState.ResultScoreData > resultsFromServer)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return false;
			}
			 
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadEndgameServerResultScore(resultsFromServer);
				if(byMessage != null) {
					receiveBroadEndgameServerResultScore(CurrentPlayer.PlayerId, byMessage);
				}
				return true;
			}
			return false;
		}

		public void SendActIngameWaveTake(NetworkPlayer pTaker, int iDefeatedWaveId, int iTakenWaveId, int iNextAvailableWaveId)
		{
			// do nothing if server already left
			if(ServerLeft)
			{
				return;
			}
			
			NetworkPlayer pServer = getNetworkPlayerConnectedServer();
			if(pServer == null) { pServer = CurrentPlayer; }

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngameWaveTaken(pTaker.PlayerId, iDefeatedWaveId, iTakenWaveId, iNextAvailableWaveId);
				receiveBroadIngameWaveTaken(CurrentPlayer.PlayerId, byMessage);
			}
			else
			{
				byte[] byMessage = CurrentPlayer.sendSpecIngameWaveTake(pServer.PlayerId, iDefeatedWaveId, iTakenWaveId, iNextAvailableWaveId);
				receiveSpecIngameWaveTake(CurrentPlayer.PlayerId, byMessage);
			}
		}

		
		public int CountAllPlayerState(NetworkPlayer.EMULTIPLAYER_GAMESTATE eState, List<NetworkPlayer> playerList)
		{
			int iTotalPlayer = 0;
			
			if(playerList != null)
			{
				for(int i = 0; i < playerList.Count; i++)
				{
					NetworkPlayer pPlayer = playerList[i];
					
					if(pPlayer.CurrentGameState == eState)
					{
						iTotalPlayer++;
					}
				}
			}
			return iTotalPlayer;
		}
		
		public bool CheckAllPlayerState(NetworkPlayer.EMULTIPLAYER_GAMESTATE eState, List<NetworkPlayer> playerList, int iComparison = 0)
		{
			bool bReady = true;
			
			if(playerList == null || playerList.Count == 0)
			{
				return false;
			}
			
			for(int i = 0; i < playerList.Count; i++)
			{
				NetworkPlayer pPlayer = playerList[i];
				if (pPlayer.IsDummy){
					bReady = true;
					break;
				}
				
				if (iComparison == 0)
				{
					if(pPlayer.CurrentGameState != eState)
					{
						bReady = false;
						break;
					}
				}
				else if (iComparison < 0)
				{
					if(pPlayer.CurrentGameState > eState)
					{
						bReady = false;
						break;
					}
				}
				else 
				{
					if(pPlayer.CurrentGameState < eState)
					{
						bReady = false;
						break;
					}
				}
			}
			if (bReady == false){	DebugPrintNetworkPlayer(playerList);	}
			return bReady;
		}
		
		public void ChangeAllPlayerState(NetworkPlayer.EMULTIPLAYER_GAMESTATE eState, List<NetworkPlayer> playerList)
		{
			if(playerList == null || playerList.Count == 0)
			{
				return;
			}
			
			playerList.ForEach((NetworkPlayer player)=>
			{
				player.CurrentGameState = eState;
			});
		}
		
		public NetworkPlayer getNetworkPlayerConnectedServer()
		{
			NetworkPlayer pServer = null;
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				pServer = CurrentPlayer;
				return pServer;
			}
			
			for(int i = 0; i < ConnectedPeers.Count; i++)
			{
				if(ConnectedPeers[i].MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
				{
					pServer = ConnectedPeers[i];
					return pServer;
				}
			}
			
			return pServer;
		}
		
		public NetworkPlayer getNetworkPlayerByDeviceId(string szDeviceId, List<NetworkPlayer> playerList)
		{
			return playerList.Find((NetworkPlayer peer)=>{return peer.PlayerId == szDeviceId;});
		}
		
		public NetworkPlayer getNetworkPlayerByPlayerIndex(int iPlayerIndex, List<NetworkPlayer> playerList)
		{
			return playerList.Find((NetworkPlayer peer)=>{return peer.PlayerIndex == iPlayerIndex;});
		}
		
		public NetworkPlayer CreatePlayer(string actorName, int actorNumber, bool isLocal, ExitGames.Client.Photon.Hashtable actorProperties)
		{
			return new NetworkPlayer(actorName, actorNumber, isLocal, actorProperties);
		}
		
		public NetworkPlayer createNetworkPlayer(string szDeviceId, List<NetworkPlayer> playerList, bool bCreateWithoutDevice, NetworkPlayer.EMULTIPLAYER_ROLE eRole)
		{
			Debug.Log("MultiplayerManager.createNetworkPlayer: " + szDeviceId);
			NetworkPlayer player = getNetworkPlayerByDeviceId(szDeviceId, playerList);
			if(player != null)
			{
				return player;
			}
			
			player = getNetworkPlayerByDeviceId(szDeviceId, AllPlayers);
			bool bNewPlayer = false;
			if(player == null)
			{
				bNewPlayer = true;
				player = CreatePlayer(szDeviceId, -1, true, null);
			}
			
			player.PlayerId = szDeviceId;
			
			BtDevice device = BtManager.Instance.getDevice(szDeviceId);
			if(device == null && !bCreateWithoutDevice)
			{
				Debug.Log("MultiplayerManager.createNetworkPlayer UNABLE TO FIND DEVICE! " + szDeviceId);
				return null;
			}
			
			player.Device = device;
			player.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_NONE;
			player.MultiplayerRole = eRole;
			playerList.Add(player);
			if(bNewPlayer)
			{
				AllPlayers.Add(player);
			}
			
			return player;
		}
		
		public NetworkPlayer removeNetworkPlayer(string szDeviceId, List<NetworkPlayer> playerList = null)
		{
			Debug.Log("MultiplayerManager.removeNetworkPlayer: " + szDeviceId);
			List<NetworkPlayer> list = playerList;
			if(list == null) { list = AllPlayers; }
			
			NetworkPlayer player = getNetworkPlayerByDeviceId(szDeviceId, list);
			if(player != null)
			{
				player.IsConfirmed = false;
				list.Remove(player);
				ConnectedPeers.Remove(player);
				LobbyPlayers.Remove(player);
				GamePlayers.Remove(player);
			}
			
			Debug.Log("MultiplayerManager.removeNetworkPlayer: RESULT: " + player);
			return player;
		}
		
		public void DebugPrintNetworkPlayer(List<NetworkPlayer> playerList)
		{
			int iCount = playerList.Count;
			Debug.Log("MultiplayerManager.DebugPrintNetworkPlayer: COUNT: " + iCount + " CurrentPlayer: " + CurrentPlayer);
			for(int i = 0; i < iCount; i++)
			{
				NetworkPlayer p = playerList[i];
				Debug.Log("[MultiplayerManager] DebugPrintNetworkPlayer: " + p);
			}
			
			PtManager.DebugPrintAllPlayersInRoom();
		}
		
		public void DebugPrintNetworkPlayerCurrentGameState(List<NetworkPlayer> playerList)
		{
			PtManager.DebugPrintAllPlayersInRoom();	
		}

		public bool IsGamePlayerCharacter(eCharacterId character)
		{
			for(int i = 0; i < GamePlayers.Count; i++)
			{
				NetworkPlayer player = GamePlayers[i];
				if(player.PlayerDto.MainHero != null &&
					player.PlayerDto.MainHero.Id == character)
				{
					return true;
				}				
				if(player.PlayerDto.SubHero != null &&
					player.PlayerDto.SubHero.Id == character)
				{
					return true;
				}
			}
			return false;
		}

		public void DebugPrintPlayerSummaryAndLunchBoxItem()
		{
			string szPlayerId = Player.Instance.UserState.Summary.PlayerId;
			
			PlayerSummaryDto pDto 	= Player.Instance.UserState.Summary;
			DebugPrintCharacterInfo(pDto.MainHero, pDto.SubHero);
			
			List<LunchBoxItem> pLunch = Player.Instance.UserState.GetLunchBoxItems();
			for(int i = 0; i < pLunch.Count; i++)
			{
				DebugPrintCharacterInfo(pLunch[i].Main.Dto, pLunch[i].Sub.Dto);
			}
		}

		public void DebugPrintCharacterInfo(CharacterDto cdMain, CharacterDto cdSub)
		{
			if(cdMain != null)
			{
				eElementTypeId eMainElementType = GameData.Instance.CharacterData.GetProperties(cdMain.Id).elementType;
			}
			if(cdSub != null)
			{
				eElementTypeId eSubElementType = GameData.Instance.CharacterData.GetProperties(cdSub.Id).elementType;
			}
		}

		public void DebugPrintProgressionDto(List<ProgressionDto> dto = null)
		{
			if(dto == null) { dto = Player.Instance.UserState.Progression; }

			for(int i = 0; i < dto.Count; i++)
			{
				ProgressionDto pd = dto[i];
				if(pd == null || pd.UnlockedEventAreas == null || pd.UnlockedStages == null)
				{
					continue;
				}
			}
		}
		
		public void DebugPrintDelegateChain()
		{
		}
		
		//------------------------------------------------------------------------------------
		// Bluetooth Events
		//------------------------------------------------------------------------------------
		public void OnBluetoothDeviceConnected(string szDeviceId, string szDeviceAddress)
		{
			BtDevice device = BtManager.Instance.getDevice(szDeviceId);
			NetworkPlayer player = createNetworkPlayer(szDeviceId, ConnectedPeers, false, (NetworkPlayer.EMULTIPLAYER_ROLE)device.ConnectionState);
			
			if (onPlayerConnected != null)
			{
				onPlayerConnected(player);
			}
		}
		
		public void OnBluetoothDeviceDisconnected(string szDeviceId, string szDeviceAddress)
		{
			NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szDeviceId, AllPlayers);
			if (onPlayerDisconnected != null && pPlayer != null)
			{
				onPlayerDisconnected(pPlayer);
			}
			
			if(pPlayer != null && CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadLobbyPlayerLeave(pPlayer);
				receiveBroadLobbyPlayerLeave(CurrentPlayer.PlayerId, byMessage);
			}
			
			if(pPlayer != null)
			{
				string szLeftId = LeftPlayers.Find((string s)=>pPlayer.PlayerId == s);
				if(szLeftId == null) 
				{
					LeftPlayers.Add(pPlayer.PlayerId);
				}
			}
			
			removeNetworkPlayer(szDeviceId, null);
		}
		
		public void OnBluetoothDataReceived(byte[] byRawData)
		{
		}
		
		public void OnBluetoothAndroidDiscoverabilityChanged(int iServer, int iStart)
		{
			if(CurrentPlayer.CurrentGameState == NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_LOBBY &&
			    iStart == 0)
			{
				BtManager.Instance.ExtendDiscoverability();
			}
		}
		
		public void OnBluetoothReceivedSpecific(string szSenderId, byte[] byData)
		{
			// message
			string szMessage = GetString(byData);
			
			Debug.Log("MultiplayerManager.OnBluetoothReceivedSpecific: " + (EMESSAGE_SEQUENCE)byData[0]);
			Debug.Log("MultiplayerManager.OnBluetoothReceivedSpecific: " + szSenderId + ", " + szMessage);
			
			if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_PLAYER_LEAVING)
			{
				receiveSpecLobbyPlayerLeaving(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_CS_UPDATE_BCDATA)
			{
				receiveSpecUpdateBroadcastData(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_CA_READY_TO_SHOP)
			{
				receiveAllLobbyReadyToShop(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_GAME_LOADED)
			{
				receiveSpecLobbyGameLoaded(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_ATTACK_BOSS)
			{
				receiveSpecIngameAttackBoss(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_BOSS_ATTACKED)
			{
				receiveSpecIngameBossAttacked(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_MONSTER_HEALTH)
			{
				receiveSpecIngameMonsterHealthSync(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_MONSTERS_DMGS)
			{
				receiveSpecIngameMonstersDamages(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_MONSTER_KILLED)
			{
				receiveSpecIngameMonsterKilled(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_WAVE_READY)
			{
				receiveSpecIngameWaveReady(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_WAVE_TAKE)
			{
				receiveSpecIngameWaveTake(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_HEALTH)
			{
				receiveSpecIngamePlayerHealth(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_DIE)
			{
				receiveSpecIngamePlayerDie(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_HEALING)
			{
				receiveSpecIngamePlayerHealing(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_HEALED)
			{
				receiveSpecIngamePlayerHealed(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_WAIT_CONTINUE)
			{
				receiveSpecIngameWaitContinue(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_PAID_HEAL)
			{
				receiveSpecIngamePaidHeal(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_SKILL_LAUNCH)
			{
				receiveSpecIngameSkillLaunch(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_ENDGAME_CS_READY_RESULT)
			{
				receiveSpecEndgameReadyToShowResult(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMP_LOBBY_REQUEST_JOIN)
			{
				PtManager.receivePhotonLobbyRequestJoin(szSenderId, byData);
			}
			else if(MatchKey(MessageSequence[(int)EMESSAGE_SEQUENCE.EMS_LOBBY_REQUEST_JOIN], szMessage))
			{
			}
			else if(MatchKey(MessageSequence[(int)EMESSAGE_SEQUENCE.EMS_INGAME_CS_CPRS_INT], szMessage))
			{
				receiveSpecificIngameCompressedInt(szSenderId, szMessage);
			}
			else if(MatchKey(MessageSequence[(int)EMESSAGE_SEQUENCE.EMS_INGAME_CS_FRIENDPIC_MOVE], szMessage))
			{
				receiveSpecificIngameMoveFriendPic(szSenderId, szMessage);
			}
		}
		
		public void OnBluetoothReceivedBroadcast(string szSenderId, byte[] byData)
		{
			// message
			string szMessage = GetString(byData);
			
			Debug.Log("MultiplayerManager.OnBluetoothReceivedBroadcast: " + (EMESSAGE_SEQUENCE)byData[0]);
			Debug.Log("MultiplayerManager.OnBluetoothReceivedBroadcast: " + szSenderId + ", " + szMessage);
			
			NetworkPlayer pPeerPlayer = getNetworkPlayerByDeviceId(szSenderId, ConnectedPeers);
			
			if(byData[0] == (int)EMESSAGE_SEQUENCE.EMP_LOBBY_PLAYER_JOINED)
			{            
				PtManager.receivePhotonLobbyPlayerJoined(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_PLAYER_JOIN_FULL)
			{            
				receiveSpecLobbyPlayerJoinFull(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_PLAYER_DETAIL)
			{            
				receiveBroadLobbyLobbyPlayerDetail(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_PLAYER_LEAVE)
			{            
				receiveBroadLobbyPlayerLeave(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_SA_UPDATE_BCDATA)
			{
				receiveBroadUpdateBroadcastData(szSenderId, byData);
			}		
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_SA_SHOW_SHOP)
			{
				receiveBroadLobbyShowShop(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_SA_PLAYER_DETAIL)
			{
				receiveBroadLobbyGamePlayerDetail(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_LOBBY_CA_READY_TO_SHOP)
			{
				receiveAllLobbyReadyToShop(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_GAME_START)
			{
				receiveBroadIngameGameStart(szSenderId, byData);
			}		
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_ATTACK_BOSS)
			{
				receiveBroadIngameAttackBoss(szSenderId, byData);
			}		
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_BOSS_ATTACKED)
			{
				receiveBroadIngameBossAttacked(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_MONSTER_HEALTH)
			{
				receiveBroadIngameMonsterHealthSync(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_MONSTER_HEALTH_INFLICT)
			{
				receiveBroadIngameMonsterHealthSyncInflict(szSenderId, byData);
			}			
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_MONSTER_KILLED)
			{
				receiveBroadIngameMonsterKilled(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_WAVE_START)
			{
				receiveBroadIngameWaveStart(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_WAVE_TAKEN)
			{
				receiveBroadIngameWaveTaken(szSenderId, byData);
			}	
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_HEALTH)
			{
				receiveBroadIngamePlayerHealth(szSenderId, byData);
			}		
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_DIE)
			{
				receiveBroadIngamePlayerDie(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_HEALING)
			{
				receiveBroadIngamePlayerHealing(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_HEALED)
			{
				receiveBroadIngamePlayerHealed(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_WAIT_CONTINUE)
			{
				receiveBroadIngameWaitForContinue(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_PAID_HEAL)
			{
				receiveBroadIngamePaidHeal(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_SKILL_ROSTER)
			{
				receiveBroadIngameSkillLaunch(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_SKILL_END)
			{
				receiveBroadIngameSkillEnd(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_PLAYER_RESULT_SCORE)
			{
				receiveBroadEndgamePlayerResultScore(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_SERVER_RESULT_SCORE)
			{
				receiveBroadEndgameServerResultScore(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_PLAYER_ALL_DIE)
			{
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_READY_RESULT)
			{
				receiveBroadEndgameReadyToShowResult(szSenderId, byData);
			}
			else if(byData[0] == (int)EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_GAME_BTWORLD)
			{
				receiveBroadIngameGameBacktoworld(szSenderId, byData);
			}
			else if(MatchKey(MessageSequence[(int)EMESSAGE_SEQUENCE.EMS_LOBBY_PLAYER_JOINED], szMessage))
			{
			}
			else if(MatchKey(MessageSequence[(int)EMESSAGE_SEQUENCE.EMS_INGAME_SA_FRIENDPIC_MOVE], szMessage))
			{
				receiveBroadcastIngameMoveFriendPic(szSenderId, szMessage);
			}
		}
		//------------------------------------------------------------------------------------
		// LobbyEvents
		//------------------------------------------------------------------------------------
		private void receiveSpecLobbyPlayerJoinFull(string szSenderId, byte[] pbyData)
		{
			int iOffset = 1;
			string szPlayerId 	= BtStreamHelper.ReadString(pbyData, ref iOffset);
			
			Debug.Log("MultiplayerManager.receiveSpecLobbyPlayerJoinFull: " + szPlayerId);
			
			if(szPlayerId.Equals(CurrentPlayer.PlayerId))
			{
				NetworkPlayer pPlayerSource = getNetworkPlayerByDeviceId(szSenderId, ConnectedPeers);
				
				if (onLobbyEventPlayerJoinFull != null)
				{
					onLobbyEventPlayerJoinFull(pPlayerSource);
				}
			}
		}
		
		public void receiveBroadLobbyLobbyPlayerDetail(string szSenderId, byte[] byMessage)
		{
			int iOffset = 1;
			byte iSessionPlayerId			= byMessage[iOffset++];
			byte iSessionTotalPlayerCount	= byMessage[iOffset++];
			byte iMultiplayer_Role			= byMessage[iOffset++];
			byte iMultiplayer_GameState		= byMessage[iOffset++];
			byte iConfirmationId			= byMessage[iOffset++];
			
			string szDeviceId 				= BtStreamHelper.ReadString(byMessage, ref iOffset);
			byte[] byBroadcast 				= BtStreamHelper.ReadBytes(byMessage, ref iOffset, byMessage.Length - iOffset);
			
			NetworkPlayer player = getNetworkPlayerByDeviceId(szDeviceId, LobbyPlayers);
			bool bHashedEncounter = false;
			if(player == null)
			{
				bHashedEncounter = true;
				BtDevice device = BtManager.Instance.createDevice(szDeviceId, (BtManager.ECONNECTION_STATE)(int)iMultiplayer_Role, byBroadcast);
				player = createNetworkPlayer(szDeviceId, LobbyPlayers, false, (NetworkPlayer.EMULTIPLAYER_ROLE)iMultiplayer_Role);
			}
			
			if(player.ConfirmationId != iConfirmationId)
			{
				player.ConfirmPlayer(iConfirmationId);
			}
			
			player.PlayerIndex = iSessionPlayerId;
			player.OverwriteBroadcastDataForPlayer(byBroadcast);
			player.CurrentGameState = (NetworkPlayer.EMULTIPLAYER_GAMESTATE)iMultiplayer_GameState;
						
			if (onLobbyEventPlayerDetail != null)
			{
				onLobbyEventPlayerDetail(player, (int)iSessionPlayerId, (int)iSessionTotalPlayerCount);
			}
			
			if(bHashedEncounter && onPlayerJoined != null)
			{
				onPlayerJoined(player, CurrentPlayer.PlayerDto.Class);
			}
		}
		
		private void receiveSpecLobbyPlayerLeaving(string szSenderId, byte[] byMessage)
		{
			int iOffset = 1;
			string szDeviceId = BtStreamHelper.ReadString(byMessage, ref iOffset);
			
			NetworkPlayer pPlayerSource = getNetworkPlayerByDeviceId(szDeviceId, AllPlayers);
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage2 = CurrentPlayer.sendBroadLobbyPlayerLeave(pPlayerSource);
				receiveBroadLobbyPlayerLeave(CurrentPlayer.PlayerId, byMessage2);
				if (CurrentPlayer.PlayerId.Equals(szDeviceId))
				{
					DisconnectAll();
				}
				else
				{
					pPlayerSource.disconnect();
				}
			}
		}
		
		private void receiveBroadLobbyPlayerLeave(string szSenderId, byte[] byMessage)
		{
			int iOffset = 1;
			string szDeviceId = BtStreamHelper.ReadString(byMessage, ref iOffset);
			
			NetworkPlayer pPlayer = removeNetworkPlayer(szDeviceId, null);
			if(pPlayer == null) { return; }
			
			if(pPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				ServerLeft = true;
			}
			
			if (onPlayerLeft != null)
			{
				onPlayerLeft(pPlayer);
			}
			
			pPlayer.UnconfirmPlayer();
			
			if(pPlayer.PlayerId.Equals(CurrentPlayer.PlayerId))
			{
				NetworkPlayer pServer = getNetworkPlayerConnectedServer();
				if(pServer != null) {
					pServer.UnconfirmPlayer();
				}
			}
			
			string szLeftId = LeftPlayers.Find((string s)=>pPlayer.PlayerId == s);
			if(szLeftId == null) 
			{
				LeftPlayers.Add(pPlayer.PlayerId);
			}
		}
		
		private void receiveSpecUpdateBroadcastData(string szSenderId, byte[] byMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				int iOffset = 1;
				byte[] byBroadcastData = BtStreamHelper.ReadBytes(byMessage, ref iOffset, byMessage.Length - 1);
				byte[] byParam = CurrentPlayer.sendBroadUpdateBroadcastData(byBroadcastData);
				receiveBroadUpdateBroadcastData(CurrentPlayer.PlayerId, byParam);
			}
		}
		
		private void receiveBroadUpdateBroadcastData(string szSenderId, byte[] byMessage)
		{
			int iOffset = 1;
			string szDeviceId = BtStreamHelper.ReadString(byMessage, ref iOffset);
			byte[] byBroadcastData = BtStreamHelper.ReadBytes(byMessage, ref iOffset, byMessage.Length - iOffset);
						
			NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szDeviceId, AllPlayers);
			if(pPlayer != null)
			{
				pPlayer.OverwriteBroadcastDataForPlayer(byBroadcastData);
				if (onEventUpdateBroadcastData != null)
				{
					onEventUpdateBroadcastData(pPlayer, byBroadcastData);
				}
			}
		}
		
		private void receiveAllLobbyReadyToShop(string szSenderId, byte[] byMessage)
		{
			int iOffset = 1;
			string szDeviceId = BtStreamHelper.ReadString(byMessage, ref iOffset);
			byte bReady = byMessage[iOffset++];
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				if(!CurrentPlayer.PlayerId.Equals(szDeviceId))
				{
					CurrentPlayer.sendAllLobbyReadyToShop(CurrentPlayer.PlayerId, szDeviceId, bReady == 1);
				}
			}
			
			NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szDeviceId, LobbyPlayers);
			if(pPlayer == null) { return; }
			
			if(bReady == 0)
			{
				pPlayer.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_LOBBY;
			}
			else
			{
				pPlayer.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP;
			}
			
			if (onLobbyEventReadyToShop != null)
			{
				onLobbyEventReadyToShop(pPlayer, bReady == 1);
			}
			
			if(bReady == 1)
			{
				bool isAllPlayerReady = true;
				for(int i = 0; i < LobbyPlayers.Count; i++)
				{
					// ignore server
					if(LobbyPlayers[i].MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
					{
						continue;
					}
					
					if(LobbyPlayers[i].CurrentGameState != NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP)
					{
						isAllPlayerReady = false;
						break;
					}
				}
				
				if(isAllPlayerReady && onLobbyEventExtraAllPlayerReadyToShop != null)
				{
					onLobbyEventExtraAllPlayerReadyToShop(LobbyPlayers);
				}
			}
		}
		
		private void receiveBroadLobbyShowShop(string szSenderId, byte[] byMessage)
		{
			BtManager.Instance.OpenForConnection = false;

			NearbyStop();
			GamePlayers = new List<NetworkPlayer>(LobbyPlayers);

			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				for(int i = 0; i < GamePlayers.Count; i++)
				{
					CurrentPlayer.sendBroadLobbyGamePlayerDetail(i, GamePlayers.Count, 
						(int)GamePlayers[i].Device.ConnectionState, GamePlayers[i].ConfirmationId, GamePlayers[i].PlayerId, GamePlayers[i].Device.BroadcastData);
				}
			}
			
			if (onEventShowShop != null)
			{
				onEventShowShop(GamePlayers);
			}
		}
		
		private void receiveBroadLobbyGamePlayerDetail(string szSenderId, byte[] pbyMessage)
		{
			NetworkPlayer pPlayerSource = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
			if(pPlayerSource != null && pPlayerSource.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{			
				int iOffset = 1;
				// skip session player id
				iOffset++;
				// skip session total player count
				iOffset++;
				// message
				int iMultiplayer_Role 		= (int)pbyMessage[iOffset++];
				int iConfirmationId 		= (int)pbyMessage[iOffset++];
				string szDeviceId			= BtStreamHelper.ReadString(pbyMessage, ref iOffset);
				int iByBroadLen 			= (pbyMessage.Length - iOffset);
				byte[] byBroadcast			= BtStreamHelper.ReadBytes(pbyMessage, ref iOffset, iByBroadLen);
			
				NetworkPlayer player = getNetworkPlayerByDeviceId(szDeviceId, GamePlayers);			
				if(player != null)
				{
					NetworkDevice device = player.Device;
					if(device == null)
					{
						device = BtManager.Instance.createDevice(szDeviceId, (BtManager.ECONNECTION_STATE)iMultiplayer_Role, byBroadcast);
						player.Device = device;
					}
				
					player.ConfirmPlayer(iConfirmationId);
				}
			}
		}

		private void receiveSpecLobbyGameLoaded(string szSenderId, byte[] pbyData)
		{
			if(CurrentPlayer.MultiplayerRole != NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER) { return; }
			NetworkPlayer player = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);

			if(player.CurrentGameState < NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSTART)
			{
				player.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSTART;
			}

			bool bRepeniMek = CheckAllPlayerState(NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSTART, GamePlayers, 1);
			if(bRepeniMek)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngameGameStart();
				receiveBroadIngameGameStart(CurrentPlayer.PlayerId, byMessage);
			}
		}
		//------------------------------------------------------------------------------------
		// GameEvents
		//------------------------------------------------------------------------------------
		private void receiveBroadIngameGameStart(string szSenderId, byte[] pbyMessage)
		{
			Debug.Log("MultiplayerManager.receiveBroadIngameGameStart: " + szSenderId);
			for(int i = 0; i < GamePlayers.Count; i++)
			{
				GamePlayers[i].CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_PLAY;
			}
			
			Debug.Log("MultiplayerManager.receiveBroadIngameGameStart current player: " + CurrentPlayer);
			
			if (onEventGameStarted != null)
			{
				onEventGameStarted(GamePlayers);
			}
		}

		public void receiveSpecificIngameCompressedInt(string szSenderId, string szMessage)
		{
			string[] szSplitString = SplitString(szMessage);
			if(szSplitString.Length < 2) { return; }
			int iSeperatorIdx = szMessage.IndexOf("~");
			string szPrefixString = szMessage.Substring(iSeperatorIdx+1);
			
			byte[] pbyData = GetBytes(szPrefixString);
			if(pbyData == null || pbyData.Length < 4) { return; }
			int iNumInt = BitConverter.ToInt32(pbyData, 0);
			if(iNumInt < 0 || iNumInt > (pbyData.Length - 4) / 4) { return; }
			int iOffset = 4;
			for(int i=0; i< iNumInt; i++) {
				int iValue = BitConverter.ToInt32(pbyData, iOffset);
				iOffset += 4;
			}
		}
		
		private void receiveSpecIngamePlayerDie(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				MultiplayerStageFriend friend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(szSenderId);
				if(friend != null) {
					MultiplayerFriendResultState.ResultScoreData tempResultScoreData = 
						new MultiplayerFriendResultState.ResultScoreData(friend.Player);
					
					int iOffset = 1;
					byte dieOrder	  	= pbyMessage[iOffset++];
					string szMyPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
					int iMyResultScore 	= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					int iDamage 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					int iTap 			= (int)pbyMessage[iOffset++];
					int iFlag 			= (int)pbyMessage[iOffset++];						

					tempResultScoreData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_BLOCKCLEARCOUNT, iMyResultScore);
					tempResultScoreData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DAMAGEDONE, iDamage);
					tempResultScoreData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ENEMYTAPCOUNT, iTap);
					tempResultScoreData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_FLAGGETCOUNT, iFlag);
					friend.ResultData = tempResultScoreData;
				}
				
				byte[] byMessage = CurrentPlayer.sendBroadIngamePlayerDie(szSenderId);
				if(byMessage != null)
				{
					receiveBroadIngamePlayerDie(szSenderId, byMessage);
				}			
			}
		}
		
		private void receiveBroadIngamePlayerDie(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			string szGameDeviceId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
			int iMyDiePlayerOrder = pbyMessage[iOffset++];
			
			NetworkPlayer pDiePlayer = getNetworkPlayerByDeviceId(szGameDeviceId, GamePlayers);
			if(pDiePlayer != null)
			{
				pDiePlayer.BlocksToHeal = iMyDiePlayerOrder;
				if (onGameEventPlayerDie != null)
				{
					onGameEventPlayerDie(pDiePlayer);
				}
			}
		}
		
		private void receiveSpecIngamePlayerHealing(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				int iOffset = 1;
				string szSenderPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
				int iBlockCount = pbyMessage[iOffset++];
				
				byte[] byMessage = CurrentPlayer.sendBroadIngamePlayerHealing(iBlockCount, szSenderId, szSenderPlayerId);
				
				if(byMessage != null)
				{
					receiveBroadIngamePlayerHealing(szSenderId, byMessage);
				}
			}
		}
		
		private void receiveBroadIngamePlayerHealing(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			string szSenderPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
			string szReceivePlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
			int iBlockCount = pbyMessage[iOffset++];
			int iBlocksToHeal = pbyMessage[iOffset++];

			NetworkPlayer pSender = getNetworkPlayerByDeviceId(szSenderPlayerId, GamePlayers);
			NetworkPlayer pRecipient = getNetworkPlayerByDeviceId(szReceivePlayerId, GamePlayers);
			if(pRecipient != null)
			{
				pRecipient.BlocksToHeal = iBlocksToHeal;
			}

			if(pSender != null && pRecipient != null)
			{
				if (onGameEventPlayerHealing != null)
				{
					onGameEventPlayerHealing(pSender, pRecipient, iBlockCount, iBlocksToHeal);
				}
			}
		}
		
		private void receiveSpecIngamePlayerHealed(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				NetworkPlayer player = Instance.getNetworkPlayerByDeviceId(szSenderId, Instance.GamePlayers);
				if(player == null) { return; }

				if(player.BlocksToHeal <= 0) {
					player.BlocksToHeal = 0;				
					byte[] byMessage = CurrentPlayer.sendBroadIngamePlayerHealed(szSenderId);
					Instance.receiveBroadIngamePlayerHealed(Instance.CurrentPlayer.PlayerId, byMessage);
				}
			}
		}
		
		public void receiveBroadIngamePlayerHealed(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			string szNewlyHealedPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
			
			NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szNewlyHealedPlayerId, GamePlayers);
			if(pPlayer != null)
			{
				if (onGameEventPlayerHealed != null) {
					pPlayer.BlocksToHeal = 0;
					onGameEventPlayerHealed(pPlayer);
				}
			}
		}
		
		public void receiveSpecIngameWaitContinue(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				int iOffset = 1;
				bool bWait	  	= pbyMessage[iOffset] == 1? true : false;
				
				NetworkPlayer player = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
				if(player != null)
				{
					if (bWait)
					{
						NetworkPlayer pWaiting = WaitingPlayers.Find((NetworkPlayer p)=>p.PlayerId == szSenderId);
						if (pWaiting == null)
						{
							WaitingPlayers.Add(player);
						}
					}
					else
					{
						WaitingPlayers.Remove(player);
					}
				}
								
				byte[] byMessage = CurrentPlayer.sendBroadIngameWaitForContinue(WaitingPlayers);
				receiveBroadIngameWaitForContinue(CurrentPlayer.PlayerId, byMessage);
			}
		}
		
		public void receiveBroadIngameWaitForContinue(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			int iWaitSize	  	= pbyMessage[iOffset++];
			
			if (iWaitSize == 0){
				WaitingForContinue = false;
			} else {
				WaitingForContinue = true;
			}
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_CLIENT)
			{
				WaitingPlayers.Clear();
				
				for(int i = 0; i < iWaitSize; i++)
				{
					string szPlayerId 	= BtStreamHelper.ReadString(pbyMessage, ref iOffset);
					
					NetworkPlayer player = getNetworkPlayerByDeviceId(szPlayerId, GamePlayers);
					if(player != null)
					{
						WaitingPlayers.Add(player);
					}
				}
			}
		}

		public void receiveSpecIngamePaidHeal(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				byte[] byMessage = CurrentPlayer.sendBroadIngamePaidHeal(szSenderId);
				receiveBroadIngamePaidHeal(CurrentPlayer.PlayerId, byMessage);
			}
		}
		
		
		public void receiveBroadIngamePaidHeal(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			string szPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
			NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szPlayerId, GamePlayers);

			if(pPlayer != null)
			{
				if (onGameEventPlayerHealed != null) {
					pPlayer.BlocksToHeal = 0;
					onGameEventPlayerHealed(pPlayer);
				}
			}
				
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				WaitingPlayers.Remove(pPlayer);					
				byte[] byMessage = CurrentPlayer.sendBroadIngameWaitForContinue(WaitingPlayers);
				receiveBroadIngameWaitForContinue(CurrentPlayer.PlayerId, byMessage);
			}
		}
		
		private void receiveSpecIngamePlayerHealth(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			int iSenderHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
			
			NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
			
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				if (onGameEventPlayerHealthServerOnly != null)
				{
					onGameEventPlayerHealthServerOnly(pPlayer, iSenderHealth);
				}
			}
		}
		
		private void receiveBroadIngamePlayerHealth(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			int iLength = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
			Dictionary< string, int > pDictEntries = new Dictionary<string, int>();
			for(int idx = 0; idx < iLength; idx ++)
			{
				string pId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
				int iHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				pDictEntries[pId] = iHealth;
			}
			
			if (onGameEventPlayerHealthSync != null)
			{
				onGameEventPlayerHealthSync(pDictEntries);
			}
		}
		
		private void receiveSpecificIngameMoveFriendPic(string szSenderId, string szMessage)
		{// only server should receive
			if(CurrentPlayer.MultiplayerRole != NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER) { return; }
			
			string[] szSplitString = SplitString(szMessage);
			if(szSplitString.Length < 2) { return; }
			int iSlotId = Convert.ToInt32(szSplitString[1]);
			
			string byMessage = CurrentPlayer.sendBroadcastIngameMoveFriendPic(szSenderId, iSlotId);
			receiveBroadcastIngameMoveFriendPic(CurrentPlayer.PlayerId, byMessage);
		}
		
		private void receiveBroadcastIngameMoveFriendPic(string szSenderId, string szMessage)
		{// all should receive - after server received
			string[] szSplitString = SplitString(szMessage);
			if(szSplitString.Length < 3) { return; }
			NetworkPlayer pSenderPlayer = getNetworkPlayerByDeviceId( szSplitString[1], GamePlayers);
			int iSlotId = Convert.ToInt32(szSplitString[2]);
			
			if (onGameEventMoveFriendPic != null)
			{
				onGameEventMoveFriendPic(pSenderPlayer, iSlotId);
			}
		}
		
		private void receiveSpecIngameMonsterKilled(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				// get server information
				int iOffset = 1;
				int iMapSpawnId 		= pbyMessage[iOffset++];
				int iMapWaveId			= pbyMessage[iOffset++];
				int iMapNextIngameState	= pbyMessage[iOffset++];
				
				byte[] byMessage = CurrentPlayer.sendBroadIngameMonsterKilled(szSenderId, iMapSpawnId, iMapWaveId, iMapNextIngameState);
				receiveBroadIngameMonsterKilled(szSenderId, byMessage);
			}
		}
		
		private void receiveBroadIngameMonsterKilled(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			string szPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
			int iMapSpawnId				= pbyMessage[iOffset++];
			int iMapWaveId				= pbyMessage[iOffset++];
			int iMapNextIngameState		= pbyMessage[iOffset++];
			if(!CurrentPlayer.PlayerId.Equals(szPlayerId))
			{
				NetworkPlayer pPlayerSource = getNetworkPlayerByDeviceId(szPlayerId, GamePlayers);
				if (onGameEventMonsterKilled != null)
				{
					onGameEventMonsterKilled(pPlayerSource, iMapSpawnId, iMapWaveId, iMapNextIngameState);
				}
			}
		}
		
		
		
		public void receiveBroadIngameGameBacktoworld(string szSenderId, byte[] pbyMessage)
		{
			NetworkPlayer player = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
			if(player != null && player.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				if (onEventGameBacktoworld != null)
				{
					onEventGameBacktoworld(GamePlayers);
				}
			}
		}
		
		//===============================
		// MULTIPLAYER BOSS STATUS
		//===============================
		public void receiveSpecIngameAttackBoss(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				int iOffset 		= 1;
				List<MultiplayerStageGameState.MPBossHealthSyncEntry> attacks = new List<MultiplayerStageGameState.MPBossHealthSyncEntry>();
				int iArrayCount 	= pbyMessage[iOffset++];
				for(int i = 0; i < iArrayCount; i++) 
				{
					MultiplayerStageGameState.MPBossHealthSyncEntry entry = new MultiplayerStageGameState.MPBossHealthSyncEntry();
					entry.EntryId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.WaveId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.SlotId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.LastDamage 	= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.CurrentHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					string szMyPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
					NetworkPlayer pDiePlayer = getNetworkPlayerByDeviceId(szMyPlayerId, GamePlayers);
					entry.Attacker = pDiePlayer;
					attacks.Add(entry);
				}
				
				byte[] byMessage = CurrentPlayer.sendBroadIngameAttackBoss(attacks);
				receiveBroadIngameAttackBoss(CurrentPlayer.PlayerId, byMessage);
			}
		}
		
		public void receiveBroadIngameAttackBoss(string szSenderId, byte[] pbyMessage)
		{
			int iOffset 		= 1;
			List<MultiplayerStageGameState.MPBossHealthSyncEntry> attacks = new List<MultiplayerStageGameState.MPBossHealthSyncEntry>();
			int iArrayCount = pbyMessage[iOffset++];
			for(int i = 0; i < iArrayCount; i++) 
			{
				MultiplayerStageGameState.MPBossHealthSyncEntry entry = new MultiplayerStageGameState.MPBossHealthSyncEntry();
				entry.EntryId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.WaveId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.SlotId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.LastDamage 	= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.CurrentHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				string szMyPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
				NetworkPlayer pDiePlayer = getNetworkPlayerByDeviceId(szMyPlayerId, GamePlayers);
				entry.Attacker = pDiePlayer;
				attacks.Add(entry);
			}
			if (onGameEventAttackBoss != null)
			{
				onGameEventAttackBoss(attacks);
			}
		}

		// INGAME EVENT
		public void receiveSpecIngameBossAttacked(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				int iOffset 		= 1;
				List<MultiplayerStageGameState.MPBossHealthSyncEntry> attacks = new List<MultiplayerStageGameState.MPBossHealthSyncEntry>();
				int iArrayCount = pbyMessage[iOffset++];
				for(int i = 0; i < iArrayCount; i++) 
				{
					MultiplayerStageGameState.MPBossHealthSyncEntry entry = new MultiplayerStageGameState.MPBossHealthSyncEntry();
					entry.EntryId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.WaveId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.SlotId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.LastDamage 	= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.CurrentHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					string szMyPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
					NetworkPlayer pDiePlayer = getNetworkPlayerByDeviceId(szMyPlayerId, GamePlayers);
					entry.Attacker = pDiePlayer;
					attacks.Add(entry);
				}
				
				byte[] byMessage = CurrentPlayer.sendBroadIngameBossAttacked(attacks);
				receiveBroadIngameBossAttacked(CurrentPlayer.PlayerId, byMessage);
			}
		}
		
		public void receiveBroadIngameBossAttacked(string szSenderId, byte[] pbyMessage)
		{
			int iOffset 		= 1;
			List<MultiplayerStageGameState.MPBossHealthSyncEntry> attacks = new List<MultiplayerStageGameState.MPBossHealthSyncEntry>();
			int iArrayCount = pbyMessage[iOffset++];
			for(int i = 0; i < iArrayCount; i++) 
			{
				MultiplayerStageGameState.MPBossHealthSyncEntry entry = new MultiplayerStageGameState.MPBossHealthSyncEntry();
				entry.EntryId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.WaveId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.SlotId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.LastDamage 	= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.CurrentHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				string szMyPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
				NetworkPlayer pDiePlayer = getNetworkPlayerByDeviceId(szMyPlayerId, GamePlayers);
				entry.Attacker = pDiePlayer;
				attacks.Add(entry);
			}
			
			if (onGameEventBossAttacked != null)
			{
				onGameEventBossAttacked(attacks);
			}
		}
		
		private void receiveSpecIngameMonsterHealthSync(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries = new List<MultiplayerStageGameState.MPBossHealthSyncEntry>();
				int iArrayCount = pbyMessage[iOffset++];
				for(int i = 0; i < iArrayCount; i++) 
				{
					MultiplayerStageGameState.MPBossHealthSyncEntry entry = new MultiplayerStageGameState.MPBossHealthSyncEntry();
					entry.EntryId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.WaveId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.SlotId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entry.CurrentHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					entries.Add(entry);
				}
				byte[] byMessage = CurrentPlayer.sendBroadIngameMonsterHealthSync(entries);
				receiveBroadIngameMonsterHealthSync(CurrentPlayer.PlayerId, byMessage);
			}
		}
		private void receiveBroadIngameMonsterHealthSync(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries = new List<MultiplayerStageGameState.MPBossHealthSyncEntry>();
			int iArrayCount = pbyMessage[iOffset++];
			for(int i = 0; i < iArrayCount; i++) 
			{
				MultiplayerStageGameState.MPBossHealthSyncEntry entry = new MultiplayerStageGameState.MPBossHealthSyncEntry();
				entry.EntryId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.WaveId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.SlotId 		= BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entry.CurrentHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
				entries.Add(entry);
			}
			
			if (onGameEventMonsterSyncHealth != null)
			{
				onGameEventMonsterSyncHealth(entries);
			}
		}
		
		// INGAME EVENT
		private void receiveSpecIngameMonstersDamages(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			// server specific
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				NetworkPlayer pOwner = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
				
				int iCount = (int)pbyMessage[iOffset++];
				int[] dmgs = new int[iCount * 3];
				for(int i = 0; i < iCount; i++) 
				{
					int iMonsterId = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					int iDamageDone = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					int iMonsterHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
					
					dmgs[i*3+0] = iMonsterId;
					dmgs[i*3+1] = iDamageDone;
					dmgs[i*3+2] = iMonsterHealth;
				}
				
				if (onGameEventMonsterDamagedServerOnly != null)
				{
					onGameEventMonsterDamagedServerOnly(pOwner, dmgs);
				}
			}
		}
		
		private void receiveBroadIngameMonsterHealthSyncInflict(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			// client specific
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_CLIENT)
			{
				NetworkPlayer pOwner = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
				if(pOwner != null && pOwner.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
				{
					string szPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
					NetworkPlayer pTarget = getNetworkPlayerByDeviceId(szPlayerId, GamePlayers);
					int iCount = (pbyMessage[iOffset++]);
					int[] underDmgs = new int[iCount * 2];
					for(int i=0;i<iCount;i++)
					{
						int iEntryId = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);
						int iHealth = BtStreamHelper.ReadInt(pbyMessage, ref iOffset);

						underDmgs[i*2+0] = iEntryId;
						underDmgs[i*2+1] = iHealth;
					}
					
					if(onGameEventMonsterHealthSync != null) 
					{
						onGameEventMonsterHealthSync(pTarget, underDmgs);
					}
				}			
			}
		}
		
		private void receiveSpecIngameWaveReady(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				int iOffset = 1;
				byte iWaveId	  	= pbyMessage[iOffset++];
				
				NetworkPlayer player = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
				player.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_WAIT_WAVE;

				bool bAllPlayerReady = CheckAllPlayerState(NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_WAIT_WAVE, GamePlayers);
				if(bAllPlayerReady)
				{
					byte[] byMessage = CurrentPlayer.sendBroadIngameWaveStart(iWaveId);
					receiveBroadIngameWaveStart(CurrentPlayer.PlayerId, byMessage);
				}
			}
		}
		
		private void receiveBroadIngameWaveStart(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			byte iWaveId	  	= pbyMessage[iOffset++];

			GamePlayers.ForEach((NetworkPlayer player)=>
			{
				player.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_PLAY;
			});

			NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);

			if (onGameEventWaveStart != null)
			{
				onGameEventWaveStart(pPlayer, iWaveId);
			}
		}
		
		private void receiveSpecIngameWaveTake(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				int iOffset = 1;

				byte iDefeatedWaveId	= pbyMessage[iOffset++];
				byte iTakenWaveId		= pbyMessage[iOffset++];
				byte iNextAvailableWaveId = pbyMessage[iOffset++];

				NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);

				if (onGameEventWaveTakeServerOnly != null)
				{
					onGameEventWaveTakeServerOnly(pPlayer, iDefeatedWaveId, iTakenWaveId, iNextAvailableWaveId);
				}
			}
		}
		
		private void receiveBroadIngameWaveTaken(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			string szMyPlayerId		= BtStreamHelper.ReadString(pbyMessage, ref iOffset);
			byte iDefeatedWaveId	= pbyMessage[iOffset++];
			byte iTakenWaveId		= pbyMessage[iOffset++];
			byte iNextAvailableWaveId	= pbyMessage[iOffset++];

			NetworkPlayer pPlayer = getNetworkPlayerByDeviceId(szMyPlayerId, GamePlayers);

			if (onGameEventWaveTaken != null)
			{
				onGameEventWaveTaken(pPlayer, iDefeatedWaveId, iTakenWaveId, iNextAvailableWaveId);
			}
		}		

		// broadcasting
		public void receiveSpecIngameSkillLaunch(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				NetworkPlayer player = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
				MultiplayerStageFriendController.Instance.SkillComboHud.SkillLaunch(player);
				CurrentPlayer.sendBroadIngameSkillLaunch();
			}
		}
		
		private void receiveBroadIngameSkillLaunch(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			int iArrayLength = (int)pbyMessage[iOffset++];
			
			for(int i = 0; i < iArrayLength; i++) {
				string szPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
				NetworkPlayer player = getNetworkPlayerByDeviceId(szPlayerId, GamePlayers);
				if(player!=null)
				{
					MultiplayerStageFriendController.Instance.SkillComboHud.SkillLaunch(player);
				}
			}
		}
		
		private void receiveBroadIngameSkillEnd(string szSenderId, byte[] pbyMessage)
		{
			int iOffset = 1;
			
			int iArrayLength = (int)pbyMessage[iOffset++];
			List<NetworkPlayer> nplayers = new List< NetworkPlayer >();
			
			for(int i = 0; i < iArrayLength; i++) {
				string szPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iOffset);
				
				NetworkPlayer player = getNetworkPlayerByDeviceId(szPlayerId, GamePlayers);
				if(player != null)
				{
					nplayers.Add(player);
				}
			}
			if (onGameEventSkillEnd != null)
			{
				onGameEventSkillEnd(nplayers);
			}
		}
		
		//--------------------------------------------------------------------------------
		// Final ResultScore
		//--------------------------------------------------------------------------------
		private void receiveBroadEndgamePlayerResultScore(string szSenderId, byte[] pbyMessage)
		{
			int iOffset 		= 1;
			int iArrayCount 	= pbyMessage[iOffset++];
			
			List<MultiplayerFriendResultState.ResultScoreData> resultScoreList = new List<MultiplayerFriendResultState.ResultScoreData>();
			for(int i = 0; i < iArrayCount; i++) 
			{
				MultiplayerFriendResultState.ResultScoreData resultResults = CurrentPlayer.resultDataFromByte(pbyMessage, ref iOffset);
				resultScoreList.Add(resultResults);
			}

			if (onEndgameEventPlayerResultScore != null)
			{
				onEndgameEventPlayerResultScore(resultScoreList);
			}
		}
		
		private void receiveBroadEndgameServerResultScore(string szSenderId, byte[] pbyMessage)
		{
			int iOffset 		= 1;
			int iArrayCount 	= pbyMessage[iOffset++];
			
			List< MultiplayerFriendResultState.ResultScoreData > resultScoreList = new List< MultiplayerFriendResultState.ResultScoreData >();
			for(int i = 0; i < iArrayCount; i++) 
			{
				MultiplayerFriendResultState.ResultScoreData resultResults = CurrentPlayer.resultDataFromByte(pbyMessage, ref iOffset);
				resultScoreList.Add(resultResults);
			}
			
			if (onEndgameEventServerResultScore != null)
			{
				onEndgameEventServerResultScore(resultScoreList);
			}
		}
		
		private void receiveSpecEndgameReadyToShowResult(string szSenderId, byte[] pbyMessage)
		{
			if(CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
			{
				int iOffset 		= 1;

				MultiplayerFriendResultState.ResultScoreData resultResults = CurrentPlayer.resultDataFromByte(pbyMessage, ref iOffset);
				MultiplayerStageFriend friend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(resultResults.Player.PlayerId);
				friend.ResultData = resultResults;
				friend.Player.CurrentGameState = NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_WAIT_RESULT;
				bool bAllPlayerReady = CheckAllPlayerState(NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_INGAME_WAIT_RESULT, GamePlayers);
				if(bAllPlayerReady)
				{
					byte[] byMessage = CurrentPlayer.sendBroadEndgameReadyToShowResult();
					receiveBroadEndgameReadyToShowResult(CurrentPlayer.PlayerId, byMessage);
				}
			}
		}
		
		private void receiveBroadEndgameReadyToShowResult(string szSenderId, byte[] pbyMessage)
		{
			NetworkPlayer player = getNetworkPlayerByDeviceId(szSenderId, GamePlayers);
			
			if (onGameEventShowResult != null)
			{
				onGameEventShowResult(player);
			}
		}
		
		//------------------------------------------------------------------------------------
		// Callbacks
		//------------------------------------------------------------------------------------
		private static void OnServicePhoton(object source, ElapsedEventArgs e)
		{
			if (Instance.PtManager.loadBalancingPeer == null)
			{
				return;
			}
			
			while (Instance.PtManager.loadBalancingPeer.SendOutgoingCommands())
			{
			}
		}

		#region MULTIPLAYER
		public void MultiplayerPopupNearbyPermission(UIMessageBox.OnOKHandler okEventHandler, UIMessageBox.OnOKHandler cancelEventHandler )
		{
			UIMessageBox msgBox = UIMessageBox.Open(GameData.Instance.Localization.Get( eLocalizationId.Multiplayer_Publish_Message_Title ),
											GameData.Instance.Localization.Get( eLocalizationId.Multiplayer_Publish_Message_Body),
											true, okEventHandler, cancelEventHandler, cancelEventHandler, String.Empty, String.Empty, false);
			if (msgBox != null && msgBox.btnClose != null)
			{
				msgBox.btnClose.SetActive(false);
			}
		}

		public bool MultiplayerPopupPlayerLeft(string szPlayerId)
		{
			if(PopupPlayerLeft == false){ return false;	}

			string szLeftId = LeftPlayers.Find((String s)=>szPlayerId == s);
			if(szLeftId == null)
			{
				return true;
			}
			return false;
		}
		#endregion
	}
}
