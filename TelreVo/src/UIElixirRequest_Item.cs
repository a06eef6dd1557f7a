using UnityEngine;
using System;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using DicPlayerId = System.String;

/// <summary>
/// Class UIElixirRequest_Item.
/// </summary>
public class UIElixirRequest_Item : UIEntity
{
	/// <summary>
	/// The friend button
	/// </summary>
	public UIButton			friendButton;
	/// <summary>
	/// The bg
	/// </summary>
	public exSpriteBase     bg;
	/// <summary>
	/// The bg overlay
	/// </summary>
	public ex3DSprite       bgOverlay;
	/// <summary>
	/// The friend shadow
	/// </summary>
	public ex3DSprite		friendShadow;
	/// <summary>
	/// The profile picture
	/// </summary>
	public SpriteRenderer	profilePicture;
	/// <summary>
	/// The profile main character
	/// </summary>
	public UICharacterIcon	profileMainCharacter;
	/// <summary>
	/// The player name
	/// </summary>
	public UITextMeshShadow	playerName;
	/// <summary>
	/// The text cooldown timer
	/// </summary>
	public UITextMeshShadow textCooldownTimer;
	/// <summary>
	/// The main character
	/// </summary>
	public UICharacterIcon	mainCharacter;
	/// <summary>
	/// The sub character
	/// </summary>
	public UICharacterIcon	subCharacter;
	/// <summary>
	/// The main character level
	/// </summary>
	public UITextMeshShadow mainCharacterLevel;
	/// <summary>
	/// The main character skill level
	/// </summary>
	public UITextMeshShadow mainCharacterSkillLevel;

	/// <summary>
	/// The closeness array
	/// </summary>
	public UIClosenessIcon[] closenessArray;

	/// <summary>
	/// The friend
	/// </summary>
	private Friend  friend;	
	/// <summary>
	/// The is allow request
	/// </summary>
	private bool	isAllowRequest = false;

	/// <summary>
	/// Called when [create].
	/// </summary>
	/// <param name="friend">The friend.</param>
	public void OnCreate(Friend friend)
    {
		friendButton.SetActive(true);
		InitializeItem(friend);
    }

	/// <summary>
	/// Initializes the item.
	/// </summary>
	/// <param name="friend">The friend.</param>
	private void InitializeItem(Friend friend)
	{
		// The picture object is re-shown on every call, even when the same friend is passed again
		// and the rest is skipped.
		bool hasFacebookProfilePicture  = !string.IsNullOrEmpty(friend.Dto.FacebookId );
		profilePicture.gameObject.SetActive(true ); // show default image first		
		// Passing the same friend again returns here, so name, characters, closeness and
		// background are not rebuilt; only a new Friend instance triggers a full refresh.
		if (this.friend == friend)
		{
			return;
		}
		this.friend = friend;
		// automatically register button event handler if necessary
		friendButton.AddUniqueEventHandler(OnClickItem);
		
		// Refresh reads this.friend, so it must run after the field is assigned above.
		Refresh();

		playerName.SetText(friend.Dto.Name);
		SetCharacter(mainCharacter, friend.Dto.MainCharacter);
		SetCharacter(subCharacter, friend.Dto.SubCharacter);
		mainCharacterLevel.SetText(friend.Dto.MainCharacter.Level.ToString());
		mainCharacterSkillLevel.SetText(friend.Dto.MainCharacter.SkillLevel.ToString());
		// Reads the id back from the icon rather than the DTO; with no main character the icon is
		// hidden and its id is whatever was set last.
		eElementTypeId elementType = GameData.Instance.CharacterData.GetProperties(mainCharacter.characterId).elementType;
		bg.color = ElementColor.GetHSLColor(elementType);


		// closeness
		for( int i = 0 ; i < friend.Dto.MyCloseness ; ++i )
			closenessArray[i].SetMyCloseness( true );
		// Closeness values above closenessArray.Length throw in the first loop; zero or negative
		// values clear every icon.
		for( int i = friend.Dto.MyCloseness ; i < closenessArray.Length ; ++i )
			closenessArray[i].SetMyCloseness( false );
		
		for( int i = 0 ; i < friend.Dto.TheirCloseness ; ++i )
			closenessArray[i].SetTheirCloseness( true );
		for( int i = friend.Dto.TheirCloseness ; i < closenessArray.Length ; ++i )
			closenessArray[i].SetTheirCloseness( false );

		if (hasFacebookProfilePicture)
		{
			// Only runs when a Facebook id exists; otherwise the default image shown above stays.
			Social.LoadFacebookProfilePicture(friend.Dto.FacebookProfilePictureId, profilePicture, 256, 256 );
		}
	}

	/// <summary>
	/// Called when [remove].
	/// </summary>
	public void OnRemove()
	{
		friendButton.SetActive(false);
		profileMainCharacter.Unload();
		mainCharacter.Unload();
		subCharacter.Unload();
	}
	
