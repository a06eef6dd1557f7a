/*
 * Button on a friend entry that sends that friend an elixir gift, with a countdown while the gift
 * is on cooldown. Initialize looks the friend up in the shared Friends data and hides the button
 * unless the friend can receive elixir. It also reads the gift amount, which is 1 unless an
 * extra-elixir campaign sets another. A click opens a confirm box with a pooled icon and, while
 * the campaign is active, an xN label, and confirming sends the gift and stores the new cooldown
 * end. Refresh and OnUpdate compare that end with the world clock to switch between the send and
 * sent looks.
 */
using UnityEngine;
using System;
using TelreVo;
using TelreVo.Game.ServiceModel;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIGiftElixirButton : UIButton 
{		
	public exTextureInfo texSend;
	public exTextureInfo texSent;
	public ex3DSprite sprSend;
	public ex3DSprite sprSent;
	public UITextMeshShadow textSendAmount;
	private string playerId;
	/// <summary>
	/// Cooldown end in ticks; a value at or before the world clock means a gift can be sent.
	/// </summary>
	private long elixirCooldownEndTicks;
	
	private Friend friend;
	private GameObject iconSpr;
	private CampaignDto campaignExtraElixir;
	int elixirGiftAmount;

	public void Initialize( string playerId)
	{
		friend = Friends.Find(playerId);
		
		if ( friend == null )
		{
			SetActive( false );
			return;
		}
		
		Initialize( friend.Dto );
	}
	
	private void Initialize( FriendDetailsDto dto)
	{
		if ( dto == null || !dto.CanReceiveElixir )
		{
			SetActive( false );
			return;
		}				
		
		SetActive( true );
		
		playerId = dto.PlayerId;
		elixirCooldownEndTicks = dto.ElixirCooldownEndTicks;			

		AddUniqueEventHandler( OnSendElixirClicked );
		
		elixirGiftAmount = 1;
		campaignExtraElixir = CampaignManager.instance.GetCampaign(eCampaignId.ELIXIR_GIFT_EXTRA_ELIXIR);
		
		if (campaignExtraElixir != null)
			elixirGiftAmount = CampaignHelper.GetCampaignParam(campaignExtraElixir, eItemTypeId.ElixirFree.ToString(), elixirGiftAmount);
			
		// At this point the xN text shows whenever the amount is above 1. Later calls decide by
		// whether the campaign is active at the current world time instead.
		SetTextSendAmount(elixirGiftAmount > 1);
		
		Refresh();			
		GuiManager.Instance.RefreshCache();
		iconSpr = null;
	}
	
	private void SetTextSendAmount  (bool isEventActive)
	{
		if (textSendAmount != null)
		{
			textSendAmount.SetActive( isEventActive );
			
			if (isEventActive)
				textSendAmount.SetText("x" + elixirGiftAmount.ToString());
		}
	}
	
	public void Shutdown()
	{
		evClick -= OnSendElixirClicked;
		// Returns the icon spawned by the last click to the object pool.
		if( iconSpr != null) ObjectPool.Instance.ReleaseObject(iconSpr);
	}
	
	private void OnSendElixirClicked(UIButton src) 
	{		
		Localization loc = GameData.Instance.Localization;
		
		string name = null;
		if ( friend != null && friend.Dto != null )
		{
			name = friend.Dto.Name;
		}
		
		string sTitle = loc.Get(eLocalizationId.FR_SEND_ELIXIR_TITLE);		
		string sDescription = loc.GetWithArgs(eLocalizationId.FR_SEND_ELIXIR_DESCRIPTION, name);
	
		// The icon is a pooled copy of the send sprite, drawn at double size inside the message
		// box.
		iconSpr = ObjectPool.Instance.SpawnObject(sprSend.gameObject);
		iconSpr.transform.localScale = Vector3.one * 2;
		
		Vector3 labelPosition = Vector3.up * 80 + Vector3.back;
		
		bool isEventActive = CampaignHelper.IsCampaignActive(campaignExtraElixir, WorldClock.Instance.Now);
		
		SetTextSendAmount(isEventActive);
		
		// While the campaign is active, an xN text child is built under the icon, and the position
		// passed with the icon moves to x = -50.
		if (isEventActive)
		{
			GameObject text = new GameObject();
			text.name = "Text";
			text.layer = LayerMask.NameToLayer("Gui");
			text.transform.parent = iconSpr.transform;
			text.transform.localPosition = new Vector3(50.0f, -15.0f);
			text.transform.localScale = Vector3.one;
			
			iconSpr.SetActive(false);
			
			UITextMeshShadow textShadow = text.AddComponent<UITextMeshShadow>();
			textShadow.dropShadow = false;
			textShadow._alignment = TextAlignment.Left;
			textShadow._anchor = TextAnchor.MiddleLeft;
			textShadow._characterSize = 50;
			textShadow.SetSkinColor(UITextMeshShadow.SkinColor.DarkBrown);
		
			iconSpr.SetActive(true);
			
			textShadow.SetText("x" + elixirGiftAmount.ToString());
			
			labelPosition.x = -50f;
		}
		
		UIMessageBox.OpenWithIcon( iconSpr, labelPosition,
			sTitle,
			sDescription,
				 
			 Vector3.down * 100 + Vector3.back, false, OnSendElixirConfirm, OnSendElixirCancel, null,
			(isEventActive) ? loc.Get(eLocalizationId.FR_FREE_ELIXIR_NOW) :loc.Get(eLocalizationId.GIFT_ELIXIR_NOW),
			loc.Get(eLocalizationId.LABEL_CANCEL), true
		);		
	}
	
	private void OnSendElixirConfirm()
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
		
		// The wait panel and the message box close on both success and error, and the error
		// callback returns false.
		Connection.Instance.Server.SendElixirGift( playerId, new ResponseCallback( (response) => 
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
			
			UIMessageBox.Hide();		
			
			// This is logged before the status check, so server replies that are not a success are
			// counted too.
			Analytics.LogEvent( AnalyticsEvent.ElixerSent.ToString(), 1 );								
			
			SendElixirGiftResponseDto responseDto = (SendElixirGiftResponseDto) response.Object;
			
			// Only a Success status updates the stored cooldown and the shared Friends entry,
			// after which Refresh switches the button to the sent look.
			if ( responseDto == null || responseDto.Status != OperationStatus.Success )
				return;		
			
			elixirCooldownEndTicks = responseDto.ElixirCooldownEndTicks;			
			
			Friends.UpdateElixirCooldown( playerId, elixirCooldownEndTicks );
			
			Refresh();			
			
		} ), 
		
		new ErrorCallback( (ErrorResponse response) => 
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );
			
			UIMessageBox.Hide();		
			
			return false;
		}));
	}		

	private void Refresh()
	{
		// Remaining cooldown in ticks; for example, 90 seconds left is 900,000,000 ticks, shown as
		// a countdown label.
		long ticks = elixirCooldownEndTicks - WorldClock.Instance.Ticks;
		
		if ( ticks > 0 )
		{
			//disable				
			isEnabled = false;				
			
			if ( texSent != null )
			{
				if ( buttonSprite != null )
				{
					buttonSprite.textureInfo = texSent;
				}			
				
				if ( label != null ) 
				{
					label.SetActive( true );
				}		
			}
			
			ShowSent();				
			
			if ( label != null ) 
			{
				TimeSpan t = TimeSpan.FromTicks( ticks );
				
				label.SetText( StringUtils.FormatTimeString( t, string.Empty, true ) );
			}			
		}
		else
		{						
			isEnabled = true;		
			
			// The send texture is restored only when the label was still showing, that is, when
			// the button was in its sent state.
			if ( label != null && label.activeSelf() )
			{
				label.SetActive( false );
				
				if ( buttonSprite != null )
				{
					buttonSprite.textureInfo = texSend;
				}
			}
				
			ShowSend();
		}
	}
	
	
	private void OnSendElixirCancel()
	{
		UIMessageBox.Hide();		
	}

	private void ShowSend()
	{
		bool isEventActive = CampaignHelper.IsCampaignActive(campaignExtraElixir, WorldClock.Instance.Now);
		SetTextSendAmount(isEventActive); 
		
		label.SetActive(false);
		
		if ( sprSend != null )
			sprSend.gameObject.SetActive(true);
				
		if ( sprSent != null )
			sprSent.gameObject.SetActive(false);
			
	}

	private void ShowSent()
	{
		if (sprSend != null)
		{	
			sprSend.gameObject.SetActive(false);
			
			if (textSendAmount != null && textSendAmount.activeSelf())
				textSendAmount.SetActive( false );
		}
		
		if (sprSent != null) 
		{				
			sprSent.gameObject.SetActive(true);
			
			if (label != null && !label.activeSelf()) 
				label.SetActive( true );
		}
	}
	
	public override void OnUpdate (float deltaT)
	{
	 	base.OnUpdate (deltaT);
		
		// Runs every frame. While on cooldown it rewrites the sent look and the countdown text
		// each frame, and once the cooldown has expired the isEnabled check lets the re-enable run
		// only once.
		long ticks = elixirCooldownEndTicks - WorldClock.Instance.Ticks;
		
		if ( ticks > 0 )
		{
			//disable		
			
			if ( texSent != null && buttonSprite != null)
			{
				buttonSprite.textureInfo = texSent;
			}			
			
			ShowSent();
			
			if ( label != null ) 
			{
				if ( !label.activeSelf() )
					label.SetActive( true );
				
				TimeSpan t = TimeSpan.FromTicks( ticks );
				
				label.SetText( StringUtils.FormatTimeString( t, string.Empty, true ) );
			}			
		}
		else if ( !isEnabled )
		{						
			//enable
			isEnabled = true;
			
			if ( label != null && label.activeSelf() )
			{
				label.SetActive( false );
				
				if ( buttonSprite != null )
				{
					buttonSprite.textureInfo = texSend;
				}				
			}
						
			ShowSend();
		}	
	}	
	
}
