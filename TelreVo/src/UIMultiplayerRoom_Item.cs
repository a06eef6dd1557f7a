/*
 * Shows one host in the multiplayer room list and lets the local player act on it. Initialize
 * first resets the row through OnRemove. It then shows either the open or the locked button,
 * depending on whether the host has a passcode, and fills in the name, the boss face and level
 * (open rows only), the profile picture and both hero faces. The two click handlers read the
 * stored host. A server disconnects a confirmed host, while a client joins using nearby data
 * stored under the host's PlayerId.
 */
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using UnityEngine;

public class UIMultiplayerRoom_Item : UIEntity{
	public UIButton btnClientOpen;
	public UIButton btnClientLocked;
	public ex3DSprite profileOutline;
	public SpriteRenderer profilePicture;
	public SpriteRenderer charMain;
	public SpriteRenderer charSub;
	public SpriteRenderer charBoss;
	public UITextMeshShadow textBossLevel;
	public UITextMeshShadow textTotalPlayer;
	public GameObject sharedObject;
	/// <summary>
	/// Local positions for sharedObject once it is parented under the open or the locked button.
	/// </summary>
	public Vector3 sharedOpenPosition;
	public Vector3 sharedLockedPosition;
	private bool isLocked = false;
	private eCharacterId bossId;
	private int bossLevel;
	
	/// <summary>
	/// Set by Initialize and read later by both click handlers, so the handlers depend on
	/// Initialize having run.
	/// </summary>
	public NetworkPlayer host { get; set; }
	public UIMultiplayerRoom_Panel Panel { get; set; }
	public string Passcode { get; set; } 
	
	public void Initialize(NetworkPlayer host)
	{
		var elementColor = ElementColor.GetElementColor(eElementTypeId.ETY_TREE);
		this.host = host;
		isLocked = host.HasPasscode();
		
		var name = host.GetPlayerName();
		var targetMsg = name;
		const float fMaxLabelWidth = 180f; // Hardcoded but this better than nothing
		
		// Hides both buttons and every picture first, so a reused row never keeps the button or
		// faces from its previous state.
		OnRemove();
		Transform targetParent;
		Vector3 targetPos;
		if(!isLocked){
			btnClientOpen.SetActive(true);
			btnClientOpen.SetSpriteColor(elementColor);
			targetMsg = StringUtils.TrimOverflowWithDots(btnClientOpen.label.MainTextMesh, name, fMaxLabelWidth);
			btnClientOpen.SetText(targetMsg);
			btnClientOpen.AddUniqueEventHandler(OnBtnClientOpenClicked);
			
			var bossClass = host.PlayerDto.Class;
			eCharacterId bossCharId;
			int bossCharLevel;
			eSkillId bossSkillId;
			int bossSkillLevel;
			// The host's class is cast to a stage id, and FindBoss fills the four out values for
			// that stage.
			var bossFound = StageUtils.FindBoss((eStageId)bossClass,
				out bossCharId, 
				out bossCharLevel, 
				out bossSkillId, 
				out bossSkillLevel);
			
			if (bossFound)
				StageCharacter.LoadFaceIntoSprite(charBoss, 
					bossCharId, 
					bossSkillId,
					bossSkillLevel);
			// Runs whether or not a boss was found, showing whatever level FindBoss wrote to its
			// out parameter.
			textBossLevel.SetText(bossCharLevel.ToString());
			
			targetParent = btnClientOpen.transform;
			targetPos = sharedOpenPosition;
		} else {
			btnClientLocked.SetActive(true);
			btnClientLocked.SetSpriteColor(elementColor);
			targetMsg = StringUtils.TrimOverflowWithDots(btnClientLocked.label.MainTextMesh, name, fMaxLabelWidth);
			btnClientLocked.SetText(targetMsg);
			btnClientLocked.AddUniqueEventHandler(OnBtnClientLockedClicked);
			targetParent = btnClientLocked.transform;
			targetPos = sharedLockedPosition;
		}
		
		// The picture and both hero faces appear in both states, re-enabled after OnRemove hid
		// them.
		loadFacebookProfilePic(host.PlayerDto.FacebookId);
		charMain.gameObject.SetActive(true);
		charSub.gameObject.SetActive(true);
		// The skill id comes from the character data for the hero's id, while the skill level
		// comes from the host's DTO.
		StageCharacter.LoadFaceIntoSprite(charMain, 
			host.PlayerDto.MainHero.Id, 
			GameData.Instance.CharacterData.GetProperties(host.PlayerDto.MainHero.Id).skillId,
			host.PlayerDto.MainHero.SkillLevel);
		StageCharacter.LoadFaceIntoSprite(charSub, 
			host.PlayerDto.SubHero.Id, 
			GameData.Instance.CharacterData.GetProperties(host.PlayerDto.SubHero.Id).skillId,
			host.PlayerDto.SubHero.SkillLevel);
		
		// The parent is set before localPosition, because localPosition is measured relative to
		// the new parent.
		sharedObject.transform.parent = targetParent;
		sharedObject.transform.localPosition = targetPos;
	}
	
