/*
 * Scrolling list behind the invited-friends panel. The owner fills friends (Facebook ids) and
 * status in parallel, then ProccessInfo sizes the name and portrait arrays to match and appends
 * one entry per friend. As each row is created it either uses a cached name or asks the Facebook
 * Graph API for the name and the picture in two separate requests, and the row is filled from
 * whichever reply completes the pair. Index idx ties a row to the same position in all four
 * arrays.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook;
using TelreVo;

/**
 * Friends invited by this user
 */
public class UIFriendsInvited_Panel : UIListDynamic
{
	//facebook user id
	public List<string> friends = new List<string>();
	public List<string> status = new List<string>();	
	
	private bool init;	
	private string[] names;	//facebook name
	private string[] portraits; //facebook profile picture
	
	public override void Awake ()
	{
		base.Awake();
		Init();
	}

	public override void Init ()
	{
		base.Init ();
		
		// The init flag lets Clear run only on the first Init call, even though Awake also calls
		// Init.
		if ( !init )
		{
			init = true;
			Clear();
		}
	}
	
	public override void OnCreateEntity (UIEntity entity, int idx)
	{	
		UIFriendsInvited_Item item = entity as UIFriendsInvited_Item;
		
		if ( item == null )
			return;
				
		item.ShowLoadingIcon( true );
		
		// A non-empty name means an earlier fetch for this index already stored its data, so the
		// row is filled without new requests.
		if ( string.IsNullOrEmpty( names[idx] ) )
		{
			GetInfo( item, idx );
		}	
		else
			PostCreateEntity( item, idx );		
	}	
	
	public void PostCreateEntity(UIFriendsInvited_Item ent, int idx) {
		ent.fbname.SetText( names[idx] );
		ent.status.SetText( status[idx] );
		
		ent.SetFrameColor( friends[idx] );
		
		ent.LoadPicture( portraits[idx] );		
	}
	
	public void Refresh() {
		this.scrollView.RefreshView(false);
	}
	
	public override bool Remove (UIEntity e)
	{	
		return base.Remove (e);
	}
	
	//Collect info using friend's facebook id and name
	public void ProccessInfo()
	{
		names = new string[friends.Count];
		portraits = new string[friends.Count];
		
		for (int i= 0; i < friends.Count; i++) {
			Append ();
		}
		
		GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );		
	}

	//Collect the friends' facebook names and profile pictures when are not already
	public void GetInfo( UIFriendsInvited_Item item, int idx )
	{
		//Get the friend's facebook name
		FB.API( "/"+friends[idx], Facebook.HttpMethod.GET, delegate(FBResult result) 
		{	
		
			if ( result == null )
				return;		
				
			Dictionary<string, object> dict = Facebook.MiniJSON.Json.Deserialize( result.Text ) as Dictionary<string, object>;
				
			System.Object obj = 0;
			
			bool hasError = dict.TryGetValue("error", out obj) && !string.IsNullOrEmpty(((string) obj));
			
			if ( !hasError && dict.TryGetValue("name", out obj)) 
			{
				names[idx] = (string) obj;				
				
				// Names over 16 characters are cut to 15 plus an ellipsis, so a 20-character name
				// becomes 18.
				if ( names[idx].Length > 16)				
				{				
					names[idx] = names[idx].Substring(0, 15)+ "...";
				}					
			}			
			
			// Each callback checks the other field, so the row is filled once both replies are in,
			// whichever arrives first.
			if ( !string.IsNullOrEmpty( portraits[idx] ) )
			{
				PostCreateEntity( item, idx );
			}		
		}, null);		
		
		//Get the facebook profile picture		
		FB.API( Social.GetPictureURL( friends[idx]) , Facebook.HttpMethod.GET, delegate(FBResult result) 
		{					
			if ( result == null )
				return;	
			
			if ( result.Error == null ) 
			{
				//we got the right URL				
				portraits[idx] = Social.DeserializePictureURLString(result.Text);
			}
			
			if ( !string.IsNullOrEmpty( names[idx] ) )
			{
				PostCreateEntity( item, idx );
			}			
		}, null);				
	}	
}
