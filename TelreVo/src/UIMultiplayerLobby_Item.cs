/*
 * Drives one player slot in the multiplayer lobby. LoadPlayer either fills the slot from a network
 * player's broadcast data or resets it to a waiting placeholder, and it returns whether the slot
 * holds the local player. The filled slot shows hero faces, the name, the host label, the ready
 * state, an element tint and a profile picture. SetReady and SetConflict toggle status bubbles and
 * play the rocket stretch animation only when their tracked flag changes. Initialize should run
 * first so the bubbles start hidden and both flags start false.
 */
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

public class UIMultiplayerLobby_Item : UIEntity 
{
	public exTextureInfo rocketActiveTexture;
	public exTextureInfo rocketWaitTexture;
	
	public SpriteRenderer charMain;
	public SpriteRenderer charSub;
	public SpriteRenderer profilePicture;
	public ex3DSprite rocketSprite;
	public ex3DSprite rocketBelt;
	public ex3DSprite ribbon;
	public ex3DSprite profileOutline;
	public ex3DSprite rocketOverlay;
	
	public UITextMeshShadow textPlayerNumber;	
	public UITextMeshShadow textPlayerName;
	public UITextMeshShadow textHost;
	public GameObject bubbleOK;
	public GameObject bubbleX;
	public GameObject bubbleDot;
	public Animation rocketAnim;
	
	public TelreVo.Multiplayer.NetworkPlayer Player { get; private set; }
	public eElementTypeId Element { get; private set; }
		
	/// <summary>
	/// Last applied clash and ready flags; each new value is compared with these so the stretch
	/// animation plays once per change, not on every refresh.
	/// </summary>
	private bool isCurrentClash;
	private bool isCurrentReady;
		
	public void Initialize()
	{
		bubbleOK.SetActive(false);
		bubbleX.SetActive(false);
		bubbleDot.SetActive(false);
		rocketOverlay.gameObject.SetActive(false);

		isCurrentClash = false;
		isCurrentReady = false;
	}
		
	public void SetConflict(bool isConflict)
	{
		bubbleX.SetActive(isConflict);
		
		// A conflict hides the OK bubble, so X and OK are not both shown after this call; clearing
		// the conflict does not bring OK back, SetReady does that.
		if (isConflict && bubbleOK.activeSelf) {
			bubbleOK.SetActive(false);
		}
		
		if (isCurrentClash != isConflict) {
			isCurrentClash = isConflict;
			rocketAnim.Play ("RocketStretch");
		}
	}
	
	public void SetReady(bool isReady)
	{
		bubbleOK.SetActive(isReady);
		
		if (isCurrentReady != isReady) {
			isCurrentReady = isReady;
			rocketAnim.Play ("RocketStretch");
		}
	}
	
	public void SetElementColor(eElementTypeId elementType)
	{	
		// Belt and ribbon share the HSL element color while the outline gets the darker variant.
		Vector4 color = ElementColor.GetHSLColor(elementType);
		rocketBelt.color = color;
		ribbon.color = color;
		
		profileOutline.color = ElementColor.GetDarkElementColor(elementType);
		
		textPlayerNumber.SetColor(ElementColor.GetDarkElementColor(Element));
	}	

	public bool LoadPlayer(TelreVo.Multiplayer.NetworkPlayer pPlayer, int playerNumber)
	{
		exTextureInfo texture;
		string szPlayerName = string.Empty;
		bool bIsOwner = false;
		
		if(pPlayer != null) {
			// Refreshes the player's broadcast fields before game state, role and DTO are read
			// below.
			pPlayer.ReadBroadcastData();
			
			texture = rocketActiveTexture;

			// Ready means the player has reached the ready-to-shop game state.
			bool isReady = (pPlayer.CurrentGameState == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP);
			SetReady(isReady);
			
			// The server's slot is labelled HOST and shows neither overlay nor dot; other players
			// show the dot and keep the overlay up until ready.
			if (pPlayer.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)  {
				textHost.SetText("HOST");
				rocketOverlay.gameObject.SetActive(false);
				bubbleDot.SetActive(false);
			} else {
				rocketOverlay.gameObject.SetActive(!isReady);
				bubbleDot.SetActive(true);
			}
			
			// Compared by PlayerId with the manager's current player so the caller learns this
			// slot is the local one.
			if(pPlayer.PlayerId.Equals(TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
				bIsOwner = true;
			}
			
			szPlayerName = pPlayer.GetPlayerNameByIndex(false, -1);
				
			// Element comes from the main hero's character properties and is applied by
			// SetElementColor further down.
			Element = GameData.Instance.CharacterData.GetProperties(pPlayer.PlayerDto.MainHero.Id).elementType;
			
			charMain.gameObject.SetActive(true);			
			charSub.gameObject.SetActive(true);
			StageCharacter.LoadFaceIntoSprite(charMain, pPlayer.PlayerDto.MainHero.Id, GameData.Instance.CharacterData.GetProperties(pPlayer.PlayerDto.MainHero.Id).skillId, pPlayer.PlayerDto.MainHero.SkillLevel, false);
			StageCharacter.LoadFaceIntoSprite(charSub, pPlayer.PlayerDto.SubHero.Id, GameData.Instance.CharacterData.GetProperties(pPlayer.PlayerDto.SubHero.Id).skillId, pPlayer.PlayerDto.SubHero.SkillLevel, false);
			loadFacebookProfilePic(pPlayer.PlayerDto.FacebookId);
			
		} else {
			// Empty slot: waiting texture, localized waiting text, NULL element, and every bubble,
			// overlay, face and picture hidden.
			texture = rocketWaitTexture;
			
			szPlayerName = GameData.Instance.Localization.Get(eLocalizationId.YMLOC_EVENT_BOSS_WAITING_FOR_PLAYER);
			
			charMain.gameObject.SetActive(false);
			charSub.gameObject.SetActive(false);
			
			Element = eElementTypeId.NULL;
			
			bubbleOK.SetActive(false);
			bubbleX.SetActive(false);
			bubbleDot.SetActive(false);
			rocketOverlay.gameObject.SetActive(false);
			profilePicture.gameObject.SetActive(false);
		}
		
		Player = pPlayer;
		// Texture and name are reassigned only when they differ, so repeated refreshes with the
		// same player skip redundant updates.
		if (rocketSprite.textureInfo != texture) {
			rocketSprite.textureInfo = texture;
		}
		
		if( textPlayerName.GetText() != szPlayerName) {
			textPlayerName.SetText(szPlayerName, 220f, null);
		}
		
		SetElementColor(Element);
		
		// The number is formatted into the localized template, e.g. playerNumber 2 fills its
		// placeholder with "2".
		string szPlayerNumber = string.Format(GameData.Instance.Localization.Get(eLocalizationId.YML_LOBBY_NUMBER_OF_PLAYER), playerNumber.ToString());
		
		textPlayerNumber.SetText(szPlayerNumber);
		
		return bIsOwner;
	}
	
	void loadFacebookProfilePic(string szFacebookId)
	{
		// Shows the picture renderer, then asks Social to load the profile image for this id into
		// it at 256 by 256.
		profilePicture.gameObject.SetActive(true);
		Social.LoadFacebookProfilePicture(szFacebookId, this.profilePicture, 256, 256);
	}
}
