/*
 * Runs an error popup as a game state: input is switched off on focus and a modal dialog is shown.
 * If the GameStateManager's async operation was still running when this state was built, the popup
 * is held back until Update sees that operation finish; then it clears the manager's async
 * reference and shows the popup. The popup's callback opens the store page when the pressed label
 * matches the localized update message, and otherwise reboots the game.
 */
using UnityEngine;
using System;
using Store.Model;
using TelreVo.Game.Shared;

public class ErrorGameState : GameState
{
	private string Title;
	private string ErrorMessage;
	private string ButtonLabel;
    private bool WaitForAsyncEnd;

	public ErrorGameState(string title, string message, string buttonlabel)
	{
		Title = title;
		ErrorMessage = message;
		ButtonLabel = buttonlabel;
        // Checked once, at construction, so OnFocus shows the popup at once only when no load was
        // pending then.
        WaitForAsyncEnd = GameStateManager.Instance.async != null && !GameStateManager.Instance.async.isDone;
	}

	public override void OnFocus()
	{
		if (TelreVo.InputManager.Instance != null) 
		{
			TelreVo.InputManager.Instance.Enabled = false;
		}
        if (!WaitForAsyncEnd)
        {
		    UIModalPopup.Show(Title, ErrorMessage, ButtonLabel, OnOK);
        }
	}

    public override void Update(float deltaT)
    {
        base.Update(deltaT);
        if (WaitForAsyncEnd)
        {
            if (GameStateManager.Instance.async.isDone)
            {
                WaitForAsyncEnd = false;
                GameStateManager.Instance.async = null;
		        UIModalPopup.Show(Title, ErrorMessage, ButtonLabel, OnOK);
            }
        }
    }

	void OnOK(string btnLabel)
	{
		// Without localization the label cannot be compared, so any press reboots.
		if (GameData.Instance == null || GameData.Instance.Localization == null) {
			GameStateManager.Instance.Reboot ();
			return;
		}
		String localizedUpdate = GameData.Instance.Localization.Get(eLocalizationId.UI_INAPP_UPDATE_POPUP_MESSAGE);
		if (btnLabel == localizedUpdate)
		{
			AndroidNative.openAppUrl("market://details?id=" + "sg.telrevo.chubi", "http://play.google.com/store/apps/details?id=" + "sg.telrevo.chubi");
		}
		else
		{
			GameStateManager.Instance.Reboot();
		}
	}
}
