/*
 * One row of the invited-friends list, showing a Facebook name, a status text and a profile
 * picture. A spinning loading icon stands in their place until the data arrives. The frame colour
 * comes from the element of the friend's main character when that Facebook id is among the
 * player's friends. The downloaded picture is fed to the sprite renderer through a property block.
 */
using UnityEngine;
using System.Collections;
using TelreVo;

/**
 * Friends invited by this user
 */
public class UIFriendsInvited_Item : UIEntity
{
	public UITextMeshShadow fbname;	
	public UITextMeshShadow status;	
	public SpriteRenderer profilePicture;
	public exSpriteBase bg;
	public Transform loadingIcon;	
	private Coroutine loadingAnim;
	
	public UIFriendsInvited_Panel Panel {
		get;
		set;
	}

	public void Initialize(UIFriendsInvited_Panel panel)
	{
		Panel = panel;
	}
	
	public void Remove() {
		Panel.Remove( this );		
		Panel.Refresh();
	}
	
	public void ShowLoadingIcon( bool show )
	{
		fbname.SetActive( !show );
		status.SetActive( !show );
		
		profilePicture.gameObject.SetActive( !show );
		
		loadingIcon.gameObject.SetActive( show );
		
		if ( show )
		{		
			loadingAnim = StartCoroutine( RotateLoadingIcon() );
		}
		else if ( loadingAnim != null )
		{
			StopCoroutine( loadingAnim );
		}
	}
	
	private IEnumerator RotateLoadingIcon()
	{
		while ( true )
		{
			// Spins at 1000 degrees per second, scaled by frame time so the speed does not depend
			// on frame rate.
			loadingIcon.rotation *= Quaternion.Euler( 0f, 0.0f, 1000f * Time.deltaTime );
			yield return new WaitForEndOfFrame();
		}
	}
	
	// set color frame by player character element
	public void SetFrameColor(string facebookId)
	{		
		if ( Friends.All == null )
			return;
			
		Friend f = Friends.All.Find(delegate(Friend match) { 
			return match.Dto.FacebookId == facebookId;
		});        		
		
		if ( f == null )
		{
			// Ids not found among friends fall back to the first element colour.
			bg.color = ElementColor.ElementColors[0];
		}
		else
		{
			TelreVo.Game.Shared.eElementTypeId element = GameData.Instance.CharacterData.GetCharacterElementType( f.Dto.MainCharacter.Id );		
			
			bg.color = ElementColor.GetElementColor( element );			
		}
	}
		
	public void LoadPicture( string pictureUrl )
	{
		StartCoroutine(Social.LoadPictureEnumerator(pictureUrl, pictureUrl,
			(Texture texture) => {				
			
				MaterialPropertyBlock mpb = new MaterialPropertyBlock();
				profilePicture.GetPropertyBlock( mpb );
				// A property block sets the texture on this renderer only, leaving the shared
				// material unchanged.
				mpb.AddTexture( "_MainTex", texture  );
				profilePicture.SetPropertyBlock( mpb );				
				
				ShowLoadingIcon( false );
			}));
	}
}