	public void OnRemove(){
		btnClientLocked.SetActive(false);
		btnClientOpen.SetActive(false);
		charMain.gameObject.SetActive(false);
		charSub.gameObject.SetActive(false);
		profileOutline.gameObject.SetActive(false);
		profilePicture.gameObject.SetActive(false);
	}
	
	void loadFacebookProfilePic(string facebookId)
	{
		profileOutline.gameObject.SetActive(true);
		profilePicture.gameObject.SetActive(true);
		Social.LoadFacebookProfilePicture(facebookId, profilePicture, 256, 256);
	}
	
	void OnBtnClientOpenClicked(UIButton src)
	{
		Debug.Log("Client with chocolate clicked..");
		var pPlayer = host;
		var pManager = MultiplayerManager.Instance;
		var me = pManager.CurrentPlayer;
		// For the server, clicking a row disconnects that host if it is confirmed, instead of
		// joining.
		if (me.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
		{
			if (pPlayer.IsConfirmed)
				pPlayer.disconnect();
		}
		else
		{
			byte[] data = null;
			// The join only happens if nearby data was collected under the host's PlayerId;
			// otherwise the click does nothing.
			if (MultiplayerManager.Instance.NearbyDataCollected.TryGetValue(
				    pPlayer.PlayerId, out data))
			{
				UIMultiplayerRoom.Instance.DisplayLoadingWithTimeout();
				MultiplayerManager.Instance.PtManager
					.CreateOrJoinRoom(false, data);
				
				// Unsubscribe this button because if not it'll be triggered at
				// UIMultiplayerLobby onNetworkReceive once again
				src.evClick -= OnBtnClientOpenClicked;
			}
		}
	}
	
	void OnBtnClientLockedClicked(UIButton src)
	{
		Debug.Log("Client locked clicked..");
		var pManager = MultiplayerManager.Instance;
		var pPlayer = host;
		var me = pManager.CurrentPlayer;
		if (me.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
		{
			if (pPlayer.IsConfirmed)
				pPlayer.disconnect();
		}
		else
		{
			var dto = pPlayer.PlayerDto;
			string szPasscode = dto.PlayerId;
			
			// When the value equals DEFAULT_PASSCODE, no panel opens and the click does nothing.
			if(!NetworkPlayer.DEFAULT_PASSCODE.Equals(szPasscode)){
				GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_PASSCODE_INPUT,
					eGUI_Control.GUI_NORMAL,
					p => {
						var uiPasscodePanel = (UIMultiplayerPasscodeInput)p;
						uiPasscodePanel.loadLevelInformation(
							(eStageId)this.host.PlayerDto.Class,
							host);
						// Runs once the passcode panel is popped; unlike the open path, no loading
						// display is shown before joining.
						uiPasscodePanel.evOnPopped += delegate {
							var passcode = uiPasscodePanel.GetPasscodeString();
							// If the entered string does not match, the panel simply closes
							// without joining.
							if(szPasscode.Equals(passcode)){
								byte[] data = null;
								
								if (MultiplayerManager.Instance.NearbyDataCollected.TryGetValue(
									    pPlayer.PlayerId, out data))
								{
									MultiplayerManager.Instance.PtManager
										.CreateOrJoinRoom(false, data);
								}
							}
						};
					});
				return;
			}
		}
	}
}
