/*
 * Binds one event inbox message to a row: the sender's profile picture, a stage-clear line, the
 * "+count" reward and a claim button. Claiming sends the message's content key to the server
 * behind a wait panel and hands the response to the owning panel, which updates player data. On
 * success the row opens the reward confirmation, lowers the panel's totals and removes itself; on
 * failure it re-arms the button.
 */
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;

using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;


public class UIEventInbox_Item : UIEntity
{
	public UIButton btnClaim;
	public UIProfilePicture profilePicture;
	public UITextMeshShadow textClear;
		
	public UIGraphicNumber graphicAmount;
	public ex3DSprite candyTicket;

	private UIEventInbox_Panel Panel;
	private MessageDto Message;
	private List<string> itemList;
	private List<exTextureInfo> iconList;

	public void Initialize (UIEventInbox_Panel panel, MessageDto message)
	{
		Panel = panel;
		Message = message;

		// 프로필 이미지 설정
		Friend friend = TelreVo.Friends.Find(message.MessageFromId);
		if (friend != null)
			profilePicture.SetFriendProfile (friend.Dto);
		else
		{
			// Senders not found among friends get a default profile named "Player".
			profilePicture.SetFriendProfile (string.Empty, "Player", eCharacterId.CBS_CHAR_FOOD_HERO_001, 1, eCharacterId.CBS_CHAR_FOOD_HERO_002, 1);
		}

		// 텍스트 설정
		Localization loc = GameData.Instance.Localization;
		int idx = -1;
		// Only the first param starting with "eStageId" is read, in the form "eStageId;<enum
		// name>", and the part after the first ';' is parsed into eStageId. Without such a param
		// textClear is left as it was.
		if((idx = message.MessageParams.FindIndex(x => x.StartsWith("eStageId"))) != -1) {
			string[] values = message.MessageParams[idx].Split(';');

			eStageId stageId = (eStageId)Enum.Parse(typeof(eStageId), values[1]);
			StageResource stage = GameData.Instance.StageData.FindStage(stageId);
			string stageName = loc.Get(stage.Name);

			string str = string.Format("{0} CLEAR!", stageName);
			textClear.SetText(str);
		}

		graphicAmount.SetNumber("+"+message.ItemCount);

		itemList = new List<string>();
		// Reward entry for the confirmation panel, formatted "<count>;<item type>". For example,
		// count 5 gives "5;" followed by the type name, with the candy ticket sprite as its icon.
		itemList.Add(message.ItemCount + ";" + message.ItemType.ToString());

		iconList = new List<exTextureInfo>();
		iconList.Add(candyTicket.textureInfo);

		btnClaim.AddUniqueEventHandler (OnBtnClaimClicked);
	}

	public void OnRemove()
	{
		btnClaim.RemoveEventHandler (OnBtnClaimClicked);
		gameObject.SetActive (false);
	}

	private void OnBtnClaimClicked(UIButton src)
	{
		// Unhooked before the request so further taps can't send a second claim while it is
		// pending.
		btnClaim.RemoveEventHandler (OnBtnClaimClicked);

		GuiManager.Instance.OpenUIPanel (eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
		Connection.Instance.Server.ClaimInboxItem (Message.MessageContentKey, (res) => {
			InboxClaimItemResponseDto response = res.Object as InboxClaimItemResponseDto;
			GuiManager.Instance.CloseUIPanel (eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

			// handling player data
			Panel.HandleResponse(response);

			if(response.Status == OperationStatus.Success) 
			{
				DateTime[] inviteDatetime = { };
				GuiManager.Instance.OpenUIPanel (eGUI_Id.GUI_CONFIRM_INBOX_REWARD, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, 
					delegate(UIPanel p)	{
						var confirmInboxReward = p as UIConfirmInboxReward;
						if(confirmInboxReward != null ) {
							confirmInboxReward.Initialize(Message, itemList, iconList, inviteDatetime,  response, false);
						}
					});

				// The total drops by this message's ItemCount.
				Panel.RefreshClaimAllBtn(Message.ItemCount);
				Panel.Remove(this);
			}
			else
			{
				// failed to claim
				btnClaim.AddUniqueEventHandler (OnBtnClaimClicked);
			}
		});
	}
}
