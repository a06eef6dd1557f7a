/*
 * Shows the right Facebook button for the player's login state and reacts to clicks on it.
 * getFacebookButtonState works out one of three states from the SDK login flag, the player's
 * stored Facebook id and the SOCIAL_INVITE campaign. activateFacebookButton then shows the
 * matching button and registers its handler. Initialize resets everything to hidden first. Refresh
 * runs again after each login or logout. It removes the old state's handler and button before it
 * shows the new ones.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIFacebookLogin : UIEntity
{
	public enum eFacebookState
	{
		SHOW_FIRST_LOGIN = 0,
		SHOW_RELOGIN = 1,
		SHOW_LOGOUT = 2,
	}
	
	public UIButton		 	btnFBChocolate;
    public UIButton		 	btnFBWrapper;
	public UIButton		 	btnFBNew;
	
	public GameObject	 	LoginTextObject;
	public GameObject	 	LogoutTextObject;

	/// <summary>
	/// The SHOW_FIRST_LOGIN buttons show this reward amount as their label.
	/// </summary>
	private string 		 	textRewardAmount;
	/// <summary>
	/// This starts at the enum default, SHOW_FIRST_LOGIN, because that value is 0.
	/// getFacebookButtonState reads it to decide whether the first-login button may still be
	/// offered.
	/// </summary>
	public eFacebookState	currentState;

	/// <summary>
	/// When this is true, the first-login state uses btnFBNew instead of btnFBChocolate.
	/// </summary>
	private bool isNewWrapper = false;
	
	public void Initialize(bool isDefaultEventHandler = true, bool isNewWrapper = false)

	{
		this.isNewWrapper = isNewWrapper;
		textRewardAmount = GameDefinitions.DEF_SOCIAL_FB_LOGIN_DIAMOND_SHOP_FREE_AMT.ToString();
		
		btnFBWrapper.SetActive(false);
		btnFBChocolate.SetActive(false);
		btnFBNew.SetActive(false);
		LoginTextObject.SetActive(false);
		LogoutTextObject.SetActive(false);
		
		// Passing false leaves every button hidden and unwired. The caller must then pick a button
		// through SetLoginButton and attach its own handler.
		if (isDefaultEventHandler)
		{
			currentState = getFacebookButtonState();
			activateFacebookButton(currentState);
		}
	}
	
	/// <summary>
	/// This only shows the button and, for a first login, sets its reward label. It registers no
	/// handler, so the caller must attach one to the returned button.
	/// </summary>
	public UIButton SetLoginButton(eFacebookState state)
	{
		UIButton btn = state == eFacebookState.SHOW_FIRST_LOGIN ? (isNewWrapper ? btnFBNew : btnFBChocolate) : btnFBWrapper;
		btn.SetActive(true);
		if (state == eFacebookState.SHOW_FIRST_LOGIN)
			btn.label.SetText( textRewardAmount );
		
		return btn;
	}
	
	public void OnRemove()
	{
		if (currentState == eFacebookState.SHOW_FIRST_LOGIN)
		{
			if (!isNewWrapper)
				btnFBChocolate.evClick -= _OnFacebookLoginClick;
			else
				btnFBNew.evClick -= _OnFacebookLoginClick;
		}
		else if (currentState == eFacebookState.SHOW_LOGOUT)
		{
            btnFBWrapper.evClick -= _OnFacebookLoginClick;
		}
		else
		{
            btnFBWrapper.evClick -= _OnFacebookLoginClick;
		}
	}

	public virtual void Refresh()
	{
		eFacebookState oldState		= currentState;
		currentState				= getFacebookButtonState();
		
		// Work is done only when the state changed. The old button's handler is removed first so a
		// hidden button cannot still fire.
		if (currentState != oldState)
		{
			if (oldState == eFacebookState.SHOW_FIRST_LOGIN)
			{
				if (!isNewWrapper)
				{
					btnFBChocolate.evClick -= _OnFacebookLoginClick;
					btnFBChocolate.SetActive(false);
				}
				else
				{
					btnFBNew.evClick -= _OnFacebookLoginClick;
					btnFBNew.SetActive(false);
				}
			}
			else if (oldState == eFacebookState.SHOW_LOGOUT)
			{
                btnFBWrapper.evClick -= _OnFacebookLogoutClick;
                btnFBWrapper.SetActive(false);

				// Sync the facebook logout
				Connection.Instance.Server.UpdatePlayerPreference( 
																   PlayerPreferenceDto.ePrivacyLevel.SHOW_FACEBOOK_FRIEND ,
																   PlayerPreferenceDto.ePrivacyLevel.SHOW_FACEBOOK_FRIEND ,
																   delegate( Response res ) { 
							Player.SyncToOfflinePlayer( Player.Instance.UserState );
					}, 
					response => { 
					return true;
					}
				);
			}
			else
			{
                btnFBWrapper.evClick -= _OnFacebookLoginClick;
                btnFBWrapper.SetActive(false);
			}		
			
			// Set the Facebook button
			activateFacebookButton(currentState);
		}
	}

	public eFacebookState getFacebookButtonState()
	{
		eFacebookState state;
		
        PlayerSummaryDto summary   = Player.Instance.UserState.Summary;
		// For a logout button, both the SDK session and a stored Facebook id are needed.
		if(FB.IsLoggedIn && !string.IsNullOrEmpty( summary.FacebookId ))
		{
			state = eFacebookState.SHOW_LOGOUT;
		}
		else if( currentState == eFacebookState.SHOW_FIRST_LOGIN && string.IsNullOrEmpty( summary.FacebookId ) )
		{
            bool isCampaignActive   = (CampaignManager.instance.GetCampaign(eCampaignId.SOCIAL_INVITE) != null);
            state                   = isCampaignActive ? eFacebookState.SHOW_FIRST_LOGIN : eFacebookState.SHOW_RELOGIN;
		}
		else
		{
			state		= eFacebookState.SHOW_RELOGIN;	
		}
		
		return state;
	}

	void activateFacebookButton(eFacebookState state)
	{
		if (state == eFacebookState.SHOW_FIRST_LOGIN) // first login
		{
			if (!isNewWrapper)
			{
				btnFBChocolate.AddUniqueEventHandler(_OnFacebookLoginClick);
				btnFBChocolate.SetActive(true);
				btnFBChocolate.label.SetText( textRewardAmount );
			}
			else
			{
				btnFBNew.AddUniqueEventHandler(_OnFacebookLoginClick);
				btnFBNew.SetActive(true);
				btnFBNew.label.SetText( textRewardAmount );
			}
		}
		else if (state == eFacebookState.SHOW_LOGOUT)
		{
			btnFBWrapper.AddUniqueEventHandler(_OnFacebookLogoutClick);
            btnFBWrapper.SetActive(true);
			LogoutTextObject.SetActive(true);
			LoginTextObject.SetActive(false);
		}
		else
		{
            btnFBWrapper.AddUniqueEventHandler(_OnFacebookLoginClick);
            btnFBWrapper.SetActive(true);
			LoginTextObject.SetActive(true);
			LogoutTextObject.SetActive(false);
		}		
	}
	
	private void _OnFacebookLoginClick(UIButton src )
	{
		// Refresh runs whatever value the login reports, so the state is always recomputed. The
		// best-friends fetch that follows ignores its result.
		Social.Instance.Login(delegate(bool r)
		{
				Refresh();
				Friends.GetBestFriends(null, delegate
					{
					}
				);
		}
		);
	}
	
	private void _OnFacebookLogoutClick(UIButton src )
	{
		Social.Instance.Logout();
		var loc    = GameData.Instance.Localization;
		string title        = loc.Get(eLocalizationId.ALERT_CAPTION_LOGOUT_FACEBOOK);
		string message      = loc.Get(eLocalizationId.MSG_GEN_LOGOUT_FACEBOOK_PELDAREL);
		
		// The button is swapped only by Refresh in the message box callback, so it stays in the
		// logout state until that callback runs.
		UIMessageBox.Open(title, message, false,
		delegate
		{
		Refresh();
		}, null, null, string.Empty, string.Empty, false);
	}
}
