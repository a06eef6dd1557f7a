/*
 * Lets the player invite friends through Facebook or LINE and shows the coin and elixir each
 * invite earns. The opener fills excludeList, the per-invite amounts and HasSharedViaLine.
 * One-time setup in OnPreShow writes the reward amounts and wires the buttons. Amounts appear as
 * plain text, or as an old-versus-new pair while an invite campaign runs. The shared markers and
 * their button labels are refreshed on every show. A Facebook invite hands its sent and failed ids
 * to UIFriendInviteResult. A LINE invite notifies the server and opens a LINE message URL with a
 * prepared text.
 */
using System.Collections.Generic;
using TelreVo;
using UnityEngine;
using Facebook.MiniJSON;
using System;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;

public class UIFriendInviteLineFB : UIPanel
{
	private const long days30 = 25920000000000;

	public UITextMeshShadow title;

	public UIButton btnResult;
	public UIButton btnFbInvite;
	public UIButton btnLineInvite;

	public UITextMeshShadow txtFbCoin;
	public UITextMeshShadow txtFbElixir;

	public UITextMeshShadow txtLineCoin;
	public UITextMeshShadow txtLineElixir;

	public GameObject fbSharedImage;
	public GameObject lineSharedImage;

	/// <summary>
	/// Facebook ids the invite call should leave out. UIFriendInvite assigns its own list object
	/// here rather than a copy.
	/// </summary>
	public List<string> excludeList = new List<string>();

	/// <summary>
	/// Per-invite amounts from the server response, used to total the rewards shown on the result
	/// panel.
	/// </summary>
	public int coinsPerInvite;
	public int elixirsPerInvite;
	public bool HasSharedViaLine { get; set; }

	private bool forceSharedImageShow = false;

	private bool init;

	private Coroutine BtnFbPulsateAnim;
	private Coroutine BtnLinePulsateAnim;

