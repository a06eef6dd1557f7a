using UnityEngine;
using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

/// <summary>
/// Class UIElixirRequest_Panel.
/// </summary>
public class UIElixirRequest_Panel : UIListDynamic
{
    /// <summary>
    /// The facebook login
    /// </summary>
    public UIFacebookLogin  facebookLogin;
	/// <summary>
	/// The invite button
	/// </summary>
	public UIButton			inviteButton;
	/// <summary>
	/// The close button big
	/// </summary>
	public UIButton			closeButtonBig;
    /// <summary>
    /// The close button small
    /// </summary>
    public UIButton closeButtonSmall;

	/// <summary>
	/// The text description big
	/// </summary>
	public UITextIcon	textDescriptionBig;
    /// <summary>
    /// The text description small
    /// </summary>
    public UITextIcon textDescriptionSmall;

	/// <summary>
	/// The text title big
	/// </summary>
	public UITextIcon	textTitleBig;
	/// <summary>
	/// The text title small
	/// </summary>
	public UITextIcon	textTitleSmall;

	/// <summary>
	/// The frame big
	/// </summary>
	public GameObject frameBig;
	/// <summary>
	/// The frame small
	/// </summary>
	public ex3DSprite frameSmall;
	
	/// <summary>
	/// The friend list
	/// </summary>
	private List<Friend>    friendList          = null;
	/// <summary>
	/// The is initialized
	/// </summary>
	private bool            isInit              = false;

	private UIButton        loginBtn;

	private int             coinsPerInvite;
	private int             elixirsPerInvite;

	private List<string>    inviteHistory       = new List<string>();
	private List<string>    excludeList         = new List<string>();
	
	private UITextIcon		textDescription;

	/// <summary>
	/// Awakes this instance.
	/// </summary>
	public override void Awake ()
    {
		base.Awake ();
		// Friends are requested as soon as the object wakes, not when the panel is shown.
		Initialize();
	}

	/// <summary>
	/// Enables the frame.
	/// </summary>
	/// <param name="isBigFrame">if set to <c>true</c> [is big frame].</param>
	private void enableFrame(bool isBigFrame)
	{
		facebookLogin.SetActive(false);
		inviteButton.SetActive(false);
		
		// AddUniqueEventHandler keeps repeated calls from stacking handlers; Clear removes them
		// again.
		closeButtonBig.AddUniqueEventHandler( OnCloseBtnClick );
		closeButtonSmall.AddUniqueEventHandler( OnCloseBtnClick );
		
		string title = GameData.Instance.Localization.GetWithArgs( eLocalizationId.REQUEST_ELIXIR_TITLE,
												"^FONTPIC_ITY_ELIXIR^" );
		
		if (isBigFrame)
		{
			// disable small frame
			frameSmall.gameObject.SetActive(false);
			
			// enable big frame
			frameBig.SetActive(true);
			
			// display text_Title
			textTitleBig.SetText( title, UITextIcon.eHintBubble.WHITE_BUBBLE );
		}
		else
		{
			frameBig.SetActive(false);
			frameSmall.gameObject.SetActive(true);
			
			textTitleSmall.SetText( title, UITextIcon.eHintBubble.WHITE_BUBBLE );
		}
		
		// Every later description text goes to whichever frame was chosen, so this must run before
		// textDescription is used.
		textDescription = isBigFrame ? textDescriptionBig : textDescriptionSmall;
	}
	
