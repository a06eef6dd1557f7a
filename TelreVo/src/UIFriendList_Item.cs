/*
 * One reusable row of the dynamic friend list, drawn as a friend entry, a last-button row or a
 * hint row according to eItemType. UIFriendList_Panel calls OnCreate when it binds the row to an
 * index and OnRemove when it releases the row, so OnCreate first hides every optional part. Friend
 * rows show the name, class, characters, closeness and favourite state. They show the new badge
 * from the DTO flag unless the saved last-new list already holds the player. Clicking a friend row
 * clears the badge and opens the details panel. The last-button row offers Facebook login or
 * invites for best friends and a notice for other kinds, and HandleRank4Vfx loads or releases
 * character icons as the row scrolls in or out of view.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIFriendList_Item : UIEntity, ISocialEntity
{
	public enum eItemType
	{
		FRIEND,
		LAST_BUTTON,
		HINT
	}
	public enum eFriendType
	{
		BEST_FRIEND,
		FOLLOW,
		FOLLOWERS
	}

	/// <summary>
	/// Resized for each row type to match the collider of whichever element is active.
	/// </summary>
	public BoxCollider2D		boxCollider;
	public UIButton				friendButton;
	public exSpriteBase			bg;
	public SpriteRenderer		profilePicture;
	public UITextMeshShadow		playerName;
	public UITextMeshShadow		playerLevel;
	public UICharacterIcon		mainCharacter;
	public UICharacterIcon		subCharacter;
	public UITextMeshShadow		mainCharacterLevel;
	public UITextMeshShadow     mainCharacterSkillLevel;
	public UIClosenessIcon[]	closenessArray		= null;

	public UIButton				favouriteBtn;
	public ex3DSprite			favouriteCheckmark;
	public ex3DSprite			favouriteCheckmarkOff;
	public UIFacebookLogin		facebookLogin;
	public UIButton				inviteButton;

	public GameObject           hintAnchor;
	public SpriteRenderer       hintSprite;
	public UITextMeshShadow     textHint;

	public UITextMeshShadow   	textExplanation;
	public ex3DSprite			newSprite;

	//player external info
	Texture profileTexture					= null;
	/// <summary>
	/// Set once in Awake from the sprite's texture and passed as the fallback picture when the
	/// cached Facebook picture is loaded.
	/// </summary>
	Texture defaultProfileTexture			= null;
	/// <summary>
	/// A copy of the panel's friends, handed to the details panel so it can swipe between friends.
	/// </summary>
	List<Friend> friendList					= null;
	int friendIndex							= -1;

	//character indices
	bool mainVisible						= false;
	/// <summary>
	/// Together with mainVisible, records whether each character icon is currently loaded.
	/// HandleRank4Vfx acts only when the row crosses the view edge.
	/// </summary>
	bool subVisible							= false;

	eItemType	currentType;
	eFriendType	currentFriendType;
	/// <summary>
	/// The number of friends in the list. The last-button row uses 0 to choose the no-friend
	/// notice.
	/// </summary>
	int totalFriend;

	UIButton loginBtn = null;
	UIFriendList_Panel panel = null;

	/// <summary>
	/// Read by the panel right after OnCreate to record rows that showed as new.
	/// </summary>
	public bool isShowNew
	{
		get;
		private set;
	}

	public Friend friend
	{ 
		get; 
		private set; 
	}

	public string facebookId
	{
		get;
		set;
	}

	public override void Awake()
	{
		base.Awake();
		// Captured only while empty, so the texture the sprite had at start stays the fallback.
		if (null == defaultProfileTexture)
		{
			defaultProfileTexture	= profilePicture.sprite.texture;
		}
	}

	public void OnCreate(Friend friend, eItemType type, eFriendType friendType, int totalFriend, UIFriendList_Panel panel, int fIndex)
	{
		// Copied, so later changes to panel.friends do not alter the swipe order already handed
		// out.
		friendList = new List<Friend>(panel.friends);
		friendIndex = fIndex;

		currentType = type;
		currentFriendType = friendType;
		this.totalFriend = totalFriend;
		this.panel = panel;
		// Rows are reused for any type, so every optional part is hidden before the chosen one is
		// shown again.
		friendButton.SetActive(false);
		facebookLogin.SetActive(false);
		inviteButton.SetActive(false);
		hintAnchor.SetActive(false);
		textExplanation.SetActive(false);

		if (type == eItemType.FRIEND)
		{
			friendButton.SetActive(true);
			InitializeItem(friend);
			BoxCollider2D tag = (BoxCollider2D) friendButton.collider2D;
			boxCollider.center = tag.center;
			boxCollider.size = tag.size;
		}
		else if (type == eItemType.HINT)
		{
			hintAnchor.SetActive(true);
			eLocalizationId tag;
			if (currentFriendType == eFriendType.BEST_FRIEND)
				tag = eLocalizationId.MSG_DESC_BEST_FRIEND;
			else if (currentFriendType == eFriendType.FOLLOW)
				tag = eLocalizationId.MSG_DESC_FOLLOW;
			else 
				tag = eLocalizationId.MSG_DESC_FOLLOWER;

			// The resource path comes from the enum name, so MSG_DESC_FOLLOW loads
			// UI/Hints/FOLLOW. If nothing loads, the previous sprite stays.
			Sprite icon = Resources.Load<Sprite>(tag.ToString().Replace("MSG_DESC_", "UI/Hints/"));
			if (icon != null)
			{
				hintSprite.sprite = icon;
			}

			textHint.SetText(tag);
			BoxCollider2D hintCollider = (BoxCollider2D) hintAnchor.collider2D;
			boxCollider.center = hintCollider.center;
			boxCollider.size = hintCollider.size;
		}
		else
		{
			InitializeLastButton();
		}
	}

	public void HandleRank4Vfx(Vector2 viewSize)
	{
		// Returns when no friend has been assigned, so no character icons are touched.
		if (null == friend)
			return;

		HandleRank4Vfx(viewSize, mainCharacter, friend.Dto.MainCharacter, ref mainVisible);
		HandleRank4Vfx(viewSize, subCharacter, friend.Dto.SubCharacter, ref subVisible);
	}

	void HandleRank4Vfx(Vector2 viewSize,  UICharacterIcon icon, CharacterDto dto, ref bool visible)
	{	
		// Position is the row's local y plus the icon's local y, scaled by the world y scale. For
		// example, with a view height of 1000 the visible range is -500 to 500, so a row at 400
		// with an icon at 150 and scale 1 gives 550, and the icon is released.
		float pos = (transform.localPosition.y + icon.transform.localPosition.y) * transform.lossyScale.y;
		if (pos < -viewSize.y / 2f || pos > viewSize.y / 2f)
		{
			if (visible)
			{
				icon.RelaseRank4Vfx();
				visible = false;
			}
		}
		else if (!visible)
		{
			// Reloads the icon through SetCharacter when the row comes back into view.
			SetCharacter(icon, dto);
			visible = true;
		}
	}

	void InitializeLastButton()
	{
		textExplanation.SetActive(true);

		if (currentFriendType == eFriendType.BEST_FRIEND)
		{
			facebookLogin.Initialize(false, true);
			facebookLogin.currentState = facebookLogin.getFacebookButtonState();
			// Any state other than SHOW_LOGOUT shows the login notice and button, while
			// SHOW_LOGOUT goes straight to the invite button.
			if (facebookLogin.currentState != UIFacebookLogin.eFacebookState.SHOW_LOGOUT)
			{
				textExplanation.SetText(eLocalizationId.MSG_DESC_FACEBOOK_LOGIN_NOTICE);

				inviteButton.SetActive(false);
				facebookLogin.SetActive(true);
				facebookLogin.LoginTextObject.SetActive(true);
				
				loginBtn = facebookLogin.SetLoginButton(facebookLogin.currentState);
				// Added as a unique handler because rows are reused. OnRemove detaches it again.
				loginBtn.AddUniqueEventHandler(OnFacebookLoginClick);

				loginBtn.SetActive(true);
				BoxCollider2D tag = (BoxCollider2D) facebookLogin.collider2D;
				boxCollider.center = tag.center;
				boxCollider.size = tag.size;
			}
			else
			{
				SetInviteButton();
			}
		}
		else
		{
			// 0 means no notice. It is only replaced when the list has no friends.
			eLocalizationId locId = 0;
			if (totalFriend == 0)
			{
				locId = (currentFriendType == eFriendType.FOLLOW) ? eLocalizationId.MSG_DESC_FOLLOWING_NO_FRIEND : eLocalizationId.MSG_DESC_FOLLOWERS_NO_FRIEND;
			}
			textExplanation.transform.localPosition = new Vector3(0, -30);
			
			if (locId != 0)
			{
				textExplanation.SetText(locId);
				BoxCollider2D tag = (BoxCollider2D) textExplanation.collider2D;
				boxCollider.center = tag.center;
				boxCollider.size = tag.size;
			}
			else
			{
				// With friends present, the row has no text and a fixed 800 by 50 collider centred
				// on the row.
				textExplanation.SetText(string.Empty);
				boxCollider.center = Vector2.zero;
				boxCollider.size = new Vector2(800, 50);
			}
		}
	}

	void InitializeItem(Friend friend)
	{
		profilePicture.gameObject.SetActive(true);
		this.friend				= friend;
		friendButton.AddUniqueEventHandler(OnClickItem);
		favouriteBtn.AddUniqueEventHandler(OnClickFavourite);

		playerName.SetText(friend.Dto.Name);
		playerLevel.SetText(friend.Dto.Class.ToString());
	
		
		// SetCharacter must run before the element lookup below, which reads
		// mainCharacter.characterId.
		SetCharacter(mainCharacter, friend.Dto.MainCharacter);
		SetCharacter(subCharacter, friend.Dto.SubCharacter);

		mainCharacterLevel.SetText(friend.Dto.MainCharacter.Level.ToString());
		mainCharacterSkillLevel.SetText(friend.Dto.MainCharacter.SkillLevel.ToString());

		eElementTypeId elementTypeId = GameData.Instance.CharacterData.GetProperties((eCharacterId) mainCharacter.characterId).elementType;
		this.bg.color = ElementColor.GetHSLColor(elementTypeId);
		this.favouriteBtn.gameObject.GetComponent<UIElementSprite>().SetElementType(elementTypeId);

		// Lights the first MyCloseness icons and clears the rest. With 2 out of 5 icons, indices 0
		// and 1 are on and 2 to 4 are off, so the value must not exceed closenessArray.Length.
		// TheirCloseness below works the same way.
		for (int i = 0; i < friend.Dto.MyCloseness; i++)
		{
			closenessArray[i].SetMyCloseness(true);
		}
		for (int i = friend.Dto.MyCloseness; i < closenessArray.Length; i++)
		{
			closenessArray[i].SetMyCloseness(false);
		}

		for (int i = 0; i < friend.Dto.TheirCloseness; i++)
		{
			closenessArray[i].SetTheirCloseness(true);
		}
		for (int i = friend.Dto.TheirCloseness; i < closenessArray.Length; i++)
		{
			closenessArray[i].SetTheirCloseness(false);
		}

		favouriteCheckmark.gameObject.SetActive(friend.IsFavourite);
		favouriteCheckmarkOff.gameObject.SetActive(!friend.IsFavourite);

		Social.LoadCachedFacebookProfilePicture(this, friend.Dto.FacebookProfilePictureId, profilePicture, defaultProfileTexture);

		NewFlags flags = PlayerState.GetNewFlags();
		bool isShowNew = false;
		int index = -1;
		// The DTO flag for the list kind decides the badge, unless the player ID is already in the
		// matching saved last-new list. That list is filled when a row is clicked or when the list
		// panel is popped.
		if (currentFriendType == eFriendType.BEST_FRIEND)
		{
			isShowNew = friend.Dto.IsNewFriend;
			
			index = flags.LastNewBestFriendList.FindIndex(l => l == friend.Dto.PlayerId);
		}
		else if (currentFriendType == eFriendType.FOLLOW)
		{
			isShowNew = friend.Dto.IsNewFollowing;
			
			index = flags.LastNewFollowingList.FindIndex(l => l == friend.Dto.PlayerId);
		}
		else if (currentFriendType == eFriendType.FOLLOWERS)
		{
			isShowNew = friend.Dto.IsNewFollower;
			index = flags.LastNewFollowerList.FindIndex(l => l == friend.Dto.PlayerId);
		}
		
		if (index >= 0)
			isShowNew = false;
		
		newSprite.gameObject.SetActive(isShowNew);
		this.isShowNew = isShowNew;
	}

	/// <summary>
	/// Detaches the handler that matches how the row was set up: login for the login row, invite
	/// otherwise. Friend rows instead unload their characters and picture.
	/// </summary>
	public void OnRemove()
	{
		friendButton.SetActive(false);
		facebookLogin.SetActive(false);
		inviteButton.SetActive(false);
		hintAnchor.SetActive(false);
		textExplanation.SetText(string.Empty);
		textExplanation.SetActive(false);

		if (currentType == eItemType.FRIEND)
		{
			mainCharacter.Unload();
			subCharacter.Unload();
			// Clearing the property block removes the texture that SetProfilePicture placed there.
			MaterialPropertyBlock properties = new MaterialPropertyBlock();
			profilePicture.GetPropertyBlock(properties);
			properties.Clear();
			profilePicture.SetPropertyBlock(properties);	
			profilePicture.gameObject.SetActive(false);
		}
		else if (facebookLogin.activeSelf())
		{
			loginBtn.evClick -= OnFacebookLoginClick;
		}
		else
		{
			inviteButton.evClick -= OnFriendRequestClicked;
		}
	}

	void OnFacebookLoginClick(UIButton src)
	{
		// The result flag r is ignored, and the invite button appears only if Facebook now reports
		// a login.
		Social.Instance.Login((bool r) =>
		{
			if (FB.IsLoggedIn)
			{
				SetInviteButton();
			}
		});
	}

	void OnFriendRequestClicked(UIButton src)
	{
		Social.Instance.PreInviteFriends();
	}

	void SetInviteButton()
	{
		textExplanation.SetText(string.Empty);
		facebookLogin.SetActive(false);
		inviteButton.SetActive(true);
		inviteButton.AddUniqueEventHandler(OnFriendRequestClicked);
		BoxCollider2D tag = (BoxCollider2D) inviteButton.collider2D;
		boxCollider.center = tag.center;
		boxCollider.size = tag.size;
	}

	void OnClickItem(UIButton src)
	{
		// Only the first click on a new row changes state.
		if (newSprite.gameObject.activeSelf)
		{
			newSprite.gameObject.SetActive(false);

			// Dropped from viewedNewFriends because it is saved here, so OnPopped does not save it
			// again. It stays in friendIdList and is still counted.
			int index = panel.viewedNewFriends.FindIndex(f => f.Dto.PlayerId == friend.Dto.PlayerId);
			if (index >= 0)
				panel.viewedNewFriends.RemoveAt(index);

			PlayerState.UpdateLastNewFriendList(currentFriendType, friend, true);
		}

		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_DETAILS, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, (panel) =>
		                                {
			UIFriendDetails detailPanel = (UIFriendDetails) panel;
			detailPanel.Initialize(friend, profileTexture);
			detailPanel.AddSwipeControl(friendList, friendIndex, this.panel);
		},
		"TransitionCircleTeethMaximized",
		(transition) => 
		{
			// Only a UITransitionPackage gets its teeth gap height set to 1800.
			UITransitionPackage package = transition as UITransitionPackage;
			if (package != null)
			{
				package.desiredTeethGapHeightPortrait = 1800;
			}
		});
	}

	void OnClickFavourite(UIButton src)
	{
		// Flips only the in-memory flag and the two checkmark sprites.
		friend.IsFavourite = !friend.IsFavourite;
		favouriteCheckmark.gameObject.SetActive(friend.IsFavourite);
		favouriteCheckmarkOff.gameObject.SetActive(!friend.IsFavourite);
	}

	void SetCharacter(UICharacterIcon charIcon, CharacterDto character)
	{
		// A null character or Id 0 means the slot is empty, and the icon is hidden.
		if (null == character || character.Id == 0)
		{
			charIcon.gameObject.SetActive(false);
			return;
		}
		else
		{
			charIcon.gameObject.SetActive(true);
			charIcon.Set((eCharacterId)character.Id, character.Level, character.SkillLevel);
		}
	} 

	/// <summary>
	/// Hides the label, then shows the rounded attack power for the character's level. For example,
	/// 87.6 becomes 88. The label stays hidden when the slot is empty or has no level data.
	/// </summary>
	void SetCharacterAttack(UITextMeshShadow label, CharacterDto character)
	{
		label.SetActive(false);

		if (null == character || character.Id == 0)
			return;

		CharacterLevelProperties properties = GameData.Instance.CharacterData.GetLevelProperties((eCharacterId) character.Id, character.Level);
		if (null == properties)
			return;

		label.SetText(Mathf.RoundToInt(properties.attackPower).ToString());
		label.SetActive(true);
	}

	void SetProfilePicture(Texture texture)
	{
		// Stored even when null. The shader texture is only changed for a non-null texture.
		profileTexture = texture;

		if (null == texture)
			return;

		MaterialPropertyBlock properties = new MaterialPropertyBlock();
		profilePicture.GetPropertyBlock(properties);
		properties.AddTexture("_MainTex", texture);
		profilePicture.SetPropertyBlock(properties);
	}
}
