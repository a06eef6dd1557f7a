/*
 * Friends hub panel that labels its title, description and three list buttons, and shows new-entry
 * count badges taken from the shared Friends counters. The best friends, follows and followers
 * buttons all open the same friend-list panel, which is configured in a callback once GuiManager
 * hands over the instance. The invite button opens the invite panel instead. Click handlers are
 * attached when the panel is pushed and detached when it is popped, and popping also clears the
 * shared Friends data.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIFriends : UIPanel
{
	public UIButton btnBestFriends;
	public UIButton btnFollows;
	public UIButton btnFollowers;
	public UIButton btnInviteFriend;	

	public UITextMeshShadow textTitle;
	public UITextMeshShadow textDescription;
	public UITextMeshShadow textAsSeenInMovie;
	public UITextMeshShadow textInviteInfo;
	
	public UITextMeshShadow textTotalNewBestFriends;
	public UITextMeshShadow textTotalNewFollows;
	public UITextMeshShadow textTotalNewFollowers;
			
	public override void OnPushed ()
	{
		base.OnPushed ();
		
		// Each handler attached here has a matching removal in OnPopped, so add or remove them in
		// pairs.
		btnBestFriends.AddUniqueEventHandler( OnBestFriendsClicked );
		btnFollows.AddUniqueEventHandler( OnFollowsClicked );
		btnFollowers.AddUniqueEventHandler( OnFollowersClicked );
		btnInviteFriend.AddUniqueEventHandler( OnInviteFriendClicked );
	}
	
	public override void OnPopped ()
	{		
		base.OnPopped();

		btnBestFriends.evClick -= OnBestFriendsClicked;
		btnFollows.evClick -= OnFollowsClicked;
		btnFollowers.evClick -= OnFollowersClicked;
		btnInviteFriend.evClick -= OnInviteFriendClicked;		
		
		Friends.Clear();
	}	
	
	public override void OnPreShow ()
	{	
		base.OnPreShow ();
		
		textTitle.SetText(	eLocalizationId.FB_FRIENDS );		
		textDescription.SetText( eLocalizationId.FB_FRIENDS_DESC );
		
		btnBestFriends.label.SetText( eLocalizationId.FB_FRIENDS_BEST );
		btnFollows.label.SetText( eLocalizationId.FB_FRIENDS_FOLLOWS );
		btnFollowers.label.SetText( eLocalizationId.FB_FRIENDS_FOLLOWERS );
		
		textAsSeenInMovie.SetText( eLocalizationId.FB_AS_SEEN_IN_MOVIE );
		textInviteInfo.SetText( eLocalizationId.FB_FRIEND_INVITE_INFO1 );
		
		// show badges only when there is something new
		textTotalNewBestFriends.transform.parent.gameObject.SetActive( Friends.totalNewFriend>0);
		textTotalNewFollows.transform.parent.gameObject.SetActive( Friends.totalNewFollowing>0);
		textTotalNewFollowers.transform.parent.gameObject.SetActive( Friends.totalNewFollower>0);
		
		// Text is set only for a positive count, so a hidden badge keeps whatever text it had
		// before.
		if ( Friends.totalNewFriend>0 )
			textTotalNewBestFriends.SetText( Friends.totalNewFriend.ToString() );
		
		if ( Friends.totalNewFollowing>0)
			textTotalNewFollows.SetText( Friends.totalNewFollowing.ToString() );
		
		if ( Friends.totalNewFollower>0)
			textTotalNewFollowers.SetText( Friends.totalNewFollower.ToString() );		
	}
	
	private void OnBestFriendsClicked(UIButton src) 
	{
		ShowList( eLocalizationId.FB_FRIENDS_BEST, eLocalizationId.FB_FRIENDS_BEST_DESC, true, false, false );
	}	
	
	private void OnFollowsClicked( UIButton src ) 
	{
		ShowList( eLocalizationId.FB_FRIENDS_FOLLOWS, eLocalizationId.FB_FRIENDS_FOLLOWERS_DESC, false, true, false );
	}	
	
	private void OnFollowersClicked( UIButton src ) 
	{
		ShowList( eLocalizationId.FB_FRIENDS_FOLLOWERS, eLocalizationId.FB_FRIENDS_FOLLOWS_DESC, false, false, true );
	}	
	
	private void OnInviteFriendClicked( UIButton src ) 
	{
		// No setup callback is passed, since the invite panel is opened as is.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_INVITE, eGUI_Control.GUI_NORMAL, null);		
	}	
	
	
	/// <summary>
	/// The three flags pick which list the shared panel shows, and each caller sets exactly one.
	/// Initialize runs inside the open callback because the panel instance only exists there. The
	/// cast expects GUI_FRIEND_LIST to produce a UIFriendList.
	/// </summary>
	private void ShowList(eLocalizationId title, eLocalizationId desc, bool bestFriends, bool follows, bool followers )
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_LIST, eGUI_Control.GUI_NORMAL, delegate( UIPanel panel ) 
		{
			UIFriendList fp = (UIFriendList) panel;
			fp.Initialize( title, desc, bestFriends, follows, followers );
		});		
	}
}
