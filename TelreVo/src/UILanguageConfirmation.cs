/*
 * Asks the player to confirm a language change. `Initialize` places a copy of the chosen language
 * button as a preview. On confirm, the panel stores both the old and the new language in player
 * preferences and reboots the game so the new language takes effect.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UILanguageConfirmation : UIPanel {

	public UIButton btnConfirm;
	public UITextMeshShadow textTitle;
	public UITextMeshShadow textConfirmation;
	private GameObject chosenLanguageObject;
    private eLanguages eLang;
    
	public UILanguageConfirmation (){}

	public void Initialize(GameObject selected, eLanguages eLang) {
		// Each call to `Initialize` adds another copy under this panel, at (0, 150) with the
		// source's z.
		chosenLanguageObject = UnityEngine.Object.Instantiate(selected) as GameObject;
		chosenLanguageObject.transform.parent = this.transform;
		chosenLanguageObject.transform.localPosition = new Vector3(0, 150, selected.transform.localPosition.z);
        this.eLang = eLang;
	}

	public override void OnPreShow()
	{
		base.OnPreShow();
		textTitle.SetText(eLocalizationId.MSG_AFTER_REBOOT, 500, null);
		textConfirmation.SetText(eLocalizationId.MSG_CHANGE_LANGUAGE_MENU_RELOAD, 860, null);
	}
	
	public override void OnPushed()
	{
		base.OnPushed();
		btnConfirm.AddUniqueEventHandler(onBtnConfirmClick);
	}
	
	public override void OnPopped()
	{
		base.OnPopped();
		btnConfirm.evClick -= onBtnConfirmClick;
	}
	
	void onBtnConfirmClick(UIButton src) {
        // before set, get it
        eLanguages previousLanguage = GameData.Instance.currentLanguage;
        // set pref
        PlayerPreference.Set(PlayerPreference.ePreferences.previousLanguage, previousLanguage.ToString());
        PlayerPreference.Set(PlayerPreference.ePreferences.language, eLang.ToString());

        // 게임 재시작
        GameStateManager.Instance.Reboot();
    }

}
