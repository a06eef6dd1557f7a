/*
 * Runs the settings pause screen in one of two contexts. On the map it shows sound and music
 * toggles, the player ID with a copy button, and buttons that open the help, privacy, language and
 * purchase-history panels. Inside a stage it shows the coin and cleared-block counts, with retry
 * and quit buttons. OnPushed attaches the click handlers for the current context, OnPreShow sets
 * the texts and toggle states, OnShow fills in the player ID, and OnPopped detaches the same
 * handlers. Retry and quit first ask for confirmation and then go through LoadMainScene, or
 * through MultiplayerManager when a multiplayer game is being left. A group of coroutines posts
 * the player ID to admin endpoints and reboots the game when a request returns no error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelreVo;
using TelreVo.Game;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using UnityEngine;

/// <summary>
/// Extends UIPause but replaces its close handler with one that closes only the top panel (see
/// OnPushed).
/// </summary>
public class UISetting : UIPause
{
    /// <summary>
    /// Chooses which group of serialized widgets gets wired and filled: Map widgets are touched
    /// only in Map, Puzzle widgets only in Puzzle.
    /// </summary>
    public enum eUISettingContext
    {
        Map,
        Puzzle,
    }

    /// <summary>
    /// Read by OnPreShow, OnPushed and OnPopped; it must be set before the panel is pushed and left
    /// unchanged until it is popped, or OnPopped detaches a different handler set from the one
    /// OnPushed attached.
    /// </summary>
    public eUISettingContext context = eUISettingContext.Map;

    /* Map UI */
    public UIButton btnSound;
    /// <summary>
    /// Each audio setting has an on and an off button that share one handler, and exactly one
    /// button of each pair is visible at a time.
    /// </summary>
    public UIButton btnSoundOff;
    public UIButton btnMusic;
    public UIButton btnMusicOff;
    public UITextMeshShadow playerId;
    public UIButton btnHelp;
    public UIButton btnPrivacySetting;
    public UIButton btnLanguage;
    public UIButton btnPurchaseHistory;
    public UIButton btnCopy;

    /* Puzzle UI */
    public UITextMeshShadow ribbonMsg;
    public UITextMeshShadow textCoinTitle;
    public UITextMeshShadow textBlockTitle;
    public UITextMeshShadow textCoinCount;
    public UITextMeshShadow textBlockCount;
    public UIButton btnQuit;
    public UIButton btnRetry;

    /// <summary>
    /// Hidden by OnPushed whenever it is assigned.
    /// </summary>
    public GameObject cheatButtonContainer;
    public UIButton testClearAppRequests;
    public UIButton testStrings;
    public UIButton testMoney;
    public UIButton testAppRequestSend;
    public UIButton testAppRequestAskFor;
    public UIButton testClaimCode;
    public UIButton testUnlockMultiplayer;
    public UIButton testGiveElixir;
    public UIButton testCharacters;
    public UIButton testStages;
    public UIButton testSendFriendRequest;
    public UIButton forceOpenInbox;
    public UIButton testLockMultiplayer;
    public UIButton testEndGame;

    public UIFacebookLogin facebookLogin;

    /// <summary>
    /// Base address for the admin requests when Connection is not configured as Local; "/chubi" is
    /// appended to it before the endpoint path.
    /// </summary>
    private const string adminUrl = "http://203.0.113.10";

    // Callback
    private ValueBoolEventHandler callback;
    /// <summary>
    /// The player ID without its "player_" text, set in OnShow; the copy button places this value
    /// on the clipboard.
    /// </summary>
    private string displayPlayerId;

    public override void OnPreShow()
    {
        base.OnPreShow();

        // Visibility is rebuilt from the saved mute flags on every show, because the click
        // handlers only flip the current state of the buttons.
        if (!AudioUtils.MixerMuted)
        {
            btnSound.SetActive(true);
            btnSoundOff.SetActive(false);
        }
        else
        {
            btnSound.SetActive(false);
            btnSoundOff.SetActive(true);
        }

        if (!AudioUtils.PlaylistsMuted)
        {
            btnMusic.SetActive(true);
            btnMusicOff.SetActive(false);
        }
        else
        {
            btnMusic.SetActive(false);
            btnMusicOff.SetActive(true);
        }

        Localization localization = GameData.Instance.Localization;

        // Width cap passed along with the localized button labels; the purchase-history label is
        // set without it.
        float maxWidth = 360.0f;
        switch (context)
        {
            case eUISettingContext.Map:
                facebookLogin.Initialize(true, false); // Using sync because this a modal
                btnHelp.SetText(localization.Get(eLocalizationId.MgSet_Help), maxWidth);
                btnPrivacySetting.SetText(localization.Get(eLocalizationId.Privacy_Label), maxWidth);
                btnLanguage.SetText(localization.Get(eLocalizationId.MgSet_Inspection), maxWidth);
                btnPurchaseHistory.SetText(localization.Get(eLocalizationId.Purchase_History_Label));
                break;
            case eUISettingContext.Puzzle:
                // Both counts are read from Stage.Current, so the Puzzle context needs a running
                // stage.
                textCoinCount.SetText(Stage.Current.Coins.ToString());
                textBlockCount.SetText(Stage.Current.TotalBlocksCleared.ToString());
                textCoinTitle.SetText(localization.Get(eLocalizationId.Demage_SpecialCoins));
                textBlockTitle.SetText(localization.Get(eLocalizationId.MgSet_NumBlocksCleared));

                btnRetry.SetText(localization.Get(eLocalizationId.MgSet_Replay), maxWidth);
                btnQuit.SetText(localization.Get(eLocalizationId.MgSet_EndGame), maxWidth);

                // Multiplayer has no replay, so the retry button is hidden and quit is centred at
                // x = 0.
                if (World.IsMultiplayer)
                {
                    btnRetry.SetActive(false);
                    btnQuit.SetPosX(0.0f);
                }

                break;
        }
    }

    public override void OnPushed()
    {
        base.OnPushed();

        // base.OnPushed must run first so that the UIPause handler is already attached when it is
        // removed here.
        btnClose.RemoveEventHandler(_OnBtnCloseClick); // There is UIPause already attach UIPause.cs
        btnClose.AddUniqueEventHandler(OnBtnCloseClick);

        // OnPopped removes exactly these handlers with -=, so any handler added here needs a
        // matching removal there.
        btnSound.AddUniqueEventHandler(OnBtnSoundClick);
        btnMusic.AddUniqueEventHandler(OnBtnMusicClick);
        btnSoundOff.AddUniqueEventHandler(OnBtnSoundClick);
        btnMusicOff.AddUniqueEventHandler(OnBtnMusicClick);

        switch (context)
        {
            case eUISettingContext.Map:
                btnHelp.AddUniqueEventHandler(onBtnHelpClick);
                btnPrivacySetting.AddUniqueEventHandler(onBtnPrivacySettingClick);
                btnLanguage.AddUniqueEventHandler(OnBtnLanguageClick);
                btnPurchaseHistory.AddUniqueEventHandler(OnPurchaseHistoryClicked);
                btnCopy.AddUniqueEventHandler(OnBtnCopyClick);
                testUnlockMultiplayer.AddUniqueEventHandler(OnTestUnlockMultiplayerClicked);
                break;
            case eUISettingContext.Puzzle:
                btnQuit.AddUniqueEventHandler(OnBtnQuitClick);
                btnRetry.AddUniqueEventHandler(OnBtnRetryClick);
                // In a multiplayer stage, pushing this panel immediately pops the top game state
                // and calls JobManager.Unpause.
                if (World.IsMultiplayer)
                {
                    GameStateManager.Instance.Pop();
                    JobManager.Unpause();
                }

                break;
        }
        if (cheatButtonContainer != null)
        {
            cheatButtonContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Mirrors OnPushed. It is also called directly from the quit and retry confirmations before
    /// the scene changes.
    /// </summary>
    public override void OnPopped()
    {
        base.OnPopped();
        btnClose.evClick -= OnBtnCloseClick;
        btnSound.evClick -= OnBtnSoundClick;
        btnSoundOff.evClick -= OnBtnSoundClick;
        btnMusic.evClick -= OnBtnMusicClick;
        btnMusicOff.evClick -= OnBtnMusicClick;
        switch (context)
        {
            case eUISettingContext.Map:
                btnHelp.evClick -= onBtnHelpClick;
                btnPrivacySetting.evClick -= onBtnPrivacySettingClick;
                btnLanguage.evClick -= OnBtnLanguageClick;
                btnPurchaseHistory.evClick -= OnPurchaseHistoryClicked;
                btnCopy.evClick -= OnBtnCopyClick;
                testUnlockMultiplayer.evClick -= OnTestUnlockMultiplayerClicked;
                // Matches the facebookLogin.Initialize call that OnPreShow makes only in the Map
                // context.
                facebookLogin.OnRemove();
                break;
            case eUISettingContext.Puzzle:
                btnQuit.evClick -= OnBtnQuitClick;
                btnRetry.evClick -= OnBtnRetryClick;
                break;
        }
        if (testUnlockMultiplayer != null)
        {
            testUnlockMultiplayer.evClick -= OnTestUnlockMultiplayerClicked;
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        var id = Player.Instance.UserState.Summary.PlayerId;
        if (!string.IsNullOrEmpty(id))
        {
            // Replace removes every occurrence of the text, not only a leading one; for example,
            // "player_12345" is shown as "ID : 12345". If the ID is empty, the label and
            // displayPlayerId are left unchanged.
            displayPlayerId = id.Replace("player_", string.Empty);
            playerId.SetText("ID : " + displayPlayerId);
        }
    }

    public override void OnFocus()
    {
        base.OnFocus();
        if (facebookLogin != null) facebookLogin.Refresh();
    }

    /// <summary>
    /// Closes the top panel, queues a StartStageOpen sequence when a stage is given, pops the game
    /// state, restarts the map music, shuts down the stage, then loads "Main" with a new
    /// WorldGameState. Quit passes eStageId.NULL, so no stage is queued; retry passes the current
    /// stage's ID.
    /// </summary>
    private void LoadMainScene(eStageId stage_id)
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);

        if (stage_id != eStageId.NULL)
        {
            StartStageOpen ss = new StartStageOpen();
            ss.StageId = stage_id;
            SequenceManager.Instance.AddSequence(ss);
        }
        GameStateManager.Instance.Pop();
        StartMapMusic();
        Stage.Current.Shutdown();

        GameStateManager.Instance.LoadStage("Main", new WorldGameState());
    }

    /// <summary>
    /// Shows the ribbon at spawnPos while keeping the ribbon's own z, starts the fade coroutine and
    /// fires a custom audio event. The action runs only after the ribbon is hidden.
    /// </summary>
    private void PlayRibbonText(Vector3 spawnPos, float duration, Action action = null)
    {
        ribbonMsg.SetActive(true);
        ribbonMsg.SetText(eLocalizationId.Ribbon_JpNicknameCopyMessage);
        spawnPos.z = ribbonMsg.transform.localPosition.z;
        ribbonMsg.transform.localPosition = spawnPos;

        // We only to able to attach IEnumerator from Monobehavior or IManager
        StartCoroutine(PlayRibbonTextAnim(duration, action));

        AudioUtils.FireCustomEvent("GachaCollectedChara01");
    }

    /// <summary>
    /// Fades the ribbon in over 0.5 s, moving it up 2 units each frame, then holds it and hides it.
    /// The duration includes the fade: a value of 1.5 gives a 1.0 s hold, and 0.5 or less gives no
    /// hold. At 60 fps the fade lasts about 30 frames, which moves the ribbon about 60 units.
    /// </summary>
    private IEnumerator PlayRibbonTextAnim(float duration, Action action)
    {
        const float fadeDur = 0.5f;

        float time = 0f;
        while (time < fadeDur)
        {
            float mid = time / fadeDur;
            ribbonMsg.SetColor(Color.Lerp(Color.clear, Color.white, mid));
            ribbonMsg.transform.localPosition += Vector3.up * 2f;

            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }

        // The loop exits before the lerp reaches 1, so full white is set explicitly here.
        ribbonMsg.SetColor(Color.white);

        duration -= fadeDur;

        if (duration > 0f)
            yield return new WaitForSeconds(duration);

        ribbonMsg.SetActive(false);

        // Invoke the callback if was specified
        if (action != null)
            action();
    }

    private void OnBtnCloseClick(UIButton src)
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
    }

    private void OnBtnLanguageClick(UIButton src)
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_LANGUAGE, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
    }

    private void OnBtnCopyClick(UIButton src)
    {
        // The clipboard is set only when the ribbon animation ends, 1.5 s after the click.
        PlayRibbonText(Vector3.zero, 1.5f, () => UniPasteBoard.SetClipBoardString(displayPlayerId));
    }

    private void OnBtnSoundClick(UIButton src)
    {
        // Flips and saves the mixer mute flag, then swaps which button of the pair is visible. The
        // click sound plays only when sound ends up unmuted, so turning sound off makes no sound.
        bool mixerMute = AudioUtils.MixerMuted;
        AudioUtils.MixerMuted = !mixerMute;
        AudioUtils.SavePreferences();

        btnSound.SetActive(!btnSound.activeSelf());
        btnSoundOff.SetActive(!btnSoundOff.activeSelf());

        if (!AudioUtils.MixerMuted)
        {
            AudioUtils.FireCustomEvent("PlayBtn");
        }
    }

    /// <summary>
    /// Works like the sound toggle but for the playlists, and plays no click sound.
    /// </summary>
    private void OnBtnMusicClick(UIButton src)
    {
        bool playlistsMuted = AudioUtils.PlaylistsMuted;
        AudioUtils.PlaylistsMuted = !playlistsMuted;
        AudioUtils.SavePreferences();

        btnMusic.SetActive(!btnMusic.activeSelf());
        btnMusicOff.SetActive(!btnMusicOff.activeSelf());
    }

    /// <summary>
    /// Single-player uses the game-over confirmation text; in multiplayer the message depends on
    /// whether the current player's role is EMR_SERVER.
    /// </summary>
    private void OnBtnQuitClick(UIButton src)
    {
        string title = GameData.Instance.Localization.Get(eLocalizationId.Dailog_label);
        eLocalizationId finishGameId = eLocalizationId.MgSet_GameOverConfirmMsg_Title_Case;
        if (World.IsMultiplayer)
        {
            finishGameId = MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER ? eLocalizationId.MgSet_MultiplayerRoom_EndGame : eLocalizationId.MgSet_MultiplayerClient_EndGame;
        }
        string message = GameData.Instance.Localization.Get(finishGameId);
        // The first delegate performs the quit; the last one only closes the top panel.
        UIMessageBox.Open(
                title
                , message
                , false
                , delegate()
                {
                    Analytics.LogEvent(AnalyticsEvent.QuitStage.ToString().ToUpper(),1,null);
                    // Purges every panel, then detaches this panel's handlers through OnPopped
                    // before leaving the stage.
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL);
                    OnPopped();
                    if (World.IsMultiplayer)
                    {
                        // Sends the leave action and records the player's role as
                        // MultiplayerSelectedMode, then GoToMain is given StartMapMusic to run.
                        MultiplayerManager.Instance.SendActLeaveGame();
                        // Showing exit menu
                        World.MultiplayerSelectedMode = (int) TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole;

                        MultiplayerManager.Instance.GoToMain(StartMapMusic);
                    }
                    else
                    {
                        LoadMainScene(eStageId.NULL);
                    }
                }
                , null
                ,delegate()
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
                }
        );
    }

    /// <summary>
    /// Logs the same QuitStage analytics event as quit, then reloads through LoadMainScene with the
    /// current stage's ID so a StartStageOpen for that stage is queued.
    /// </summary>
    private void OnBtnRetryClick(UIButton src)
    {
        string title = GameData.Instance.Localization.Get(eLocalizationId.MgSet_Replay);
        string message = GameData.Instance.Localization.Get(eLocalizationId.MgSet_GameOverConfirmMsg_Title_Case);

        UIMessageBox.Open(
                title
                , message
                , false
                , delegate()
                {
                    Analytics.LogEvent(AnalyticsEvent.QuitStage.ToString().ToUpper(),1,null);
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL);
                    OnPopped();
                    LoadMainScene(Stage.Current.Resource.Id);
                }
                , null
                , delegate()
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
                }
        );
    }

    /// <summary>
    /// Switches to the "bgm.of.full.course.main" playlist only when a different playlist is active;
    /// either way it then plays "BGM_MAP_DEFAULT_00" through PlayInSequence.
    /// </summary>
    private void StartMapMusic()
    {
        // Could be come from /MULTIPLAYER menu so we need to reset the playlist
        if (AudioUtils.OnlyPlaylistController.PlaylistName == "bgm.of.full.course.main")
        {
            AudioUtils.PlayInSequence(true, new[] { "BGM_MAP_DEFAULT_00" });
        }
        else
        {
            AudioUtils.OnlyPlaylistController.ChangePlaylist("bgm.of.full.course.main", false);
            AudioUtils.PlayInSequence(true, new[] { "BGM_MAP_DEFAULT_00" });
        }
    }

    private void StartMpMapMusic()
    {
        MultiplayerManager.Instance.StartMultiplayerMapMusic(true);
    }

    private void onBtnTutorialClick(UIButton src)
    {
        GameStateManager.Instance.LoadStageTutorial();
    }

    private void onBtnHelpClick(UIButton src)
    {
        var gui = GuiManager.Instance;
        // The init callback casts the opened panel to UIClaimCode and gives it WebHostUrl + "/" +
        // currentLanguage + "/chubiHelp", so GUI_CLAIM_CODE must open a UIClaimCode.
        Action<UIPanel> init = (panel) => ((UIClaimCode)panel).Initialize(Connection.Instance.WebHostUrl + "/" + GameData.Instance.currentLanguage + "/chubiHelp");
        gui.OpenUIPanel(eGUI_Id.GUI_CLAIM_CODE, eGUI_Control.GUI_NORMAL, init);
    }

    private void onBtnPrivacySettingClick(UIButton src)
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_PRIVACY_SETTING, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
    }

    private void ResetPlayer(UIButton src)
    {
        StartCoroutine(SendReset());
    }

    private void GiveMoney(UIButton src)
    {
        StartCoroutine(SendMoney());
    }

    /// <summary>
    /// Posts the player ID as the form field "PlayerId" and waits for the WWW request. It is the
    /// only admin request that also clears all PlayerPreference data before rebooting, and it does
    /// both only when the request returns no error.
    /// </summary>
    private IEnumerator SendReset()
    {
        WWWForm body = new WWWForm();
        body.AddField("PlayerId", Player.Instance.UserState.Summary.PlayerId);

        Debug.Log("Reset request /AdminDeleteUser");
        // A Local connection sends the request to Connection.Instance.Url; any other configuration
        // sends it to adminUrl + "/chubi".
        string address = Connection.Instance.address == Connection.Config.Local ? Connection.Instance.Url : adminUrl + "/chubi";
        WWW sender = new WWW(address + "/AdminDeleteUser", body);

        yield return sender;

        if (sender.error == null)
        {
            PlayerPreference.DeleteAll();
            GameStateManager.Instance.Reboot();
        }
    }

    /// <summary>
    /// Takes the endpoint path as an argument, for example "/AdminDeleteUser", and on success
    /// reboots without clearing any preferences.
    /// </summary>
    private IEnumerator SendPlayerIdRequest(string path)
    {
        WWWForm body = new WWWForm();
        body.AddField("PlayerId", Player.Instance.UserState.Summary.PlayerId);

        Debug.Log("Reset request " + path);
        string address = Connection.Instance.address == Connection.Config.Local ? Connection.Instance.Url : adminUrl + "/chubi";
        WWW sender = new WWW(address + path, body);

        yield return sender;

        if (sender.error == null)
        {
            GameStateManager.Instance.Reboot();
        }
    }

    /// <summary>
    /// Calls "/AdminShowMeMoney" and reboots on success; no response data is read.
    /// </summary>
    private IEnumerator SendMoney()
    {
        WWWForm body = new WWWForm();
        body.AddField("PlayerId", Player.Instance.UserState.Summary.PlayerId);

        Debug.Log("Reset request /AdminShowMeMoney");

        string address = Connection.Instance.address == Connection.Config.Local ? Connection.Instance.Url : adminUrl + "/chubi";
        WWW sender = new WWW(address + "/AdminShowMeMoney", body);

        yield return sender;

        if (sender.error == null)
        {
            GameStateManager.Instance.Reboot();
        }
    }

    private void OnTestUnlockMultiplayerClicked(UIButton src)
    {
        StartCoroutine(UnlockMultiplayer());
    }

    /// <summary>
    /// Clears the viewed flag for the multiplayer popup. After the message box callback runs, it
    /// hides the rocket button for SBS_MULTIPLAYER_STAGE01 and closes the top panel.
    /// </summary>
    private void OnTestLockMultiplayerClicked(UIButton src)
    {
        PlayerState.UpdateIsViewedMultiplayerPopup(false);
        UIMessageBox.Open("LOCKED MULTIPLAYER", "You have successfully hide access to multiplayer",
                false, delegate
                {
                    UIMultiplayerRocketButton rocketButtonUi = World.Instance.GetMultiplayerRocketButton(eStageId.SBS_MULTIPLAYER_STAGE01.ToString());
                    rocketButtonUi.ToggleRocketVisibility(false);
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
                }
        );
    }

    /// <summary>
    /// On success it reboots first; unlike the other admin requests, it then marks the multiplayer
    /// popup as viewed whether or not the request failed.
    /// </summary>
    private IEnumerator UnlockMultiplayer()
    {
        WWWForm body = new WWWForm();
        body.AddField("PlayerId", Player.Instance.UserState.Summary.PlayerId);

        Debug.Log("Reset request /AdminUnlockMultiplayer");

        string address = Connection.Instance.address == Connection.Config.Local ? Connection.Instance.Url : adminUrl + "/chubi";
        Debug.Log("Reset request : " + address + "/AdminUnlockMultiplayer : " + body);
        WWW sender = new WWW(address + "/AdminUnlockMultiplayer", body);

        yield return sender;

        if (sender.error == null)
        {
            // Refresh stages
            GameStateManager.Instance.Reboot();
        }
        PlayerState.UpdateIsViewedMultiplayerPopup(true);
    }

    private void OnTestEndGameClicked(UIButton src)
    {
        // Searches the whole state stack, not just the top, for the NormalStageGameState whose
        // game is forced to end.
        NormalStageGameState normalStageGameState = GameStateManager.Instance.GetStateInStack(typeof(NormalStageGameState)) as NormalStageGameState;
        normalStageGameState.ForceEndGame();
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
    }

    private void OnPurchaseHistoryClicked(UIButton src)
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_PURCHASE_HISTORY, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
    }
}
