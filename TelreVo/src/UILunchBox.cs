/*
 * Shows and edits the player's lunch box: for each element there is an entry with a main and a sub
 * character, and the first entry is the leader element. The panel also edits the decoration
 * selection. OnPushed wires the buttons and builds hint bubbles. It fills lunchBoxSel, newFlags
 * and decorationSel from player state only when they are still null. OnPreShow runs Refresh, then
 * SetupTutorial. Refresh redraws everything from three values: lunchBoxSel, selectedElementType
 * and curDisplayOption. Clicks change those values and call Refresh again. On close the working
 * lists are compared with stored state, and the player is either asked to save or the lists are
 * sent to the server. A success response copies them back into player state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

/// <summary>
/// Most handlers end in Refresh, so any new state that affects the display must be read there
/// rather than drawn directly by a click handler.
/// </summary>
public class UILunchBox : UIPanel
{
	/// <summary>
	/// White at 30% alpha. Tutorials use it to dim controls they disable, and Color.white restores
	/// them.
	/// </summary>
	private Color semi = new Color(1f, 1f, 1f, 0.3f);
	
	/// <summary>
	/// Never initialised, so it starts as heroes, the first DisplayOption member. Refresh,
	/// ApplyElementColor, RefreshGacha and the close logic all branch on it.
	/// </summary>
	private UILunchBox.DisplayOption curDisplayOption;

	public UILunchBox_CollectionPanel collectionPanel;
	public UILunchBox_MedalShop medalShop;

	/// <summary>
	/// Refresh and RefreshNewCharacterCount map array index i to element id i + 1, so the order
	/// here must follow eElementTypeId starting at 1.
	/// </summary>
	public UIElementButton[] allElementBtns;
	/// <summary>
	/// leftEle is the main slot and rightEle is the sub slot. SaveCurrentElement reads the chosen
	/// ids back from these slots, and decoSlot holds the decorations being edited.
	/// </summary>
	public UILunchBox_ElementPair centerBox;

	public ex3DSprite panelBg;

	public ex3DSprite statGroup1Bg;

	public UIPanel characterMedalGroup;
	public UIButton btnHero;
	public UIButton btnMonster;
	public UIButton btnMedals;
	public UITextMeshShadow txtMonsterNew;
	public UITextMeshShadow txtHeroNew;
	public UITextMeshShadow txtMedalNew;
	public ex3DSprite bgBtnHero;
	public ex3DSprite bgBtnMonster;
	public ex3DSprite bgBtnMedals;
	public ex3DSprite bgBtnHeroInactive;
	public ex3DSprite bgBtnMonsterInactive;
	public ex3DSprite bgBtnMedalsInactive;

	public UICharacterIcon iconMain;
	public UICharacterIcon iconSub;
	public UITextMeshShadow txtMainName;
	public UITextIcon txtSkillDesc;
	public UITextMeshShadow txtMainScore;
	public UITextMeshShadow txtMainAttack;
	public UITextMeshShadow txtSubAttack;
	public UITextMeshShadow txtMainGrade;
	public UITextMeshShadow txtSubGrade;

	public UITextMeshShadow txtMain;
	public UITextMeshShadow txtSub;
	public UITextMeshShadow[] txtStatTitles;

	public UITextMeshShadow txtDecoScore;
	public UITextMeshShadow txtDecoCoinElixir;
	public UITextMeshShadow txtDecoLucky;
	public UITextMeshShadow txtDecoElement;

	public UITextIcon txtNoChars;
	public UITextIcon txtNoSubChar;
	public UITextMeshShadow txtLikeCurrent;
	public UITextMeshShadow txtLikeTotal;
	public UITextMeshShadow txtNewEgg;
	public UITextIcon txtNoElementChar;

	public UIButton btnAutoSet;
	public UIButton btnLeaderSet;
	public UIButton btnLike;
	public UIButton btnGacha;
	public UIButton btnSubCharPointer;

	public ex3DSprite btnGachaSprite;
	public ex3DSprite btnGachaBackgroundWhite;
	public ex3DSprite btnGachaBackgroundGold;
	public UICharacterIcon gachaCharIcon;
	public UIMultiStateIcon gachaGraphicFont;

	public UITextMeshShadow ribbonMsg;
	public ex3DSprite ribbonBg;

	public exAtlas atlas;

	public exAtlas atlasHud;
	public ex3DSprite scoreGradeSprite;
	public ex3DSprite attackPowerMainGradeSprite;
	public ex3DSprite attackPowerSubGradeSprite;
	public UITextMeshShadow textNoneScore;
	public UITextMeshShadow textTitleMainScore;
	public UITextMeshShadow textTitleMainAttackPower;
	public UITextMeshShadow textTitleSubAttackPower;
	public exClipping clipper;
	/// <summary>
	/// Kept so that a new blink can stop one already running; OnBtnElementClick and
	/// OnBtnLeaderSetClick both do this.
	/// </summary>
	private Coroutine txtBlinkAnim;
	/// <summary>
	/// Each pulsate handle is stopped before a new one starts, so repeated Refresh calls never
	/// stack animations on the same transform.
	/// </summary>
	private Coroutine btnGachaPulsateAnim;
	private Coroutine btnLeaderSetPulsateAnim;
	/// <summary>
	/// Filled once by SetGradeTextureArray. Index 0 to 4 maps to C, B, A, S, SS.
	/// </summary>
	private exTextureInfo[] gradeTextureArray;
	/// <summary>
	/// Three bubbles for the main side, in order: title, score and attack power. hintSub holds two:
	/// title and attack power. SetCharacterStats addresses them by these indices.
	/// </summary>
	private UICharacterBubbleHint[] hintMain;
	private UICharacterBubbleHint[] hintSub;
	/// <summary>
	/// Set in OnLoseFocus so that OnFocus reloads data only after another panel has covered this
	/// one.
	/// </summary>
	private bool isLoseFocus;
	
	public GameObject tutorialFinger;
	public Animation tutorialFingerAnimator;

	/// <summary>
	/// Written at the end of RefreshStats. GetNewCharacterCount and every ClearNewFlags call read
	/// it to know what is currently shown in the slots.
	/// </summary>
	public eCharacterId currentMainCharId
	{
		get;
		private set;
	}

	public eCharacterId currentSubCharId
	{
		get;
		private set;
	}

	/// <summary>
	/// Must match the ElementType of some lunchBoxSel entry, or Refresh returns without drawing
	/// anything.
	/// </summary>
	public eElementTypeId selectedElementType
	{
		get;
		set;
	}

	/// <summary>
	/// Working selection edited by this panel. Index 0 is the leader element, and SetLeaderElement
	/// swaps entries to change it. If a caller sets it before push, OnPushed keeps it.
	/// </summary>
	public List<LunchBoxItemDto> lunchBoxSel
	{
		get;
		set;
	}

	/// <summary>
	/// Working set of new-item flags, trimmed in OnPushed and saved back through PlayerState in
	/// OnPopped.
	/// </summary>
	public NewFlags newFlags
	{
		get;
		set;
	}

	/// <summary>
	/// Working decoration selection. OnBtnCloseClick compares it with the summary's selection to
	/// decide whether a save is needed.
	/// </summary>
	public List<DecorationDto> decorationSel
	{
		get;
		set;
	}

	/// <summary>
	/// When set before showing, SetupTutorial locks the panel down to a guided path, and several
	/// handlers take tutorial-only branches.
	/// </summary>
	public bool chooseHeroTutorial
	{
		get;
		set;
	}

	/// <summary>
	/// Swap tutorial: guides the player to switch main and sub, then to close. OnElementSwitched
	/// reads this flag.
	/// </summary>
	public bool swapSubWithMainTutorial
	{
		get;
		set;
	}

	/// <summary>
	/// Wires every handler and creates three hint bubbles for the main side and two for the sub
	/// side. Working data is created only where it is still null, and stale new flags are pruned.
	/// The display mode is then set before the first Refresh, which runs from OnPreShow.
	/// </summary>
	public override void OnPushed()
	{
		btnClose.AddUniqueEventHandler(OnBtnCloseClick);

		for (int i = 0; i < allElementBtns.Length; i++)
		{
			allElementBtns[i].AddUniqueEventHandler(OnBtnElementClick);
		}

		// Both bubble sets share this 80% scale.
		Vector3 bubble_scale = Vector3.one * 0.8f;
		// Main hero info
		hintMain = new UICharacterBubbleHint[3];
		hintMain[0] = UICharacterCardInfo.LoadHelpHint(txtMain.transform.parent,
		    Vector3.zero, bubble_scale, UICharacterBubbleHint.eBubbleAnchor.LEFT, UICharacterBubbleHint.eHelpColor.GOLD);

		hintMain[1] = UICharacterCardInfo.LoadHelpHint(txtMainScore.transform.parent, // Hero score hint
		    Vector3.zero, bubble_scale, UICharacterBubbleHint.eBubbleAnchor.MIDDLE,	UICharacterBubbleHint.eHelpColor.GOLD);

		hintMain[2] = UICharacterCardInfo.LoadHelpHint(txtMainAttack.transform.parent, // Hero attack power hint
		    Vector3.zero, bubble_scale, UICharacterBubbleHint.eBubbleAnchor.MIDDLE,	UICharacterBubbleHint.eHelpColor.GOLD);

		// Sub hero info
		hintSub = new UICharacterBubbleHint[2];
		hintSub[0] = UICharacterCardInfo.LoadHelpHint(txtSub.transform.parent,
		    Vector3.zero, bubble_scale, UICharacterBubbleHint.eBubbleAnchor.MIDDLE,	UICharacterBubbleHint.eHelpColor.BROWN);

		hintSub[1] = UICharacterCardInfo.LoadHelpHint(txtSubAttack.transform.parent, // Hero attack power hint
		    Vector3.zero, bubble_scale, UICharacterBubbleHint.eBubbleAnchor.RIGHT,	UICharacterBubbleHint.eHelpColor.BROWN);

		centerBox.AddUniqueEventHandler(OnBtnCharacterMedalClick);
		centerBox.OnValidateEvent += OnCharacterValidate;

		btnHero.AddUniqueEventHandler(OnBtnCharacterMedalClick);
		btnMonster.AddUniqueEventHandler(OnBtnCharacterMedalClick);
		btnMedals.AddUniqueEventHandler(OnBtnCharacterMedalClick);
		characterMedalGroup.alwaysKeepActive = true;

		btnAutoSet.AddUniqueEventHandler(OnBtnAutoSetClick);
		btnLeaderSet.AddUniqueEventHandler(OnBtnLeaderSetClick);
		btnGacha.AddUniqueEventHandler(OnGachaClicked);
		btnSubCharPointer.AddUniqueEventHandler(OnSubCharPointerClicked);
		btnLike.AddUniqueEventHandler(OnBtnLikeClicked);

		// The first view opens on the leader element. Like status is loaded only when the
		// selection had to be cloned here.
		if (lunchBoxSel == null)
		{
			lunchBoxSel = PlayerHelper.CloneLunchBox(Player.Instance.UserState.Dto.LunchBoxSelection);
			selectedElementType = lunchBoxSel[0].ElementType;
			LoadLikeStatus();
		}

		if (newFlags == null)
		{
			newFlags = PlayerState.GetNewFlags();
			List<eCharacterId> newChars = newFlags.Characters;
			InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
			// Walks backwards so RemoveAt does not shift items that have not been checked yet.
			// Flags for characters no longer in the inventory are dropped.
			for (int i = newChars.Count - 1; i >= 0; i--)
			{
				if (InventoryHelper.GetCharacter(inventory, newChars[i]) == null)
				{
					newChars.RemoveAt(i);
				}
			}

			for (int i = newFlags.MedalShopItems.Count - 1; i >= 0; i--)
			{
				BoostDto boost = newFlags.MedalShopItems[i];
				eSkillId boostId = boost.Id;
				int newBoost = boost.Amount;
				int oldBoost = InventoryHelper.GetBoostAmount(inventory.DecorationBoosts, boostId);
				// Keeps a medal shop flag only when its amount is exactly one above what is owned.
				// For example, flag 3 with 2 owned is kept, while flag 3 with 3 owned is removed.
				if (newBoost != oldBoost + 1)
				{
					newFlags.MedalShopItems.RemoveAt(i);
				}
			}
		}

		if (decorationSel == null)
		{
			decorationSel = PlayerHelper.CloneDecorationSelection(Player.Instance.UserState.Summary.DecorationSelection);
		}

		medalShop.Init();
		medalShop.SetActive(false);
		centerBox.SetDecorations(decorationSel);
		// Uses whatever curDisplayOption holds at push time, which is heroes on a fresh panel.
		centerBox.SetDecorationMode(curDisplayOption == DisplayOption.decorations);
		AutoSetDisplayOption();
	}
	
	
	/// <summary>
	/// Tints both the button sprite and the UIElementIcon sprite. The code expects a UIElementIcon
	/// on the button's own GameObject.
	/// </summary>
	private void SetElementButtonColor(UIElementButton btn, Color c)
	{
		btn.SetSpriteColor(c);
		UIElementIcon side = btn.gameObject.GetComponent<UIElementIcon>();
		side.sprite.color = c;
	}
	
	/// <summary>
	/// Does nothing outside tutorials. Otherwise it dims and disables the close, tab, gacha, like
	/// and leader buttons, the new badges, the collection panel and every element button. It runs
	/// after Refresh in OnPreShow, so it overrides the states that Refresh has just set.
	/// </summary>
	private void SetupTutorial()
	{
		if (!chooseHeroTutorial && !swapSubWithMainTutorial) { return; }
		btnClose.SetSpriteColor(semi);
		btnClose.collider2D.enabled = false;			
		btnHero.gameObject.SetActive(false);
		btnMonster.gameObject.SetActive(false);
		btnMedals.gameObject.SetActive(false);
		btnGacha.collider2D.enabled = false;
		btnGacha.SetSpriteColor(semi);
		btnGacha.animation.Stop();		
		btnGachaSprite.gameObject.SetActive(false);
		gachaGraphicFont.gameObject.SetActive(false);
		btnLike.gameObject.SetActive(false);
		txtHeroNew.transform.parent.gameObject.SetActive(false);
		txtMonsterNew.transform.parent.gameObject.SetActive(false);
		btnLeaderSet.collider2D.enabled = false;
		btnLeaderSet.SetSpriteColor(semi);
		collectionPanel.SetActive(false);
		
		for (int i = 0; i < allElementBtns.Length; i++)
		{
			SetElementButtonColor(allElementBtns[i], semi);
			allElementBtns[i].collider2D.enabled = false;
			allElementBtns[i].SetNewText(0);
		}

		if(chooseHeroTutorial)
		{
			PlayerDto dto = Player.Instance.UserState.Dto;
			CharacterData	charData = GameData.Instance.CharacterData;		
			// Reads the stored server selection, not lunchBoxSel, so the tutorial is based on the
			// saved leader element.
			eElementTypeId currentElement = dto.LunchBoxSelection[0].ElementType;
		
			//Only allow access to the current available elements, the rest will be disabled.
			for (int i = 0; i < allElementBtns.Length; i++)
				if (currentElement != allElementBtns[i].elementType)
				if (PlayerHelper.HasElementCharacter(dto, allElementBtns[i].elementType, charData))
				{
					// Re-enables only the first button, in array order, whose element differs from
					// the leader and has at least one character; the loop breaks there. If none
					// qualifies, every element button stays dimmed.
					SetElementButtonColor(allElementBtns[i], Color.white);
					allElementBtns[i].collider2D.enabled = true;					
					SetTutorialFinger(true, allElementBtns[i].transform);					
					tutorialFingerAnimator.Play("FingerHover");					
					break;
				}
			// Both slots are made unclickable, and the sub slot is hidden so that only the element
			// change is possible.
			centerBox.leftEle.collider2D.enabled = false;
			centerBox.rightEle.collider2D.enabled = false;			
			centerBox.rightEle.SetActive(false);
		}
		else
		{
			//Swap tutorial.			
			tutorialFinger.SetActive(true);
			// SetTutorialFinger places the finger 300 units below, but the next line overwrites
			// that. The finger ends up on the sub slot's origin, pulled 50 units along -z.
			SetTutorialFinger(true, centerBox.rightEle.transform);
			tutorialFinger.transform.localPosition = Vector3.forward * -50f;
			tutorialFingerAnimator.Play("FingerCharacterSwap");			
			centerBox.OnElementSwitched += OnElementSwitched;
		}
	}
	
	/// <summary>
	/// One-shot step of the swap tutorial. It unsubscribes itself, locks both slots, hides the like
	/// button, dims the element buttons, enables close, and moves the finger 300 world units below
	/// the close button.
	/// </summary>
	private void OnElementSwitched()
	{
		if(!swapSubWithMainTutorial) return;
		
		centerBox.OnElementSwitched -= OnElementSwitched;
		centerBox.leftEle.DisableClick();
		centerBox.rightEle.DisableClick();
		btnClose.SetSpriteColor(Color.white);
		btnClose.collider2D.enabled = true;
		Vector3 close_btn_tuto_pos = btnClose.transform.position + Vector3.up * -300;
		tutorialFinger.transform.position = close_btn_tuto_pos;
		tutorialFingerAnimator.Play("FingerHover");
		
		btnLike.SetActive(false);
		for (int i = 0; i < allElementBtns.Length; i++)
		{
			SetElementButtonColor(allElementBtns[i], semi);
			allElementBtns[i].collider2D.enabled = false;
			allElementBtns[i].SetNewText(0);
		}
	}
	
	
	/// <summary>
	/// Detaches the click handlers that OnPushed added and disables slot clicks. It runs on pop and
	/// before the closing ribbon, so the panel takes no further clicks while it closes.
	/// </summary>
	public void RemoveEventClick()
	{
		centerBox.evClick -= OnBtnCharacterMedalClick;
		centerBox.leftEle.DisableClick();
		centerBox.rightEle.DisableClick();

		btnHero.evClick -= OnBtnCharacterMedalClick;
		btnMonster.evClick -= OnBtnCharacterMedalClick;
		btnMedals.evClick -= OnBtnCharacterMedalClick;
		btnClose.evClick -= OnBtnCloseClick;

		btnAutoSet.evClick -= OnBtnAutoSetClick;
		btnLeaderSet.evClick -= OnBtnLeaderSetClick;
		btnGacha.evClick -= OnGachaClicked;
		btnSubCharPointer.evClick -= OnSubCharPointerClicked;
		btnLike.evClick -= OnBtnLikeClicked;

		for (int i = 0; i < allElementBtns.Length; i++)
		{
			allElementBtns[i].evClick -= OnBtnElementClick;
		}
	}

	/// <summary>
	/// Saves the trimmed flags only after handlers are removed, and updates the HUD badge from
	/// them.
	/// </summary>
	public override void OnPopped()
	{
		RemoveEventClick();

		if (newFlags != null)
		{
			PlayerState.SaveNewFlags(newFlags);
			WorldHud.Instance.RefreshLunchBoxNewFlag();
		}
	}

	public override void OnPreShow()
	{
		Refresh();
		SetupTutorial();
	}

	/// <summary>
	/// Takes the hint bubbles out of the clipper so they can draw outside the clipped area.
	/// </summary>
	public override void OnShow()
	{
		UIBorderFullscreen uiBorderFullscreen = this.transform.GetComponentInChildren<UIBorderFullscreen>();
		if (uiBorderFullscreen != null)
		{
			uiBorderFullscreen.Refresh();
		}

		// Clipping only applies after all UIPanel finished moving
		for (int i = 0; i < hintMain.Length; i++)
		{
			clipper.Remove(hintMain[i].bubble.gameObject);
		}
		
		for (int i = 0; i < hintSub.Length; i++)
		{
			clipper.Remove(hintSub[i].bubble.gameObject);
		}
	}

	/// <summary>
	/// After regaining focus it marks collection data stale and refreshes. It rebuilds the visible
	/// list, then refreshes again so that RefreshGacha's collectionPanel.GetItemCount reads the
	/// rebuilt list.
	/// </summary>
	public override void OnFocus()
	{
		base.OnFocus();
		
		if(isLoseFocus)
		{
			isLoseFocus = false;
			collectionPanel.DataGathered = false;
			Refresh();
			collectionPanel.RefreshVisiableList();
			Refresh();
		}
	}
	
	public override void OnLoseFocus(bool keep_active)
	{
		base.OnLoseFocus(keep_active);
		
		isLoseFocus = true;
	}

	/// <summary>
	/// Redraws buttons, slots, lists, stats, colours and badges for selectedElementType. idx is the
	/// matching lunchBoxSel entry, and idx == 0 means the selected element is the leader.
	/// </summary>
	public override void Refresh()
	{
		int idx = lunchBoxSel.FindIndex(n => n.ElementType == selectedElementType);
		if (idx < 0)
		{
			return;
		}

		for (int i = 0; i < allElementBtns.Length; i++)
		{
			// For example, button 0 gets element id 1, and it is highlighted when that id is
			// selected.
			eElementTypeId id = (eElementTypeId)(i + 1);
			allElementBtns[i].SetElementType(id, id == selectedElementType);
			allElementBtns[i].SetMainFlag(lunchBoxSel[0].ElementType == id);
		}

		centerBox.SetElement(selectedElementType, lunchBoxSel[idx].MainCharacter, lunchBoxSel[idx].SubCharacter, idx == 0);

		collectionPanel.Refresh(curDisplayOption, selectedElementType);
		medalShop.SetActive(curDisplayOption == DisplayOption.medalShop);
		medalShop.Refresh();

		// Like is offered only on the leader element, and leader set only on non-leader elements,
		// so exactly one of them shows. RefreshStats may hide leader set again when the main slot
		// is empty.
		btnLike.SetActive(lunchBoxSel[0].ElementType == selectedElementType);
		if (btnLike.isActiveAndEnabled)
		{
			btnLike.buttonSprite.color = ElementColor.GetHSLColor(selectedElementType);
		}
		
		btnLeaderSet.SetActive(lunchBoxSel[0].ElementType != selectedElementType);
		if (btnLeaderSet.activeSelf())
		{
			if (btnLeaderSetPulsateAnim != null)
			{
				StopCoroutine(btnLeaderSetPulsateAnim);
			}
			
			btnLeaderSetPulsateAnim = StartCoroutine(TransformUtils.AnimPulsate(
					btnLeaderSet.transform, Vector3.one, new Vector3(1.15f, 1.15f, 1f), 2f));
		}

		statGroup1Bg.color = ElementColor.GetHSLColor(selectedElementType);

		RefreshStats(lunchBoxSel[idx].MainCharacter, lunchBoxSel[idx].SubCharacter);

		// Light and tree elements switch stat titles and main hints from gold to brown; every
		// other element keeps gold.
		UITextMeshShadow.SkinColor c = UITextMeshShadow.SkinColor.GoldNoShadow;
		UICharacterBubbleHint.eHelpColor h = UICharacterBubbleHint.eHelpColor.GOLD;
		switch (selectedElementType)
		{
			case eElementTypeId.ETY_LIGHT:
			case eElementTypeId.ETY_TREE:
				c = UITextMeshShadow.SkinColor.BrownNoShadow;
				h = UICharacterBubbleHint.eHelpColor.BROWN;
				break;
		}

		for (int i = 0; i < txtStatTitles.Length; i++)
		{
			txtStatTitles[i].SetSkinColor(c);
		}
		
		for (int i = 0; i < hintMain.Length; i++)
		{
			hintMain[i].SetHelpColor(h);	
		}

		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		int heroCount = InventoryHelper.GetCharacterCountOfElement(inventory, selectedElementType, true, GameData.Instance.CharacterData);
		int monsterCount = InventoryHelper.GetCharacterCountOfElement(inventory, selectedElementType, false, GameData.Instance.CharacterData);
		// The egg badge needs both a positive boost amount and a main character in the slot.
		int newEggCount = InventoryHelper.GetBoostAmount(inventory.CharacterBoosts, eSkillId.FOOD_EGG_OF_GREED);

		txtNewEgg.SetActive(newEggCount > 0 && lunchBoxSel[idx].MainCharacter != eCharacterId.NULL);
		if (newEggCount > 0 && lunchBoxSel[idx].MainCharacter != eCharacterId.NULL)
		{
			txtNewEgg.SetText(newEggCount.ToString());
		}

		btnHero.label.SetText(heroCount.ToString());
		btnMonster.label.SetText(monsterCount.ToString());
		btnMedals.label.SetText(inventory.Medal.ToString());
		RefreshGacha(curDisplayOption, heroCount, monsterCount);
		RefreshNewCharacterCount();
		RefreshNewDecorationCount();
		ApplyElementColor();
		
		centerBox.SwitchDecorationMode(curDisplayOption == DisplayOption.medalShop, decorationSel);

		// In the medal shop these hints are hidden. They are otherwise driven by
		// OnCharacterValidate.
		if (curDisplayOption == DisplayOption.medalShop)
		{
			txtNoChars.SetActive(false);
			txtNoSubChar.SetActive(false);
			btnSubCharPointer.transform.parent.parent.gameObject.SetActive(false);
		}
		GuiManager.Instance.RefreshCache();
	}

	/// <summary>
	/// Fills the main and sub stat areas and the slot new badges. It caches the shown ids in
	/// currentMainCharId and currentSubCharId, then updates the four decoration bonus texts. The
	/// new checks use the ids passed in, before the cached ids are replaced.
	/// </summary>
	public void RefreshStats(eCharacterId main_char_id, eCharacterId sub_char_id)
	{
		if (main_char_id == eCharacterId.NULL)
		{
			// Runs after Refresh has already set leader set active, so an empty main slot
			// overrides that.
			btnLeaderSet.SetActive(false);
		}

		SetCharacterStats(main_char_id, iconMain, false, txtMainScore, txtMainAttack, attackPowerMainGradeSprite, txtMainName, txtSkillDesc);
		SetCharacterStats(sub_char_id, iconSub, true, null, txtSubAttack, attackPowerSubGradeSprite);

		bool main_new = newFlags.Characters.Contains(main_char_id);
		bool sub_new = newFlags.Characters.Contains(sub_char_id);
		centerBox.leftEle.SetIsNew(main_new);
		centerBox.rightEle.SetIsNew(sub_new);
		// Hide new flag for hero toturial
		if (!chooseHeroTutorial)
		{
			// During the hero tutorial both slot badges are forced off, whatever the flags say.
			SetNew(main_new, true);
			SetNew(sub_new, false);
		}
		else
		{
			SetNew(false, true);
			SetNew(false, false);
		}
		
		currentMainCharId = main_char_id;
		currentSubCharId = sub_char_id;

		SetDecoStats(eSkillId.DECORATION_SCORE_BOOST, txtDecoScore);
		SetDecoStats(eSkillId.DECORATION_COIN_ELIXIR_BOOST, txtDecoCoinElixir);
		SetDecoStats(eSkillId.DECORATION_LUCKY_CHANCE, txtDecoLucky);
		SetDecoStats(eSkillId.DECORATION_ELEMENT_RATE_BOOST, txtDecoElement);
	}

	/// <summary>
	/// Places sub 10 units right of main's right edge. For example, main at x 100 with width 50
	/// puts sub at x 160; sub keeps its own y and z.
	/// </summary>
	private void RepositionSubStat(UITextMeshShadow main, UITextMeshShadow sub)
	{
		Vector3 local_pos = sub.transform.localPosition;
		local_pos.x = main.transform.localPosition.x + main.GetSize().x + 10;
		sub.transform.localPosition = local_pos;
	}

	/// <summary>
	/// Shows the per-level value multiplied by the owned amount. For example, a parameter of 5 with
	/// 3 owned gives "+15". With none owned the text is hidden but still set to "+0".
	/// </summary>
	private void SetDecoStats(eSkillId boost_id, UITextMeshShadow text_deco)
	{
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		int boost_amt = InventoryHelper.GetBoostAmount(inventory.DecorationBoosts, boost_id);
		text_deco.SetActive(boost_amt > 0);
		
		SkillProperties props = GameData.Instance.SkillData.GetProperties(boost_id);
		int deco_stat = props.LevelProps[1].Params[1].GetInt();
		deco_stat *= boost_amt;
		text_deco.SetText("+"+deco_stat.ToString());
	}

	/// <summary>
	/// When the character is not in the inventory (including NULL), it shows the no-attack-power
	/// text and hides the name and skill. Otherwise it shows the values for the character's level.
	/// Only the main call passes txt_skillDesc, so only that call can show txtNoElementChar.
	/// </summary>
	private void SetCharacterStats(eCharacterId char_id, UICharacterIcon icon, bool isSub,
	                               UITextMeshShadow txt_score, UITextMeshShadow txt_attack, 
	                               ex3DSprite attackPowerGradeSprite, 
	                               UITextMeshShadow txt_name = null, UITextIcon txt_skillDesc = null)
	{
		CharacterData data = GameData.Instance.CharacterData;
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		CharacterDto dto = InventoryHelper.GetCharacter(inventory, char_id);
		CharacterProperties props = data.GetProperties(char_id);

		// Stays 1 for a missing character, so the grade sprite then uses the first grade in
		// powerGrades.
		int skillVisualRank = 1;

		if (dto == null)
		{
			txt_attack.SetText(eLocalizationId.UI_NO_ATTACK_POWER);
			if (txt_score != null) { txt_score.SetText(eLocalizationId.UI_NO_ATTACK_POWER); }
			if (txt_name != null) { txt_name.SetActive(false); }
			// Unity object truth test: false for null or a destroyed component.
			if (txt_skillDesc)
			{
				txt_skillDesc.SetActive(false);
				txtNoElementChar.SetActive(true);
				txtNoElementChar.SetText(eLocalizationId.UI_LUNCH_BOX_NO_ELEMENT_CHARACTER);
			}
		}
		else
		{
			txtNoElementChar.SetActive(false);
			icon.Set(char_id, dto.SkillLevel, false);
			int level = dto.Level;
			// levelProps is indexed directly by the stored level.
			CharacterLevelProperties levelProps = props.levelProps[level];
			if (txt_score != null)
			{
				txt_score.SetText(levelProps.baseScore.ToString());
			}
			txt_attack.SetText(levelProps.attackPower.ToString());
			if (txt_name != null)
			{
				txt_name.SetActive(true);
				txt_name.SetText(GameData.Instance.Localization.GetCharacterName(dto));
			}
			if (txt_skillDesc)
			{
				SkillProperties skillProps = GameData.Instance.SkillData.GetProperties(props.skillId);
				txt_skillDesc.SetActive(true);
				txt_skillDesc.SetText(GameData.Instance.SkillData.GetAltDesc(skillProps, dto.SkillLevel));
			}

			skillVisualRank = GameData.Instance.SkillData.GetVisualRank(props.skillId, dto.SkillLevel);
		}

		SetGradeTextureArray(atlasHud);

		if (props.powerGrades != null)
		{
			attackPowerGradeSprite.gameObject.SetActive(true);
			// Grades are 1-based. For example, rank 2 with powerGrades[1] = 4 gives index 3, which
			// is "Rank_S".
			int textureIdx = props.powerGrades[skillVisualRank-1]-1;
			attackPowerGradeSprite.textureInfo = gradeTextureArray[textureIdx];
		}
		else
		{
			attackPowerGradeSprite.gameObject.SetActive(false);
		}

		if (!isSub)
		{
			UICharacterCardInfo.SetTitleHint(txtMain, eLocalizationId.LUNCH_BOX_TITLE_MAIN_HERO, hintMain[0], eLocalizationId.LUNCH_BOX_HINT_MAIN_HERO);			
			UICharacterCardInfo.SetTitleScoreText(textTitleMainScore, hintMain[1]);
			UICharacterCardInfo.SetTitleAttackPowerText(textTitleMainAttackPower, hintMain[2]);
		}
		else
		{
			UICharacterCardInfo.SetTitleHint(txtSub, eLocalizationId.LUNCH_BOX_TITLE_SUB_HERO, hintSub[0], eLocalizationId.LUNCH_BOX_HINT_SUB_HERO);			
			UICharacterCardInfo.SetTitleHint(textTitleSubAttackPower, eLocalizationId.UI_ATTACK_POWER, hintSub[1], eLocalizationId.LUNCH_BOX_HINT_SUB_ATTACK_POWER);
		}
	}
	
	/// <summary>
	/// Looks up the five rank textures once, in ascending order. Later calls do nothing, even when
	/// a different atlas is passed.
	/// </summary>
	public void SetGradeTextureArray(exAtlas atlasHud)
	{
		if (gradeTextureArray == null || gradeTextureArray.Length == 0)
		{
			string[] list = new string[]{ "C", "B", "A", "S", "SS"};
			
			gradeTextureArray = new exTextureInfo[list.Length];
			for(int i=0; i<list.Length; i++)
			{
				string textureInfoName = "Rank_"+list[i];				
				gradeTextureArray[i] = atlasHud.GetTextureInfoByName(textureInfoName);
			}
		}
	}

	/// <summary>
	/// Writes the new-character badge for each element button as new heroes plus new monsters. For
	/// the selected element it also sets the hero and monster tab badges, minus one in each
	/// category whose new character already sits in a slot. For example, 2 new heroes with one as
	/// main gives a hero badge of 1. The method is skipped during the hero tutorial.
	/// </summary>
	public void RefreshNewCharacterCount()
	{
		if (chooseHeroTutorial) { return; }
		
		for (int i = 0; i < allElementBtns.Length; i++)
		{
			eElementTypeId id = (eElementTypeId)(i + 1);
			bool isMainHeroNew = false;
			bool isSubHeroNew = false;
			// Each call gets its own local flag, and the flags start false because
			// GetNewCharacterCount only ever sets them true.
			int newHeroCount = GetNewCharacterCount(id, true, ref isMainHeroNew);	// hero
			int newMonsterCount = GetNewCharacterCount(id, false, ref isSubHeroNew);	// monster
			int newCount = newHeroCount + newMonsterCount;
			allElementBtns[i].SetNewText(newCount);

			if (id == selectedElementType)
			{
				if (isMainHeroNew) {newHeroCount--;}
				if (isSubHeroNew) {newMonsterCount--;}
				txtHeroNew.transform.parent.gameObject.SetActive(newHeroCount > 0);
				txtHeroNew.SetText(newHeroCount.ToString());
				txtMonsterNew.transform.parent.gameObject.SetActive(newMonsterCount > 0);
				txtMonsterNew.SetText(newMonsterCount.ToString());
			}
		}
	}

	/// <summary>
	/// Medal badge = new medal shop items + new decorations. It shows 0 and stays hidden when
	/// newFlags is null.
	/// </summary>
	public void RefreshNewDecorationCount()
	{
		int res = 0;
		if (newFlags != null)
		{
			res = newFlags.MedalShopItems.Count + newFlags.Decorations.Count;
		}
		txtMedalNew.transform.parent.gameObject.SetActive(res > 0);
		txtMedalNew.SetText(res.ToString());
	}

	/// <summary>
	/// Lights exactly one of the three tab backgrounds in the element colour; the medals tab covers
	/// both decorations and the medal shop. The dark colour goes to the collection panel.
	/// </summary>
	private void ApplyElementColor()
	{
		Color dark = ElementColor.GetDarkElementColor(selectedElementType);
		Color light = ElementColor.GetHSLColor(selectedElementType);

		if (curDisplayOption == DisplayOption.heroes)
		{
			bgBtnHero.gameObject.SetActive(true);
			bgBtnHero.color = light;
			bgBtnHeroInactive.gameObject.SetActive(false);
		}
		else
		{
			bgBtnHero.gameObject.SetActive(false);
			bgBtnHeroInactive.gameObject.SetActive(true);
		}

		if (curDisplayOption == DisplayOption.monsters)
		{
			bgBtnMonster.gameObject.SetActive(true);
			bgBtnMonster.color = light;
			bgBtnMonsterInactive.gameObject.SetActive(false);
		}
		else
		{
			bgBtnMonster.gameObject.SetActive(false);
			bgBtnMonsterInactive.gameObject.SetActive(true);
		}

		if (curDisplayOption == DisplayOption.decorations || curDisplayOption == DisplayOption.medalShop)
		{
			bgBtnMedals.gameObject.SetActive(true);
			bgBtnMedals.color = light;
			bgBtnMedalsInactive.gameObject.SetActive(false);
		}
		else
		{
			bgBtnMedals.gameObject.SetActive(false);
			bgBtnMedalsInactive.gameObject.SetActive(true);
		}

		panelBg.color = light;

		collectionPanel.SetColor(dark, selectedElementType);
	}

	public override void OnPreClose()
	{

	}

	/// <summary>
	/// Clears the collection, refreshes the avatar from current player state, and returns to the
	/// default map music.
	/// </summary>
	public override void OnClose()
	{
		collectionPanel.Clear();
		
		World.Instance.avatarManager.mainAvatar.Refresh();
		AudioUtils.PlayInSequence(true, new string[] { "BGM_MAP_DEFAULT_00" });
	}

	/// <summary>
	/// Copies the centre slots into the lunchBoxSel entry of the selected element, then redraws the
	/// stats. The entry object is modified in place, including its ElementType, which is taken from
	/// centerBox.
	/// </summary>
	public void SaveCurrentElement()
	{
		int idx = lunchBoxSel.FindIndex(n => n.ElementType == selectedElementType);
		if (idx < 0) { return; }

		LunchBoxItemDto dto = lunchBoxSel[idx];
		dto.ElementType = centerBox.elementType;
		dto.MainCharacter = centerBox.leftEle.characterId;
		dto.SubCharacter = centerBox.rightEle.characterId;

		RefreshStats(dto.MainCharacter, dto.SubCharacter);
	}

	/// <summary>
	/// Ignores clicks while the group transition plays, clicks on the tab already shown, and any
	/// click from centerBox. Before switching, it clears new flags for the list being left. The
	/// medals tab always opens the medal shop, never the decorations view.
	/// </summary>
	private void OnBtnCharacterMedalClick(UIButton btn)
	{
		if (characterMedalGroup.isTransitionPlaying) { return; }

		if (btn == btnHero && curDisplayOption == DisplayOption.heroes || 
		    btn == btnMonster && curDisplayOption == DisplayOption.monsters || 
		    btn == btnMedals && (curDisplayOption == DisplayOption.decorations || curDisplayOption == DisplayOption.medalShop) || 
		    btn == centerBox)
		{ return; }

		switch (curDisplayOption)
		{
			case DisplayOption.heroes:
			case DisplayOption.monsters:
				collectionPanel.ClearNewFlags(currentMainCharId, currentSubCharId);
				break;
			case DisplayOption.medalShop:
				medalShop.ClearNewFlags();
				break;
		}

		if (btn == btnHero)
		{
			curDisplayOption = DisplayOption.heroes;
		}
		if (btn == btnMonster)
		{
			curDisplayOption = DisplayOption.monsters;
		}
		if (btn == btnMedals)
		{
			curDisplayOption = DisplayOption.medalShop;
		}
		
		Refresh();
	}

	/// <summary>
	/// Switching element clears new flags for the current slots, stops the no-character blink, and
	/// clears the new flag of the element being left. ElementTypes is indexed by the enum value.
	/// The tab then follows the new element's main character.
	/// </summary>
	public void OnBtnElementClick(UIButton btn)
	{
		UIElementButton element_btn = btn as UIElementButton;
		if (element_btn == null) { return; }

		if (element_btn.elementType == selectedElementType)
		{
			return;
		}

		collectionPanel.ClearNewFlags(currentMainCharId, currentSubCharId);
		if (txtBlinkAnim != null) // stop blink animation already in progress
		{
			StopCoroutine(txtBlinkAnim);
			txtBlinkAnim = null;
		}
		
		newFlags.ElementTypes[(int)selectedElementType] = false;
		selectedElementType = element_btn.elementType;
		AutoSetDisplayOption();
		Refresh();
		
		// Tutorial step two: all element buttons are locked and the finger moves to the leader set
		// button.
		if (chooseHeroTutorial)
		{
			for (int i = 0; i < allElementBtns.Length; i++)
			{
				SetElementButtonColor(allElementBtns[i], semi);
				allElementBtns[i].collider2D.enabled = false;
			}
			btnLeaderSet.SetSpriteColor(Color.white);
			btnLeaderSet.collider2D.enabled = true;
			SetTutorialFinger(true, btnLeaderSet.transform);			
			centerBox.leftEle.collider2D.enabled = false;
			centerBox.rightEle.collider2D.enabled = false;
		}				
	}

	/// <summary>
	/// When enabled, reparents the finger and places it 300 units below the new parent's origin in
	/// local space.
	/// </summary>
	private void SetTutorialFinger(bool enabled, Transform parent)
	{
		if(!enabled)
		{
			tutorialFinger.SetActive(false);
		}
		else
		{
			tutorialFinger.SetActive(true);				
			tutorialFinger.transform.parent = parent;
			tutorialFinger.transform.localPosition = Vector3.up * -300;
		}
	}
	
	public void SetMedalShopMode(bool is_medal_shop)
	{
		// false selects the decorations view, which no tab button selects.
		curDisplayOption = is_medal_shop ? DisplayOption.medalShop : DisplayOption.decorations;
		Refresh();
	}

	/// <summary>
	/// Only affects the hero and monster tabs: the tab follows the kind of the selected element's
	/// main character. For example, a hero main while monsters are shown switches to heroes. An
	/// empty main, or a decoration or medal view, leaves the option as it is.
	/// </summary>
	private void AutoSetDisplayOption()
	{
		LunchBoxItemDto item = lunchBoxSel.Find(n => n.ElementType == selectedElementType);

		if (curDisplayOption == DisplayOption.monsters || curDisplayOption == DisplayOption.heroes)
		{
			if (item != null && item.MainCharacter != eCharacterId.NULL)
			{
				bool isHero = GameData.Instance.CharacterData.IsHero(item.MainCharacter);
				if (isHero && curDisplayOption == DisplayOption.monsters)
				{
					curDisplayOption = DisplayOption.heroes;
				}

				if (!isHero && curDisplayOption == DisplayOption.heroes)
				{
					curDisplayOption = DisplayOption.monsters;
				}
			}
		}
	}

	/// <summary>
	/// Makes charId's element the leader by swapping its entry with index 0, then sets charId as
	/// main and shows that element. It returns false without changes if the element has no entry,
	/// or if it is already the leader with charId as main.
	/// </summary>
	public bool SetLeaderElement(eCharacterId charId)
	{
		CharacterData data = GameData.Instance.CharacterData;
		// rearrange selected element to leader element
		eElementTypeId selectElement = data.GetCharacterElementType(charId);
		int selectIdx = lunchBoxSel.FindIndex(n => n.ElementType == selectElement);
		if (selectIdx < 0)
		{
			return false;
		}

		if (lunchBoxSel[0].ElementType == selectElement && charId == lunchBoxSel[0].MainCharacter)
		{
			return false;
		}

		LunchBoxItemDto swap = lunchBoxSel[0];
		lunchBoxSel[0] = lunchBoxSel[selectIdx];
		lunchBoxSel[selectIdx] = swap;

		// Try to preserve sub char when swapping
		eCharacterId oldMainCharId = lunchBoxSel[0].MainCharacter;
		if (oldMainCharId != eCharacterId.NULL)
		{
			bool oldMainIsMonster = data.IsHero(oldMainCharId) == false;
			bool newMainIsMonster = data.IsHero(charId) == false;
			if (oldMainIsMonster != newMainIsMonster)
			{
				lunchBoxSel[0].SubCharacter = oldMainCharId;
			}
		}
		lunchBoxSel[0].MainCharacter = charId;

		// update display
		selectedElementType = selectElement;
		Refresh();
		return true;
	}

	public void SetNew(bool isNew, bool isMain)
	{
		UILunchBox_Element side = isMain ? centerBox.leftEle : centerBox.rightEle;
		side.ToggleNewDisplay(isNew);
	}

	/// <summary>
	/// With an empty main slot it blinks the no-character text instead of changing the leader. Any
	/// blink already running is restarted.
	/// </summary>
	private void OnBtnLeaderSetClick(UIButton btn)
	{
		eCharacterId mainCharId = centerBox.leftEle.characterId;

		if (mainCharId == eCharacterId.NULL)
		{
			if (txtBlinkAnim != null)
			{
				StopCoroutine(txtBlinkAnim);
				txtBlinkAnim = null;
			}
			txtBlinkAnim = StartCoroutine(BlinkObject(txtNoChars.gameObject, 3, 0.3f));
			return;
		}
		
		SetLeaderElement(mainCharId);

		// Tutorial final step: everything but close is locked, and the finger moves to the close
		// button.
		if (chooseHeroTutorial)
		{
			for (int i = 0; i < allElementBtns.Length; i++)
			{
				SetElementButtonColor(allElementBtns[i], semi);
				allElementBtns[i].collider2D.enabled = false;
			}
			btnLike.SetActive(false);
			btnLeaderSet.collider2D.enabled = false;
			btnClose.collider2D.enabled = true;
			btnClose.SetSpriteColor(Color.white);
			btnLeaderSet.SetSpriteColor(semi);
			SetTutorialFinger(true, btnClose.transform);			
			centerBox.leftEle.collider2D.enabled = centerBox.rightEle.collider2D.enabled = false;
		}
	}

	/// <summary>
	/// Asks for confirmation first. OK runs OnAutoSetOK, and cancel just closes the message box.
	/// </summary>
	private void OnBtnAutoSetClick(UIButton btn)
	{
		eLocalizationId message = eLocalizationId.PARTY_AUTO_SET_BODY_C;
		eLocalizationId title = eLocalizationId.PARTY_AUTO_SET_TITLE;
		Localization localization = GameData.Instance.Localization;
		string message_msg = localization.Get(message);
		string title_msg = localization.Get(title);
		
		UIMessageBox.Open(message_msg, title_msg, true, OnAutoSetOK, () =>
		{
		    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
		});
	}

	/// <summary>
	/// For each element it takes the best character from the true query and from the false query;
	/// the higher score becomes main and the other becomes sub, with ties going to the false query.
	/// The best main score across all elements picks the leader. For example, 120 against 90 puts
	/// the 120 character in main, and if 120 is the top score its element becomes the leader.
	/// </summary>
	private void OnAutoSetOK()
	{
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		CharacterData charData = GameData.Instance.CharacterData;

		// Starts below zero so the first element always records a leader candidate.
		float highest_score = -1f;
		eCharacterId heaviest_charId = eCharacterId.NULL;
		foreach (LunchBoxItemDto item in lunchBoxSel)
		{
			float heavierScore;
			eCharacterId heavier = InventoryHelper.GetBestCharacter(inventory, item.ElementType, true, charData, out heavierScore);

			float lighterScore;
			eCharacterId lighter = InventoryHelper.GetBestCharacter(inventory, item.ElementType, false, charData, out lighterScore);
			
			bool isHeaviest = GameData.Instance.CharacterData.IsHero(item.MainCharacter);
			// The collection panel is told about each slot's old and new occupant before the entry
			// is overwritten.
			collectionPanel.OnAutoSetLunchbox(item.ElementType, isHeaviest, item.MainCharacter, isHeaviest ? heavier : lighter);
			collectionPanel.OnAutoSetLunchbox(item.ElementType, !isHeaviest, item.SubCharacter, isHeaviest ? heavier : lighter);
			
			if (heavierScore > lighterScore)
			{
				item.MainCharacter = heavier;
				item.SubCharacter = lighter;

				if (heavierScore > highest_score)
				{
					heaviest_charId = heavier;
					highest_score = heavierScore;
				}
			}
			else
			{
				item.MainCharacter = lighter;
				item.SubCharacter = heavier;

				if (lighterScore > highest_score)
				{
					heaviest_charId = lighter;
					highest_score = lighterScore;
				}
			}
		}
		// Forces the collection panel to gather its data again after the slots changed.
		collectionPanel.DataGathered = false;

		if (SetLeaderElement(heaviest_charId))
		{
			return;
		}

		// When SetLeaderElement changed nothing, the view still returns to the leader element and
		// refreshes.
		if (selectedElementType != lunchBoxSel[0].ElementType)
		{
			selectedElementType = lunchBoxSel[0].ElementType;
		}
		
		Refresh();
	}

	/// <summary>
	/// Opens the gacha panel on the hero screen (1) for the heroes tab and on the monster screen
	/// (-1) for every other tab. The transition background uses variant 1 or 2 to match. The
	/// new-character handler is attached only while that gacha panel is open.
	/// </summary>
	private void OnGachaClicked(UIButton src)
	{
		AudioUtils.OnlyPlaylistController.TriggerPlaylistClip("BGM_GACHA_SCREEN_00");

		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_GACHA, eGUI_Control.GUI_NORMAL,
		    panel =>
		    {
			    UIGacha gacha = panel as UIGacha;
			    if (gacha != null)
			    {
				    gacha.ForceHeroMonsterGachaScreen = curDisplayOption == DisplayOption.heroes ? 1 : -1;
				    
				    gacha.OnGetNewCharacterEvent += OnNewCharacterGachaed;	
				    
				    gacha.evOnPopped += () =>
				    {
				        gacha.OnGetNewCharacterEvent -= OnNewCharacterGachaed;
				    };
			    }
		    }, "TransitionCircleTeethBg",
		    delegate(UITransition t)
		    {
		        UITransitionPackageWithBg transitionBg = t as UITransitionPackageWithBg;
		        if (transitionBg != null)
		        {
		            transitionBg.gachaBg.Refresh(curDisplayOption == DisplayOption.heroes ? 1 : 2);
		        }
		    });
	}
	
	/// <summary>
	/// Works only while the pointer is visible in the hierarchy. It picks the category from whether
	/// the main character's enum name contains "FOOD_HERO" and switches the tab to match. A message
	/// box then offers a gacha for the next character in line; accepting opens gacha and purges
	/// previous panels.
	/// </summary>
	private void OnSubCharPointerClicked(UIButton src)
	{
		if (!src.gameObject.activeInHierarchy) return;
		
		bool isSubHero = !centerBox.leftEle.characterId.ToString().Contains("FOOD_HERO");
		OnBtnCharacterMedalClick(isSubHero ? btnHero : btnMonster);

		Localization localization = GameData.Instance.Localization;
		string title = localization.Get(isSubHero ? 
		                                eLocalizationId.LUNCH_BOX_NO_SUB_HERO_TITLE : eLocalizationId.LUNCH_BOX_NO_SUB_MONSTER_TITLE);
		string message = localization.Get(isSubHero ? 
		                                  eLocalizationId.LUNCH_BOX_NO_SUB_HERO :eLocalizationId.LUNCH_BOX_NO_SUB_MONSTER);

		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		CharacterData charData = GameData.Instance.CharacterData;
		
		eCharacterId nextCharInLine = GachaHelper.GetNextCharacterInLine(inventory, isSubHero, charData);
		UIMessageBox.OpenWithGachaButton(isSubHero, nextCharInLine, title, message, false, () =>
		                                 {
		    			AudioUtils.OnlyPlaylistController.TriggerPlaylistClip("BGM_GACHA_SCREEN_00");
		                    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_GACHA, eGUI_Control.GUI_PURGE_PREVIOUS, 
		                        panel =>
		                        {
		                            UIGacha gacha = panel as UIGacha;
		                            if (gacha != null)
		                            {
		                                gacha.ForceHeroMonsterGachaScreen = isSubHero ? 1 : -1;
		                                
		                                gacha.OnGetNewCharacterEvent += OnNewCharacterGachaed;
		                                
		                                gacha.evOnPopped += () =>
		                                {
		                                    gacha.OnGetNewCharacterEvent -= OnNewCharacterGachaed;
		                                };
		                            }
		                        }, "TransitionCircleTeethBg",
		                        delegate(UITransition t)
		                        {
		                            UITransitionPackageWithBg transitionBg = t as UITransitionPackageWithBg;
		                            if (transitionBg != null)
		                            {
		                                transitionBg.gachaBg.Refresh(isSubHero ? 1 : 2);
		                            }
		                        });
		}, null, () => GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true));
	}
	
	/// <summary>
	/// Doubles count and halves interval so each blink is an off and on pair. For example, 3 blinks
	/// at 0.3 gives 6 toggles 0.15 s apart. The object starts hidden and always ends shown.
	/// </summary>
	private IEnumerator BlinkObject(GameObject go, int count, float interval)
	{
		count *= 2;
		interval /= 2;
		go.SetActive(false);
		while (count > 0)
		{
			yield return new WaitForSeconds(interval);
			go.SetActive(!go.activeSelf);
			count--;
		}
		go.SetActive(true);
	}

	/// <summary>
	/// Lets the helper place the new character into lunchBoxSel. It then copies that character's
	/// new flag from stored flags into the working flags when it is not already there.
	/// </summary>
	private void OnNewCharacterGachaed(eCharacterId charId)
	{
		PlayerHelper.AutoAddCharacterToLunchBox(lunchBoxSel, charId, GameData.Instance.CharacterData);
		
		List<eCharacterId> newChars = PlayerState.GetNewFlags().Characters;
		int newCharIdx = newChars.FindIndex(_charId => _charId == charId);
		if (newCharIdx != -1 && !(newFlags.Characters.Contains(charId))) 
		{			
			newFlags.UpdateNewCharacter(charId, true);
		}
	}

	/// <summary>
	/// Counts new characters of the given element and kind. It sets isOnLunchbox to true when one
	/// of them is the current main or sub, and never resets it. It returns 0 when there is no flag
	/// list.
	/// </summary>
	public int GetNewCharacterCount(eElementTypeId ele_type, bool is_hero, ref bool isOnLunchbox)
	{
		List<eCharacterId> newChars = newFlags.Characters;
		if (newChars == null) { return 0; }

		int res = 0;
		CharacterData data = GameData.Instance.CharacterData;
		foreach( eCharacterId charId in newChars)
		{
			CharacterProperties props = data.GetProperties(charId);
			if (props.elementType == ele_type && CharacterData.IsHero(props.type) == is_hero)
			{
				if (charId == currentMainCharId || charId == currentSubCharId)
				{
					isOnLunchbox = true;
				}
				res++;
			}
		}
		return res;
	}

	/// <summary>
	/// Opens the likes info screen at owned boost amount + 1, or level 1 when no boost entry
	/// exists. The target uses the cached nextRewardLikeCount.
	/// </summary>
	private void OnBtnLikeClicked(UIButton btn)
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DECORATION_NOTHING,
		    eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, panel =>
		    {
		        UIDecorationNothing ui = panel as UIDecorationNothing;
		        if (ui != null)
		        {
		            BoostDto lvDto = Player.Instance.UserState.Dto.Inventory.DecorationBoosts.Find(b => b.Id == eSkillId.DECORATION_LIKES_BOOST);
		            ui.isInfoScreen = true;
		            ui.lv = lvDto != null ? (lvDto.Amount + 1) : 1;
		            ui.nextLikeCount = nextRewardLikeCount;
		        }
		    });
	}

	/// <summary>
	/// A save is needed when medal shop decorations changed (they are copied into decorationSel
	/// first), or when either working list differs from stored state. Both tutorials send straight
	/// away, and the hero tutorial also queues a finish message. Otherwise the player chooses save
	/// or cancel. With no changes the panel simply closes.
	/// </summary>
	private void OnBtnCloseClick(UIButton btn)
	{
		bool save_prompt = false;
		if (curDisplayOption == DisplayOption.medalShop && centerBox.decoSlot.HasChanged)
		{
			save_prompt = true;
			centerBox.decoSlot.SaveDecorations(decorationSel); // Temporary save until new save requested
		}

		if (curDisplayOption != DisplayOption.medalShop)
		{
			collectionPanel.ClearNewFlags(currentMainCharId, currentSubCharId);
		}

		save_prompt = save_prompt ||
			!PlayerHelper.CompareLunchBox(lunchBoxSel, Player.Instance.UserState.Dto.LunchBoxSelection) ||
			!PlayerHelper.CompareDecorationSelection(decorationSel, Player.Instance.UserState.Summary.DecorationSelection);

		if (save_prompt)
		{
			Localization localization = GameData.Instance.Localization;
			string title = localization.Get(eLocalizationId.UI_LUNCH_BOX_SAVE_TITLE);
			string question = localization.Get(eLocalizationId.UI_LUNCH_BOX_SAVE_QUESTION);

			// Input stays off until PlayRibbonTextAnim turns it back on at the end of the closing
			// ribbon.
			InputManager.Instance.Enabled = false;
			if(chooseHeroTutorial)
			{
				tutorialFinger.SetActive(false);
				SendLunchboxSelection();
				GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, p =>
				{
					UIMessageBox msgBox = p as UIMessageBox;
					msgBox.extraInfo.SetActive(false);
					msgBox.title.SetText(GameData.Instance.Localization.Get(eLocalizationId.Warning), UITextIcon.eHintBubble.WHITE_BUBBLE);				
					msgBox.text.SetText(GameData.Instance.Localization.Get(eLocalizationId.LUNCH_BOX_TUTORIAL_FINISH), UITextIcon.eHintBubble.WHITE_BUBBLE);				
					msgBox.btnCancel.SetActive(false);
					msgBox.btnClose.SetActive(false);
					msgBox.RefreshButtonPosition();
				});				
			}
			else if(swapSubWithMainTutorial)
			{
				tutorialFinger.SetActive(false);
				SendLunchboxSelection();
			}
			else
			{
				UIMessageBox.Open(title, question, true, SendLunchboxSelection, CancelLunchboxSelection);
			}
		}
		else
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
		}
	}

	/// <summary>
	/// Discards edits by cloning the stored selection and decorations back into the open lunch box
	/// panel and refreshing it. It shows a no-change ribbon, then closes the panel. It does nothing
	/// if GuiManager has no lunch box panel.
	/// </summary>
	private void CancelLunchboxSelection()
	{
		Localization localization = GameData.Instance.Localization;

		UILunchBox current_lunch_box = GuiManager.Instance.GetUILunchBox();
		if (current_lunch_box == null) { return; }

		current_lunch_box.lunchBoxSel = PlayerHelper.CloneLunchBox(Player.Instance.UserState.Dto.LunchBoxSelection);
		current_lunch_box.selectedElementType = current_lunch_box.lunchBoxSel[0].ElementType;
		current_lunch_box.decorationSel = PlayerHelper.CloneDecorationSelection(Player.Instance.UserState.Summary.DecorationSelection);
		current_lunch_box.centerBox.SetDecorations(current_lunch_box.decorationSel);
		current_lunch_box.centerBox.SetDecorationMode(current_lunch_box.curDisplayOption == DisplayOption.decorations);
		current_lunch_box.collectionPanel.DataGathered = false;
		current_lunch_box.Refresh();
		current_lunch_box.collectionPanel.RefreshVisiableList();
		string ribbon_text = localization.Get(eLocalizationId.UI_LUNCH_BOX_NO_CHANGE);
		RemoveEventClick();
		PlayRibbonText(ribbon_text, Vector3.zero, current_lunch_box.selectedElementType, 1.5f
		               , () 
		               => GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_LUNCH_BOX, eGUI_Control.GUI_NORMAL, true));
	}
	
	/// <summary>
	/// Shows a wait panel and sends the working lists. On success it stores the lists in player
	/// state and sets the summary's main and sub hero from the leader entry. It syncs offline data,
	/// then plays the success ribbon that closes the panel. Any failed or unparsed response
	/// switches to the connection error state. The wait panel is closed in both cases.
	/// </summary>
	private void SendLunchboxSelection()
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

		UILunchBox lunchbox_ui = GuiManager.Instance.GetUILunchBox();
		if (lunchbox_ui == null)
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			return;
		}
		
		Connection.Instance.Server.SetLunchBox(lunchbox_ui.lunchBoxSel, lunchbox_ui.decorationSel, delegate(Response res)
		{
			SetLunchBoxResponseDto set_lb_res = res.Object as SetLunchBoxResponseDto;
			if (set_lb_res != null && set_lb_res.status == OperationStatus.Success)
			{
				Player.Instance.UserState.Dto.LunchBoxSelection = PlayerHelper.CloneLunchBox(lunchbox_ui.lunchBoxSel); // Store cached data
				PlayerState ps = Player.Instance.UserState;
				LunchBoxItemDto item = lunchbox_ui.lunchBoxSel[0];
				PlayerSummaryDto summaryDto = ps.Summary;
				summaryDto.MainHero = InventoryHelper.GetCharacter(ps.Dto.Inventory, item.MainCharacter);
				summaryDto.SubHero = InventoryHelper.GetCharacter(ps.Dto.Inventory, item.SubCharacter);
				summaryDto.DecorationSelection = PlayerHelper.CloneDecorationSelection(lunchbox_ui.decorationSel);

				Player.SyncToOfflinePlayer(Player.Instance.UserState);

				Localization localization = GameData.Instance.Localization;
				RemoveEventClick();
				string ribbon_text = localization.Get(eLocalizationId.UI_LUNCH_BOX_UPDATE_SUCCESS);
				PlayRibbonText(ribbon_text, Vector3.zero, selectedElementType, 1.5f
				               , () 
				               => GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_LUNCH_BOX, eGUI_Control.GUI_NORMAL, true));

				WorldHud.Instance.RefreshLunchBox();
			}
			else
			{
				GameStateManager.Instance.SetConnectionErrorGameState();
			}
			
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
		}, null);
	}

	/// <summary>
	/// Called by centerBox after its slots change. With neither slot filled, the no-characters text
	/// shows. With a main but no sub, the no-sub text and the animated pointer show. The no-sub
	/// text also shows when there is a main but no decorations.
	/// </summary>
	private void OnCharacterValidate(bool hasMain, bool hasSub, bool isMainHero, bool isSubHero)
	{
		int decoCount = centerBox.decoSlot.GetDecorations().Count;

		txtNoChars.SetActive(!hasMain && !hasSub);
		txtNoSubChar.SetActive(hasMain && (!hasSub || decoCount == 0));
		btnSubCharPointer.transform.parent.parent.gameObject.SetActive(hasMain && !hasSub);

		if (hasMain)
		{
			if (!hasSub) { btnSubCharPointer.animation.Play(); }
		}
	}

	/// <summary>
	/// In the hero or monster tab with an empty collection list, the gacha button replaces auto set
	/// and is styled for that kind: white background and brown text for heroes, gold background and
	/// white text for monsters. It also shows the next character in line. Otherwise only auto set
	/// shows.
	/// </summary>
	private void RefreshGacha(DisplayOption displayOption, int heroCount, int monsterCount)
	{
		if (btnGacha == null)
			return;

		bool isActive = ((displayOption == DisplayOption.heroes || displayOption == DisplayOption.monsters) &&
		                 collectionPanel.GetItemCount() == 0);
		bool isHeroGachaScreen = (displayOption == DisplayOption.heroes);

		btnGacha.SetActive(isActive);
		btnAutoSet.SetActive(!isActive);

		if (!isActive)
		{
			return;
		}

		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		CharacterData charData = GameData.Instance.CharacterData;
		eCharacterId nextCharInLine = GachaHelper.GetNextCharacterInLine(inventory, isHeroGachaScreen, charData);
		
		btnGachaSprite.textureInfo = btnGacha.atlas.GetTextureInfoByName(isHeroGachaScreen ? "Gacha_Hero" : "Gacha_Monster");
		if (isHeroGachaScreen)
		{
			btnGachaBackgroundWhite.gameObject.SetActive(true);
			btnGachaBackgroundGold.gameObject.SetActive(false);
			btnGacha.label.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
		}
		else
		{
			btnGachaBackgroundWhite.gameObject.SetActive(false);
			btnGachaBackgroundGold.gameObject.SetActive(true);
			btnGacha.label.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
		}
		gachaCharIcon.SetVisualRank(nextCharInLine, 1);
		gachaGraphicFont.SetState(isHeroGachaScreen ? 0 : 1);

		if (btnGachaPulsateAnim != null)
		{ StopCoroutine(btnGachaPulsateAnim); }
		btnGachaPulsateAnim = StartCoroutine(TransformUtils.AnimPulsate(
		btnGacha.transform, Vector3.one, new Vector3(1.05f, 1.05f, 1f), 2f));
	}
	
	/// <summary>
	/// The like counts live in static fields, so a value other than -1 means they are already
	/// loaded and only the button is redrawn. Otherwise it fetches from the server. A RewardGained
	/// of 0 or more queues one reward screen per level from RewardGained down to owned + 1; for
	/// example, owned 2 and gained 4 gives levels 4 and 3. The owned amount is then raised to
	/// RewardGained.
	/// </summary>
	private void LoadLikeStatus()
	{
		if (currentLikeCount != -1) // Cached
		{
			UpdateLikeButton();
			return;
		}
		
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
		
		Connection.Instance.Server.CheckForLikedReward(Player.Instance.UserState.Summary.PlayerId, delegate(Response response)
			{
				CheckForLikedRewardResponseDto res_obj = response.Object as CheckForLikedRewardResponseDto;

				currentLikeCount = res_obj.CurrentLikeCount;
				nextRewardLikeCount = res_obj.NextRewardLikeCount;
				UpdateLikeButton();
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

				if (res_obj.RewardGained >= 0)
				{
					InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
					eSkillId boostId = eSkillId.DECORATION_LIKES_BOOST;
					BoostDto oldBoost = inventory.DecorationBoosts.Find(b => b.Id == boostId);
					if (oldBoost == null)
					{
						// Creates the boost entry when missing so that its Amount, read as owned
						// level, can be raised below.
						oldBoost = new BoostDto();
						oldBoost.Id = boostId;
						inventory.DecorationBoosts.Add(oldBoost);
					}

					GuiManager.Instance.ForceFetchQueuedPanel(true);
					bool lastScreen = true;
					for (int reward_lv = res_obj.RewardGained; reward_lv >= oldBoost.Amount + 1; reward_lv--)
					{
						medalShop.OnPurchaseSuccessEvent(boostId, reward_lv);
						newFlags.UpdateNewDecoration(boostId, reward_lv, true);
						GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_DECORATION_NOTHING, 
						    eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, panel =>
						    {
						        UIDecorationNothing ui = panel as UIDecorationNothing;
						        if (ui != null)
						        {
						            ui.isInfoScreen = false;
						            ui.lv = reward_lv;
						            if (lastScreen)
						            {
						                ui.evOnPopped += () =>
									    {
									        GuiManager.Instance.ForceFetchQueuedPanel(false);
									    };
						            }
						        }
						    });
						lastScreen = false;
					}
					oldBoost.Amount = res_obj.RewardGained;
					RefreshNewDecorationCount();
					medalShop.AllowAutoScroll = true;
				}
			}, delegate(ErrorResponse error)
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);				
			return false; // false means parent will handle this error
		});
	}

	/// <summary>
	/// Shows "current / next". A next count of -1 shows the max level text and disables the like
	/// button.
	/// </summary>
	private void UpdateLikeButton()
	{
		txtLikeCurrent.SetText(currentLikeCount.ToString());
		string likeStatus = string.Format("/ {0}",
		    nextRewardLikeCount == -1
		    ? GameData.Instance.Localization.Get(eLocalizationId.UI_MAX_LV)
		    : nextRewardLikeCount.ToString());
		txtLikeTotal.SetText(likeStatus);
		
		if (nextRewardLikeCount == -1)
		{
			btnLike.isEnabled = false;
		}
	}
	/// <summary>
	/// Static, so the values outlive this panel and are shared by later instances. -1 means not
	/// loaded yet for the current count and max level for the next count.
	/// </summary>
	private static int currentLikeCount = -1;
	private static int nextRewardLikeCount = -1;
	
	/// <summary>
	/// Keeps the ribbon's own z and tints its background with the element colour. It then runs the
	/// fade animation, which calls action when done.
	/// </summary>
	private void PlayRibbonText(string msg, Vector3 spawnPos, eElementTypeId elementId, float duration, Action action = null)
	{
		ribbonMsg.SetActive(true);
		ribbonMsg.SetText(msg);
		spawnPos.z = ribbonMsg.transform.localPosition.z;
		ribbonMsg.transform.localPosition = spawnPos;
		ribbonBg.color = ElementColor.GetHSLColor(elementId);

		StartCoroutine(PlayRibbonTextAnim(duration, action));
		AudioUtils.FireCustomEvent("GachaCollectedChara01");
	}

	/// <summary>
	/// Fades the ribbon in over 0.5 s while moving it up 2 units per frame, then holds for the rest
	/// of duration. For example, 1.5 gives a 1 s hold. It then hides the ribbon, re-enables input
	/// and calls action.
	/// </summary>
	private IEnumerator PlayRibbonTextAnim(float duration, Action action)
	{
		float time = 0f;
		Color endColor = ribbonBg.color;
		Color startColor = endColor;
		startColor.a = 0;

		float fadeDur = .5f;

		while (time < fadeDur)
		{
			float mid = time / fadeDur;
			ribbonBg.color = Color.Lerp(startColor, endColor, mid);
			ribbonMsg.SetColor(Color.Lerp(Color.clear, Color.white, mid));
			ribbonMsg.transform.localPosition += Vector3.up * 2f;

			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
		}
		ribbonBg.color = endColor;
		ribbonMsg.SetColor(Color.white);

		duration -= fadeDur;
		if (duration > 0f)
		{
			yield return new WaitForSeconds(duration);
		}
		ribbonMsg.SetActive(false);
		InputManager.Instance.Enabled = true;

		if (action != null)
		{
			action();
		}
	}

	/// <summary>
	/// heroes and monsters pick the character list, decorations and medalShop are the two medal tab
	/// views, and heroes is the default.
	/// </summary>
	public enum DisplayOption
	{
		heroes,
		monsters,
		decorations,
		medalShop
	}
}
