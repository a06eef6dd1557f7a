/*
 * Lists the friends this player invited, fetched from the game server each time the panel is
 * shown. A wait panel covers the request, and the response fills the parallel friends and status
 * lists of resultPanel with one status string per Facebook id. ProccessInfo then builds the rows
 * and closes the wait panel. Invites less than 30 days old show the days left, older ones a
 * not-on-Facebook text, and friends who already joined an is-on-Facebook text.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TelreVo.Game.ServiceModel;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

/**
 * Friends invited by this user
 */
public class UIFriendsInvited : UIPanel
{	
	public UITextMeshShadow title; 
	public UITextMeshShadow subtitle;
	public UITextMeshShadow noInvitationSent;	
	public UIFriendsInvited_Panel resultPanel;	
	
	//no more not on fb after 30 days
	private const long days30 = 30 * 24 * 60 * 60 * TimeSpan.TicksPerSecond;
	
	public override void OnPreShow ()
	{
		title.SetText( eLocalizationId.FB_SOCIAL_INVITED_TITLE );
		subtitle.SetText( eLocalizationId.FB_SOCIAL_INVITED_SUBTITLE );
		
		base.OnPreShow();
		
		GetFriendsInvited();
	}
	
	public override void OnFocus ()
	{
		base.OnFocus();
	}

	public override void OnPopped ()
	{
		base.OnPopped ();
	}
	
	public override void OnClose ()
	{
	}
	
	public void GetFriendsInvited()
	{		
		GuiManager.Instance.OpenUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE );
		
		Localization loc = GameData.Instance.Localization;
		Connection.Instance.Server.GetFriendsInvited( new ResponseCallback( (response) => {
			
			FriendsInvitedGetResponseDto getResponse = response.Object as FriendsInvitedGetResponseDto;
			// On a missing or wrong-typed response only the wait panel closes, and the lists keep
			// their previous contents.
			if (getResponse == null)
			{
				GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT );
				return;
			}
			
			long nowTicks = WorldClock.Instance.Ticks;
			
			DateTime now = new DateTime( WorldClock.Instance.Ticks, DateTimeKind.Utc );
			
			resultPanel.friends.Clear();		
			resultPanel.status.Clear();
			
			int days = 0;
			
			for(int j = 0; j < getResponse.FriendsInvited.Count; j++)
			{				
				resultPanel.friends.AddRange( getResponse.FriendsInvited[j].FacebookIds );
				 
				if ( nowTicks - getResponse.FriendsInvited[j].TimeCreated < days30 )
				{
					for(int i = 0; i < getResponse.FriendsInvited[j].FacebookIds.Count; i++)
					{
						// Example: an invite created 10.2 days ago leaves 19.8 days, which
						// Math.Ceiling rounds up to 20; every id of one invite gets the same
						// value.
						days = (int)Math.Ceiling((new DateTime( getResponse.FriendsInvited[j].TimeCreated , DateTimeKind.Utc).AddDays(30)-now).TotalDays);
						resultPanel.status.Add( string.Format( loc.Get( eLocalizationId.FB_SOCIAL_INVITED_WAIT ), days ));
					}					
				}
				else
				{
					for(int i = 0; i < getResponse.FriendsInvited[j].FacebookIds.Count; i++)
					{
						resultPanel.status.Add( loc.Get( eLocalizationId.FB_SOCIAL_INVITED_NOT_ON_FB) );
					}
				}
			}
			
			// Already-joined friends are appended after all invited ids, keeping friends and
			// status aligned index by index.
			resultPanel.friends.AddRange(getResponse.FriendsAlreadyOn);
			for(int i = 0; i < getResponse.FriendsAlreadyOn.Count; i++)
			{
				resultPanel.status.Add(loc.Get(eLocalizationId.FB_SOCIAL_INVITED_IS_ON_FB));
			}
			
			// The no-invitation message shows only when neither source produced any entry.
			noInvitationSent.SetActive( resultPanel.friends.Count <= 0 );
			
			resultPanel.ProccessInfo();						
			
		}), null);
	}	
}
