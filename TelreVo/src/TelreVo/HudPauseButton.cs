using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// The stage HUD's pause button (Hud.btnSettings): opens the settings panel in its puzzle context, which pauses
	/// the stage until it is closed (resume) or its quit or retry is confirmed.
	/// </summary>
	public class HudPauseButton : MonoBehaviour
	{
		void Start()
		{
			GetComponent<UIButton>().AddUniqueEventHandler(OnClick);
		}

		private void OnClick(UIButton src)
		{
			if (Stage.Current == null || Stage.Current.State != StageState.Play)
				return;

			GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_SETTING, eGUI_Control.GUI_NORMAL, p => ((UISetting)p).context = UISetting.eUISettingContext.Puzzle);
		}
	}
}