	public override void OnPreShow()
	{
		Localization loc = GameData.Instance.Localization;
		// Texts, reward displays and button handlers are set up only on the first show. The
		// handlers read excludeList and the amounts when clicked, so later assignments still take
		// effect.
		if (!init)
		{
			init = true;

			title.SetText(eLocalizationId.LANG_INVITE_FRIENDS);

			// Without a coin campaign, the plain labels show the current amount. With one, the
			// labels are hidden and an overwriteCoin child under each button shows the default
			// amount beside the campaign amount.
			if (CampaignManager.instance.GetCampaign(eCampaignId.INVITE_COIN) == null)
			{
				txtFbCoin.SetText(SocialHelper.GetCoinRewardAmount(CampaignManager.instance.GetActiveCampaigns()).ToString());
				txtLineCoin.SetText(SocialHelper.GetCoinRewardAmount(CampaignManager.instance.GetActiveCampaigns()).ToString());
			}
			else
			{
				txtFbCoin.gameObject.SetActive(false);
				txtLineCoin.gameObject.SetActive(false);
				// replace the default reward amount with the value associated with the campaign.
				int defaultReward = (int)GameDefinitions.DEF_PER_FRIEND_INVITE_COIN_REWARD_AMT;
				int campaignReward = SocialHelper.GetCoinRewardAmount(CampaignManager.instance.GetActiveCampaigns());

				GameObject fbRewardGO = DrUtils.FindChildWithName(btnFbInvite.gameObject.transform, "overwriteCoin", true);
				GameObject lineRewardGO = DrUtils.FindChildWithName(btnLineInvite.gameObject.transform, "overwriteCoin", true);
				OverwriteReward(fbRewardGO, defaultReward, campaignReward);
				OverwriteReward(lineRewardGO, defaultReward, campaignReward);
			}

			// Elixir follows the same rule as coins, keyed on its own campaign and overwriteElixir
			// children.
			if (CampaignManager.instance.GetCampaign(eCampaignId.INVITE_ELIXIR) == null)
			{
				txtFbElixir.SetText(SocialHelper.GetElixirRewardAmount(CampaignManager.instance.GetActiveCampaigns()).ToString());
				txtLineElixir.SetText(SocialHelper.GetElixirRewardAmount(CampaignManager.instance.GetActiveCampaigns()).ToString());
			}
			else
			{
				txtFbElixir.gameObject.SetActive(false);
				txtLineElixir.gameObject.SetActive(false);
				// replace the default reward amount with the value associated with the campaign.
				int defaultReward = (int)GameDefinitions.DEF_PER_FRIEND_INVITE_ELIXIR_REWARD_AMT;
				int campaignReward = SocialHelper.GetElixirRewardAmount(CampaignManager.instance.GetActiveCampaigns());

				GameObject fbRewardGO = DrUtils.FindChildWithName(btnFbInvite.gameObject.transform, "overwriteElixir", true);
				GameObject lineRewardGO = DrUtils.FindChildWithName(btnLineInvite.gameObject.transform, "overwriteElixir", true);
				OverwriteReward(fbRewardGO, defaultReward, campaignReward);
				OverwriteReward(lineRewardGO, defaultReward, campaignReward);
			}

			btnResult.AddUniqueEventHandler(delegate (UIButton btn) {
				GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIENDS_INVITED);
			});

			btnFbInvite.AddUniqueEventHandler(delegate (UIButton btn) {
				// GUI_EMPTY is opened before the invite call and closed on every outcome except a
				// result list. In that case the result panel opens with GUI_PURGE_PREVIOUS
				// instead.
				GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EMPTY);
				Social.Instance.InviteFriends(excludeList, coinsPerInvite, elixirsPerInvite, delegate (List<string> friends, List<string> failedFriends)
				{
					// A null friends list is treated as a failed invite. When Facebook isn't
					// logged in the player is offered a login; otherwise GUI_EMPTY just closes.
					if (friends == null)
					{
						if (!FB.IsLoggedIn)
						{
							var missingPermissionText = loc.Get(eLocalizationId.LANG_PUBLISH_PERMISSION_FAIL_1);
							var missingPermissionDesc = loc.Get(eLocalizationId.LANG_PUBLISH_PERMISSION_FAIL_2);


							// All three message box callbacks hide the box and close GUI_EMPTY.
							// The login one does so only after the login call reports back,
							// whatever its result.
							UIMessageBox.Open(missingPermissionText, missingPermissionDesc, true, delegate
							{
								Social.Instance.Login(delegate (bool result) {
									UIMessageBox.Hide();
									GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY);
								});
							}, delegate
							{
								UIMessageBox.Hide();
								GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY);
							}, delegate
							{
								// Cancel.
								UIMessageBox.Hide();
								GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY);
							}, string.Empty, string.Empty, false);
						}
						else
						{
							GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY);
						}
					}
					else
					{
						// A null failedFriends list ends here without the result panel, even
						// though friends were returned.
						if (failedFriends == null)
						{
							GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY);
						}
						else
						{
							// The result panel's public fields are filled in this open callback,
							// and it reads them in its first OnPreShow.
							GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_INVITE_RESULT, eGUI_Control.GUI_PURGE_PREVIOUS, delegate(UIPanel panel) {
								UIFriendInviteResult friendPanel = panel as UIFriendInviteResult;
								friendPanel.friends = friends;
								friendPanel.failedFriends = failedFriends;

								string person = GameData.Instance.Localization.Get(eLocalizationId.LANG_MAIN_BTN_MINIGAME_INVITE_FRIENDS_3);
								// For English, more than one friend adds an S to the localized
								// word after the count.
								if (GameData.Instance.Localization.Language == eLanguages.en && friends.Count > 1)
								{
									person += "S";
								}
								friendPanel.tmpSub = string.Format("{0} {1}", friends.Count, person);
								// Totals are count times per-invite amount: 3 friends at 100 coins
								// each show 300.
								friendPanel.tmpCoin = (friends.Count * coinsPerInvite).ToString();
								friendPanel.tmpElixir = (friends.Count * elixirsPerInvite).ToString();
							});
						}
					}
				});
			});

			// The LINE marker starts from HasSharedViaLine. Because this sits inside the
			// first-show block, the property isn't re-read on later shows.
			lineSharedImage.SetActive(HasSharedViaLine);
			btnLineInvite.AddUniqueEventHandler(delegate(UIButton btn)
			{
				// The share is reported to the server without waiting: the LINE URL is opened
				// right after the request, and only a successful reply turns the marker on.
				Connection.Instance.Server.ShareViaLine(delegate(Response response){
					SharedViaLineResponseDto dto = response.Object as SharedViaLineResponseDto;
					if (dto != null && dto.status == OperationStatus.Success)
					{
						lineSharedImage.SetActive(true);
					}
				});
				// The invite link carries the player id without its "player_" prefix, plus a
				// channel tag for LINE. The localized message takes a character name and this
				// link, and the whole text is URL-encoded before being appended to the LINE
				// message URL.
				string url = "https://www.game-invite.example/appstore?r=" + Player.Instance.UserState.Summary.PlayerId.Replace("player_", string.Empty) + "&c=line";
				string line = string.Format(loc.Get(eLocalizationId.LANG_INVITE_SOCIAL_SENT), loc.Get(eCharacterId.CBS_CHAR_FOOD_HERO_001,1),url);
				line = DrUtils.UrlEncode(line);
				Application.OpenURL("http://line.me/R/msg/text/?" + line);
			});
		}

		// With no social invite campaign, both markers are forced on. Nothing here turns them off
		// again, so once active they stay active on later shows.
		forceSharedImageShow = !CampaignManager.instance.HasCampaign(eCampaignId.SOCIAL_INVITE);
		if ( forceSharedImageShow )
		{
			fbSharedImage.SetActive(true);
			lineSharedImage.SetActive(true);
		}

		String btnProfileText = string.Empty;
		// Each active marker also relabels its button with the platform name followed by the
		// attached text.
		if (fbSharedImage.activeSelf){
			btnProfileText = "Facebook " + loc.Get( eLocalizationId.LANG_NOTIFICATION_BOARD_ATTACHED_FB );
			btnFbInvite.label.SetText(btnProfileText);
		}
		if (lineSharedImage.activeSelf){
			btnProfileText = "LINE " + loc.Get( eLocalizationId.LANG_NOTIFICATION_BOARD_ATTACHED_FB );
			btnLineInvite.label.SetText(btnProfileText);
		}

		base.OnPreShow();
	}

	public override void OnFocus()
	{
		base.OnFocus();

		PulsateButton(ref BtnFbPulsateAnim, ref btnFbInvite);
		PulsateButton(ref BtnLinePulsateAnim, ref btnLineInvite);
	}

	public override void OnClose()
	{

	}

	public override void OnPopped()
	{
		base.OnPopped();
	}

	/// <summary>
	/// routine is passed by ref so the new coroutine is stored back into the caller's field,
	/// letting the next call stop it before starting another.
	/// </summary>
	private void PulsateButton(ref Coroutine routine, ref UIButton btn)
	{
		if (routine != null)
			StopCoroutine(routine);
		routine = StartCoroutine(TransformUtils.AnimPulsate(btn.transform, Vector3.one, new Vector3(1.05f, 1.05f, 1.0f), 2));
	}

	private void OverwriteReward(GameObject parentObj, int oldValue, int newValue)
	{
		// parentObj must hold children named OldValue and NewValue. Activating it makes the pair
		// visible in place of the hidden plain label.
		parentObj.SetActive(true);
		// set the old value as a text  since it is not in our font.
		GameObject oldObj = DrUtils.FindChildWithName(parentObj.transform, "OldValue", true);
		UITextMeshShadow oldTextComp = oldObj.GetComponent<UITextMeshShadow>();
		oldTextComp.SetText(oldValue.ToString());

		// set the new value as special number.
		GameObject newObj = DrUtils.FindChildWithName(parentObj.transform, "NewValue", true);
		UIGraphicNumber newTextComp = newObj.GetComponent<UIGraphicNumber>();
		newTextComp.SetNumber(newValue.ToString());
	}
}
