/*
 * Represents one participant in a local multiplayer session, built on the load-balancing Player
 * base. It holds the participant's role, lobby or game state, confirmation id, rescue counter, and
 * a device whose broadcast bytes describe the profile and two characters. ParseBroadcastData and
 * ConstructBroadcastData are the two halves of that byte layout, and PlayerDto parses the device
 * bytes lazily; it is cleared whenever they are replaced or the player is unconfirmed. Each send
 * method builds one binary or text message whose leading byte or prefix selects its kind, sends it
 * to one peer or to all peers through the Bluetooth manager, and returns what it built. The
 * server-side die and heal broadcasts also update the affected player's BlocksToHeal before
 * sending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Multiplayer
{
	/// <summary>
	/// - Sole access network players
	/// - Able to identify device (SkyWay Id or BT Id)
	/// - Able to look up character status (if exist for friend players)
	/// - Able to create and send random or structured messages
	/// </summary>
	public class NetworkPlayer : ExitGames.Client.Photon.LoadBalancing.Player
	{
	/// <summary>
	/// Role values are cast to a byte in the lobby detail message, and with default numbering
	/// EMR_NONE is 0, EMR_CLIENT 1 and EMR_SERVER 2. Reordering these members changes the bytes
	/// that are sent.
	/// </summary>
	public enum EMULTIPLAYER_ROLE
		{
		EMR_NONE,
		EMR_CLIENT,
		EMR_SERVER
		};
	/// <summary>
	/// Also sent as a single byte in the lobby detail message. Members number from 0, so
	/// EMGS_INGAME_PLAY is 5 and EMGS_INGAME_WAIT_RESULT is 7.
	/// </summary>
	public enum EMULTIPLAYER_GAMESTATE
		{
		EMGS_NONE,
		EMGS_LOBBY,
		EMGS_LOBBY_LEFT,	// REACH A GRACE STATE BEFORE LEAVING
		EMGS_READYTOSHOP,
		EMGS_READYTOSTART,
		EMGS_INGAME_PLAY,
		EMGS_INGAME_WAIT_WAVE,	// FOR SERVER ONLY
		EMGS_INGAME_WAIT_RESULT
		};
		
		
		/// <summary>
		/// The parameterless form passes an empty name, actor number -1, local flag true and no
		/// properties to the base. Like the other constructor it starts unconfirmed with
		/// ConfirmationId -1 and IsConfirmed false.
		/// </summary>
		public NetworkPlayer() : base(string.Empty, -1, true, null)
		{
			ConfirmationId = -1;
			IsConfirmed = false;
			IsDummy = false;
		}
		
		/// <summary>
		/// Lets code in the same assembly or a subclass build a player from a known actor number
		/// and property table. It applies the same unconfirmed defaults as the public constructor.
		/// </summary>
		protected internal NetworkPlayer(string name, int actorID, bool isLocal, ExitGames.Client.Photon.Hashtable actorProperties) : base(name, actorID, isLocal, actorProperties)
		{
			ConfirmationId = -1;
			IsConfirmed = false;
			IsDummy = false;
		}

		public static int PasscodeLength = 4;
		/// <summary>
		/// First byte of every payload ConstructBroadcastData builds. ParseBroadcastData returns
		/// null for any payload whose first byte differs, so changing this makes payloads built
		/// with the old value unreadable.
		/// </summary>
		public static byte VERSION = 1;
		public static readonly int RESENDTIME = 5; // 5s
		
		private string _PlayerId;
		/// <summary>
		/// Setting PlayerId also sets the base NickName to the same value, so both stay in step
		/// when set through this property.
		/// </summary>
		public string PlayerId {
			get { return _PlayerId; }
			set { 
				NickName = value;
				_PlayerId = value; 
			}
		}
		
		private int _PlayerIndex;
		public NetworkPlayer.EMULTIPLAYER_ROLE MultiplayerRole {get; set;}
		public NetworkPlayer.EMULTIPLAYER_GAMESTATE CurrentGameState {get; set;}

		public NetworkDevice Device { get; set; }
		/// <summary>
		/// Same text as the literal ParsePasscode and ParseSelectedLevel return when nothing can be
		/// parsed.
		/// </summary>
		public static string DEFAULT_PASSCODE = "-1";
		
		/// <summary>
		/// Shared by every NetworkPlayer. ConfirmPlayer pre-increments it, so the first generated
		/// client id is 1 and 0 stays free for the server; nothing in this class resets it.
		/// </summary>
		private static int ConfirmationIdNext = 0;
		
		public bool IsConfirmed { get; set; }

		public bool IsDummy { get; set; }

		/// <summary>
		/// -1 means unconfirmed, 0 is reserved for a server-role player, and positive values go to
		/// clients, as ConfirmPlayer enforces.
		/// </summary>
		public int ConfirmationId { get; private set; }
		
		public int PlayerIndex {
			get { return _PlayerIndex; }
			set { _PlayerIndex = value; }
		}

		private TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto _PlayerDto;

		/// <summary>
		/// Filled lazily: when the cached DTO is null, the getter parses Device.BroadcastData
		/// through ReadBroadcastData. With no device or a failed parse the value stays null, and
		/// the next read tries again. OverwriteBroadcastDataForPlayer and UnconfirmPlayer clear it
		/// to force a fresh parse.
		/// </summary>
		public TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto PlayerDto {
			get {
				if(_PlayerDto == null) {
					ReadBroadcastData();
				}
				return _PlayerDto;
			}
			private set { _PlayerDto = value; }
		}

		// hold-over get char name function
		public string GetPlayerName(bool bUseYou = false)
		{
			if (IsDummy) {
				// now using getplayernamebyindex function
			}
			// Reading PlayerDto may trigger a parse of the device bytes. A null result means there
			// is no readable profile, and the localized You text is returned as a fallback.
			TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto pPlayerDto = PlayerDto;
			if(pPlayerDto == null) {
				return GameData.Instance.Localization.Get(eLocalizationId.You);
			}
			// The DTO's Name is only logged here; the value actually returned is chosen below.
			string szName = PlayerDto.Name;
			Debug.Log("szName: " + szName);
			// Identity check against the manager's current player. With bUseYou set, the local
			// player's own entry reads as the localized You text.
			if(bUseYou && this == MultiplayerManager.Instance.CurrentPlayer) {
				return GameData.Instance.Localization.Get(eLocalizationId.You);
			}

			// A FacebookId that is empty or "-1" counts as absent. "-1" is the placeholder
			// ConstructBroadcastDataFromPlayerSummaryDto writes for empty ids.
			bool bFb = !( string.IsNullOrEmpty(PlayerDto.FacebookId) || PlayerDto.FacebookId.Equals("-1")) ;
							
			// MAIN CHARACTER GETS PRIORITY
			if (!bFb) {
				szName = GameData.Instance.Localization.GetCharacterName(PlayerDto.MainHero);
			} else {
				szName = GameData.Instance.Localization.GetCharacterName(PlayerDto.MainHero);
			}
			return szName;										
		}

		/// <summary>
		/// Picks a name from the player's slot rather than from profile data. It starts from the
		/// localized generic other-player text and returns You early for the local player when
		/// bUseYou is set. It then maps index 0 to You and 1 to 4 to the second to fifth player
		/// texts; any other index, including -1, keeps the generic text. An iOverwriteIndex of 0 or
		/// above replaces PlayerIndex, so (false, 3) gives the fourth-player text whatever
		/// PlayerIndex holds.
		/// </summary>
		public string GetPlayerNameByIndex(bool bUseYou = false, int iOverwriteIndex=-1){
			// anyhow if player has idx -1
			// dummy will will always have -1
			string szName = GameData.Instance.Localization.Get(eLocalizationId.MP_DUMMY_NAME_OTHER); //"Player"; 
				
			// if player is me, then return MP_PLAYER_YOU
			if(bUseYou && PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
				return GameData.Instance.Localization.Get(eLocalizationId.You);
			}
				
			int idx =(iOverwriteIndex<0)? PlayerIndex :iOverwriteIndex;
			switch ( idx ){
			case 0:
				szName = GameData.Instance.Localization.Get(eLocalizationId.You);
				break;
			case 1:
				szName = GameData.Instance.Localization.Get(eLocalizationId.NP_PLAYER_NAME_SECOND); 
				break;
			case 2:
				szName = GameData.Instance.Localization.Get(eLocalizationId.NP_PLAYER_NAME_THIRD); 
				break;
			case 3:
				szName = GameData.Instance.Localization.Get(eLocalizationId.NP_PLAYER_NAME_FOURTH); 
				break;
			case 4:
				szName = GameData.Instance.Localization.Get(eLocalizationId.NP_PLAYER_NAME_FIFTH); 
				break;
			}
			
			return szName;
		}
		
		/// <summary>
		/// Returns the player to the unconfirmed, unindexed state and marks it as having left the
		/// lobby, which is the grace state before leaving. Clearing PlayerDto makes the next read
		/// re-parse the device bytes. The shared ConfirmationIdNext counter is not rolled back, so
		/// a later confirmation gets a new id.
		/// </summary>
		public void UnconfirmPlayer()
		{
			ConfirmationId = -1;
			IsConfirmed = false;
			PlayerIndex = -1;
			CurrentGameState = EMULTIPLAYER_GAMESTATE.EMGS_LOBBY_LEFT;
			PlayerDto = null;
		}
		
		// MAKE SURE ONLY SERVER CAN ASSIGN CONFIRM ID
		public int ConfirmPlayer(int iConfirmationId = -1)
		{
			// Branch for a local device that is not the server. It cannot generate ids, so it only
			// accepts an id handed to it, and accepts 0 only for a player whose own role is
			// server. For example, a client given 3 stores 3 and returns it, while -1 logs and
			// returns -1 and leaves the player's state unchanged.
			if(MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole != EMULTIPLAYER_ROLE.EMR_SERVER) {
				if(iConfirmationId < 0) {
					Debug.Log("NetworkPlayer.ConfirmPlayer ONLY SERVER CAN GENERATE CONFIRMATION ID!");
					return -1;
				}
				if(iConfirmationId == 0 && MultiplayerRole != EMULTIPLAYER_ROLE.EMR_SERVER) {
					Debug.Log("NetworkPlayer.ConfirmPlayer ONLY SERVER ARE ALLOWED 0!");
					return -1;
				}
				ConfirmationId = iConfirmationId;
				IsConfirmed = true;
				Debug.Log("NetworkPlayer.ConfirmPlayer SUCCESS: " + PlayerId + " : " + ConfirmationId);
				return iConfirmationId;
			}
			
			// Server-side assignment. A server-role player gets 0 whatever was requested.
			// Otherwise -1 asks the shared counter for a new id, and a positive id is accepted,
			// with a log line when it replaces a different earlier id. With a fresh counter, three
			// clients confirmed with -1 get 1, 2 and 3.
			if(MultiplayerRole == EMULTIPLAYER_ROLE.EMR_SERVER) {
				ConfirmationId = 0;
			} else if(iConfirmationId < 0) {
				ConfirmationId = ++ConfirmationIdNext;
			} else {
				// 0 belongs to the server, so a client-role player cannot take it here.
				if(iConfirmationId == 0) {
					Debug.Log("NetworkPlayer.ConfirmPlayer INVALID CONFIRMATION ID FOR CLIENT!");
					return -1;
				}
				if(ConfirmationId != iConfirmationId) {
					Debug.Log("NetworkPlayer.ConfirmPlayer REASSIGN CONFIRMATION ID!");
				}
				ConfirmationId = iConfirmationId;
			}
			IsConfirmed = true;
			Debug.Log("NetworkPlayer.ConfirmPlayer SUCCESS: " + this.ToString() + " : " + ConfirmationId + " request: " + iConfirmationId);
			// Returns the stored id on success and -1 on every rejection, so callers can tell a
			// failure apart from the server's 0.
			return ConfirmationId;
		}


		/// <summary>
		/// Remaining rescue blocks. Any value above 0 counts as dead (see IsDead), and the server's
		/// die and heal broadcasts set and decrement it.
		/// </summary>
		public int BlocksToHeal { get; set; }
		/// <summary>
		/// Backs WaitCollect. While it is true, sendBroadIngamePlayerDie does not refill
		/// BlocksToHeal.
		/// </summary>
		private bool m_bWaitCollect;
		/// <summary>
		/// The value a dying player's BlocksToHeal is set to, read from the game definitions once
		/// when the class is initialized.
		/// </summary>
		public static int MaxBlocksToHeal = (int)TelreVo.Game.Shared.GameDefinitions.DEF_STAGE_MULTIPLAYER_RESCUE_BLOCK_REQ_COUNT;
		
		public bool IsDead() {
			return BlocksToHeal > 0;
		}

		public bool WaitCollect {
			get {
				return m_bWaitCollect;
			}
			set {
				this.m_bWaitCollect = value;
			}
		}

		/// <summary>
		/// Parses the device's broadcast bytes into the cached DTO. With no device it leaves the
		/// cache as it is; on a failed parse the cache becomes null.
		/// </summary>
		public void ReadBroadcastData() {
			if(this.Device == null) {
				return;
			}

			PlayerDto = ParseBroadcastData(Device.BroadcastData);
			if(PlayerDto == null) {
				return;
			}
		}

		/// <summary>
		/// Replaces this player's broadcast bytes, first creating a device for PlayerId through the
		/// Bluetooth manager if none exists yet. The cached DTO is cleared rather than parsed here,
		/// so the new bytes are parsed on the next PlayerDto read.
		/// </summary>
		public void OverwriteBroadcastDataForPlayer(byte[] byBroadcastData) {
			if(this.Device == null) {
				NetworkDevice pDevice = Bluetooth.BtManager.Instance.createDevice(PlayerId);
				pDevice.BroadcastData = byBroadcastData;
				this.Device = pDevice;
			}
			PlayerDto = null;
			this.Device.BroadcastData = byBroadcastData;
			// PlayerDto re-init when called
		}

		/// <summary>
		/// Decodes a payload from ConstructBroadcastData; null, empty or wrong-version input yields
		/// null. Fields are read in write order after the version byte: three strings, the level
		/// int, the name string, then id, level and skill-level ints for the main and then the sub
		/// character. The first string lands in Device, and the second, which
		/// ConstructBroadcastData fills from its passcode argument, lands in PlayerId. A read past
		/// the end or a malformed field is caught and also yields null.
		/// </summary>
		public static TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto ParseBroadcastData(byte[] byBroadcastData)
        {
			if(byBroadcastData == null || byBroadcastData.Length == 0 || byBroadcastData[0] != NetworkPlayer.VERSION) {
				return null;
			}
			TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto pPlayerDto = new TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto();

			// Index 0 is the version byte already checked above. Each read advances iIndex past
			// what it consumed.
			int iIndex = 1;
			string szDevice;
			string szPlayerUniqueId;
			string szFacebookId;
			int iSelectedLevel;
			string szName;
			int iMainId;
			int iMainLevel;
			int iMainSkillLevel;
			int iSubId;
			int iSubLevel;
			int iSubSkillLevel;
			try {
				szDevice = BtStreamHelper.ReadString(byBroadcastData, ref iIndex);

				szPlayerUniqueId = BtStreamHelper.ReadString(byBroadcastData, ref iIndex);
				szFacebookId = BtStreamHelper.ReadString(byBroadcastData, ref iIndex);

				iSelectedLevel = BtStreamHelper.ReadInt(byBroadcastData, ref iIndex);
				szName = BtStreamHelper.ReadString(byBroadcastData, ref iIndex);

				iMainId = BtStreamHelper.ReadInt(byBroadcastData, ref iIndex);
				iMainLevel = BtStreamHelper.ReadInt(byBroadcastData, ref iIndex);
				iMainSkillLevel = BtStreamHelper.ReadInt(byBroadcastData, ref iIndex);

				iSubId = BtStreamHelper.ReadInt(byBroadcastData, ref iIndex);
				iSubLevel = BtStreamHelper.ReadInt(byBroadcastData, ref iIndex);
				iSubSkillLevel = BtStreamHelper.ReadInt(byBroadcastData, ref iIndex);
			} catch(System.IndexOutOfRangeException) {
				Debug.Log("NetworkPlayer.ParseBroadcastData: broadcast data too short");
				return null;
			} catch(System.ArgumentException) {
				Debug.Log("NetworkPlayer.ParseBroadcastData: broadcast data malformed");
				return null;
			}



			pPlayerDto.Device = szDevice;
			pPlayerDto.PlayerId = szPlayerUniqueId;
			pPlayerDto.FacebookId = szFacebookId;
			
			// The selected level is stored in the DTO's Class field, and ParseSelectedLevel reads
			// it back from there.
			pPlayerDto.Class = iSelectedLevel;
			pPlayerDto.Name = szName;

		
			// Creates the hero objects only if the new DTO does not already have them, so the
			// assignments below have a target either way.
			if(pPlayerDto.MainHero == null) {
				pPlayerDto.MainHero = new TelreVo.Game.ServiceModel.Dtos.CharacterDto();
			}
			// Ids are cast straight to eCharacterId, so the enum value is whatever int was sent.
			pPlayerDto.MainHero.Id = (eCharacterId)iMainId;
			pPlayerDto.MainHero.Level = iMainLevel;
			pPlayerDto.MainHero.SkillLevel = iMainSkillLevel;

			if(pPlayerDto.SubHero == null) {
				pPlayerDto.SubHero = new TelreVo.Game.ServiceModel.Dtos.CharacterDto();
			}
			pPlayerDto.SubHero.Id = (eCharacterId)iSubId;
			pPlayerDto.SubHero.Level = iSubLevel;
			pPlayerDto.SubHero.SkillLevel = iSubSkillLevel;
        
			return pPlayerDto;
        }

		/// <summary>
		/// Builds this device's own payload from the signed-in user's summary and from the main and
		/// sub characters of the first lunch box item. The id and name come from the summary. At
		/// least one lunch box item must exist.
		/// </summary>
		public static byte[] ConstructBroadcastDataFromLunchboxCharacter(string szPlayerUniqueIdentifier, string szPasscode, string szFacebookId, int iSelectedLevel)
        {
			TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto pPlayerSummary = Player.Instance.UserState.Summary;
			LunchBoxItem pLunchBoxItem = Player.Instance.UserState.GetLunchBoxItems()[0];
			byte[] byBroadcastData = ConstructBroadcastData(pPlayerSummary.PlayerId, szPasscode, szFacebookId, iSelectedLevel, pPlayerSummary.Name, (int)pLunchBoxItem.Main.Id,
															pLunchBoxItem.Main.Dto.Level, pLunchBoxItem.Main.Dto.SkillLevel, (int)pLunchBoxItem.Sub.Id,
															pLunchBoxItem.Sub.Dto.Level, pLunchBoxItem.Sub.Dto.SkillLevel);
			return byBroadcastData;
        }
		
		// if final fight is friend boss; then player detail with ID of elements
		public static byte[] ConstructBroadcastDataForDummy(string szPlayerUniqueIdentifier, string szPasscode, string szFacebookId, int iSelectedLevel, eElementTypeId elementType, string name) {
			// Defaults for the generated payload: every character is level 1 with skill level 1.
			int heroId = 0;
			int heroLevel = 1;
			int skillHeroId = 0;
			int skillLevel = 1;

			// Maps the element to a fixed main character id and a second id that is sent as the
			// sub character. An element without a case gets main id 4 and sub id 0.
			switch (elementType) {
				case eElementTypeId.ETY_FIRE:
					heroId = 1;
					skillHeroId = 66;
					break;
				case eElementTypeId.ETY_LIGHT:
					heroId = 8;
					skillHeroId = 80;
				break;
				case eElementTypeId.ETY_DARK:
					heroId = 21;
					skillHeroId = 55;
				break;
				case eElementTypeId.ETY_TREE:
					heroId = 16;
					skillHeroId = 43;
				break;
				case eElementTypeId.ETY_WATER:
					heroId = 10;
					skillHeroId = 91;
				break;
				default:
					heroId = 4;
					break;
			}


			// Argument order matters here. heroLevel and skillLevel become the main character's
			// level and skill level, skillHeroId becomes the sub character id, and the sub
			// character gets level 1 and skill level 1. For ETY_FIRE the payload carries main 1 at
			// (1, 1) and sub 66 at (1, 1).
			byte[] byBroadcastData = ConstructBroadcastData(szPlayerUniqueIdentifier, szPasscode, szFacebookId, iSelectedLevel, name, heroId,
				heroLevel, skillLevel, skillHeroId,
				1, 1);
			return byBroadcastData;
		}

		/// <summary>
		/// Re-encodes a DTO in the ParseBroadcastData layout, passing Device and PlayerId back into
		/// the first two string slots so each string returns to the slot it was parsed from. An
		/// empty FacebookId is first replaced with "-1" on the caller's own DTO. MainHero and
		/// SubHero must be set.
		/// </summary>
		public static byte[] ConstructBroadcastDataFromPlayerSummaryDto(TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto data)
		{
			if(string.IsNullOrEmpty(data.FacebookId)) {
				data.FacebookId = "-1";
			}
			byte[] byBroadcastData = ConstructBroadcastData(data.Device, data.PlayerId, data.FacebookId, data.Class, data.Name, (int)data.MainHero.Id,
				data.MainHero.Level, data.MainHero.SkillLevel, (int)data.SubHero.Id,
				data.SubHero.Level, data.SubHero.SkillLevel);
			return byBroadcastData;
		}

		/// <summary>
		/// Encodes the payload ParseBroadcastData reads, in this order: version byte, three
		/// strings, the level int, the name, then six ints for the main and sub characters' id,
		/// level and skill level. The second string carries the passcode, and ParseBroadcastData
		/// returns it as PlayerId.
		/// </summary>
		public static byte[] ConstructBroadcastData(string szPlayerUniqueIdentifier, string szPasscode, string szFacebookId, int iSelectedLevel, string szPlayerName, int iMainCharId,
                                                    int iMainCharLv, int iMainCharSkillLevel, int iSubCharId, int iSubCharLv, int iSubCharSkillLevel)
        {
            byte byVersion = NetworkPlayer.VERSION;
            byte[] byPlayerUniqueIdentifier = BtStreamHelper.PackString(szPlayerUniqueIdentifier);
            byte[] byPasscode = BtStreamHelper.PackString(szPasscode);
			byte[] byFacebookId = BtStreamHelper.PackString(szFacebookId);
            byte[] byStageId = BtStreamHelper.PackInt(iSelectedLevel);
            byte[] byPlayerName = BtStreamHelper.PackString(szPlayerName);
            byte[] byPackedInt = BtStreamHelper.PackInt(-1);
            // Size is 1 version byte, plus each packed string and the packed level, plus six
            // packed ints. byPackedInt only supplies the width of one packed int. For example, if a packed
            // int is 4 bytes, the six character ints take 24 bytes.
            int iByteCount = 1 + byPlayerUniqueIdentifier.Length + byPasscode.Length + byFacebookId.Length + byStageId.Length + byPlayerName.Length + byPackedInt.Length * 6;
            int iIndex = 0;
            // The array is sized exactly, so the writes below must match the fields summed into
            // iByteCount; adding a field means changing both.
            byte[] byContent = new byte[iByteCount];
            // Version goes first because ParseBroadcastData checks this byte before reading
            // anything else.
            byContent[0] = byVersion;
            iIndex++;
            BtStreamHelper.WriteBytes(ref byContent, ref iIndex, byPlayerUniqueIdentifier);
            BtStreamHelper.WriteBytes(ref byContent, ref iIndex, byPasscode);
			BtStreamHelper.WriteBytes(ref byContent, ref iIndex, byFacebookId);
            BtStreamHelper.WriteBytes(ref byContent, ref iIndex, byStageId);
            BtStreamHelper.WriteBytes(ref byContent, ref iIndex, byPlayerName);
            // The six character ints follow the name with no count or separator, and
            // ParseBroadcastData reads them back in this same order.
            BtStreamHelper.WriteInt(ref byContent, ref iIndex, iMainCharId);
            BtStreamHelper.WriteInt(ref byContent, ref iIndex, iMainCharLv);
            BtStreamHelper.WriteInt(ref byContent, ref iIndex, iMainCharSkillLevel);
            BtStreamHelper.WriteInt(ref byContent, ref iIndex, iSubCharId);
            BtStreamHelper.WriteInt(ref byContent, ref iIndex, iSubCharLv);
            BtStreamHelper.WriteInt(ref byContent, ref iIndex, iSubCharSkillLevel);
            return byContent;
        }

		/// <summary>
		/// True only for a server-role player whose payload parses and whose second string, the
		/// passcode slot, is exactly four characters long. Every other case, including a missing
		/// device or payload, gives false.
		/// </summary>
		public bool HasPasscode()
        {
            if(this.MultiplayerRole == EMULTIPLAYER_ROLE.EMR_SERVER && Device != null && Device.BroadcastData != null) {
				TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto pPlayerDto = NetworkPlayer.ParseBroadcastData(Device.BroadcastData);
                if(pPlayerDto != null && pPlayerDto.PlayerId!=null && pPlayerDto.PlayerId.Length == 4) {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Returns the passcode slot of the payload for a server-role player. It returns "-1" when
		/// the role differs, there is no payload, or the payload does not parse. Each call parses
		/// the bytes again instead of using the cached PlayerDto.
		/// </summary>
		public string ParsePasscode()
        {
            if(this.MultiplayerRole == EMULTIPLAYER_ROLE.EMR_SERVER && Device != null && Device.BroadcastData != null) {
				TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto pPlayerDto = NetworkPlayer.ParseBroadcastData(Device.BroadcastData);
				if(pPlayerDto != null) {
					return pPlayerDto.PlayerId;
				}
            }
            return "-1";
        }

		/// <summary>
		/// Uses the same fresh parse as ParsePasscode but for any role. It returns the selected
		/// level as decimal text, for example "12" for a Class of 12, or "-1" when nothing parses.
		/// </summary>
		public string ParseSelectedLevel()
        {
            if(Device != null && Device.BroadcastData != null) {
				TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto pPlayerDto = NetworkPlayer.ParseBroadcastData(Device.BroadcastData);
				if(pPlayerDto != null) {
					return (string.Empty + pPlayerDto.Class);
				}
            }
            return "-1";
        }

        /// <summary>
        /// Debug text. With no parsable payload only the connection fields are shown. Otherwise the
        /// main character's element is looked up in the character data, and both characters' id,
        /// level and skill level are added along with the payload rendered as text.
        /// </summary>
        public override string ToString()
        {
			TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto pPlayerDto = (Device == null) ? null : NetworkPlayer.ParseBroadcastData(Device.BroadcastData);
			if(pPlayerDto == null) {
				return string.Format("[NetworkPlayer: PlayerId={0} MultiplayerRole={1}, IsConfirmed={2}, ConfirmationId={3}, " +
				                     "PlayerIndex={4}, CurrentGameState={5}, BlocksToHeal={6}, Device={7}]",
				                     this.PlayerId,
				                     this.MultiplayerRole,
				                     this.IsConfirmed,
				                     this.ConfirmationId,
				                     this.PlayerIndex,
				                     this.CurrentGameState,
				                     this.BlocksToHeal,
				                     this.Device);
			}
			System.Text.StringBuilder szBuilder = new System.Text.StringBuilder();
			eElementTypeId mainElement = GameData.Instance.CharacterData.GetProperties(pPlayerDto.MainHero.Id).elementType;
			szBuilder.AppendFormat("MainElement: {0}", mainElement);
			szBuilder.AppendFormat("MainId: {0}, MainLevel: {1}, MainSkillLv: {2}", pPlayerDto.MainHero.Id, pPlayerDto.MainHero.Level, 
			                       pPlayerDto.MainHero.SkillLevel);
			szBuilder.AppendFormat(" SubId: {0}, SubLevel: {1}, SubSkillLv: {2}", pPlayerDto.SubHero.Id, pPlayerDto.SubHero.Level, 
			                       pPlayerDto.SubHero.SkillLevel);
            return string.Format("[NetworkPlayer: PlayerId={0} MultiplayerRole={1}, IsConfirmed={2}, ConfirmationId={3}, " +
                                 "PlayerIndex={4}, CurrentGameState={5}, BlocksToHeal={6}, PlayerSummaryDto={7}, BroadcastData={8}, Device={9}]",
                                 this.PlayerId,
                                 this.MultiplayerRole,
                                 this.IsConfirmed, 
                                 this.ConfirmationId,
                                 this.PlayerIndex,
                                 this.CurrentGameState,
                                 this.BlocksToHeal,
                                 szBuilder.ToString(),
                                 MultiplayerManager.GetString(Device.BroadcastData),
                                 Device);
        }

		/// <summary>
		/// Leaves the room only when this object is the local player, matched by PlayerId; for any
		/// other player it does nothing.
		/// </summary>
		public void disconnect() {
			if(PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
				Photon.PtManager.Instance.OpLeaveRoom();
			}	
		}

		/////////////////////////
		/// BROADCAST REQUEST ///
		/////////////////////////


		// server read out from child list
		public void sendSpecificLobbyRequestJoin()
		{
			// Only a server-role player may send. The payload is the text at MessageSequence[2],
			// sent to this player's device id.
			if(MultiplayerRole != EMULTIPLAYER_ROLE.EMR_SERVER) {
				Debug.Log("NetworkPlayer.sendSpecificLobbyRequestJoin: PERMISSION DENIED");
				return;
			}
			string szSelectedLevel = MultiplayerManager.MessageSequence[2];
			Bluetooth.BtManager.Instance.DataSendToSpecific(Device.DeviceId, MultiplayerManager.GetBytes(szSelectedLevel));
		}

		public void sendSpecificLobbyRequestGameStart() {
		}

		/// <summary>
		/// The message is exactly one id byte followed by the packed candidate id, and it is sent
		/// to that candidate.
		/// </summary>
		public byte[] sendSpecLobbyPlayerJoinFull(string szCandidateId) {
			byte byMessageId = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_LOBBY_PLAYER_JOIN_FULL;
			byte[] byCandidateId = BtStreamHelper.PackString(szCandidateId);

			int iIndex = 0;
			byte[] byMessage = new byte[1 + byCandidateId.Length];
			byMessage[0] = byMessageId;

			iIndex++;
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, byCandidateId);
			
			Bluetooth.BtManager.Instance.DataSendToSpecific(szCandidateId, byMessage);
			return byMessage;
		}

		public void sendBroadcastLobbyPlayerJoined(string szJoinedId, int iConfirmationId, int iSelectedLevel) {
		}

		////////////////////////
		/// BROADCAST DETAIL ///
		////////////////////////


		public byte[] sendBroadLobbyLobbyPlayerDetail(int iPlayerIndex, int iPlayerTotal, NetworkPlayer pPlayer) {
			// Broadcasts one player's lobby record: a six-byte header (message id, index, total,
			// role, state, confirmation id), then the packed PlayerId and the raw payload. Each
			// header value keeps only its low eight bits, so a ConfirmationId of 300 is sent as 44
			// and -1 as 255. The payload has no length field of its own and runs to the end of the
			// exactly sized array.
			byte byMessageId = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_LOBBY_PLAYER_DETAIL;
			byte bPlayerIndex = (byte)iPlayerIndex;
			byte bPlayerTotal = (byte)iPlayerTotal;
			byte bMultiPlayerRole = (byte)pPlayer.MultiplayerRole;
			byte bMultiPlayerState = (byte)pPlayer.CurrentGameState;
			byte bConfirmationId = (byte)pPlayer.ConfirmationId;
			byte[] PlayerId = BtStreamHelper.PackString(pPlayer.PlayerId);
			// broadcast data only has same size with state when ingame
			byte[] byBroadcastData = pPlayer.Device.BroadcastData;
			
			int iIndex = 0;
			// 1 is for the message id and 5 for the other header bytes.
			int iByteCount = 1 + 5 + PlayerId.Length + byBroadcastData.Length;
			byte[] byMessage = new byte[iByteCount];
			byMessage[iIndex++] = byMessageId;
			byMessage[iIndex++] = bPlayerIndex;
			byMessage[iIndex++] = bPlayerTotal;
			byMessage[iIndex++] = bMultiPlayerRole;
			byMessage[iIndex++] = bMultiPlayerState;
			byMessage[iIndex++] = bConfirmationId;
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, PlayerId);
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, byBroadcastData);
			
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}
		
		/// <summary>
		/// Null ids return a one-byte zero array without sending, so callers always get a non-null
		/// array back.
		/// </summary>
		public byte[] sendSpecLobbyPlayerLeaving(string szServerId, string szPlayerId) {
			if(szServerId == null || szPlayerId == null) {
				return new byte[1];
			}
			byte byMessageId = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_LOBBY_PLAYER_LEAVING;
			byte[] PlayerId = BtStreamHelper.PackString(szPlayerId);
			
			int iIndex = 0;
			int iByteCount = 1 + PlayerId.Length ;
			byte[] byMessage = new byte[iByteCount];
			byMessage[iIndex++] = byMessageId;
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, PlayerId);
			
			Bluetooth.BtManager.Instance.DataSendToSpecific(szServerId, byMessage);
			return byMessage;
		}
		
		/// <summary>
		/// Same layout as the leaving message, but broadcast to everyone and naming the given
		/// player. A null player returns a one-byte zero array without sending.
		/// </summary>
		public byte[] sendBroadLobbyPlayerLeave(NetworkPlayer pPlayer) {
			if(pPlayer == null) {
				return new byte[1];
			}
			byte byMessageId = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_LOBBY_PLAYER_LEAVE;
			byte[] PlayerId = BtStreamHelper.PackString(pPlayer.PlayerId);
			
			int iIndex = 0;
			int iByteCount = 1 + PlayerId.Length ;
			byte[] byMessage = new byte[iByteCount];
			byMessage[iIndex++] = byMessageId;
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, PlayerId);
			
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}
		
		/////////////////
		/// UPDATE XX ///
		/////////////////

		// server read out from child list
		public byte[] sendSpecUpdateBroadcastData(string szServerId, string szOwnerId, byte[] byData) {
			// Sent to the server: the id byte, the packed owner id, then the new payload bytes
			// running to the end of the exact-size message.
			byte byMessageId = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_LOBBY_CS_UPDATE_BCDATA;
			byte[] OwnerId = BtStreamHelper.PackString(szOwnerId);
			
			int iIndex = 0;
			int iByteCount = 1 + OwnerId.Length + byData.Length;
			byte[] byMessage = new byte[iByteCount];
			byMessage[iIndex ++] = byMessageId;
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, OwnerId);
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, byData);
			
			Bluetooth.BtManager.Instance.DataSendToSpecific(szServerId, byMessage);
			return byMessage;
		}
		
		// server read out from current player
		public byte[] sendBroadUpdateBroadcastData(byte[] byPackedData) {
			// The broadcast form carries only the id byte and the packed payload, with no owner
			// id.
			byte byMessageId = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_LOBBY_SA_UPDATE_BCDATA;
			
			int iIndex = 0;
			int iByteCount = 1 + byPackedData.Length;
			byte[] byMessage = new byte[iByteCount];
			byMessage[iIndex ++] = byMessageId;
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, byPackedData);
			
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}
		
		////////////////
		/// READY XX ///
		////////////////
		public byte[] sendAllLobbyReadyToShop(string szServerId, string szPlayerId, bool bReady) {
			// Written into a full BUFFER_SIZE buffer, so the unused tail stays zero and the whole
			// buffer is sent. The layout is the id byte, the packed player id, then 1 or 0 for
			// ready. A client sends only to the server; any other role broadcasts the same bytes
			// to all peers.
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byte byMessageId = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_LOBBY_CA_READY_TO_SHOP;
			byte[] PlayerId = BtStreamHelper.PackString(szPlayerId);
			byte ready = (bReady)? (byte)1 : (byte)0;
			
			int iIndex = 0;
			byMessage[iIndex ++] = byMessageId;
			BtStreamHelper.WriteBytes(ref byMessage, ref iIndex, PlayerId);
			byMessage[iIndex ++] = ready;
			
			if(MultiplayerRole == EMULTIPLAYER_ROLE.EMR_CLIENT) {
				Bluetooth.BtManager.Instance.DataSendToSpecific(szServerId, byMessage);
			} else {
				Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			}
			return byMessage;
		}

		/// <summary>
		/// Server only; other roles get null. Confirmed peers are counted in a first pass because
		/// the count byte comes before their ids. The second pass must apply the same IsConfirmed
		/// test, or the count and the list would disagree.
		/// </summary>
		public byte[] sendBroadLobbyShowShop(int iStageId) {
			if(MultiplayerRole != EMULTIPLAYER_ROLE.EMR_SERVER) {
				Debug.Log("NetworkPlayer.sendBroadLobbyShowShop: PERMISSION DENIED");
				return null;
			}

			// NOTES: we can alter "readytorequest" to here rather than we create a precise list of CONFIRMED players
			int count = 0;
			for(int i=0; i<MultiplayerManager.Instance.ConnectedPeers.Count; ++i) {
				if(MultiplayerManager.Instance.ConnectedPeers[i].IsConfirmed) {
					count++;
				}
			}

			int idx = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[idx++] = 12;
			BtStreamHelper.WriteInt(ref byMessage, ref idx, iStageId);
			// The count is one byte, so only the low eight bits of the confirmed-peer count are
			// kept.
			byMessage[idx++] = (byte)count;
			for(int i=0; i<MultiplayerManager.Instance.ConnectedPeers.Count; ++i) {
				if(MultiplayerManager.Instance.ConnectedPeers[i].IsConfirmed) {
					BtStreamHelper.WriteString(ref byMessage, ref idx, MultiplayerManager.Instance.ConnectedPeers[i].PlayerId);
				}
			}

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		/////////////////////////////
		/// BROADCAST PLAYER XXXX ///
		/////////////////////////////

		// NETWORK_MESSAGE_TYPE.BROADINGAME_PLAYER_DETAIL
		public byte[] sendBroadLobbyGamePlayerDetail(int iPlayerIndex, int iTotalPlayers, int iConnectionState, int iConfirmationId, string szPlayerId, byte[] byBroadcastData) {
			// Broadcast record with four one-byte fields after the id byte, then the player id via
			// WriteString and the payload bytes. The values come from parameters rather than from
			// a NetworkPlayer.
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int index = 0;
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_LOBBY_SA_PLAYER_DETAIL;
			byMessage[index++] = (byte)iPlayerIndex;
			byMessage[index++] = (byte)iTotalPlayers;
			byMessage[index++] = (byte)iConnectionState;
			byMessage[index++] = (byte)iConfirmationId;
			// same as above BROADCAST_UPDATE_LOBBY_PLAYER_DETAIL but without desc for ready to shop/start message
			BtStreamHelper.WriteString(ref byMessage, ref index, szPlayerId);
			BtStreamHelper.WriteBytes(ref byMessage, ref index, byBroadcastData);

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		/// <summary>
		/// Tells the given server that this player's game has loaded, identifying the sender by its
		/// own PlayerId.
		/// </summary>
		public byte[] sendSpecLobbyGameLoaded(string szToServer) {
			int index = 0;
			byte[] message = new byte[BtStreamHelper.BUFFER_SIZE];
			message[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_GAME_LOADED;
			BtStreamHelper.WriteString(ref message, ref index, PlayerId);
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, message);
			return message;
		}

		//NETWORK_MESSAGE_TYPE.BROADINGAME_GAME_START
		public byte[] sendBroadIngameGameStart() {
			// The message is only the id byte; the rest of the full-size buffer stays zero.
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int index = 0;
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_GAME_START;
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_COMPRESSED_INT
		public string sendSpecificIngameCompressedInt(string szToServer, int[] iValue) {
			// Text-framed message: the MessageSequence[52] text and a "~" separator, then a binary
			// block. The block holds the int count followed by the ints' raw bytes, both in the
			// machine's byte order. For {7, 9} the block is 12 bytes: the count 2, then 7 and 9,
			// four bytes each. The return value is the whole message converted to a string by the
			// manager.
			string szFormat = MultiplayerManager.MessageSequence[52] + "~";
			int iLength = (iValue.Length + 1) * sizeof(int);
			byte[] Data = new byte[iLength];
			byte[] lengthArray = System.BitConverter.GetBytes(iValue.Length);
			
			System.Buffer.BlockCopy(lengthArray, 0 , Data , 0, lengthArray.Length);
			System.Buffer.BlockCopy (iValue, 0, Data, lengthArray.Length, iValue.Length * sizeof(int));
			
			byte[] byRawMessage = MultiplayerManager.AppendBytes(MultiplayerManager.GetBytes(szFormat), Data);
			string szRawMessage = MultiplayerManager.GetString(byRawMessage);
			string szOrigin = MultiplayerManager.GetString(Data);
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byRawMessage);
			
			return szRawMessage;
		}

		// produces same byte array as MultiplayerLobbyState set levelup data
		// used for debugging
		public string testCompressInt(int[] iValue) {
			// Copies the ints' raw bytes, turns them into a string with the manager's GetString,
			// converts that string back with GetBytes, and returns the string.
			byte[] src = new byte[iValue.Length * sizeof(int)];
			System.Buffer.BlockCopy (iValue, 0, src, 0, iValue.Length * sizeof(int));
			
			string szCompress = MultiplayerManager.GetString(src);
			
			byte[] dst = MultiplayerManager.GetBytes (szCompress);
			
			for (int i = 0; i < src.Length; i++) {
				if(src[i] != dst[i]) {
				}
			}
			return szCompress;
		}
		
		public void printCompressedInt(string szValue)
        {
        }
		
		//NETWORK_MESSAGE_TYPE.INGAME_PLAYER_DIE
		public byte[] sendSpecIngamePlayerDie(string szToServer, string szDeadPlayerId, MultiplayerFriendResultState.ResultScoreData myResultData)
		{
			// Only a client-role local device sends this; otherwise the method returns null and
			// sends nothing. The body is the id byte followed by this player's own result entry in
			// the resultDataToByte layout.
			if(MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_CLIENT) {
				byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
				int index = 0;
				byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_DIE;
				// we send my score, no need to send the " dead player ID "
				resultDataToByte(ref byMessage, ref index, myResultData );
				Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
				return byMessage;
			}
			return null;
		}
		
		//NETWORK_MESSAGE_TYPE.INGAME_PLAYER_REVIVE_BROADCAST
		public byte[] sendBroadIngamePlayerDie(string szDeadPlayerId)
        {
			// Server-side handling of a death. The dead player must be one of the game players; an
			// unknown id returns null.
			NetworkPlayer pDeadPlayer = MultiplayerManager.Instance.getNetworkPlayerByDeviceId(szDeadPlayerId, MultiplayerManager.Instance.GamePlayers);
			if(pDeadPlayer == null) {
				return null;
			}
			if(MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER) {
				// A player who is already dead or waiting to be collected keeps its current count,
				// so a repeated die message does not undo healing already done.
				if(!pDeadPlayer.IsDead() && !pDeadPlayer.WaitCollect) {
					pDeadPlayer.BlocksToHeal = MaxBlocksToHeal;
				}
			
				for(int i = 0; i < MultiplayerManager.Instance.GamePlayers.Count; i++) {
					NetworkPlayer pPlayer = MultiplayerManager.Instance.GamePlayers[i];
				}

				// Checked after the update above, so the newly dead player counts. TrueForAll is
				// true only when every game player has BlocksToHeal above 0.
				bool bIsTeamDead = MultiplayerManager.Instance.GamePlayers.TrueForAll ( 
				                                                                       (NetworkPlayer pPlayer) => { return pPlayer.IsDead(); }
				                                                                       );
				bool bWaitingForContinue = MultiplayerManager.Instance.WaitingForContinue;
				// When the whole team is down and no continue is pending, the server ends the game
				// instead. It builds the back-to-world broadcast, hands it to its own manager as
				// if it had been received, and returns null without sending a die message.
				if(bIsTeamDead && !bWaitingForContinue) {

					// fail here, because we dont really know whether to save time
					byte[] byMessageBackToWorld = MultiplayerManager.Instance.CurrentPlayer.sendBroadIngameGameBacktoworld();
					MultiplayerManager.Instance.receiveBroadIngameGameBacktoworld(MultiplayerManager.Instance.CurrentPlayer.PlayerId, byMessageBackToWorld);
					return null;
				}

				byte[] DeadPlayerId = BtStreamHelper.PackString(szDeadPlayerId);

				byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
				int index = 0;
				byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_DIE;
				BtStreamHelper.WriteBytes(ref byMessage, ref index, DeadPlayerId);
				// Remaining blocks go as a single byte; values above 255 keep only their low eight
				// bits.
				byMessage[index++] = (byte)pDeadPlayer.BlocksToHeal;

				Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
				return byMessage;
			}
			return null;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_PLAYER_HEALING
		public byte[] sendSpecIngamePlayerHealing(string szToServer, int iBlockCount, string szHealerId, string szHealedId)
        {
			// Client-to-server report: the id byte, the healed player's id, then the number of
			// blocks delivered as one byte.
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int index = 0;
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_HEALING;
			BtStreamHelper.WriteString(ref byMessage, ref index, szHealedId);
			byMessage[index++] = (byte)iBlockCount;
			
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_PLAYER_HEAL_BROADCAST
		public byte[] sendBroadIngamePlayerHealing(int iBlockCount, string szHealerId, string szHealedId)
		{
			// Applies the heal on this side before broadcasting. BlocksToHeal drops by iBlockCount
			// and is clamped at 0, so 5 minus 3 leaves 2, and 5 minus 7 leaves 0, which IsDead
			// reads as alive.
			NetworkPlayer pHealedPlayer = MultiplayerManager.Instance.getNetworkPlayerByDeviceId(szHealedId, MultiplayerManager.Instance.GamePlayers);
			if(pHealedPlayer == null) {
				return null;
			}
			pHealedPlayer.BlocksToHeal -= iBlockCount;
			if(pHealedPlayer.BlocksToHeal <=0) {
				pHealedPlayer.BlocksToHeal = 0;
			}

			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			// Layout: id byte, healer id, healed id, blocks given this time, then blocks still
			// needed after the clamp.
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_HEALING;
			BtStreamHelper.WriteString(ref byMessage, ref index, szHealerId);
			BtStreamHelper.WriteString(ref byMessage, ref index, szHealedId);
			byMessage[index++] = (byte)iBlockCount;
			byMessage[index++] = (byte)pHealedPlayer.BlocksToHeal;
			
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		/// <summary>
		/// Asks the server to apply a paid heal to szPlayerId; only the id byte and the player id
		/// are sent.
		/// </summary>
		public byte[] sendSpecIngamePaidHeal(string szToServer, string szPlayerId) {
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int index = 0;
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_PAID_HEAL;
			BtStreamHelper.WriteString(ref byMessage, ref index, szPlayerId);
			// both client and server attempt to listen
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}

		/// <summary>
		/// Broadcasts the same player id to everyone. BlocksToHeal is not changed here.
		/// </summary>
		public byte[] sendBroadIngamePaidHeal(string szPlayerId) {
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int index = 0;
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_PAID_HEAL;
			BtStreamHelper.WriteString(ref byMessage, ref index, szPlayerId);
			
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_PLAYER_READY_CONTINUE
		public byte[] sendSpecIngameWaitForContinue(string szToServer, bool bWait ) {
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int index = 0;
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_WAIT_CONTINUE;
			byMessage[index++] = (bWait) ? (byte)1 :(byte)0;
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}

		/// <summary>
		/// A count byte, then each waiting player's id in list order.
		/// </summary>
		public byte[] sendBroadIngameWaitForContinue (List<NetworkPlayer> pWaitingPlayers ) {
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int index = 0;
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_WAIT_CONTINUE;
			byMessage[index++] = (byte)pWaitingPlayers.Count;
			for ( int i = 0; i < pWaitingPlayers.Count; i++ ) {
				BtStreamHelper.WriteString(ref byMessage, ref index, pWaitingPlayers[i].PlayerId);
			}
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_PLAYER_SPECIFIC_HEAL
		public byte[] sendSpecIngamePlayerHealed(string szToServer, string szHealedId) {
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_HEALED;
			BtStreamHelper.WriteString(ref byMessage, ref index, szHealedId);
			
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_PLAYER_FULL_HEAL
		public byte[] sendBroadIngamePlayerHealed(string szHealedId) {
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_HEALED;
			BtStreamHelper.WriteString(ref byMessage, ref index, szHealedId);
			
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_HEALTH_SPECIFIC
		public byte[] sendSpecIngamePlayerHealth(string szToServer, int iMyHealth) {
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_HEALTH;
			BtStreamHelper.WriteInt(ref byMessage, ref index, iMyHealth);
			if(!szToServer.Equals(PlayerId)) {
				Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage, false);
			}
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_HEALTH_BROADCAST
		public byte[] sendBroadIngamePlayerHealth(Dictionary<string,int> pDictPlayersHealth) {
			// Writes the entry count as a full int, then one id string and one health int per
			// entry, in the dictionary's enumeration order.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_HEALTH;
			BtStreamHelper.WriteInt(ref byMessage, ref index, pDictPlayersHealth.Count);

			//WRITE => PlayerId:Health
			foreach (var Tuple in pDictPlayersHealth) {
				string szPlayerId = Tuple.Key;
				int iHealth = Tuple.Value;
				BtStreamHelper.WriteString(ref byMessage, ref index, szPlayerId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, iHealth);
			}

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage, false);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_FRIENDPIC_MOVE
		public string sendSpecificIngameMoveFriendPic(string szToServer, int iSlotId) {
			// Text message made of MessageSequence[53], "~" and the slot number in decimal, so
			// slot 2 ends in "~2".
			System.Text.StringBuilder szMessage = new System.Text.StringBuilder(MultiplayerManager.MessageSequence[53]);
			szMessage.Append("~");
			szMessage.Append(iSlotId);

			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, MultiplayerManager.GetBytes(szMessage.ToString()), false);
			return szMessage.ToString();
		}
		
		//NETWORK_MESSAGE_TYPE.INGAME_FRIENDPIC_MOVE_BROADCAST
		public string sendBroadcastIngameMoveFriendPic(string szPlayerId, int iSlotId) {
			// Text broadcast with two "~"-separated fields after MessageSequence[54]: the player
			// id, then the slot number.
			System.Text.StringBuilder szMessage = new System.Text.StringBuilder(MultiplayerManager.MessageSequence[54]);
			szMessage.Append("~");
			szMessage.Append(szPlayerId);
			szMessage.Append("~");
			szMessage.Append(iSlotId);

			Bluetooth.BtManager.Instance.DataBroadcastToAll(MultiplayerManager.GetBytes(szMessage.ToString()), false);
			return szMessage.ToString();
		}

		/// <summary>
		/// A non-server caller gets a zero-filled buffer, and nothing is sent or changed. On the
		/// server, every game player is moved to EMGS_INGAME_WAIT_RESULT before the one-byte
		/// message is broadcast.
		/// </summary>
		public byte[] sendBroadIngameGameBacktoworld() {
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			
			if(MultiplayerRole != EMULTIPLAYER_ROLE.EMR_SERVER) {
				return byMessage;
			}
			
			MultiplayerManager.Instance.GamePlayers.ForEach((NetworkPlayer p) => {
				p.CurrentGameState = EMULTIPLAYER_GAMESTATE.EMGS_INGAME_WAIT_RESULT;
			});
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_GAME_BTWORLD;
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_BOSS_ATTACK
		public byte[] sendSpecIngameAttackBoss(string szToServer, List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries)
		{
			// One count byte, then per entry five ints (entry, wave, slot, last damage, current
			// health) and the attacker's id. The literal text "null" is written when no attacker
			// is set. The three boss messages below use the same per-entry layout.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int iCount = entries.Count;
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_ATTACK_BOSS;
			byMessage[index++] = (byte)iCount;
			for(int i = 0; i < iCount; i++) {
				int entryId = entries[i].EntryId;
				int waveId = entries[i].WaveId;
				int slotId = entries[i].SlotId;
				int lastDamage = entries[i].LastDamage;
				int currentHealth = entries[i].CurrentHealth;
				string attacker = (entries[i].Attacker == null)? "null" : entries[i].Attacker.PlayerId;
				BtStreamHelper.WriteInt(ref byMessage, ref index, entryId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, waveId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, slotId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, lastDamage);
				BtStreamHelper.WriteInt(ref byMessage, ref index, currentHealth);
				BtStreamHelper.WriteString(ref byMessage, ref index, attacker);
			}
			
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage, false);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_BOSS_ATTACK_BROADCAST
		public byte[] sendBroadIngameAttackBoss(List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries)
		{
			// Broadcast copy of the boss entries: the same layout as sendSpecIngameAttackBoss with
			// only the id byte changed.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int iCount = entries.Count;
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_ATTACK_BOSS;
			byMessage[index++] = (byte)iCount;
			for(int i = 0; i < iCount; i++) {
				int entryId = entries[i].EntryId;
				int waveId = entries[i].WaveId;
				int slotId = entries[i].SlotId;
				int lastDamage = entries[i].LastDamage;
				int currentHealth = entries[i].CurrentHealth;
				string attacker = (entries[i].Attacker == null)? "null" : entries[i].Attacker.PlayerId;
				BtStreamHelper.WriteInt(ref byMessage, ref index, entryId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, waveId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, slotId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, lastDamage);
				BtStreamHelper.WriteInt(ref byMessage, ref index, currentHealth);
				BtStreamHelper.WriteString(ref byMessage, ref index, attacker);
			}

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage, false);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_BOSS_DAMAGED
		public byte[] sendSpecIngameBossAttacked(string szToServer, List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries)
		{
			// The same entry layout again, under the boss-attacked client message id.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int iCount = entries.Count;
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_BOSS_ATTACKED;
			byMessage[index++] = (byte)iCount;
			for(int i = 0; i < iCount; i++) {
				int entryId = entries[i].EntryId;
				int waveId = entries[i].WaveId;
				int slotId = entries[i].SlotId;
				int lastDamage = entries[i].LastDamage;
				int currentHealth = entries[i].CurrentHealth;
				string attacker = (entries[i].Attacker == null)? "null" : entries[i].Attacker.PlayerId;
				BtStreamHelper.WriteInt(ref byMessage, ref index, entryId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, waveId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, slotId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, lastDamage);
				BtStreamHelper.WriteInt(ref byMessage, ref index, currentHealth);
				BtStreamHelper.WriteString(ref byMessage, ref index, attacker);
			}

			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage, false);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_BOSS_DAMAGED_BROADCAST
		public byte[] sendBroadIngameBossAttacked(List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries)
		{
			// Broadcast form of the boss-attacked entries.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int iCount = entries.Count;
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_BOSS_ATTACKED;
			byMessage[index++] = (byte)iCount;
			for(int i = 0; i < iCount; i++) {
				int entryId = entries[i].EntryId;
				int waveId = entries[i].WaveId;
				int slotId = entries[i].SlotId;
				int lastDamage = entries[i].LastDamage;
				int currentHealth = entries[i].CurrentHealth;
				string attacker = (entries[i].Attacker == null)? "null" : entries[i].Attacker.PlayerId;
				BtStreamHelper.WriteInt(ref byMessage, ref index, entryId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, waveId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, slotId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, lastDamage);
				BtStreamHelper.WriteInt(ref byMessage, ref index, currentHealth);
				BtStreamHelper.WriteString(ref byMessage, ref index, attacker);
			}

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage, false);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_MONSTER_HEALTH_SYNC
		public byte[] sendSpecIngameMonsterHealthSync(string szToServer, List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries)
		{
			// Health-only sync. After the count byte, each entry has four ints (entry, wave, slot,
			// current health) and, unlike the boss messages, no attacker.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int iCount = entries.Count;
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_MONSTER_HEALTH;
			byMessage[index++] = (byte)iCount;
			for(int i = 0; i < iCount; i++) {
				int entryId = entries[i].EntryId;
				int waveId = entries[i].WaveId;
				int slotId = entries[i].SlotId;
				int currentHealth = entries[i].CurrentHealth;
				BtStreamHelper.WriteInt(ref byMessage, ref index, entryId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, waveId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, slotId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, currentHealth);
			}

			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage, false);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_MONSTER_HEALTH_SYNC_BROADCAST
		public byte[] sendBroadIngameMonsterHealthSync(List<MultiplayerStageGameState.MPBossHealthSyncEntry> entries)
		{
			// Broadcast form of the four-int health entries.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int iCount = entries.Count;
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_MONSTER_HEALTH;
			byMessage[index++] = (byte)iCount;
			for(int i = 0; i < iCount; i++) {
				int entryId = entries[i].EntryId;
				int waveId = entries[i].WaveId;
				int slotId = entries[i].SlotId;
				int currentHealth = entries[i].CurrentHealth;
				BtStreamHelper.WriteInt(ref byMessage, ref index, entryId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, waveId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, slotId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, currentHealth);
			}

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage, false);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_MONSTERS_DAMAGES
		public byte[] sendSpecIngameMonstersDamages(string szToServer, params int[] iIdDamageHealth)
		{
			// iIdDamageHealth is read as flat triples of monster id, damage and health, so six
			// values give two entries. A length that is zero or not a multiple of three is logged,
			// and the zero-filled buffer is returned without sending.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int iCount = iIdDamageHealth.Length / 3;
			if(iIdDamageHealth.Length % 3 != 0 || iCount <= 0) {
				Debug.Log("[NetworkPlayer] sendSpecIngameMonstersDamages FORMAT ERROR! Should be multiple of 3 (MonsterId, DamageDone, MonsterHealth)");
				return byMessage;
			}
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_MONSTERS_DMGS;
			byMessage[index++] = (byte)iCount;
			for(int i = 0; i < iCount; i++) {
				int MonsterId = iIdDamageHealth[(i * 3) + 0];
				int DamageDone = iIdDamageHealth[(i * 3) + 1];
				int MonsterHealth = iIdDamageHealth[(i * 3) + 2];
				
				BtStreamHelper.WriteInt(ref byMessage, ref index, MonsterId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, DamageDone);
				BtStreamHelper.WriteInt(ref byMessage, ref index, MonsterHealth);
			}

			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage, false);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_MONSTERS_HEALTH_SYNC_BROADCAST
		public byte[] sendBroadIngameMonsterHealthSyncInflict(string szAttackerId, params int[] iIdHealth)
		{
			// Reads flat pairs of monster id and health, so four values give two entries. The
			// attacker id comes before the count byte, and a bad length returns the unsent
			// zero-filled buffer. This broadcast passes true as the extra send argument, unlike
			// the false used by the other health broadcasts.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			int iCount = iIdHealth.Length / 2;
			if(iIdHealth.Length % 2 != 0 || iCount <= 0) {
				Debug.Log("[NetworkPlayer] sendBroadIngameMonsterHealthSync FORMAT ERROR! Should be multiple of 2 (MonsterId, MonsterHealth)");
				return byMessage;
			}
			
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_MONSTER_HEALTH_INFLICT;
			BtStreamHelper.WriteString(ref byMessage, ref index, szAttackerId);
			byMessage[index++] = (byte)iCount;
			for(int i = 0; i < iCount; i++) {
				int MonsterId = iIdHealth[(i * 2) + 0];
				int MonsterHealth = iIdHealth[(i * 2) + 1];

				BtStreamHelper.WriteInt(ref byMessage, ref index, MonsterId);
				BtStreamHelper.WriteInt(ref byMessage, ref index, MonsterHealth);
			}
						
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage, true);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_MONSTER_KILLED
		public byte[] sendSpecIngameMonsterKilled(string szToServer, int iMonsterId, int iWaveId, int iNextWaveId)
		{
			// Monster, wave and next-wave ids are one byte each, so only values from 0 to 255
			// arrive unchanged.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_MONSTER_KILLED;
			byMessage[index++] = (byte)iMonsterId;
			byMessage[index++] = (byte)iWaveId;
			byMessage[index++] = (byte)iNextWaveId;
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_MONSTER_KILLED_BROADCAST
		public byte[] sendBroadIngameMonsterKilled(string szAttackerId, int iMonsterId, int iWaveId, int iNextWaveId)
		{
			// Broadcast form that puts the attacker's id before the three id bytes.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_MONSTER_KILLED;
			BtStreamHelper.WriteString(ref byMessage, ref index, szAttackerId);
			byMessage[index++] = (byte)iMonsterId;
			byMessage[index++] = (byte)iWaveId;
			byMessage[index++] = (byte)iNextWaveId;
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_WAVE_READY
		public byte[] sendSpecIngameWaveReady(string szToServer, int iWaveId)
		{
			// Tells the server this player is ready for the given wave, sent as one byte.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_WAVE_READY;
			byMessage[index++] = (byte)iWaveId;

			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_WAVE_START
		public byte[] sendBroadIngameWaveStart(int iWaveId)
		{
			// Broadcast that starts the given wave, again carried as a single byte.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_WAVE_START;
			byMessage[index++] = (byte)iWaveId;
			
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}
		
		//NETWORK_MESSAGE_TYPE.INGAME_WAVE_TAKEN
		public byte[] sendSpecIngameWaveTake(string szToServer, int iDefeatedWaveId, int iTakenWaveId, int iNextAvailabeWaveId)
		{
			// Three wave ids as single bytes, in this order: defeated, taken, next available.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_WAVE_TAKE;
			byMessage[index++] = (byte)iDefeatedWaveId;
			byMessage[index++] = (byte)iTakenWaveId;
			byMessage[index++] = (byte)iNextAvailabeWaveId;
			
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_WAVE_TAKEN_BROADCAST
		public byte[] sendBroadIngameWaveTaken(string szTakerPlayerId, int iDefeatedWaveId, int iTakenWaveId, int iNextAvailableWaveId)
		{
			// The broadcast adds the taker's id before the same three wave bytes.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_WAVE_TAKEN;
			BtStreamHelper.WriteString(ref byMessage, ref index, szTakerPlayerId);
			byMessage[index++] = (byte)iDefeatedWaveId;
			byMessage[index++] = (byte)iTakenWaveId;
			byMessage[index++] = (byte)iNextAvailableWaveId;

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.INGAME_SKILLCOMBO_LAUNCH
		public byte[] sendSpecIngameSkillLaunch(string szToServer)
		{
			// Only the id byte is sent to the server.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_CS_PLAYER_SKILL_LAUNCH;

			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_SKILLCOMBO_BEGIN
		public byte[] sendBroadIngameSkillLaunch()
		{
			// Builds the roster broadcast from the skill combo HUD's current roster. An empty
			// roster returns null and sends nothing.
			if(MultiplayerStageFriendController.Instance.SkillComboHud.SkillRoster.Count == 0) {
				return null;
			}
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_SKILL_ROSTER;
			byMessage[index++] = (byte)MultiplayerStageFriendController.Instance.SkillComboHud.SkillRoster.Count;
			for(int i=0; i<MultiplayerStageFriendController.Instance.SkillComboHud.SkillRoster.Count; ++i) {
				NetworkPlayer pPlayer = MultiplayerStageFriendController.Instance.SkillComboHud.SkillRoster[i];
				BtStreamHelper.WriteString(ref byMessage, ref index, pPlayer.PlayerId);
			}

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}
		//NETWORK_MESSAGE_TYPE.INGAME_SKILLCOMBO_END
		public byte[] sendBroadIngameSkillEnd()
		{
			// Same layout as the roster message under the end id, but with no empty check, so an
			// empty roster sends a count of 0.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_INGAME_SA_PLAYER_SKILL_END;
			byMessage[index++] = (byte)MultiplayerStageFriendController.Instance.SkillComboHud.SkillRoster.Count;
			for(int i=0; i<MultiplayerStageFriendController.Instance.SkillComboHud.SkillRoster.Count; ++i) {
				NetworkPlayer pPlayer = MultiplayerStageFriendController.Instance.SkillComboHud.SkillRoster[i];
				BtStreamHelper.WriteString(ref byMessage, ref index, pPlayer.PlayerId);
			}

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		////////////////////////
		/// FRIEND RESULT (v2)
		////////////////////////

		private void resultDataToBytes(ref byte[] pbyMessage, ref int iIndex, List<MultiplayerFriendResultState.ResultScoreData> resultData) {
			// Entries are written back to back with no separator. The count byte that callers
			// write first is the only delimiter.
			for(int i=0; i<resultData.Count; ++i) {
				resultDataToByte(ref pbyMessage, ref iIndex, resultData[i]);
			}
		}

		/// <summary>
		/// Layout per entry: PlayerIndex as one byte, the PlayerId string, then each score in
		/// order. A score goes as one byte when its ScoreAsByte flag is set and as an int
		/// otherwise, and scores past the end of ScoreAsByte go as ints. With flags {true, false},
		/// scores {3, 1000} take one byte and then one int. A score sent as a byte keeps only its
		/// low eight bits.
		/// </summary>
		private void resultDataToByte(ref byte[] pbyMessage, ref int iIndex, MultiplayerFriendResultState.ResultScoreData resultData) {
			pbyMessage[iIndex++] = (byte)resultData.Player.PlayerIndex;
			BtStreamHelper.WriteString(ref pbyMessage, ref iIndex, resultData.Player.PlayerId);
			for(int j=0; j<resultData.Score.Length; ++j) {
				if(j < resultData.ScoreAsByte.Length && resultData.ScoreAsByte[j]) {
					pbyMessage[iIndex++] = (byte)resultData.Score[j];
				} else {
					BtStreamHelper.WriteInt(ref pbyMessage, ref iIndex, resultData.Score[j]);
				}
			}
		}

		/// <summary>
		/// Mirror of resultDataToByte that advances iIndex past one entry. The leading index byte
		/// is read but not otherwise used, and the player is looked up by id among all players.
		/// Which scores are single bytes depends on the Score and ScoreAsByte arrays of the newly
		/// created ResultScoreData, so they must match the sender's arrays for the offsets to line
		/// up.
		/// </summary>
		public MultiplayerFriendResultState.ResultScoreData resultDataFromByte(byte[] pbyMessage, ref int iIndex) {
			byte idx = pbyMessage[iIndex++];
			string szPlayerId = BtStreamHelper.ReadString(pbyMessage, ref iIndex);
			
			NetworkPlayer player = MultiplayerManager.Instance.getNetworkPlayerByDeviceId(szPlayerId, MultiplayerManager.Instance.AllPlayers);
			MultiplayerFriendResultState.ResultScoreData resultData = new MultiplayerFriendResultState.ResultScoreData(player);
			for(int j=0; j<resultData.Score.Length; ++j) {
				if(j < resultData.ScoreAsByte.Length && resultData.ScoreAsByte[j]) {
					resultData.Score[j] = pbyMessage[iIndex++];
				} else {
					resultData.Score[j] = BtStreamHelper.ReadInt(pbyMessage, ref iIndex);
				}
			}
			return resultData;
		}

		//NETWORK_MESSAGE_TYPE.ENDGAME_BROAD_PLAYER_RESULTSCORE
		public byte[] sendBroadEndgamePlayerResultScore(List<MultiplayerFriendResultState.ResultScoreData> resultData) {
			// Broadcast of all result entries: the id byte, an entry-count byte, then the entries.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_PLAYER_RESULT_SCORE;
			byMessage[index++] = (byte)resultData.Count;
			resultDataToBytes(ref byMessage,ref index,resultData);

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.ENDGAME_BROAD_SERVER_RESULTSCORE
		public byte[] sendBroadEndgameServerResultScore(List<MultiplayerFriendResultState.ResultScoreData> resultData) {
			// Same layout as the player result broadcast, under the server result id.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_SERVER_RESULT_SCORE;
			byMessage[index++] = (byte)resultData.Count;
			resultDataToBytes(ref byMessage,ref index, resultData);
			
			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}

		//NETWORK_MESSAGE_TYPE.ENDGAME_SPEC_PLAYER_READY_TO_SHOW
		public byte[] sendSpecEndgameReadyToShowResult(string szToServer, MultiplayerFriendResultState.ResultScoreData resultData) {
			// Sends this player's single result entry to the server, with no count byte.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_ENDGAME_CS_READY_RESULT;
			resultDataToByte(ref byMessage, ref index, resultData);
			Bluetooth.BtManager.Instance.DataSendToSpecific(szToServer, byMessage);
			return byMessage;
		}
		
		//NETWORK_MESSAGE_TYPE.ENDGAME_READY_TO_SHOW
		public byte[] sendBroadEndgameReadyToShowResult() {
			// One-byte broadcast carrying only the ready-result id.
			int index = 0;
			byte[] byMessage = new byte[BtStreamHelper.BUFFER_SIZE];
			byMessage[index++] = (byte)MultiplayerManager.EMESSAGE_SEQUENCE.EMB_ENDGAME_SA_READY_RESULT;

			Bluetooth.BtManager.Instance.DataBroadcastToAll(byMessage);
			return byMessage;
		}
	}
}
