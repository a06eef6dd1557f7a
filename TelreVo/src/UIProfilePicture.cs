/*
 * Fills a profile card for the local player or a friend. The card has a picture loaded at 256 by
 * 256, a name, a frame tinted with the color of the main character's element, and main and sub
 * character icons. Player methods read the player's user state summary. Friend methods take a
 * friend record or loose values and load the picture through the cached loader, passing a default
 * texture. SetCharacterIcon is the shared step that fills both icons.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIProfilePicture : UIEntity, ISocialEntity {

	public SpriteRenderer profilePicture;
	public UICharacterIcon profileMainCharacter;
	public ex3DSprite profileFrameBorder;
	public UITextMeshShadow profileName;
	// use for list
	public UICharacterIcon mainChar;
	public UICharacterIcon subChar;
	public Texture defaultProfileTexture;

	public string facebookId { get; set; }

	/// <summary>
	/// Loads the player's own picture by Facebook id. It labels the card with the localized player
	/// name string rather than a real name, and colors the frame from the main hero's element.
	/// </summary>
	public void SetPlayerProfilePicture(){
		var summary = Player.Instance.UserState.Summary;
		eElementTypeId elementType = GameData.Instance.CharacterData.GetCharacterElementType(summary.MainHero.Id);
		
		if(profileName != null){
			profileName.SetText(GameData.Instance.Localization.Get(eLocalizationId.UI_PROFLE_PLAYER_NAME));
		}
		Social.LoadFacebookProfilePicture(summary.FacebookId, profilePicture, 256, 256);

		var color = ElementColor.GetElementColor(elementType);
		profileFrameBorder.color = color;
	}

	public void SetPlayerCharacter(){
		var summary = Player.Instance.UserState.Summary;
		SetCharacterIcon(summary.MainHero.Id,summary.MainHero.SkillLevel,summary.SubHero.Id,summary.SubHero.SkillLevel);
	}

	public void SetPlayerProfile(){
		SetPlayerProfilePicture();
		SetPlayerCharacter();
	}

	/// <summary>
	/// Loads only the picture; the name, frame and icons keep their current values.
	/// </summary>
	public void SetFriendProfilePicture(string facebookProfilePictureId){
		Social.LoadCachedFacebookProfilePicture(this, facebookProfilePictureId, profilePicture, defaultProfileTexture, 256, 256);
	}

	/// <summary>
	/// Same load as above, but the frame is tinted from the given element instead of one looked up
	/// from a character.
	/// </summary>
	public void SetFriendProfilePicture(string facebookProfilePictureId, eElementTypeId elementType){
		Social.LoadCachedFacebookProfilePicture(this, facebookProfilePictureId, profilePicture, defaultProfileTexture, 256, 256);
		
		Color elementColor = ElementColor.GetElementColor(elementType);
		profileFrameBorder.color = elementColor;
	}

	/// <summary>
	/// Takes everything from the friend record: picture id, name, and the main and sub character
	/// ids with their skill levels.
	/// </summary>
	public void SetFriendProfile(FriendDetailsDto friend){
		string profilePictureId = friend.FacebookProfilePictureId;
		Social.LoadCachedFacebookProfilePicture(this, profilePictureId, profilePicture, defaultProfileTexture, 256, 256);
		
		if(profileName != null){
			profileName.SetText(friend.Name);
		}
		eElementTypeId elementType = GameData.Instance.CharacterData.GetCharacterElementType(friend.MainCharacter.Id);
		Color elementColor = ElementColor.GetElementColor(elementType);
		profileFrameBorder.color = elementColor;
		SetCharacterIcon(friend.MainCharacter.Id,friend.MainCharacter.SkillLevel,friend.SubCharacter.Id,friend.SubCharacter.SkillLevel);
	}
	public void SetFriendProfile(string facebookProfilePictureId, string name, eCharacterId mainCharId, int mainSkillLevel, eCharacterId subCharId, int subSkillLevel){
		Social.LoadCachedFacebookProfilePicture(this, facebookProfilePictureId, profilePicture, defaultProfileTexture, 256, 256);
		
		if(profileName != null){
			profileName.SetText(name);
		}

		var elementType = GameData.Instance.CharacterData.GetCharacterElementType(mainCharId);
		var elementColor = ElementColor.GetElementColor(elementType);
		profileFrameBorder.color = elementColor;
		SetCharacterIcon(mainCharId,mainSkillLevel,subCharId,subSkillLevel);
	}

	/// <summary>
	/// mainChar is always set. The sub icon is shown and set only when subId is not NULL; otherwise
	/// it is hidden.
	/// </summary>
	public void SetCharacterIcon(eCharacterId mainId, int mainSkillLevel ,eCharacterId subId, int subSkillLevel){
		mainChar.Set(mainId,mainSkillLevel,false);
		if(subId != eCharacterId.NULL){
			subChar.gameObject.SetActive(true);
			subChar.Set(subId,subSkillLevel,false);
		}
		else{
			subChar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Calls Unload on each assigned character icon, skipping unassigned ones.
	/// </summary>
	public void UploadCharacterIcon(){
		if(profileMainCharacter != null) profileMainCharacter.Unload();
		if(mainChar != null) mainChar.Unload();
		if(subChar != null) subChar.Unload();
	}

}
