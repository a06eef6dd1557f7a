/*
 * Panel for having no elixirs. Before showing, it fills the title, the message, a count fixed at
 * "0" and the friend-request label at width 450. OnPushed attaches the purchase, request and close
 * handlers, and OnPopped detaches them. Purchase opens the elixir shop and purges previous panels,
 * request opens the elixir request panel, and close shuts this panel by its id.
 */
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIOutOfElixirs : UIPanel
{
	public UIButton btnRequestFromFriends;
	public UIButton btnPurchase;

	public UITextMeshShadow textTitle;	
	public UITextMeshShadow count;	
	public UITextIcon textMessage;	

	public override string debugName() { return "OutOfElixirs"; }

	public override void OnPreShow()
	{
		base.OnPreShow();
		
		textTitle.SetText(eLocalizationId.OOE_TITLE);
		textMessage.SetText(eLocalizationId.OOE_TEXT, UITextIcon.eHintBubble.WHITE_BUBBLE);
		
		count.SetText("0");
		btnRequestFromFriends.label.SetText(eLocalizationId.FRIEND_REQ_ELIXIR_FRIEND, 450f);
	}
	
	public override void OnPushed()
	{
		btnPurchase.AddUniqueEventHandler(_OnPurchase);
		btnRequestFromFriends.AddUniqueEventHandler(_OnRequestFromFriend);		
		btnClose.AddUniqueEventHandler(_OnClose);
	}
	
	public override void OnPopped()
	{		
		btnPurchase.evClick -= _OnPurchase;
		btnRequestFromFriends.evClick -= _OnRequestFromFriend;
		btnClose.evClick -= _OnClose;
	}
	
	public void Close()
	{
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_OUT_OF_ELIXIR);
	}
	
	public void _OnRequestFromFriend (UIButton sender)
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_ELIXIR_REQUEST);
	}

	private void _OnClose(UIButton sender)
	{
		Close ();
	}
	
	public void _OnPurchase( UIButton sender )
	{		
		GuiManager.Instance.OpenUIPanel (eGUI_Id.GUI_ELIXIRSHOP, eGUI_Control.GUI_PURGE_PREVIOUS);
	}
}
