/*
 * Shows the friend-invite reward screen. On first show it asks the server for the player's invite
 * record. From the invited count it fills a progress bar and milestone labels, and it gathers
 * invited Facebook ids into a history list and an exclude list. A wait panel stays open until the
 * response arrives. The invite button opens the panel handled by UIFriendInviteLineFB and passes
 * it the exclude list and per-invite rewards from that response. On focus the button pulses, and
 * any pending invite count is added to the bar with an animated count-up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;

public class UIFriendInvite : UIPanel
{
	/// <summary>
	/// Thirty days in 100-nanosecond ticks (30 × 864,000,000,000). Invites younger than this,
	/// measured against WorldClock ticks, stay in the exclude list.
	/// </summary>
	public const long days30 = 25920000000000;

	public UITextMeshShadow title;
	public UITextIcon rewardDesc;

	public UIButton btnInvite;

	public GameObject[] rewardBg;
	public UITextMeshShadow[] rewardCount;
	public UITextMeshShadow[] rewardFriend;

	public SpriteRenderer[] rewardIcon;

	public AnimationCurve jumpCurve;
	public AnimationCurve fadeCurve;

	public UIProgressBar progressBar;

	/// <summary>
	/// Invites not yet shown on the bar. A positive value makes OnFocus run AnimateBar, which folds
	/// it into current and resets it to zero.
	/// </summary>
	private int addInvitedCount = 0;

	private int current;
	/// <summary>
	/// Milestone step: the bar fills over each block of five invites, and the milestone labels are
	/// computed in multiples of it.
	/// </summary>
	private int delta = 5;
	/// <summary>
	/// Set before the request and cleared again if the response is empty, so setup runs once unless
	/// the fetch fails.
	/// </summary>
	private bool init;

	private List<string> inviteHistory = new List<string>();
	private List<string> excludeList = new List<string>();

	private Coroutine btnInvitePulsateAnim;

	private int coinsPerInvite;
	private int elixirsPerInvite;

	public override void OnPreShow()
	{
		if (init)
			return;

		init = true;

		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

		btnInvite.SetText(eLocalizationId.LANG_INVITE_FRIENDS_BUTTON);
		title.SetText(eLocalizationId.LANG_INVITE_FRIENDS_FROM_FACEBOOK);

		Localization loc = GameData.Instance.Localization;
		string friendCountString = loc.Get(eLocalizationId.LANG_INVITE_FRIENDS_PROGRESS_1);
		// The first milestone label uses the singular text for one friend. For English, the
		// template is then pluralised for the later milestone labels set in the response callback.
		rewardCount[0].SetText(string.Format(friendCountString, 1));
		if( GameData.Instance.currentLanguage == eLanguages.en ){
			friendCountString = friendCountString.Replace("FRIEND","FRIENDS");	
		}

		bool hasSharedViaLine = false;
		eCharacterId[] characterIcons = { eCharacterId.CBS_CHAR_FOOD_HERO_001, eCharacterId.CBS_CHAR_FOOD_HERO_002 };
		// Fills reward icons 1 and 2 with the face of each of the two characters. It uses the
		// owned character's skill level, or level 1 when the player doesn't own it.
		for (int a = 0; a < 2; a++)
		{
			CharacterDto dto = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, characterIcons[a]);
			int imageIndex = GameData.Instance.SkillData.GetFaceIndex(GameData.Instance.CharacterData.GetProperties(characterIcons[a]).skillId, dto != null ? dto.SkillLevel : 1);
			string picPath = string.Format("Characters/{0}/Images/Face_{1}.png", characterIcons[a], imageIndex);
			rewardIcon[a + 1].sprite = ResourcesManager.Load<Sprite>(picPath);
		}

		// The callback runs after OnPreShow returns. Until then the bar, labels and exclude list
		// are empty and the wait panel stays open.
		Connection.Instance.Server.GetFriendsInvited(delegate(Response response) {
			FriendsInvitedGetResponseDto dto = response.Object as FriendsInvitedGetResponseDto;
			if (dto == null)
			{
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
				// Clearing init lets the next OnPreShow repeat the whole setup and request.
				init = false;
				return;
			}
			current = dto.SuccessfullyInvitedCount;
			// Fill is the position within the current block of five, as a percentage: 7 invites
			// gives 7 % 5 = 2, so 40.
			progressBar.value = ((float)(current % delta) / (float)delta) * 100;
			progressBar.text.SetText(string.Format(loc.Get(eLocalizationId.LANG_INVITE_FRIENDS_PROGRESS_2_SPAWN), current));

			coinsPerInvite = dto.PerFriendInviteCoinRewardAmt;
			elixirsPerInvite = dto.PerFriendInviteElixirRewardAmt;
			hasSharedViaLine = dto.HasSharedViaLine;

			// This is the last multiple of delta already reached. For 7 it is 5 and
			// nextNextMilestone is 10, so the labels read 8 and 10 friends.
			int nextMilestone = (current / delta) * delta;
			int nextNextMilestone = (current / delta + 1) * delta;

			// The first background shows while no invite has succeeded. The first row's parent
			// shows while there are fewer than five, and the middle one while fewer than three
			// within the current block.
			rewardBg[0].SetActive(current < 1);
			rewardBg[0].transform.parent.gameObject.SetActive(current < delta);
			rewardBg[1].SetActive(current % delta < 3);
			rewardBg[2].SetActive(current % delta < delta);

			rewardCount[1].SetText(string.Format(friendCountString, (nextMilestone + 3)));
			rewardCount[2].SetText(string.Format(friendCountString, nextNextMilestone));

			string rewardTxt = string.Format(loc.Get(eLocalizationId.LANG_NOTIFICATION_BOARD_DESCRIPTION_FRIENDS), SocialHelper.GetDiamondRewardAmount(CampaignManager.instance.GetActiveCampaigns()));
			rewardDesc.SetText(rewardTxt, UITextIcon.eHintBubble.WHITE_BUBBLE);
			bool showDiamond = CampaignManager.instance.GetCampaign(eCampaignId.SOCIAL_INVITE) != null;
			rewardDesc.SetActive(showDiamond);

			long currentTime = WorldClock.Instance.Ticks;

			// Every invited id goes into the history, but only invites created within the last 30
			// days are excluded. Friends already on the game are excluded regardless of age.
			inviteHistory.Clear();
			excludeList.Clear();
			for (int a = 0; a < dto.FriendsInvited.Count; a++)
			{
				inviteHistory.AddRange(dto.FriendsInvited[a].FacebookIds);
				if (currentTime - dto.FriendsInvited[a].TimeCreated < days30)
				{
					excludeList.AddRange(dto.FriendsInvited[a].FacebookIds);
				}
			}
			excludeList.AddRange(dto.FriendsAlreadyOn);

			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
		}, null);

		// hasSharedViaLine is a local shared with the response callback, so the value passed on is
		// the response's if it arrived before the click. excludeList is passed as the same list
		// object.
		btnInvite.AddUniqueEventHandler(delegate(UIButton btn)
		{
			GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_INVITE_LINE_FB, eGUI_Control.GUI_NORMAL, delegate(UIPanel panel) {
				UIFriendInviteLineFB friendPanel = panel as UIFriendInviteLineFB;
				friendPanel.excludeList = excludeList;
				friendPanel.coinsPerInvite = coinsPerInvite;
				friendPanel.elixirsPerInvite = elixirsPerInvite;
				friendPanel.HasSharedViaLine = hasSharedViaLine;
			});
		});

		base.OnPreShow();
	}

	public override void OnFocus()
	{
		base.OnFocus();

		// Stopping the earlier pulse first keeps repeated focus events from stacking scale
		// coroutines on the button.
		if (btnInvitePulsateAnim != null)
			StopCoroutine(btnInvitePulsateAnim);
		btnInvitePulsateAnim = StartCoroutine(TransformUtils.AnimPulsate(btnInvite.transform, Vector3.one, new Vector3(1.05f,1.05f,1.0f), 2));

		if (addInvitedCount > 0)
		{
			JobManager.CreateAndStart(AnimateBar());
		}
	}

	IEnumerator AnimateBar()
	{
		string txt = GameData.Instance.Localization.Get(eLocalizationId.LANG_INVITE_FRIENDS_PROGRESS_2_SPAWN);

		// current is advanced at once and the pending count zeroed, so a second focus during the
		// animation doesn't add the same invites again. val counts up from the old value.
		int cachedCurrent = current;
		current += addInvitedCount;
		addInvitedCount = 0;
		float speed = 80;
		float elapsed = 0;
		float val = cachedCurrent;

		yield return new WaitForSeconds(0.2f);
		while ( val < current )
		{
			elapsed += Time.deltaTime;
			// After a 0.2 s delay, val grows by 0.8 × 30 = 24 per second and is clamped to
			// current; going from 5 to 7 takes about 0.08 s. The bar shows val modulo 30 as a
			// percentage of 30.
			val = cachedCurrent + (speed/100) * elapsed * 30;
			val = Math.Min(val, current);
			progressBar.text.SetText(string.Format(txt, (int)val));
			float remainder = val % 30;
			float percentageOf30 = (remainder / 30) * 100;
			progressBar.value = percentageOf30;
			yield return null;
		}
	}

	public override void OnClose()
	{

	}

	public override void OnPopped()
	{
		base.OnPopped();
	}
}
