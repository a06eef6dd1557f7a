/*
 * Asks the player whether to log in to Facebook before they claim an inbox message. The wording
 * depends on the reward type named in the message. The OK button runs the login behind a blocking
 * empty panel and then passes the result to callback. Button handlers are attached on push and
 * removed on pop.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIFacebookPreLogin : UIPanel
{
	public UIButton            btnOk			= null;
	public UIButton            btnCancel		= null;
	public UITextMeshShadow    description		= null;
	public UITextMeshShadow    confirmation		= null;

	public ValueBoolEventHandler callback	    = null;
	
	public void Initialize(UIInbox_Item inboxItem, MessageDto message)
	{
		btnOk    .SetText(eLocalizationId.LABEL_OK);
		btnCancel.SetText(eLocalizationId.BATTLE_RANK_RANKBATTLE_CANCEL);

		// Hard Coded
		eRankingId rewardType = eRankingId.NULL;
		// The first message parameter is read as an eRankingId name. If there is none, or it fails
		// to parse, the value stays NULL and the no-gift text is used.
		if (message.MessageParams != null && message.MessageParams.Count > 0){
			try{
				rewardType 		= (eRankingId) System.Enum.Parse(typeof (eRankingId), message.MessageParams[0]);
			}catch (System.Exception){
			}
		}
		
		confirmation.locId 		= "MSG_GEN_FB_LOGIN_CONFIRM_CLAIM_REWARD_TXT";
		
		if (rewardType == eRankingId.GRK_CANDY_FRIEND || rewardType == eRankingId.GRK_CANDY_WORLD){
			description .locId	= "MSG_GEN_FB_NO_LOGIN_NO_REWARD_CLAIM_TXT";	
		}else{
			description .locId	= "MSG_GEN_FB_NO_LOGIN_NO_GIFT_CLAIM_TXT";
		}
		
		GuiManager.Instance.ForceFetchQueuedPanel();
	}



	public override void OnPushed()
	{
		base.OnPushed();
		btnOk	    .AddUniqueEventHandler(OnBtnOkClick);
		btnCancel   .AddUniqueEventHandler(OnBtnCancelClick);
	}
	
	public override void OnPopped()
	{
		base.OnPopped();
		btnOk	    .evClick -= OnBtnOkClick;	
		btnCancel   .evClick -= OnBtnCancelClick;
	}
	
	private void OnBtnOkClick( UIButton src )
	{
		// The empty panel replaces the earlier panels while the login runs. It is closed in the
		// login callback before the outcome is passed on.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_PURGE_PREVIOUS);
		Social.Instance.Login(delegate(bool didLogIn)
			{
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, true);
				if (callback != null)
				{
					callback(didLogIn);
				}
			});
	}
	
	private void OnBtnCancelClick( UIButton src )
	{
		GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_FACEBOOK_PRE_LOGIN, eGUI_Control.GUI_NORMAL, true );
	}
}