	/// <summary>
	/// Initializes this instance.
	/// </summary>
	public void Initialize()
	{
		// isInit is set right after the request starts, so a second call before the callback
		// returns does not send another request.
		if (!isInit)
		{
			Friends.GetFriends(true, false, false, false,
			delegate(List<Friend> friends)
			{
				// Clear resets isInit to false, so within the callback the flag is false again
				// until a later Initialize call sets it.
				Clear();
				Init();
				// The list must be stored before Append, because OnCreateEntity indexes friendList
				// by position.
				friendList      = friends;
	            Debug.Log("Total Friend: " + friendList.Count);

	            // A big frame is used only when there is at least one friend.
	            enableFrame(friends.Count > 0);

	            if (friends.Count > 0)
	            {
					textDescription.SetText( eLocalizationId.INVITE_ELIXIR_REQUEST_ITEM, UITextIcon.eHintBubble.WHITE_BUBBLE );
					
					for (int i = 0; i < friends.Count; i++)
					{
						// One entity is appended per friend, and each takes its data from
						// friendList at the same index.
						Append();
					}
	            }
	            else
	            {
					// Facebook Check Start
					facebookLogin.Initialize(false);
					// Initialize(false) skips the state lookup and button wiring, so they are done
					// here instead.
					facebookLogin.currentState  = facebookLogin.getFacebookButtonState();
					if (facebookLogin.currentState != UIFacebookLogin.eFacebookState.SHOW_LOGOUT)
					{
						textDescription.SetText( eLocalizationId.NEWS_FB_NOT_CONNECTED, UITextIcon.eHintBubble.WHITE_BUBBLE );
						inviteButton.SetActive(false);
						facebookLogin.SetActive(true);
						facebookLogin.LoginTextObject.SetActive(true);
						
						// The login button is picked by state and given this panel's handler, not
						// UIFacebookLogin's own.
						loginBtn = facebookLogin.SetLoginButton(facebookLogin.currentState);
						loginBtn.AddUniqueEventHandler( OnFacebookLoginClick );
					}
					else
					{
						SetInviteButton();
					}
				}
				// Facebook Check End
			},
			delegate()
			{
				isInit = false;
			}
			);
			// Set right after the request starts, before its callback, so the callback's Clear can
			// reset it.
			isInit = true;
		}
	}

	/// <summary>
	/// Called when [create entity].
	/// </summary>
	/// <param name="entity">The entity.</param>
	/// <param name="idx">The idx.</param>
	public override void OnCreateEntity(UIEntity entity, int idx)
	{
		UIElixirRequest_Item item = (UIElixirRequest_Item)entity;
		if (null == item)
			return;
		
		// The index comes from the list entity and must be within friendList; a null entry leaves
		// the item uninitialized.
		Friend friend = friendList[idx];
		if (friend == null)
			return;
		
		item.OnCreate(friend);
	}
	
	/// <summary>
	/// Called when [remove entity].
	/// </summary>
	/// <param name="entity">The entity.</param>
	public override void OnRemoveEntity (UIEntity entity)
	{
		UIElixirRequest_Item item = (UIElixirRequest_Item)entity;
		if (null == item)
			return;
		item.OnRemove();
	}
	
	/// <summary>
	/// Clears this instance.
	/// </summary>
	public override void Clear ()
	{
		isInit            = false;
		// Handlers are removed before base.Clear so that a later enableFrame can add them once.
		closeButtonBig.evClick -= OnCloseBtnClick;
		closeButtonSmall.evClick -= OnCloseBtnClick;
		base.Clear ();
	}

