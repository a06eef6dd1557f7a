/*
 * Shows one friend's profile (name, stats, relationship label, closeness icons, like status and a
 * follow button) and lets the user page through a list of friends by swiping. Initialize binds the
 * panel to a Friend and is called again on every swipe, so all state is rebuilt from friend.Dto
 * each time. The isReady flag blocks every button handler while a like or stop-following request
 * is in flight, and it is restored by the success callbacks. Relationship properties decide both
 * the label and which stop-following handler the button receives. A successful stop-following sets
 * closePanel, and the next OnFocus then closes the panel.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Extensions;
using System.Collections.Generic;
using System;
using System.Linq;

public class UIFriendDetails : UIPanel
{
	/// <summary>
	/// The friend currently displayed, read by every property and handler; it must be set before
	/// OnPreShow runs, because OnPreShow calls InitializeStats.
	/// </summary>
	public TelreVo.Friend 		friend;
	public SpriteRenderer			profilePicture;
	public UICharacterIcon			profileMainCharacter;

	public UITextMeshShadow			playerName;
	public UITextMeshShadow			playerLevel;
	public UITextMeshShadow			totalStars;
	public UITextMeshShadow			totalTreasure;
	public UITextMeshShadow			totalAllClear;
	public UITextMeshShadow			weeklyHighScore;
	public UITextMeshShadow			allTimeHighScore;
	
	public UITextMeshShadow			txtMainLv;
	public UITextMeshShadow			txtSubLv;
	public UITextMeshShadow			txtMainSkillLv;
	public UITextMeshShadow			txtSubSkillLv;
	public UITextMeshShadow			txtMainAttack;
	public UITextMeshShadow			txtSubAttack;
	public UITextMeshShadow			txtMainScore;
	public UITextMeshShadow			txtSubScore;
	
	public UILunchBox_ElementPair   elementPair;
	public UIGiftElixirButton      	btnSendElixir;
    public UIButton                btnStopFollowing;
    /// <summary>
    /// Created only by an AddSwipeControl overload; while it is null, OnFocus and OnLoseFocus skip
    /// it.
    /// </summary>
    public UISwipe                 SwipeControl { get; private set; }
    /// <summary>
    /// The three icons form a 0 to 3 scale: icon n lights when the closeness is above n - 1, so
    /// MyCloseness 2 lights the first two icons.
    /// </summary>
    public UIClosenessIcon			Closeness01;
    public UIClosenessIcon			Closeness02;
    public UIClosenessIcon			Closeness03;
    
    public UICharacterIcon mainCharacter;
    public UICharacterIcon subCharacter;
    
    public UITextMeshShadow         txtLikeCount;
    public UIButton                btnLikeClaimReward;
    public UIButton                btnLike;
    public UIButton                btnUnlike;
    public UITextMeshShadow         txtReward;

	public GameObject gameObjSubHero;
	public GameObject gameObjSubMonster;
	public ex3DSprite frameOutline;
	
	public UITextMeshShadow txtRelationship;
	
	public void InitializeLocalPlayer()
	{
		// The local player's summary is turned into a FriendDetailsDto so that the same display
		// path as for a friend can be used.
		FriendDetailsDto local = CreateMyFriendDetails(Player.Instance.UserState.Summary);
		Friend friend = new Friend(local);
		// The avatar's texture is passed, so the branch in Initialize that loads a picture for a
		// null texture is skipped.
		Initialize(friend, World.Instance.avatarManager.mainAvatar.profileTexture);
		
		// Elixir, follow and closeness controls are hidden for the local player.
		btnSendElixir.SetActive(false);
		btnStopFollowing.SetActive(false);
		Closeness01.gameObject.SetActive(false);
		Closeness02.gameObject.SetActive(false);
		Closeness03.gameObject.SetActive(false);
		txtRelationship.gameObject.SetActive(false);
		
		// Initialize cleared isReady and only a successful like-status response would set it
		// again, so it is set here directly to make the buttons usable at once.
		isReady =true;
	}
	
	
    public void AddSwipeControl(List<UIAvatar> friends, int index)
    {
        // index must be a valid position in friends; the swipe handlers wrap it at both ends.
        currentFriend = index;
        // A copy is taken so that later changes to the caller's list do not shift the stored
        // index.
        friendList = new List<UIAvatar>(friends);
        SwipeControl = GuiManager.Instance.AddSwipeControl(transform, OnLeftClicked, OnRightClicked);
    }
	
	public void AddSwipeControl(List<Friend> friends, int index, UIFriendList_Panel panel)
    {
		// Kept so that RemoveNewLabel can find the matching row in the friend list.
		friendListPanel = panel;
        currentFriend = index;
        friendListAlt = new List<Friend>(friends);
        SwipeControl = GuiManager.Instance.AddSwipeControl(transform, OnLeftClickedAlt, OnRightClickedAlt);
        // With zero or one friend there is nothing to page through; OnFocus shows the control
        // again only when the list has more than one entry.
        if(friendListAlt.Count <= 1)
        {
	        SwipeControl.gameObject.SetActive(false);
        }
    }

    private void OnLeftClicked(UIButton button)
    {
		// Swipes are ignored while a request is in flight, so the panel cannot be rebound while a
		// callback still expects the old friend.
		if(isReady == false) return;
		// Handlers are removed before rebinding; Initialize adds the like handlers again, and
		// ActivateFollowButton picks the stop-following handler.
		btnStopFollowing.evClick -= OnStopFollowingClicked;
		btnLike.evClick -= LikeClicked;
		btnLikeClaimReward.evClick -= LikeToClaimRewardClicked;
		btnUnlike.evClick -= UnlikeClicked;
        
        currentFriend--;
        // Wraps to the end: with 5 friends, index 0 becomes -1 and then 4.
        currentFriend = currentFriend < 0 ? friendList.Count - 1 : currentFriend;
        Initialize(friendList[currentFriend].friend, friendList[currentFriend].profileTexture);
		RemoveNewLabel();
    }

    private void OnRightClicked(UIButton button)
    {
		if(isReady == false) return;
		btnStopFollowing.evClick -= OnStopFollowingClicked;
		btnLike.evClick -= LikeClicked;
		btnLikeClaimReward.evClick -= LikeToClaimRewardClicked;
		btnUnlike.evClick -= UnlikeClicked;
		
        currentFriend++;
        // Wraps to the start: with 5 friends, index 4 becomes 5 and then 0.
        currentFriend = currentFriend >= friendList.Count ? 0 : currentFriend;
        Initialize(friendList[currentFriend].friend, friendList[currentFriend].profileTexture);
		RemoveNewLabel();
    }
    
	private void OnLeftClickedAlt(UIButton button)
    {
		if(isReady == false) return;
        
        currentFriend--;
        currentFriend = currentFriend < 0 ? friendListAlt.Count - 1 : currentFriend;
        // A Friend carries no texture, so null is passed, which makes Initialize show the picture
        // sprite and request the Facebook picture.
        Initialize(friendListAlt[currentFriend], null);
		RemoveNewLabel();
    }

    private void OnRightClickedAlt(UIButton button)
    {
		if(isReady == false) return;
		
        currentFriend++;
        currentFriend = currentFriend >= friendListAlt.Count ? 0 : currentFriend;
        Initialize(friendListAlt[currentFriend], null);
		RemoveNewLabel();
    }
    
    private void RemoveNewLabel()
    {
	    if(friendListPanel != null)
	    {
			// Matched by PlayerId against the friend that Initialize just bound, not by list
			// position.
			var item = friendListPanel.friendListItem.Find(f =>
				f.friend.Dto.PlayerId == friend.Dto.PlayerId
			);
			
			if(item != null)
			{
				// Hides the "new" marker on the list row of the friend now being viewed.
				item.newSprite.gameObject.SetActive(false);
			}
	    }
    }

    /// <summary>
    /// Rebinds the panel to another friend. isReady is cleared here and set again only when the
    /// like status request succeeds, so every guarded button stays dead until then; a failed
    /// request is offered for retry.
    /// </summary>
    public void Initialize(Friend friend, Texture profileTexture)
    {
		isReady = false;
		// Cleared so that a pending close requested for the previous friend does not carry over.
		closePanel = false;
        this.friend = friend;
		
		if(profileTexture == null)
		{
			// Presence is tested on FacebookId, but the picture is loaded by
			// FacebookProfilePictureId.
			bool containID = !String.IsNullOrEmpty(friend.Dto.FacebookId);
			
			profilePicture.gameObject.SetActive(true);
			if(containID)
			{
				Social.LoadFacebookProfilePicture(friend.Dto.FacebookProfilePictureId, profilePicture, 256, 256, null, null);
			}
		}
		
		Closeness01.SetTheirCloseness((friend.Dto.TheirCloseness > 0));
		Closeness02.SetTheirCloseness((friend.Dto.TheirCloseness > 1));
		Closeness03.SetTheirCloseness((friend.Dto.TheirCloseness > 2));
		
        Closeness01.SetMyCloseness((friend.Dto.MyCloseness > 0));
        Closeness02.SetMyCloseness((friend.Dto.MyCloseness > 1));
        Closeness03.SetMyCloseness((friend.Dto.MyCloseness > 2));
        
        // Binds the elixir button to the player now shown.
        btnSendElixir.Initialize(friend.Dto.PlayerId);

        btnLike.AddUniqueEventHandler(LikeClicked);
        btnLikeClaimReward.AddUniqueEventHandler(LikeToClaimRewardClicked);
        btnUnlike.AddUniqueEventHandler(UnlikeClicked);

		elementPair.SetElement(eElementTypeId.NULL, friend.Dto.MainCharacter, friend.Dto.SubCharacter, true);
		// Pickup and decoration mode are turned off so that the element pair only displays the
		// characters.
		elementPair.EnablePickup(false);
		elementPair.SetDecorations(friend.Dto.DecorationSelection);
		elementPair.SetDecorationMode(false);
		
		// InitializeStats ends in RefreshLikeStatus, which draws the like buttons from the stored
		// status and count; LoadLikeStatus replaces them when its response arrives.
		InitializeStats();
		
		LoadLikeStatus();
		
		// Stays NULL when there is no main character, which gives the frame the NULL element's
		// colour.
		eElementTypeId eType = eElementTypeId.NULL;
		if(friend.Dto.MainCharacter != null && friend.Dto.MainCharacter.Id != eCharacterId.NULL)
		{
			CharacterProperties character = GameData.Instance.CharacterData.GetProperties(friend.Dto.MainCharacter.Id);
			eType = character.elementType;
		}
		
		//frame color
		frameOutline.color = ElementColor.GetElementColor(eType);

		// EnableFollowButton decides both the button tint and which click handler is attached.
		if(EnableFollowButton())
		{
			ActivateFollowButton(true);
		}
		else
		{
			ActivateFollowButton(false);
		}
		
		// The default texture is captured in OnPreShow; SetProfilePicture ignores null, so before
		// the first show the picture keeps its current texture.
		SetProfilePicture(defaultProfileTexture);
		Social.LoadFacebookProfilePicture(friend.Dto.FacebookProfilePictureId, profilePicture, 256, 256, null, null);
		// Reset so that the claim-reward button can be used once for each friend that is bound.
		isLiked = false;
    }
    
    private void ActivateFollowButton( bool allow)
    {
		ex3DSprite btn_mesh = btnStopFollowing.gameObject.GetComponent<ex3DSprite>();
		Color color = btn_mesh.color;
		// Only the green channel changes (1 when allowed, 0 when not); the button stays clickable
		// in both cases.
		color.g = allow ? 1.0f : 0.0f;
		btn_mesh.color = color;
    	
		// All four handlers are removed so that at most one remains attached after the branch
		// below.
		btnStopFollowing.evClick -= OnStopFollowingHigherScore;
		btnStopFollowing.evClick -= OnStopFollowingFacebook;
		btnStopFollowing.evClick -= OnStopFollowingFollower;
		btnStopFollowing.evClick -= OnStopFollowingClicked;
		
		if(!allow)
		{
			// Order matters: Facebook is tested first, then follower, then higher score. If none
			// of them matches, no handler is attached and the click does nothing.
			if(IsFacebookFriend)
			{
				btnStopFollowing.AddUniqueEventHandler(OnStopFollowingFacebook);
			}
			else if(IsFollower)
			{
				btnStopFollowing.AddUniqueEventHandler(OnStopFollowingFollower);
			}
			else if(IsHigherScore)
			{
				btnStopFollowing.AddUniqueEventHandler(OnStopFollowingHigherScore);
			}
		}
		else
		{
			btnStopFollowing.AddUniqueEventHandler(OnStopFollowingClicked);
		}
    }
    
	/// 関係性の判定
    private bool IsFollower
    {
    	get
    	{
			// True when TheirCloseness is above zero and MyCloseness is zero, which is the same
			// condition InitializeStats uses for its second relationship label.
			FriendDetailsDto d = this.friend.Dto;
			if(d.TheirCloseness > 0 && d.MyCloseness == 0 )//対象のプレイヤーがフォローされている状態
	    	{
	    		return true;
	    	}
	    	return false;
    	}
    }
    
    private bool IsFollow
    {
    	get
    	{
			// The mirror of IsFollower: MyCloseness is above zero and TheirCloseness is zero.
			FriendDetailsDto d = this.friend.Dto;
			if(d.TheirCloseness == 0 && d.MyCloseness > 0)//対象のプレイヤーがフォローしている状態
			{
				return true;
			}
			return false;
		}
    }

    private bool IsFacebookFriend
    {
    	get
    	{
			FriendDetailsDto d = this.friend.Dto;
			if(d.IsFacebookFriend)
			{
				return true;
			}
			return false;
		}
    }
    
    private bool IsBestFriend
    {
    	get
    	{
			// A Facebook friend counts as a best friend even when IsFriend is false.
			FriendDetailsDto d = this.friend.Dto;
			if(d.IsFriend || d.IsFacebookFriend)//互いにフォローしている状態
			{
				return true;
			}
			return false;
		}
    }
    
    private bool IsHigherScore
    {
    	get
    	{
			FriendDetailsDto d = this.friend.Dto;
			// The player's own score stays 0 when there is no score data or no stats for the
			// current week, so a friend whose WeeklyHighScore is 0 always yields true.
			int score = 0;
			if(Player.Instance.UserState.Summary.Score != null)
			{
    			// The week is found from the WorldClock's current ticks, taken as UTC and
    			// formatted as an ISO 8601 string.
    			var stats = RankingHelper.FindWeeklyStats(Player.Instance.UserState.Summary.Score, new DateTime(WorldClock.Instance.Ticks, DateTimeKind.Utc).ToIso8601String());
				if(stats != null)
				{
					score = stats.Score;
				}
    		}

    		// True when the player's own weekly score is at least the friend's; for example own
    		// 1200 against the friend's 1500 gives false.
    		if(score >= d.WeeklyHighScore)
			{
				return true;
			}
			return false;
		}
    }
    
    private bool EnableFollowButton()
    {
		// Best friends enable the button only when they are not Facebook friends and their weekly
		// score is above the player's. Followers never enable it, one-way follows always do, and
		// any other case falls through to false.
		if(IsBestFriend)
		{
			if(IsFacebookFriend == false &&
			   IsHigherScore == false)
			{
				return true;
			}
			return false;
		}
		else if(IsFollower)
		{
    		return false;
		}
		else if(IsFollow)
		{
			return true;
		}
		
		return false;
    }


    public override void OnPreShow()
    {
		// Captured before anything replaces the sprite's texture, so that later rebinds can reset
		// the picture to it.
		defaultProfileTexture = profilePicture.sprite.texture;

		base.OnPreShow();
		
		// Reads friend.Dto, so Initialize or InitializeLocalPlayer must have run before the panel
		// is shown.
		InitializeStats();
    }

    public override void OnShow()
    {
        base.OnShow();
		
    }
    
    public override void OnFocus()
    {
        base.OnFocus();
        
        if(SwipeControl != null)
        {
        	// The swipe control is shown only when the active list has more than one entry;
        	// OnLoseFocus hides it, for example while a message box is open.
        	if((friendList != null && friendList.Count > 1) ||
        	   (friendListAlt != null && friendListAlt.Count > 1))
        	{
	        	SwipeControl.gameObject.SetActive(true);
        	}
        }

		// Set by a successful stop-following response; the coin display is restored before the
		// panel closes.
		if(closePanel)
		{
			closePanel = false;
			RefreshCoin();

			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_FRIEND_DETAILS, eGUI_Control.GUI_NORMAL, true);
		}
    }

    public override void OnLoseFocus(bool keep_active)
    {
        base.OnLoseFocus(keep_active);

        if (SwipeControl != null)
        {
            SwipeControl.gameObject.SetActive(false);
        }
    }

    public override void OnPopped()
    {
		// Undoes the close-button subscription made in OnPushed.
		if(btnClose != null)
			btnClose.evClick -= OnBtnCloseClick;
		
        base.OnPopped();
		
        btnSendElixir.Shutdown();
        btnStopFollowing.evClick -= OnStopFollowingClicked;
        btnLike.evClick -= LikeClicked;
        btnLikeClaimReward.evClick -= LikeToClaimRewardClicked;
        btnUnlike.evClick -= UnlikeClicked;

        profileMainCharacter.Unload();
		
		// Puts back the HUD coin display that the claim-reward animation moved to the front.
		RefreshCoin();
    }

    void InitializeStats()
    {
    	FriendDetailsDto d = friend.Dto;
    	playerName.SetText( friend.Dto.Name );
    	playerLevel.SetText( friend.Dto.Class.ToString() );

    	totalStars.SetText( d.TotalStarstick.ToString() );
    	totalTreasure.SetText( d.TotalTreasure.ToString() );
    	totalAllClear.SetText( d.TotalAllClear.ToString() );
    	
	    // The all-time row takes y -60 below a visible weekly row, or moves up to the weekly slot
	    // at -15 when that row is hidden. For example, a weekly score of 0 with an all-time score
	    // of 5000 shows only the all-time row at -15.
	    Vector3 pos = allTimeHighScore.transform.parent.localPosition;
    	
    	if( d.WeeklyHighScore > 0 )
    	{
    		weeklyHighScore.transform.parent.gameObject.SetActive( true );
	    	// "{0:n0}" adds group separators and no decimals, so 1234567 becomes 1,234,567 in
	    	// cultures that use commas.
	    	weeklyHighScore.SetText( string.Format( "{0:n0}", d.WeeklyHighScore ) );
	    	pos.y = -60.0f;
	    }
	    else
	    {
    		weeklyHighScore.transform.parent.gameObject.SetActive( false );
	    	pos.y = -15.0f;
	    }
	    
    	if(d.AllTimeHighScore > 0)
    	{
    		allTimeHighScore.transform.parent.gameObject.SetActive( true );
	    	allTimeHighScore.SetText( string.Format( "{0:n0}", d.AllTimeHighScore ) );
	    	allTimeHighScore.transform.parent.localPosition = pos;
	    }
	    else
	    {
    		allTimeHighScore.transform.parent.gameObject.SetActive( false );
	    	allTimeHighScore.transform.parent.localPosition = pos;
	    }
	    
	    
	    Localization local = GameData.Instance.Localization;
	    // The tests run in the same order as the relationship properties. The last branch covers
	    // both closeness values being zero, or both being above zero without IsFriend.
	    if(d.IsFriend || d.IsFacebookFriend)
	    {
	    	txtRelationship.SetText(local.Get(eLocalizationId.I2_SOCIAL_52));//ベストフレンド
	    }
	    else if(d.MyCloseness == 0 && d.TheirCloseness > 0)
	    {
	    	txtRelationship.SetText(local.Get(eLocalizationId.I2_SOCIAL_26));//フォローされています
	    }
	    else if(d.TheirCloseness == 0 && d.MyCloseness > 0)
	    {
	    	txtRelationship.SetText(local.Get(eLocalizationId.I2_SOCIAL_29));//フォローしています
	    }
	   else
	   {
	    	txtRelationship.SetText(local.Get(eLocalizationId.I2_SOCIAL_157));//ともだち申請されました↓
	    }
	    
    	RefreshLikeStatus();
    }
    
    private void SetProfilePicture(Texture texture)
    {
    	// プロフ画像
    	if(null == texture)
    	{
    		return;
    	}
		// A MaterialPropertyBlock overrides _MainTex on this renderer only and leaves the shared
		// material unchanged.
		var properties = new MaterialPropertyBlock();
		profilePicture.GetPropertyBlock(properties);
		properties.AddTexture("_MainTex", texture);
		profilePicture.SetPropertyBlock(properties);
    }

    public override void OnPushed()
    {
		if(btnClose != null)
			btnClose.AddUniqueEventHandler(OnBtnCloseClick);
    }

    void OnBtnCloseClick(UIButton src)
	{
		// Closing is ignored while a request is in flight, so no callback runs against a closed
		// panel.
		if(isReady == false) return;
		_OnBtnCloseClick(src);
	}

    void SetCharacterStats()
    {
		CharacterDto mainChar = friend.Dto.MainCharacter;
		CharacterDto subChar = friend.Dto.SubCharacter;
		
		SetCharacterStats(mainChar, txtMainLv, txtMainSkillLv, txtMainAttack, txtMainScore);
		SetCharacterStats(subChar, txtSubLv, txtSubSkillLv, txtSubAttack, txtSubScore);
		
		SetProfilePicture(defaultProfileTexture);
    }
    
    void SetCharacterStats(CharacterDto charDto, UITextMeshShadow txt_lv, UITextMeshShadow txt_skill_lv, UITextMeshShadow txt_attack, UITextMeshShadow txt_score, UITextMeshShadow txt_name = null)
    {
		CharacterData charData = GameData.Instance.CharacterData;
    	// A missing character shows "-" in all four fields instead of hiding them.
    	if(charDto == null || charDto.Id == eCharacterId.NULL)
		{
			txt_lv.SetActive(true);
			txt_skill_lv.SetActive(true);
			txt_attack.SetActive(true);
			txt_score.SetActive(true);

			txt_lv.SetText("-");
			txt_skill_lv.SetText("-");
			txt_attack.SetText("-");
			txt_score.SetText("-");

			if(txt_name != null)
			{
				txt_name.SetActive(false);
			}
		}
		else
		{
			eCharacterId charId 				= charDto.Id;
			CharacterProperties charProps 		= charData.GetProperties( charId );

			txt_lv.SetActive(true);
			txt_skill_lv.SetActive(true);
			txt_attack.SetActive(true);
			txt_score.SetActive(true);

			int level 							= charDto.Level;
			// levelProps is indexed directly by the level, so the level must be a valid index into
			// that array.
			CharacterLevelProperties levelProps = charProps.levelProps[ level ];
			
			txt_lv.SetText(level.ToString());
			txt_skill_lv.SetText(charDto.SkillLevel.ToString());
			txt_attack.SetText(levelProps.attackPower.ToString());
			txt_score.SetText(levelProps.baseScore.ToString());

			if(txt_name != null)
			{
				txt_name.SetActive(true);
				txt_name.SetText(GameData.Instance.Localization.GetCharacterName(charDto));
			}
		}
    }
    
    FriendDetailsDto CreateMyFriendDetails(PlayerSummaryDto summary)
    {
    	FriendDetailsDto	d		= new FriendDetailsDto();
    	d.PlayerId 					= summary.PlayerId;
    	d.Name 						= GameData.Instance.Localization.Get( eLocalizationId.UI_20 ); // "あなた"		// local player does not have name
    	d.Xp							= summary.Xp;
    	d.Class						= summary.Class;
    	d.FacebookId				= summary.FacebookId;
    	// The picture id is filled from FacebookId, because the summary is used as the source for
    	// both values.
    	d.FacebookProfilePictureId	= summary.FacebookId;
    	d.MainCharacter				= summary.MainHero;
    	d.SubCharacter				= summary.SubHero;
    	d.TotalStarstick			= summary.TotalStarstick;
    	d.TotalTreasure				= summary.TotalTreasure;
    	d.TotalAllClear				= summary.TotalAllClear;
    	
    	// Without score data both high scores keep their default values, and InitializeStats hides
    	// any row whose score is not above zero.
    	if( summary.Score != null )
    	{
	    	// Uses the latest weekly stats, whereas IsHigherScore looks up the week of the current
	    	// world clock.
	    	d.WeeklyHighScore			= RankingHelper.GetLatestWeeklyStats( summary.Score ).Score;
	    	d.AllTimeHighScore			= summary.Score.AllTimeHigh.Score;
    	}
    	
    	d.LastLoginTicks			= summary.LastLoginTicks;
		return d;
    }
    
    void SetCharacter(UICharacterIcon charIcon, CharacterDto character)
    {
    	// A null or NULL character hides the icon instead of showing an empty one.
    	if(character == null || character.Id == eCharacterId.NULL)
        {
    		charIcon.gameObject.SetActive(false);
            return;
        }
    	charIcon.gameObject.SetActive(true);
        // side_character can have 0 equip so upddate the component everytime
    	charIcon.Set(character.Id, character.Level, character.SkillLevel, UICharacterIconSetOptions.None, false, false, true);
    }

	/// <summary>
	/// Texture found on the picture sprite in OnPreShow, used to reset the picture when another
	/// friend is bound.
	/// </summary>
	Texture defaultProfileTexture;
	bool closePanel = false;
	/// <summary>
	/// likeCount and status hold the last values from the server and are drawn by
	/// RefreshLikeStatus.
	/// </summary>
	int likeCount;
	eLikeStatus status;
	
    /// <summary>
    /// Index into whichever list the last AddSwipeControl overload filled.
    /// </summary>
    int currentFriend;
    List<UIAvatar> friendList;
    List<Friend> friendListAlt;

	/// <summary>
	/// Makes the claim-reward click work once; Initialize clears it.
	/// </summary>
	bool isLiked = false;
	
	bool isReady = false;
	
	UIFriendList_Panel friendListPanel;
	
    void LoadLikeStatus()
    {
		isReady = false;
		
    	// On success the count and status are stored, the buttons redrawn and isReady set. The
    	// failure callback returns false and leaves isReady cleared.
    	Connection.Instance.Server.GetLike(friend.Dto.PlayerId,
    		// Success
    		(Response response) =>
    		{
    			var res = response.Object as GetLikeResponseDto;
    			likeCount = res.LikeCount;
    			status = res.LikeStatus;
    			
    			RefreshLikeStatus();
    			isReady = true;
    		},
    		// Failure
    		(ErrorResponse error) =>
			{
				return false;
			}, false
    		);
    }
    
    void RefreshLikeStatus()
    {
    	// All three buttons are hidden first and at most one is shown; any other status shows none
    	// of them and only updates the count.
    	btnLike.gameObject.SetActive(false);
    	btnUnlike.gameObject.SetActive(false);
    	btnLikeClaimReward.gameObject.SetActive(false);
    	switch(status)
    	{
    		case eLikeStatus.Liking:
    			btnUnlike.gameObject.SetActive(true);
    			break;
    		case eLikeStatus.Give_Like:
    			btnLikeClaimReward.gameObject.SetActive(true);
    			// The reward text comes from a fixed constant, not from the server response.
    			string coin = GameDefinitions.DEF_PER_FRIEND_RATE_COIN_REWARD_AMT.ToString();
    			txtReward.SetText(coin);
    			break;
    		case eLikeStatus.NotSent:
    			btnLike.gameObject.SetActive(true);
    			break;
    	}
    	txtLikeCount.SetText(likeCount.ToString());
    }
    
	void LikeToClaimRewardClicked(UIButton src)
    {
		if(isReady == false) return;
		
		// isLiked and the removed handler together make this a single-shot action for the bound
		// friend.
		if(!isLiked)
    	{
    		btnLikeClaimReward.evClick -= LikeToClaimRewardClicked;
    		
    		isLiked = true;
			isReady = false;
	    	Connection.Instance.Server.LikeFriend(friend.Dto.PlayerId,
	    		// Success
	    		(Response response) =>
	    		{
	    			var res = response.Object as LikeFriendResponseDto;

	    			// コイン受取演出を開始
    				if(res.AddCoin > 0)
    				{
						PlayerDto playerDto = Player.Instance.UserState.Dto;
						GameObject anchor = DrUtils.FindChildWithName(src.transform, "Coin", false);
						
						Vector3 wsp = anchor.transform.position;
						wsp.z = UIDepthDefinition.BringToFront;
						
						var coin_r = Resources.Load("UI/World/FlyingCoin") as GameObject;
						int valuePerCoin = 1;
						// With valuePerCoin 1, one flying coin is spawned for each coin awarded:
						// AddCoin 5 gives 5 coins.
						int numCoins = res.AddCoin / valuePerCoin;
			            InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
						// Each landing adds min(maxCoins - currentCoins, 1), so the total added
						// stops at AddCoin; for example 100 held and AddCoin 3 gives 101, 102 and
						// then 103.
						int currentCoins = inventory.FreeCoin + inventory.Coin;
						int maxCoins = currentCoins + res.AddCoin;
						
						WorldHud.Instance.BringCoinToFront();
			            for(int i = 0; i < numCoins; i++)
			            {
			                WorldElement element = World.Instance.AddWorldElement(coin_r, wsp, null);
			                // (i % 2 - 0.5) * 2 is -1 or +1, so coins alternate left and right,
			                // spreading wider as i grows. With 4 coins, i = 3 gives +375 and i = 2
			                // gives -250, before an integer jitter in [-50, 50).
			                float offX = i * ((i % 2 - 0.5f) * 2 / numCoins) * 500 + UnityEngine.Random.Range(-50, 50);
			                float offY = UnityEngine.Random.Range(666, 1666);
			                Vector3 wsoff = Vector3.up * offY + Vector3.right * offX;
			               	element.Play(wsoff, 
			               		WorldHud.Instance.textCoin.transform.position - Vector3.forward * 50f, 
			               		UnityEngine.Random.Range(.5f, .666f), .5f, () =>
			                {
			                    int newValue = Mathf.Min(maxCoins - currentCoins, valuePerCoin);
			                    currentCoins += newValue;

								// The inventory grows coin by coin as each animation lands, and
								// the HUD is refreshed every time.
								InventoryHelper.AddHandleFreeVsPaid( playerDto.Id, playerDto.Inventory, eItemTypeId.Coin, newValue, "BentoLike" );
			                    RefreshWorldHud();
			                });
			            }
			            
			            
			            // Called by method name after the animations, to return the coin display
			            // from the front; renaming RefreshCoin would silently stop this call.
			            Invoke("RefreshCoin", 2.166f);
			            
						AudioUtils.FireCustomEvent("CoinGet");
					}
					
					likeCount = res.LikeCount;
	    			status = res.LikeStatus;
	    			
					RefreshLikeStatus();
					isReady =true;
				},
				// Failure
				(ErrorResponse error) =>
				{
					return false;
				} );
    	}
    }
    
    void RefreshWorldHud()
    {
    	WorldHud.Refresh();
    }
    
    void RefreshCoin()
    {
	    WorldHud.Instance.RestoreCoinFromFront();
    }
    
    void LikeClicked(UIButton src)
    {
		if(isReady == false) return;
		isReady = false;
		
    	// Unlike the claim-reward path, coins from this response are added in one step with no
    	// animation.
    	Connection.Instance.Server.LikeFriend(friend.Dto.PlayerId,
    		// Success
    		(Response response) =>
    		{
    			var res = response.Object as LikeFriendResponseDto;
    			likeCount = res.LikeCount;
    			status = res.LikeStatus;
    			
    			RefreshLikeStatus();
    			
    			if(res.AddCoin > 0)
				{
					PlayerDto playerDto = Player.Instance.UserState.Dto;
					InventoryHelper.AddHandleFreeVsPaid( playerDto.Id, playerDto.Inventory, eItemTypeId.Coin, res.AddCoin, "BentoLike" );
                    WorldHud.Refresh();
				}
    			
    			isReady =true;
    		}
    		, (ErrorResponse error) =>
			{
				return false;
			} );
    }
    
    void UnlikeClicked(UIButton src)
    {
		if(isReady == false) return;
        Localization local = GameData.Instance.Localization;
        // isReady is cleared only when the user confirms; Cancel leaves the panel usable.
        UIMessageBox.Open(
	        local.Get(eLocalizationId.I2_SOCIAL_127),//ベントー質問ボックスのタイトル
	        local.Get(eLocalizationId.I2_SOCIAL_128),//ベントー質問ボックスのコメント
             false,
             // OK
             delegate {
				isReady = false;
				
		    	Connection.Instance.Server.UnlikeFriend(friend.Dto.PlayerId,
		    		// Success
		    		(Response response) =>
		    		{
		    			var res = response.Object as UnlikeFriendResponseDto;
		    			likeCount = res.LikeCount;
		    			status = res.LikeStatus;
		    			
		    			RefreshLikeStatus();
		    			isReady = true;
		    		}
		    		, (ErrorResponse error) =>
					{
						return false;
					} );
             },
             // Cancel
             delegate {
			 },
             null,
             local.Get( eLocalizationId.I2_SOCIAL_37 ),
             local.Get( eLocalizationId.I2_SOCIAL_39 ),
			 false
        );
    }
    
    void OnStopFollowingFacebook(UIButton src)
    {
		// Shows a one-button message with the friend's name; closing it sends nothing and leaves
		// isReady as it is.
		if(isReady == false) return;
        Localization local = GameData.Instance.Localization;
		var title = local.Get(eLocalizationId.I2_SOCIAL_41);
		var content = local.GetWithArgs(eLocalizationId.I2_SOCIAL_159, friend.Dto.Name);

        UIMessageBox.Open(
	        title,//ベントー質問ボックスのタイトル
	        content,//ベントー質問ボックスのコメント
        	false,
            delegate {
				// Nothing happens but closing the dialog
			},
            null,
            null,
            local.Get( eLocalizationId.I2_SOCIAL_37 ),
            string.Empty,
            false
         );
    }
    
    void OnStopFollowingFollower(UIButton src)
    {
		// Same one-button message as the Facebook case, using a different text.
		if(isReady == false) return;
        Localization local = GameData.Instance.Localization;
		var title = local.Get(eLocalizationId.I2_SOCIAL_41);
		var content = local.GetWithArgs(eLocalizationId.I2_SOCIAL_161, friend.Dto.Name );

        UIMessageBox.Open(
	        title,//ベントー質問ボックスのタイトル
	        content,//ベントー質問ボックスのコメント
        	false,
            delegate {
				// Nothing happens but closing the dialog
			},
            null,
            null,
            local.Get( eLocalizationId.I2_SOCIAL_37 ),
            string.Empty,
            false
         );
    }
    
    void OnStopFollowingHigherScore(UIButton src)
    {
		// Same one-button message as the Facebook case, using a different text.
		if(isReady == false) return;
        Localization local = GameData.Instance.Localization;
		var title = local.Get(eLocalizationId.I2_SOCIAL_41);
		var content = local.GetWithArgs(eLocalizationId.I2_SOCIAL_160, friend.Dto.Name );

        UIMessageBox.Open(
	        title,//ベントー質問ボックスのタイトル
	        content,//ベントー質問ボックスのコメント
        	false,
            delegate {
				// Nothing happens but closing the dialog
			},
            null,
            null,
            local.Get( eLocalizationId.I2_SOCIAL_37 ),
            string.Empty,
            false
         );
    }
    
    void OnStopFollowingClicked(UIButton src)
    {
		if(isReady == false) return;
		// Cleared before the dialog opens; Cancel sets it again, and so does the success callback.
		isReady = false;
        Localization local = GameData.Instance.Localization;
		var title = local.Get(eLocalizationId.I2_SOCIAL_127);
		var content = local.GetWithArgs(eLocalizationId.I2_SOCIAL_132,friend.Dto.Name);
		
		// The main character's element is passed so that the dialog can colour its picture frame.
		var element_type = eElementTypeId.NULL;
		if(friend.Dto.MainCharacter != null && friend.Dto.MainCharacter.Id != eCharacterId.NULL)
		{
			CharacterProperties character = GameData.Instance.CharacterData.GetProperties(friend.Dto.MainCharacter.Id);
			element_type = character.elementType;
		}
		
        UIMessageBox.OpenWithProfilePicture(
	        title,//ベントー質問ボックスのタイトル
	        content,//ベントー質問ボックスのコメント
	        friend.Dto.FacebookProfilePictureId,
        	string.Empty,
        	false,
             // OK
            delegate {
            	Connection.Instance.Server.StopFollowingFriend( friend.Dto.PlayerId,
            		// Success
					( Response response ) => {
						GetFriendsResponseDto res = (GetFriendsResponseDto)response.Object;
						isReady = true;
						// isReady was already restored above; a non-success status or an empty
						// friend list returns without closing the panel.
						if( res.Status != OperationStatus.Success || res.Friends == null || res.Friends.Count == 0 )
						{
							return;
						}
						
						// The panel closes on the next OnFocus instead of inside this callback.
						closePanel = true;

						// Only the first returned entry is used to update the cached friend.
						Friends.UpdateFriend( res.Friends[0] );
						
						// Signals the friend list to rebuild, since the relationship has changed.
						UIFriendList.RefreshList = true;
					},
                    // Failure
					( ErrorResponse error ) => {
						return false;
					} );
			},
            // Cancel
            delegate {
				isReady = true;
				// Nothing happens but closing the dialog
			},
            null,
            local.Get( eLocalizationId.I2_SOCIAL_37 ),
            local.Get( eLocalizationId.I2_SOCIAL_39 ),
			false,
			element_type
        );
    }
}