	/// <summary>
	/// Refreshes this instance.
	/// </summary>
	public void Refresh()
	{
		// Remaining cooldown is the end tick minus the world clock, e.g. end 10,000,000 ahead of
		// now gives 1 second; zero or less means a request is allowed.
		TimeSpan cooldownTimeRemaining = TimeSpan.FromTicks( friend.Dto.RequestElixirCooldownEndTicks - WorldClock.Instance.Ticks );
		if( cooldownTimeRemaining.Ticks > 0L )
		{
			// The overlay and shadow are toggled only on a state change, so repeated frames do not
			// call SetActive each time.
			if (!bgOverlay.gameObject.activeSelf)
			{
				bgOverlay.gameObject.SetActive(true);
				friendShadow.gameObject.SetActive(false);
			}
			textCooldownTimer.SetText( StringUtils.FormatTimeString( cooldownTimeRemaining, ":", false ) );
			isAllowRequest = false;
		}
		else
		{
			if (friendShadow.gameObject.activeSelf == false)
			{
				bgOverlay.gameObject.SetActive(false);
				friendShadow.gameObject.SetActive(true);			
			}
			isAllowRequest = true;
		}
	}

	/// <summary>
	/// Updates this instance.
	/// </summary>
	public void Update()
	{
		// Once requests are allowed the item stops polling; it only starts again after a Refresh
		// that finds a cooldown, such as after a sent request.
		if (!isAllowRequest)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Called when [friend request clicked].
	/// </summary>
	/// <param name="src">The source.</param>
	private void OnFriendRequestClicked(UIButton src)
    {
        Social.Instance.PreInviteFriends();
	}

	/// <summary>
	/// Called when [click item].
	/// </summary>
	/// <param name="src">The source.</param>
	private void OnClickItem(UIButton src)
	{
		// Clicks during the cooldown are ignored with no message.
		if (isAllowRequest)
		{
			var loc = GameData.Instance.Localization;
			var message = string.Format(loc.Get(eLocalizationId.MSG_GEN_REQUEST_HEART_CONFIRMATION_TITLE));
			UIMessageBox.OpenWithProfilePicture(message,
                string.Format(loc.Get(eLocalizationId.MSG_GEN_REQUEST_HEART_CONFIRMATION_DESC)),
                friend.Dto.FacebookProfilePictureId,
                friend.Dto.Name,
                false,
                delegate()
                {
                    Connection.Instance.Server.SendElixirGiftRequest(friend.Dto.PlayerId, (response) =>
                    {
                        var responseDto = (RequestElixirGiftResponseDto)response.Object;
                        // A null or failed response leaves the cooldown unchanged, so the item
                        // stays requestable.
                        if (responseDto == null || responseDto.Status != OperationStatus.Success)
                            return;

                        // update the cooldownTime
                        Friends.UpdateRequestElixirCooldown(friend.Dto.PlayerId, responseDto.RequestElixirCooldownEndTicks);
                        // Refresh sees the new cooldown end and sets isAllowRequest to false,
                        // which restarts per-frame polling in Update.
                        this.Refresh();

                    }, response =>
                    {
                        // The error handler returns false for every failure.
                        return false;
                    }
                    );
                }, delegate()
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
                }, 
                null,
                string.Empty);
		}
	}

	/// <summary>
	/// Sets the character.
	/// </summary>
	/// <param name="charIcon">The character icon.</param>
	/// <param name="character">The character.</param>
	private void SetCharacter(UICharacterIcon charIcon, CharacterDto character)
	{
        // A character id of 0 means an empty slot, and its icon is hidden.
        if (character == null || (int)character.Id == 0)
		{
			charIcon.gameObject.SetActive(false);
			return;
		}

		charIcon.gameObject.SetActive(true);
        charIcon.Set(character.Id, character.Level, character.SkillLevel, UICharacterIconSetOptions.None, false, true, true);

		
	}

	/// <summary>
	/// Sets the character attack.
	/// </summary>
	/// <param name="label">The label.</param>
	/// <param name="character">The character.</param>
	private void SetCharacterAttack( UITextMeshShadow label, CharacterDto character)
	{
		// The label stays hidden unless both the character and its level properties exist.
		label.SetActive( false );

        // When the character is none, skip to display
        if (character == null || (int)character.Id == 0)
            return;
		
		// Get the Character level properties
		CharacterLevelProperties levelProperties = GameData.Instance.CharacterData.GetLevelProperties( character.Id, character.Level );

		// When the properties is null, skip to display
		if( levelProperties == null )
			return;
		
		label.SetText( Mathf.RoundToInt( levelProperties.attackPower ).ToString() );
		label.SetActive( true );
	}
}

/** 
*   End of File 
**/