	/// <summary>
	/// Sets up the invite button.
	/// </summary>
	private void SetInviteButton()
	{
		facebookLogin.SetActive(false);
		inviteButton.SetActive(true);
        inviteButton.AddUniqueEventHandler(OnFacebookInviteClick);

		// Refresh Friend Invitation Bonus
		
		var loc = GameData.Instance.Localization;
		Connection.Instance.Server.GetFriendsInvited(delegate(Response response)
				{
					// Set friends existing rewards
					var responseDto     = response.Object as FriendsInvitedGetResponseDto;
					if (responseDto == null)
						return;
					// One clock reading is used for all entries so they share the same cutoff.
					long ticks = WorldClock.Instance.Ticks;

					this.coinsPerInvite  = responseDto.PerFriendInviteCoinRewardAmt;
					this.elixirsPerInvite = responseDto.PerFriendInviteElixirRewardAmt;



		            inviteHistory.Clear();
		            excludeList.Clear();
					for (int i = 0; i < responseDto.FriendsInvited.Count; ++i)
					{
		                inviteHistory.AddRange(responseDto.FriendsInvited[i].FacebookIds);
		                // Invites created within the last 30 days are excluded: 30 × 24 × 3600
		                // seconds = 2,592,000 seconds, times TicksPerSecond.
		                if (ticks - responseDto.FriendsInvited[i].TimeCreated < 30 * 24 * 3600 * TimeSpan.TicksPerSecond)
		                    excludeList.AddRange(responseDto.FriendsInvited[i].FacebookIds);
					}
		            // Friends already in the game are excluded whatever their invite date.
		            excludeList.AddRange(responseDto.FriendsAlreadyOn);
					
					// Set texts
		            String tmpText = loc.Get(eLocalizationId.FACEBOOK_FIRST_INVITE_REWARDS_SENT_TXT) + "\n" + loc.GetWithArgs(eLocalizationId.REQUEST_FREE_COINS_ELIXIRS_BALLOON__0_COINS_1_ELIXIRS, coinsPerInvite, elixirsPerInvite );
					textDescription.SetText( tmpText, UITextIcon.eHintBubble.WHITE_BUBBLE);
					
					// The reward counts come from the server response, so the button labels are
					// set only after it arrives.
					RefreshButtonShareStatus (inviteButton.gameObject, false, coinsPerInvite, elixirsPerInvite);
				},
				null);      
	}

	/// <summary>
	/// Called when [close button click].
	/// </summary>
	/// <param name="src">The source.</param>
	private void OnCloseBtnClick( UIButton src )
	{
		GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true );
	}

	/// <summary>
	/// Called when [facebook login click].
	/// </summary>
	/// <param name="src">The source.</param>
	private void OnFacebookLoginClick(UIButton src )
	{
		Social.Instance.Login(delegate(bool r)
				{
					// The panel is rebuilt only when FB reports a login, whatever the callback
					// value.
					if (FB.IsLoggedIn)
					{
						Clear();
						Initialize();
					}
				}
			);
	}
	
	/// <summary>
	/// Called when [facebook invite click].
	/// </summary>
	/// <param name="src">The source.</param>
	private void OnFacebookInviteClick( UIButton src )
	{
		Social.Instance.InviteFriends(new List<string>(), 300, 1,
	                              delegate(List<string> friends, List<string> failedFriends) {});
	}
		
	/// <summary>
	/// Refreshes the button share status.
	/// </summary>
	/// <param name="gameObj">The game obj.</param>
	/// <param name="shared">if set to <c>true</c> [shared].</param>
	/// <param name="coinReward">The coin reward.</param>
	/// <param name="elixirReward">The elixir reward.</param>
	private void RefreshButtonShareStatus(GameObject gameObj, bool shared, int coinReward, int elixirReward)
	{
		// The search starts from this panel's transform, not the button's.
		var sharedObj   = DrUtils.FindChildWithName(this.gameObject.transform, "sharedImage", true);
		
		// Hard Coded campaignId, quick fix
	    var campaign    = CampaignManager.instance.GetCampaign(eCampaignId.SOCIAL_INVITE);
	    bool isActive   = (campaign != null);
	    
		if (sharedObj != null)
		{
			// We Disable, when not available
			sharedObj.SetActive( ! isActive );
		}
		
		// The button is shown only when shared is false; this panel always passes false.
		gameObj.SetActive( ! shared );				
		
		var bonusCoinObj= DrUtils.FindChildWithName(gameObj.transform, "bonusCoin", true);
		if (bonusCoinObj != null)
		{			
			var bonusCoinLabel  = bonusCoinObj.gameObject.GetComponent<UITextMeshShadow>();
			if (bonusCoinLabel != null)
			{
				bonusCoinLabel.SetText( coinReward.ToString() );
			}
		}
		
		var bonusElixirObj  = DrUtils.FindChildWithName(gameObj.transform, "bonusElixir", true);
		if (bonusElixirObj != null)
		{
			var bonusElixirLabel    = bonusElixirObj.gameObject.GetComponent<UITextMeshShadow>();
			if (bonusElixirLabel != null)
			{
				bonusElixirLabel.SetText( elixirReward.ToString() );
			}
		}
	}
}
