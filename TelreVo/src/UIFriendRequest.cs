/*
 * A panel telling the player that the selected friend is blocking, with OK and cancel buttons that
 * both send a friend request for Friends.SelectedFriendBlock. OK passes false and cancel passes
 * true. Button handlers are attached in OnPushed and detached in OnPopped. OnPreShow fills the
 * picture and texts, and OnShow closes the panel when no block is selected. Each server outcome
 * closes both the wait panel and this panel.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;

public class UIFriendRequest : UIPanel
{
	public UIButton			btnOk;
	public UIButton			btnCancel;

	public UITextMeshShadow playerName;
	public UITextMeshShadow textTitle;
	public UITextIcon		textDescription;
	public SpriteRenderer	profilePicture;

	public override void OnPushed()
	{
		base.OnPushed();
		btnOk.AddUniqueEventHandler(OnBtnOkClick);
		btnCancel.AddUniqueEventHandler(OnBtnCancelClick);
	}

	public override void OnPreShow()
	{
		// Returns before SelectedFriendBlock is read when there is no block.
		if (!Friends.HasFriendBlock)
			return;

		Friend friend = Friends.SelectedFriendBlock;
		string id = friend.Dto.FacebookProfilePictureId;
		Social.LoadFacebookProfilePicture(id, profilePicture, 256, 256, null);

		playerName.SetText(friend.Dto.Name);
		textTitle.SetText(eLocalizationId.MSG_TITLE_FRIEND_IS_BLOCKING);
		textDescription.SetText(eLocalizationId.MSG_DESC_FRIEND_IS_BLOCKING, UITextIcon.eHintBubble.WHITE_BUBBLE);
	}

	public override void OnShow()
	{
		base.OnShow();
		if (!Friends.HasFriendBlock)
		{
			// Without a selected block, the panel closes at once instead of showing empty fields.
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
			return;
		}
	}

	public override void OnPopped()
	{
		base.OnPopped();
		btnOk.evClick -= OnBtnOkClick;
		btnCancel.evClick -= OnBtnCancelClick;
	}

	void OnBtnOkClick(UIButton src)
	{
		SendFriendRequest(false);
	}

	void OnBtnCancelClick(UIButton src)
	{
		SendFriendRequest(true);
	}


	void SendFriendRequest(bool cancel)
	{
		// The wait panel stays open until the response or error handler closes it.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

		Connection.Instance.Server.SendFriendRequest(Friends.SelectedFriendBlock.Dto.PlayerId, cancel, (response) =>
		{
			SendFriendRequestResponseDto dto = response.Object as SendFriendRequestResponseDto;
			// A missing DTO or a non-success status is handled the same way as an error response.
			if (null == dto || dto.Status != OperationStatus.Success)
			{
				ShowRetryMessage();
				return;
			}

			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_FRIEND_REQUEST, eGUI_Control.GUI_NORMAL, true);
		},
		delegate(ErrorResponse errorResponse)
		{
			ShowRetryMessage();
			return true;
		});
	}

	/// <summary>
	/// Closes the wait panel and this request panel, like the success path does.
	/// </summary>
	void ShowRetryMessage()
	{
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_FRIEND_REQUEST, eGUI_Control.GUI_NORMAL, true);
	}
}
