/*
 * Popup shown before entering the gacha screen. It has a tutorial variant with language-specific
 * art, and a normal variant with a row of hero or monster icons. Initialize must run before the
 * panel is shown, because OnPreShow and the OK handler read the mode flags it stores. OnPushed and
 * OnPopped attach and detach the OK handler. Clicking OK opens the gacha panel, purging this one,
 * and hands the hero/monster mode and tutorial flag to that panel and to the transition
 * background.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIGachaTime : UIPanel
{
	public UIButton btnOK;
	public UITextMeshShadow textTitle;
	public UITextIcon textDescription;
	public ex3DSprite heroGacha;
	public ex3DSprite monsterGacha;
	public UICharacterIcon[] characterArray;

	bool isShowHeroGacha;

	public GameObject characterArrayContainer;

	public SpriteRenderer tutorial_en;
	public SpriteRenderer tutorial_ja;
	bool isTutorial;

	public UIGachaTime()
	{
	}

	public void Initialize(bool isHeroGacha, bool isTutorial)
	{
		this.isShowHeroGacha = isHeroGacha;
		this.isTutorial = isTutorial;

		if(isTutorial) {
			heroGacha.gameObject.SetActive(false);
			monsterGacha.gameObject.SetActive(false);

			// Japanese art is used only when the current language is ja; any other language gets
			// the English art, and the unused renderer is always hidden.
			SpriteRenderer use_renderer = GameData.Instance.currentLanguage == eLanguages.ja ? tutorial_ja : tutorial_en;
			SpriteRenderer other_renderer = use_renderer == tutorial_ja ? tutorial_en : tutorial_ja;

			use_renderer.gameObject.SetActive(true);
			other_renderer.gameObject.SetActive(false);

			// The tutorial hides the close button, icon row and description, so OK is the only way
			// forward.
			btnClose.SetActive(false);
			characterArrayContainer.SetActive(false);
			textDescription.SetActive(false);

			textTitle.SetText(GameData.Instance.Localization.Get(eLocalizationId.EnumName_HeroGachaTime));
		}
		else {
			heroGacha.gameObject.SetActive(isShowHeroGacha);
			monsterGacha.gameObject.SetActive(!isShowHeroGacha);

			// The loop runs over the returned list's count, so icons past its end keep whatever
			// they showed before.
			List<eCharacterId> characterList = UIGacha_newCharacterCollection.GetDisplayList(isShowHeroGacha, characterArray.Length, true);
			for (int i = 0; i < characterList.Count; i++) {

				eCharacterId char_id = characterList[i];

				characterArray[i].Set(char_id, 1, false);
			}
		}

		// The seen flag is set in both variants, chosen by the hero/monster argument even during
		// the tutorial.
		if (isShowHeroGacha) {
			World.isSeenHeroGachaPopup = true;
		} else {
			World.isSeenMonsterGachaPopup = true;
		}
	}

	public override void OnPushed()
	{
		base.OnPushed();
		
		btnOK.AddUniqueEventHandler(OnBtnOKClicked);
	}

	public override void OnPopped()
	{
		base.OnPopped();
		
		// Detaching here means clicks after the panel is popped no longer open the gacha screen.
		btnOK.evClick -= OnBtnOKClicked;
	}
	
	public override void OnPreShow()
	{
		base.OnPreShow();

		// In the tutorial the title was already set in Initialize, and the description is hidden,
		// so both are left alone.
		if(!isTutorial) {
			textTitle.SetText(eLocalizationId.EnumName_GachaTime);
			textDescription.SetText(eLocalizationId.EnumName_GTTContents, UITextIcon.eHintBubble.WHITE_BUBBLE);
		}
	}

	void OnBtnOKClicked(UIButton src)
	{
		AudioUtils.OnlyPlaylistController.TriggerPlaylistClip("BGM_GACHA_SCREEN_00");

		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_GACHA, eGUI_Control.GUI_PURGE_PREVIOUS, (panel) => {
			var gecko = panel as UIGacha;
			if (gecko != null) {
				// The gacha panel receives 1 for hero and -1 for monster, while the transition
				// background below uses 1 and 2.
				gecko.ForceHeroMonsterGachaScreen = isShowHeroGacha ? 1 : -1;
				gecko.IsTutorialFreeSpin = isTutorial;
			}
		}, "TransitionCircleTeethBg", (t) => {
			var tt = t as UITransitionPackageWithBg;
			if (tt != null) {
				tt.gachaBg.Refresh(isShowHeroGacha ? 1 : 2);
			}
		});
	}
}
