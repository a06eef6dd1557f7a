/*
 * Drives the gacha screen: a main view with hero and monster choices, a machine view that
 * alternates between two posters, a candidate list and a coming-soon view. Button handlers and the
 * static SetState change curState, and Refresh derives the visibility of every child from curState
 * and currentPosterState. Choosing a side sets IsHeroGacha, passes it to the sub-panels and starts
 * the poster timer. A spin runs through StartGacha_Check, which picks tickets, coins or a diamond
 * purchase. It then opens an in-progress panel, and if that panel asks for a retry, the spin
 * starts again. On pop, tutorial flags decide which lunch-box prompt follows.
 */
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGacha : UIPanel
{
	public const int MAX_CHARACTER_NUM = 9;

	/// <summary>
	/// Horizontal offset of the hero and monster buttons from the centre in portrait.
	/// </summary>
	private const float portraitSplitDist = 270f;

	/// <summary>
	/// Horizontal offset used only for DeviceOrientation.LandscapeLeft.
	/// </summary>
	private const float landscapeSplitDist = 470f;

	/// <summary>
	/// Seconds passed to Invoke between automatic poster switches in the machine view.
	/// </summary>
	private const float durationBetweenPosters = 4f;

	public UIButton btnHeroGacha;

	public UIButton btnMonsterGacha;

	public UIButton btnList;

	public UITextMeshShadow textListAmount;

	public UICharacterIcon heroGachaIcon;

	public UICharacterIcon monsterGachaIcon;

	/// <summary>
	/// Set by StartGacha_Check and read by StartGacha for the analytics name and the in-progress
	/// panel.
	/// </summary>
	private bool IsPremium;

	public UIGacha_CandidateList candidateList;

	public UIGacha_CharacterSkillLvUp characterSkillLvUp;

	public UIGacha_newCharacterCollection newCharacterCollection;

	public UIGacha_ComingSoon comingSoon;

	public UITextMeshShadow retryText;

	public UITextMeshShadow titleText;

	public ex3DSprite titleTextBg;

	public UIButton btnStartGacha;

	public UIButton btnStartPremiumGacha;

	public UIMultiStateIcon iconStartGacha;

	public UIButton btnGoBack;

	public UIButton btnPosterToggle;

	public GameObject machineBgGroup;

	public UIMultiStateIcon machineFrontCover;

	public UIMultiStateIcon machineMidCover;

	public UIMultiStateIcon machineGlassCover;

	public Transform heroSalesPitch;

	public Transform monsterSalesPitch;

	public UITextMeshShadow textTotalHeroTicket;

	public UITextMeshShadow textTotalMonsterTicket;

	public UITextMeshShadow textAmountTicket;

	/// <summary>
	/// Which poster the machine view shows. Only characterSkillLvUp and newCharacterColletion are
	/// ever assigned, so before the first assignment neither poster branch in Refresh runs.
	/// </summary>
	private UIGacha.State currentPosterState;

	/// <summary>
	/// Handles of the running pulse coroutines, kept so PulsateButton can stop the old one before
	/// starting another.
	/// </summary>
	private Coroutine BtnHeroPulsateAnim;

	private Coroutine BtnMonsterPulsateAnim;

	public Animation TutorialFinger;

	/// <summary>
	/// NonSerialized keeps Unity from saving this in the scene, so it starts true on each load
	/// unless code changes it. When false, Refresh hides the premium button and centres the normal
	/// one.
	/// </summary>
	[NonSerialized]
	public bool EnablePremiumGacah = true;

	/// <summary>
	/// True for the hero side, false for monster. It selects tickets, coins, cover states,
	/// background index and analytics names throughout.
	/// </summary>
	private bool IsHeroGacha = true;

	public UIGacha.State curState
	{
		get;
		set;
	}

	public UISplitScreen gachaBg
	{
		get;
		set;
	}

	/// <summary>
	/// Read in OnPreShow: 1 opens straight into the hero machine, -1 into the monster machine, and
	/// any other value shows the current state.
	/// </summary>
	public int ForceHeroMonsterGachaScreen
	{
		get;
		set;
	}

	/// <summary>
	/// Reset to zero in OnPushed. OnPopped opens a lunch-box flow only when it is above zero.
	/// </summary>
	public int TotalNewCharacter
	{
		get;
		set;
	}

	/// <summary>
	/// When set, SetState turns a comingSoon request into main, and OnPopped chooses the
	/// swap-sub-with-main lunch-box tutorial.
	/// </summary>
	public bool DidGetFirstMonster
	{
		get;
		set;
	}

	public bool TutorialAutoClose
	{
		get;
		set;
	}

	public bool IsTutorialFreeSpin
	{
		get;
		set;
	}

	/// <summary>
	/// Becomes true only in OnBtnGachaClick after a tutorial free spin. OnPopped checks it before
	/// DidGetFirstMonster, so the choose-hero tutorial wins when both hold.
	/// </summary>
	public bool DidTutorialFreeSpin
	{
		get;
		private set;
	}

	/// <summary>
	/// Starts at the portrait value, so a portrait notification on a fresh panel moves nothing.
	/// </summary>
	private float splitDistance = portraitSplitDist;

	public event UIGacha.OnGetNewCharacterEventHandler OnGetNewCharacterEvent;

	/// <summary>
	/// curState is set to main before base.OnPushed, so anything that runs during the base call
	/// already sees the main screen.
	/// </summary>
	public override void OnPushed()
	{
		this.curState = UIGacha.State.main;
		base.OnPushed();
		// Unique registration keeps a repeated push from attaching the same handler twice;
		// OnPopped removes all seven.
		this.btnHeroGacha.AddUniqueEventHandler(new UIButton.ButtonEventHandler(this.OnBtnHeroMonsterClick));
		this.btnMonsterGacha.AddUniqueEventHandler(new UIButton.ButtonEventHandler(this.OnBtnHeroMonsterClick));
		this.btnStartGacha.AddUniqueEventHandler(new UIButton.ButtonEventHandler(this.OnBtnGachaClick));
		this.btnStartPremiumGacha.AddUniqueEventHandler(new UIButton.ButtonEventHandler(this.OnBtnGachaClick));
		this.btnList.AddUniqueEventHandler(new UIButton.ButtonEventHandler(this.OnBtnListClick));
		this.btnGoBack.AddUniqueEventHandler(new UIButton.ButtonEventHandler(this.OnBtnGoBackClick));
		this.btnPosterToggle.AddUniqueEventHandler(new UIButton.ButtonEventHandler(this.OnBtnPosterToggle));
		// The next hero and the next monster in line are shown at rank 1 on the two choice
		// buttons.
		eCharacterId nextHeroId = GachaHelper.GetNextCharacterInLine(Player.Instance.UserState.Dto.Inventory, true, GameData.Instance.CharacterData);
		eCharacterId nextMonsterId = GachaHelper.GetNextCharacterInLine(Player.Instance.UserState.Dto.Inventory, false, GameData.Instance.CharacterData);
		this.heroGachaIcon.SetVisualRank(nextHeroId, 1, false);
		this.monsterGachaIcon.SetVisualRank(nextMonsterId, 1, false);
		this.comingSoon.Init();
		FluidUICamera fluidUICamera = FluidUICamera.GetFluidUICamera();
		if (fluidUICamera != null)
		{
			// Removing before adding keeps one subscription across repeated pushes. The direct
			// call then applies the current orientation without waiting for a change.
			fluidUICamera.onOrientationChange -= new FluidUICamera.OnOrientationChanged(this.OnOrientationChanged);
			fluidUICamera.onOrientationChange += new FluidUICamera.OnOrientationChanged(this.OnOrientationChanged);
			this.OnOrientationChanged(fluidUICamera.currentOrientation);
		}
		this.TotalNewCharacter = 0;
	}

	public override void OnPopped()
	{
		// Tear-down mirrors OnPushed: click handlers and the orientation callback are removed, and
		// the map music resumes.
		base.OnPopped();
		this.btnHeroGacha.evClick -= new UIButton.ButtonEventHandler(this.OnBtnHeroMonsterClick);
		this.btnMonsterGacha.evClick -= new UIButton.ButtonEventHandler(this.OnBtnHeroMonsterClick);
		this.btnStartGacha.evClick -= new UIButton.ButtonEventHandler(this.OnBtnGachaClick);
		this.btnStartPremiumGacha.evClick -= new UIButton.ButtonEventHandler(this.OnBtnGachaClick);
		this.btnList.evClick -= new UIButton.ButtonEventHandler(this.OnBtnListClick);
		this.btnGoBack.evClick -= new UIButton.ButtonEventHandler(this.OnBtnGoBackClick);
		this.btnPosterToggle.evClick -= new UIButton.ButtonEventHandler(this.OnBtnPosterToggle);
		AudioUtils.PlayInSequence(true, new string[]
		{
			"BGM_MAP_DEFAULT_00"
		});
		WorldHud.Instance.RefreshLunchBoxNewFlag();
		FluidUICamera fluidUICamera = FluidUICamera.GetFluidUICamera();
		if (fluidUICamera != null)
		{
			fluidUICamera.onOrientationChange -= new FluidUICamera.OnOrientationChanged(this.OnOrientationChanged);
		}
		WorldHud.Refresh();
		// Follows up only when the visit produced new characters and no lunch box is already open.
		// The branches are checked in order: finished free spin, then first monster, then a plain
		// lunch box.
		if (this.TotalNewCharacter > 0 && GuiManager.Instance.GetUILunchBox() == null)
		{
			if (this.DidTutorialFreeSpin)
			{
				GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel p)
				{
					UIMessageBox messageBox = p as UIMessageBox;
					messageBox.extraInfo.SetActive(false);
					messageBox.title.SetText(GameData.Instance.Localization.Get(eLocalizationId.TUT_LUNCH_TEXT_ID_04_TITLE), UITextIcon.eHintBubble.WHITE_BUBBLE);
					messageBox.text.SetText(GameData.Instance.Localization.Get(eLocalizationId.TUT_LUNCH_TEXT_ID_04_BODY), UITextIcon.eHintBubble.WHITE_BUBBLE);
					messageBox.btnCancel.SetActive(false);
					messageBox.btnClose.SetActive(false);
					messageBox.RefreshButtonPosition();
					// The lunch box opens only after the player dismisses the message, with the
					// flag that starts its choose-hero tutorial.
					messageBox.evOnPopped += delegate
					{
						UILunchBox lunchBox = GuiManager.Instance.OpenUILunchBox(eGUI_Control.GUI_NORMAL, null);
						lunchBox.chooseHeroTutorial = true;
					};
					return;
				}, null, null);
			}
			else if (this.DidGetFirstMonster)
			{
				// The tutorial pointer is hidden before the second tutorial message appears.
				this.TutorialFinger.gameObject.SetActive(false);
				GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel p)
				{
					UIMessageBox messageBox = p as UIMessageBox;
					messageBox.extraInfo.SetActive(false);
					messageBox.title.SetText(GameData.Instance.Localization.Get(eLocalizationId.TUT_LUNCH_TEXT_ID_06_TITLE), UITextIcon.eHintBubble.WHITE_BUBBLE);
					messageBox.text.SetText(GameData.Instance.Localization.Get(eLocalizationId.TUT_LUNCH_TEXT_ID_06_BODY), UITextIcon.eHintBubble.WHITE_BUBBLE);
					messageBox.btnCancel.SetActive(false);
					messageBox.btnClose.SetActive(false);
					messageBox.RefreshButtonPosition();
					messageBox.evOnPopped += delegate
					{
						UILunchBox lunchBox = GuiManager.Instance.OpenUILunchBox(eGUI_Control.GUI_NORMAL, null);
						lunchBox.swapSubWithMainTutorial = true;
					};
					return;
				}, null, null);
			}
			else
			{
				GuiManager.Instance.OpenUILunchBox(eGUI_Control.GUI_NORMAL, null);
			}
		}
	}

	public override void OnFocus()
	{
		base.OnFocus();
		// The flag is cleared before closing, so it acts once and a later focus does not close the
		// panel again.
		if (this.TutorialAutoClose)
		{
			this.TutorialAutoClose = false;
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_GACHA, eGUI_Control.GUI_NORMAL, true);
		}
	}

	/// <summary>
	/// Works on the gacha panel found in the GUI stack; if none is there, nothing happens. After
	/// the first monster, the coming-soon state is replaced by main.
	/// </summary>
	public static void SetState(UIGacha.State s)
	{
		UIGacha gachaPanel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_GACHA) as UIGacha;
		if (gachaPanel != null && gachaPanel.DidGetFirstMonster && s == UIGacha.State.comingSoon)
		{
			s = UIGacha.State.main;
		}
		if (gachaPanel != null)
		{
			gachaPanel.curState = s;
			// Returning to main resets the shared background to index 0, the same value
			// OnBtnGoBackClick uses for main.
			if (s == UIGacha.State.main && gachaPanel.gachaBg != null)
			{
				gachaPanel.gachaBg.Refresh(0);
			}
			gachaPanel.Refresh();
		}
	}

	public override void OnPreShow()
	{
		// The background is taken once from the current background transition and kept for the
		// panel's lifetime. It is reset to index 0 only if the panel is on main.
		if (this.gachaBg == null)
		{
			UITransitionPackageWithBg bgTransition = GuiManager.Instance.GetCurrentBackgroundTransition() as UITransitionPackageWithBg;
			if (bgTransition != null)
			{
				this.gachaBg = bgTransition.gachaBg;
				if (this.gachaBg != null && this.curState == UIGacha.State.main)
				{
					this.gachaBg.Refresh(0);
				}
			}
		}
		// Both forced branches call OnBtnHeroMonsterClick, which refreshes by itself, so Refresh
		// is called directly only when nothing is forced.
		int forceHeroMonsterGachaScreen = this.ForceHeroMonsterGachaScreen;
		if (forceHeroMonsterGachaScreen != 1)
		{
			if (forceHeroMonsterGachaScreen != -1)
			{
				this.Refresh();
			}
			else
			{
				this.OnBtnHeroMonsterClick(this.btnMonsterGacha);
			}
		}
		else
		{
			this.OnBtnHeroMonsterClick(this.btnHeroGacha);
		}
		AudioUtils.OnlyPlaylistController.TriggerPlaylistClip("BGM_GACHA_SCREEN_00");
	}

	/// <summary>
	/// Toggles between the candidate list and the skill level-up machine view. From any other state
	/// the first press opens the list.
	/// </summary>
	private void OnBtnListClick(UIButton btn)
	{
		if (this.curState != UIGacha.State.candidateList)
		{
			this.curState = UIGacha.State.candidateList;
			this.Refresh();
		}
		else
		{
			this.curState = UIGacha.State.characterSkillLvUp;
			this.Refresh();
		}
	}

	/// <summary>
	/// Places the two choice buttons and their sales pitches symmetrically at ±splitDistance, and
	/// derives the title background width and close button position from it. Example in landscape:
	/// buttons at ±470, width 510 + 940 = 1450, close at 630. In portrait: width 1050, close at
	/// 430. The 1-unit tolerance skips the work when the distance is already correct.
	/// </summary>
	public void OnOrientationChanged(DeviceOrientation ort)
	{
		float targetSplit = portraitSplitDist;
		if (ort == DeviceOrientation.LandscapeLeft)
		{
			targetSplit = landscapeSplitDist;
		}
		if (Mathf.Abs(this.splitDistance - targetSplit) > 1f)
		{
			this.splitDistance = targetSplit;
			Vector3 localPosition = this.btnHeroGacha.transform.localPosition;
			localPosition.x = -this.splitDistance;
			this.btnHeroGacha.transform.localPosition = localPosition;
			localPosition = this.heroSalesPitch.localPosition;
			localPosition.x = -this.splitDistance;
			this.heroSalesPitch.localPosition = localPosition;
			localPosition = this.btnMonsterGacha.transform.localPosition;
			localPosition.x = this.splitDistance;
			this.btnMonsterGacha.transform.localPosition = localPosition;
			localPosition = this.monsterSalesPitch.localPosition;
			localPosition.x = this.splitDistance;
			this.monsterSalesPitch.localPosition = localPosition;
			this.titleTextBg.width = 510f + this.splitDistance * 2f;
			localPosition = this.btnClose.transform.localPosition;
			localPosition.x = this.splitDistance + 160f;
			this.btnClose.transform.localPosition = localPosition;
		}
	}

	/// <summary>
	/// Rebuilds the whole screen from curState and currentPosterState. Callers change state first
	/// and then call this; no child visibility is kept anywhere else.
	/// </summary>
	public override void Refresh()
	{
		this.machineBgGroup.SetActive(this.curState == UIGacha.State.newCharacterColletion || this.curState == UIGacha.State.characterSkillLvUp);
		this.btnHeroGacha.SetActive(this.curState == UIGacha.State.main);
		this.btnMonsterGacha.SetActive(this.curState == UIGacha.State.main);
		this.btnClose.SetActive(this.curState == UIGacha.State.main);
		this.titleText.SetActive(this.curState == UIGacha.State.main);
		this.heroSalesPitch.gameObject.SetActive(this.curState == UIGacha.State.main);
		this.monsterSalesPitch.gameObject.SetActive(this.curState == UIGacha.State.main);
		// Each refresh on main restarts both pulse animations; PulsateButton stops the previous
		// coroutine first.
		if (this.curState == UIGacha.State.main)
		{
			this.PulsateButton(ref this.BtnHeroPulsateAnim, ref this.btnHeroGacha);
			this.PulsateButton(ref this.BtnMonsterPulsateAnim, ref this.btnMonsterGacha);
		}
		// Go back appears in every state except main, where the close button appears instead.
		this.btnGoBack.SetActive(this.curState == UIGacha.State.newCharacterColletion || this.curState == UIGacha.State.characterSkillLvUp || this.curState == UIGacha.State.candidateList || this.curState == UIGacha.State.comingSoon);
		this.btnList.SetActive(this.curState == UIGacha.State.newCharacterColletion || this.curState == UIGacha.State.characterSkillLvUp);
		this.btnStartGacha.SetActive(this.curState == UIGacha.State.newCharacterColletion || this.curState == UIGacha.State.characterSkillLvUp);
		this.btnStartPremiumGacha.SetActive(this.EnablePremiumGacah && (this.curState == UIGacha.State.newCharacterColletion || this.curState == UIGacha.State.characterSkillLvUp));
		if (this.EnablePremiumGacah)
		{
			this.btnStartGacha.SetPosX(-217f);
			this.btnStartPremiumGacha.SetPosX(217f);
		}
		else
		{
			this.btnStartGacha.SetPosX(0f);
		}
		NewFlags newFlags = PlayerState.GetNewFlags();
		PlayerState playerState = Player.Instance.UserState;
		InventoryDto inventory = playerState.Dto.Inventory;
		// Badges are computed only for visible buttons. The count is tickets plus new unlocks,
		// e.g. 2 hero tickets and 1 new hero give 3, and 0 hides the badge.
		if (this.btnHeroGacha.activeSelf())
		{
			int heroBadgeCount = inventory.HeroGachaTicket + newFlags.NewHeroUnlockList.Count;
			this.textTotalHeroTicket.SetActive(heroBadgeCount > 0);
			this.textTotalHeroTicket.SetText(heroBadgeCount.ToString());
		}
		if (this.btnMonsterGacha.activeSelf())
		{
			int monsterBadgeCount = inventory.MonsterGachaTicket + newFlags.NewMonsterUnlockList.Count;
			this.textTotalMonsterTicket.SetActive(monsterBadgeCount > 0);
			this.textTotalMonsterTicket.SetText(monsterBadgeCount.ToString());
		}
		if (this.btnList.activeSelf())
		{
			// The list badge counts only new unlocks for the side currently chosen.
			int newUnlockCount = (!this.IsHeroGacha) ? newFlags.NewMonsterUnlockList.Count : newFlags.NewHeroUnlockList.Count;
			this.textListAmount.SetActive(newUnlockCount > 0);
			this.textListAmount.SetText(newUnlockCount.ToString());
		}
		// If the skill level-up poster finds no character to select from the gacha list, the panel
		// falls back to the new-collection poster for this and later refreshes.
		if (this.currentPosterState == UIGacha.State.characterSkillLvUp && !this.characterSkillLvUp.SelectCharacterFromGachaList())
		{
			this.currentPosterState = UIGacha.State.newCharacterColletion;
		}
		// The machine view covers both characterSkillLvUp and newCharacterColletion; within it,
		// currentPosterState picks the one poster shown.
		bool isMachineOpen = this.curState == UIGacha.State.characterSkillLvUp || this.curState == UIGacha.State.newCharacterColletion;
		this.characterSkillLvUp.SetActive(isMachineOpen && this.currentPosterState == UIGacha.State.characterSkillLvUp);
		this.newCharacterCollection.SetActive(isMachineOpen && this.currentPosterState == UIGacha.State.newCharacterColletion);
		this.candidateList.SetActive(this.curState == UIGacha.State.candidateList);
		this.comingSoon.SetActive(this.curState == UIGacha.State.comingSoon);
		this.btnPosterToggle.SetActive(isMachineOpen);
		// Retry text is hidden on every refresh and shown again below only for a new-collection
		// retry.
		this.retryText.SetActive(false);
		switch (this.currentPosterState)
		{
		case UIGacha.State.characterSkillLvUp:
			this.characterSkillLvUp.Refresh();
			break;
		case UIGacha.State.newCharacterColletion:
			this.newCharacterCollection.Refresh();
			break;
		}
		switch (this.curState)
		{
		case UIGacha.State.candidateList:
			this.candidateList.Refresh();
			break;
		case UIGacha.State.characterSkillLvUp:
			this.CheckGachaBtnState(this.btnStartGacha);
			this.CheckGachaBtnState(this.btnStartPremiumGacha);
			break;
		case UIGacha.State.newCharacterColletion:
			if (this.newCharacterCollection.IsGacahRetry)
			{
				this.retryText.SetActive(true);
			}
			this.CheckGachaBtnState(this.btnStartGacha);
			this.CheckGachaBtnState(this.btnStartPremiumGacha);
			break;
		case UIGacha.State.comingSoon:
			this.comingSoon.Refresh();
			break;
		}
	}

	/// <summary>
	/// Only the two poster states are accepted; other values are ignored. The pending switch is
	/// cancelled before rescheduling, so one timer runs at a time. No timer is set during the
	/// tutorial free spin, so the poster stays put.
	/// </summary>
	private void SetPosterScreen(UIGacha.State state)
	{
		if (state == UIGacha.State.characterSkillLvUp || state == UIGacha.State.newCharacterColletion)
		{
			base.CancelInvoke("SwitchPosterScreen");
			this.currentPosterState = state;
			this.Refresh();
			if (!this.IsTutorialFreeSpin)
			{
				// Invoke finds the method by its name string, so renaming SwitchPosterScreen would
				// break the rotation without a compile error.
				base.Invoke("SwitchPosterScreen", durationBetweenPosters);
			}
		}
	}

	/// <summary>
	/// Each switch goes through SetPosterScreen, which schedules the next one, so the posters
	/// alternate every 4 seconds. The chain stops on its next tick once curState leaves the machine
	/// view. The poster toggle button calls this too, which also restarts the timer.
	/// </summary>
	private void SwitchPosterScreen()
	{
		if (this.curState != UIGacha.State.characterSkillLvUp && this.curState != UIGacha.State.newCharacterColletion)
		{
			return;
		}
		switch (this.currentPosterState)
		{
		case UIGacha.State.characterSkillLvUp:
			this.SetPosterScreen(UIGacha.State.newCharacterColletion);
			break;
		case UIGacha.State.newCharacterColletion:
			this.SetPosterScreen(UIGacha.State.characterSkillLvUp);
			break;
		}
	}

	/// <summary>
	/// Inserts a comma every three digits, working from the right. Example: "1234567" has length 7,
	/// so i is 4 then 1, giving "1234,567" and then "1,234,567". Inputs of three characters or
	/// fewer are returned unchanged.
	/// </summary>
	private string getCostWithComma(string cost)
	{
		int length = cost.Length;
		if (length > 3)
		{
			for (int i = length - 3; i > 0; i -= 3)
			{
				cost = cost.Insert(i, ",");
			}
		}
		return cost;
	}

	/// <summary>
	/// Sets one start button's enabled state, label and colour. The button is disabled when the
	/// gacha list for the chosen side is empty. The label shows the free-spin text, the ticket
	/// count, or the coin cost still owed.
	/// </summary>
	private void CheckGachaBtnState(UIButton btn)
	{
		bool flag = btn == this.btnStartPremiumGacha;
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		List<eCharacterId> gachaList = GachaHelper.GetGachaList(Player.Instance.UserState.Dto, Player.Instance.UserState.Progression, this.IsHeroGacha, GameData.Instance.CharacterData, GameData.Instance.ProgressionData);
		btn.isEnabled = (gachaList.Count > 0);
		bool flag2 = false;
		// For the normal button, a ticket of the chosen side that can be taken (a change of -1)
		// switches the icon to the ticket state: 1 for hero, 2 for monster.
		if (!flag)
		{
			eItemTypeId itemTypeId = (!this.IsHeroGacha) ? eItemTypeId.MonsterGachaTicket : eItemTypeId.HeroGachaTicket;
			if (InventoryHelper.CanAdd(inventory, itemTypeId, -1))
			{
				flag2 = true;
				this.iconStartGacha.SetState((!this.IsHeroGacha) ? 2 : 1);
			}
			else
			{
				this.iconStartGacha.SetState(0);
			}
		}
		if (this.IsTutorialFreeSpin && !flag)
		{
			btn.label.SetText(GameData.Instance.Localization.Get(eLocalizationId.GACHA_POSTER_TUTORIAL_FREE_SPIN));
			btn.label.SetColorByResource(eItemTypeId.Coin, 0);
			this.textAmountTicket.SetActive(false);
		}
		else if (flag2)
		{
			btn.label.SetSkinColor(UITextMeshShadow.SkinColor.Gold);
			int num = (!this.IsHeroGacha) ? inventory.MonsterGachaTicket : inventory.HeroGachaTicket;
			btn.label.SetText(num.ToString());
			if (!flag)
			{
				this.textAmountTicket.SetActive(num > 0);
				if (num > 0)
				{
					this.textAmountTicket.SetText(num.ToString());
				}
			}
		}
		else
		{
			// With no ticket, the normal cost is reduced by coins already saved for that side.
			// Example: if the cost were 5000 with 1200 saved, the label reads "3,800". The premium
			// cost is shown whole.
			int num2 = GachaHelper.GetGachaCost(this.IsHeroGacha, flag);
			if (!flag)
			{
				this.textAmountTicket.SetActive(false);
				if (this.IsHeroGacha)
				{
					num2 -= inventory.HeroGachaCoin;
				}
				else
				{
					num2 -= inventory.MonsterGachaCoin;
				}
			}
			string cost = this.getCostWithComma(num2.ToString());
			btn.label.SetText(cost);
			btn.label.SetColorByResource(eItemTypeId.Coin, num2);
		}
		// Gray is applied last, so it overrides any colour set above when the button is disabled.
		if (!btn.isEnabled)
		{
			btn.label.SetSkinColor(UITextMeshShadow.SkinColor.Gray);
		}
	}

	/// <summary>
	/// Decides how a spin is paid. A tutorial free spin or a spendable normal ticket starts at
	/// once. Otherwise the coin cost, less saved coins for normal spins, is checked against the
	/// coin balance. If coins are short: premium asks to pay diamonds, normal hero opens the
	/// installment panel, and normal monster offers a coin-to-diamond conversion. Every path calls
	/// StartGacha with retry false.
	/// </summary>
	public void StartGacha_Check(bool is_premium)
	{
		this.IsPremium = is_premium;
		InventoryDto invDto = Player.Instance.UserState.Dto.Inventory;
		if (this.IsTutorialFreeSpin)
		{
			this.StartGacha(false);
			return;
		}
		if (!this.IsPremium)
		{
			eItemTypeId itemTypeId = (!this.IsHeroGacha) ? eItemTypeId.MonsterGachaTicket : eItemTypeId.HeroGachaTicket;
			if (InventoryHelper.CanAdd(invDto, itemTypeId, -1))
			{
				this.StartGacha(false);
				return;
			}
		}
		int num = GachaHelper.GetGachaCost(this.IsHeroGacha, this.IsPremium);
		if (!this.IsPremium)
		{
			if (this.IsHeroGacha)
			{
				num -= invDto.HeroGachaCoin;
			}
			else
			{
				num -= invDto.MonsterGachaCoin;
			}
		}
		if (!InventoryHelper.CanAdd(Player.Instance.UserState.Dto.Inventory, eItemTypeId.Coin, -num))
		{
			if (this.IsPremium)
			{
				// The diamond balance shown adds paid and free diamonds. Diamonds are checked
				// again only when the player confirms, and the diamond shop opens if they still
				// fall short.
				int dia_cost = GachaHelper.GetPremiumGachaDiamondCost(this.IsHeroGacha);
				Localization localization = GameData.Instance.Localization;
				string title = localization.Get(eLocalizationId.ACQUIRE_CHARACTER_BUY_HEADER);
				string text = localization.Get(eLocalizationId.GACHA_COIN_CONFIRM_BUY_DETAILS);
				text = string.Format(text, new object[]
				{
					localization.Get(eItemTypeId.Diamond),
					dia_cost,
					invDto.Diamond + invDto.FreeDiamond
				});
				UIMessageBox.Open(title, text, true, delegate
				{
					if (InventoryHelper.CanAdd(invDto, eItemTypeId.Diamond, -dia_cost))
					{
						this.StartGacha(false);
					}
					else
					{
						GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DIAMONDSHOP, eGUI_Control.GUI_NORMAL, null, null, null);
					}
				}, null, delegate
				{
				}, string.Empty, string.Empty, false);
			}
			else if (this.IsHeroGacha)
			{
				UIGacha_InstallmentPay uIGacha_InstallmentPay = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_GACHA_INSTALLMENT_PAY, eGUI_Control.GUI_NORMAL, null, null, null) as UIGacha_InstallmentPay;
				if (uIGacha_InstallmentPay != null)
				{
					uIGacha_InstallmentPay.IsHero = this.IsHeroGacha;
				}
			}
			else
			{
				Localization localization2 = GameData.Instance.Localization;
				string title2 = localization2.Get(eLocalizationId.GACHA_COIN_CONFIRM_BUY_HEADER);
				// The missing coin amount is converted to diamonds. If the player cannot afford
				// it, the same details text is shown, but confirming opens the diamond shop
				// instead of spinning.
				int num2 = InventoryHelper.ConvertCoinToDiamond(num);
				if (InventoryHelper.CanAdd(invDto, eItemTypeId.Diamond, -num2))
				{
					string text2 = localization2.Get(eLocalizationId.GACHA_COIN_CONFIRM_BUY_DETAILS);
					text2 = string.Format(text2, new object[]
					{
						localization2.Get(eItemTypeId.Diamond),
						num2,
						invDto.Diamond + invDto.FreeDiamond
					});
					UIMessageBox.Open(title2, text2, true, delegate
					{
						AudioUtils.FireCustomEvent("DiamondPurchase");
						this.StartGacha(false);
					}, null, delegate
					{
					}, string.Empty, string.Empty, false);
				}
				else
				{
					string text3 = localization2.Get(eLocalizationId.GACHA_COIN_CONFIRM_BUY_DETAILS);
					text3 = string.Format(text3, new object[]
					{
						localization2.Get(eItemTypeId.Diamond),
						num2,
						invDto.Diamond + invDto.FreeDiamond
					});
					UIMessageBox.Open(title2, text3, true, delegate
					{
						GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DIAMONDSHOP, eGUI_Control.GUI_NORMAL, null, null, null);
					}, null, delegate
					{
					}, localization2.Get(eLocalizationId.UI_EXIT_GAME_BUTTON), string.Empty, false);
				}
			}
		}
		else
		{
			this.StartGacha(false);
		}
	}

	/// <summary>
	/// Selects a side from the clicked button and copies it into every sub-panel. curCharacterIdx
	/// is reset to -1 for the skill level-up panel. Covers use state 1 for hero and 0 for monster;
	/// the background uses 1 for hero and 2 for monster. The hero side starts on the new-collection
	/// poster and the monster side on the skill level-up poster.
	/// </summary>
	private void OnBtnHeroMonsterClick(UIButton src)
	{
		this.IsHeroGacha = (src == this.btnHeroGacha);
		this.newCharacterCollection.IsHeroGacha = this.IsHeroGacha;
		this.characterSkillLvUp.IsHeroGacha = this.IsHeroGacha;
		this.characterSkillLvUp.curCharacterIdx = -1;
		this.candidateList.IsHeroGacha = this.IsHeroGacha;
		this.comingSoon.IsHeroGacha = this.IsHeroGacha;
		int state = (!this.IsHeroGacha) ? 0 : 1;
		this.machineMidCover.SetState(state);
		this.machineFrontCover.SetState(state);
		this.machineGlassCover.SetState(state);
		if (this.gachaBg != null)
		{
			this.gachaBg.Refresh((!this.IsHeroGacha) ? 2 : 1);
		}
		this.curState = UIGacha.State.characterSkillLvUp;
		this.SetPosterScreen((!this.IsHeroGacha) ? UIGacha.State.characterSkillLvUp : UIGacha.State.newCharacterColletion);
		this.Refresh();
		// During the tutorial free spin, every control except the normal start button loses its
		// collider and is dimmed to 40% alpha, and the pointing finger is shown. OnBtnGachaClick
		// undoes this.
		if (this.IsTutorialFreeSpin)
		{
			this.btnGoBack.collider2D.enabled = false;
			this.btnStartPremiumGacha.collider2D.enabled = false;
			this.btnList.collider2D.enabled = false;
			this.btnPosterToggle.collider2D.enabled = false;
			this.TutorialFinger.transform.parent.gameObject.SetActive(true);
			this.TutorialFinger.gameObject.SetActive(true);
			Color white = Color.white;
			white.a = 0.4f;
			this.btnGoBack.SetSpriteColor(white);
			this.btnStartPremiumGacha.SetSpriteColor(white);
			this.btnList.SetSpriteColor(white);
		}
	}

	private void OnBtnGachaClick(UIButton src)
	{
		// The check runs before the tutorial flags are cleared, so the first click is still
		// handled as the free spin.
		this.StartGacha_Check(src == this.btnStartPremiumGacha);
		if (this.IsTutorialFreeSpin)
		{
			this.TutorialFinger.gameObject.SetActive(false);
			this.btnGoBack.collider2D.enabled = true;
			this.btnStartPremiumGacha.collider2D.enabled = true;
			this.btnList.collider2D.enabled = true;
			this.btnPosterToggle.collider2D.enabled = true;
			this.btnGoBack.SetSpriteColor(Color.white);
			this.btnStartPremiumGacha.SetSpriteColor(Color.white);
			this.btnList.SetSpriteColor(Color.white);
			// Recording the finished free spin is what makes OnPopped show the choose-hero
			// lunch-box tutorial.
			this.DidTutorialFreeSpin = true;
			this.IsTutorialFreeSpin = false;
		}
	}

	private void OnBtnGoBackClick(UIButton src)
	{
		// Candidate list returns to the machine view with the side's default poster and marks
		// every seen entry as no longer new. Coming soon returns to the machine view with the
		// opposite starting poster. Any other state returns to main and resets the background to
		// 0.
		switch (this.curState)
		{
		case UIGacha.State.candidateList:
			this.curState = UIGacha.State.characterSkillLvUp;
			this.SetPosterScreen((!this.IsHeroGacha) ? UIGacha.State.characterSkillLvUp : UIGacha.State.newCharacterColletion);
			for (int i = 0; i < this.candidateList.seenList.Count; i++)
			{
				PlayerState.UpdateNewCharacterUnlock(this.candidateList.seenList[i], false, this.candidateList.IsHeroGacha);
			}
			break;
		case UIGacha.State.comingSoon:
			this.curState = UIGacha.State.newCharacterColletion;
			if (this.gachaBg != null)
			{
				this.gachaBg.Refresh((!this.IsHeroGacha) ? 2 : 1);
			}
			this.SetPosterScreen((!this.IsHeroGacha) ? UIGacha.State.newCharacterColletion : UIGacha.State.characterSkillLvUp);
			break;
		default:
			this.curState = UIGacha.State.main;
			if (this.gachaBg != null)
			{
				this.gachaBg.Refresh(0);
			}
			break;
		}
		this.Refresh();
	}

	private void OnBtnPosterToggle(UIButton src)
	{
		this.SwitchPosterScreen();
	}

	/// <summary>
	/// Logs an analytics event named from the enum name in upper case plus side and tier, e.g.
	/// "GACHA_HERO_NORMAL", "GACHA_FREE_MONSTER_NORMAL" or "GACHA_RETRY_HERO_PREMIUM". The
	/// in-progress panel then opens with a fade.
	/// </summary>
	private void StartGacha(bool retry = false)
	{
		if (this.IsTutorialFreeSpin)
		{
			Analytics.LogEvent(AnalyticsEvent.Gacha.ToString().ToUpper() + "_FREE_" + ((!this.IsHeroGacha) ? "MONSTER" : "HERO") + "_" + ((!this.IsPremium) ? "NORMAL" : "PREMIUM"), 1, null);
		}
		else if (retry)
		{
			Analytics.LogEvent(AnalyticsEvent.Gacha.ToString().ToUpper() + "_RETRY_" + ((!this.IsHeroGacha) ? "MONSTER" : "HERO") + "_" + ((!this.IsPremium) ? "NORMAL" : "PREMIUM"), 1, null);
		}
		else
		{
			Analytics.LogEvent(AnalyticsEvent.Gacha.ToString().ToUpper() + "_" + ((!this.IsHeroGacha) ? "MONSTER" : "HERO") + "_" + ((!this.IsPremium) ? "NORMAL" : "PREMIUM"), 1, null);
		}
		this.enableTransitionOut = false;
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_GACHA_IN_PORGRESS, eGUI_Control.GUI_NORMAL, delegate(UIPanel p)
		{
			UIGacha_InProgress inProgressPanel = p as UIGacha_InProgress;
			if (inProgressPanel != null)
			{
				inProgressPanel.IsHeroGacha = this.IsHeroGacha;
				inProgressPanel.IsPremium = this.IsPremium;
				inProgressPanel.IsTutorialFreeSpin = this.IsTutorialFreeSpin;
				inProgressPanel.IsRetryGacha = retry;
				// New-character events from the in-progress panel are relayed through this panel.
				// The subscription is removed when that panel pops, so each run adds one and
				// removes one.
				inProgressPanel.OnGetNewCharacterEvent += new UIGacha_InProgress.OnGetNewCharacterEventHandler(this.OnGetNewCharacter);
				inProgressPanel.evOnPopped += delegate
				{
					inProgressPanel.OnGetNewCharacterEvent -= new UIGacha_InProgress.OnGetNewCharacterEventHandler(this.OnGetNewCharacter);
					// A retry requested by the in-progress panel starts a fresh spin with retry
					// true, which repeats for as long as each run asks for another.
					if (inProgressPanel.doRetry)
					{
						this.StartGacha(true);
					}
				};
				inProgressPanel.GachaPanel = this;
			}
		}, "TransitionFade", null);
	}

	private void OnGetNewCharacter(eCharacterId characterId)
	{
		// The null check covers the case where nothing has subscribed to this panel's event.
		if (this.OnGetNewCharacterEvent != null)
		{
			this.OnGetNewCharacterEvent(characterId);
		}
	}

	private void PulsateButton(ref Coroutine routine, ref UIButton btn)
	{
		// Unity cannot start a coroutine on an inactive GameObject, so the pulse is skipped then.
		if (!this.gameObject.activeSelf)
		{
			return;
		}
		if (routine != null)
		{
			base.StopCoroutine(routine);
		}
		// Scales the button between normal size and 5% larger on x and y. The handle is stored
		// through ref so the next call can stop it.
		routine = base.StartCoroutine(TransformUtils.AnimPulsate(btn.transform, Vector3.one, new Vector3(1.05f, 1.05f, 1f), 2f));
	}

	/// <summary>
	/// Screen modes read by Refresh. main is the hero/monster choice; characterSkillLvUp and
	/// newCharacterColletion both mean the machine view, and they also serve as the poster values.
	/// </summary>
	public enum State
	{
		main,
		candidateList,
		characterSkillLvUp,
		newCharacterColletion,
		comingSoon
	}

	public delegate void OnGetNewCharacterEventHandler(eCharacterId characterId);
}
