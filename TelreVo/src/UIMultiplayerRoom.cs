/*
 * Runs the multiplayer room list: it searches for rooms, lets the player refresh, and reacts to
 * connection events from MultiplayerManager. Pushing the panel registers the event handlers and
 * its own close handler, and popping it removes them. A search reconnects through RefreshPanel,
 * rebuilds roomPanel and starts roomPanel.SearchRoom, while WaitDuringSearch keeps the refresh
 * button hidden until the search ends. When the local player joins a room, the lobby opens once
 * and later joins only resync it. A 10 s wait-panel timeout or a departing host shows a message
 * and restarts the search.
 */
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIMultiplayerRoom : UIPanel {

    // UI
    public UIButton btnRefresh;
    public UIMultiplayerRoom_Panel roomPanel;
    
    // Properties.
    public int SelectedLevel { get; set; }
    public string Passcode { get; set; }
    public byte[] Payload { get; private set; }
    
    
    // Variables
    bool m_bLobbyLaunched = false;
    /// <summary>
    /// True while a disconnect message box is open, so a second disconnect or a timeout does not
    /// stack another box. The box's OK callback clears it.
    /// </summary>
    bool m_bDisconnectPopupDisplaying = false;
    
    public static UIMultiplayerRoom Instance { get; private set; }

    public override void OnPreShow() {
        base.OnPreShow();
        roomPanel.Init();
    }

    public override void OnFocus() {
        base.OnFocus();
        MultiplayerManager.Instance.StopMultiplayerMapMusic();
    }
    
    public override void OnShow() {
        base.OnShow();

        // A search starts only when no rooms are listed, so showing a filled panel again keeps its
        // list.
        if (roomPanel.isEmpty) {
            PerformSearch();
        }
    }

    /// <summary>
    /// Reconnects without keeping the last room and hides refresh. It then starts the search and
    /// the coroutine that shows refresh again once the search ends.
    /// </summary>
    void PerformSearch() {
        m_bLobbyLaunched = false;
        RefreshPanel(false);
        btnRefresh.SetActive(false);
        StartCoroutine(roomPanel.SearchRoom());

        StartCoroutine(WaitDuringSearch());
    }
    
    public override void OnClose() {
        roomPanel.Clear();
    }
    
    public void RefreshPanel(bool isReconnect) {
        //Restore Basic panel
        Payload = MultiplayerManager.Instance.DisconnectAndReconnect(isReconnect, "-1", 37);
        initializeMultiplayerCallbacks(true);
        SyncPeersWithPasscodeProtection(Passcode);

        roomPanel.Clear();
        roomPanel.Init();
    }
    
    /// <summary>
    /// The passcode comes from the world HUD, or is null when none is set. In CREATE mode the room
    /// list is just resynced; in other modes the panel refreshes as if the refresh button had been
    /// pressed with no source.
    /// </summary>
    void OnMultiplayerPasscodeChange(int[] iPasscode) {
        MultiplayerWorldHud worldHudUI = WorldHud.Instance as MultiplayerWorldHud;
        
        if (worldHudUI != null && worldHudUI.HasPasscode()) {
            Passcode = worldHudUI.GetPasscodeString();
        } else {
            Passcode = null;
        }
        
        if (World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.CREATE) {
            //Create Server Room
            SyncPeersWithPasscodeProtection(Passcode);
        } else {
            OnBtnBsRefresh(null);
        }
    }

    /// <summary>
    /// Every handler is removed first, so calling this with true any number of times leaves exactly
    /// one subscription for each, and calling it with false leaves none.
    /// </summary>
    void initializeMultiplayerCallbacks(bool bStartup) {
        
        MultiplayerManager.Instance.onPlayerConnected -= OnEventPlayerConnected;
        MultiplayerManager.Instance.onPlayerDisconnected -= OnEventPlayerDisconnected;
        MultiplayerManager.Instance.onPlayerJoined -= OnEventPlayerJoined;

        MultiplayerManager.Instance.onLobbyEventPlayerJoinFull -= OnEventJoinFailed;
        MultiplayerManager.Instance.onLobbyEventPlayerJoinHostLeft -= OnEventJoinFailedHostLeft;

        if (bStartup) {
            MultiplayerManager.Instance.onPlayerConnected += OnEventPlayerConnected;
            MultiplayerManager.Instance.onPlayerDisconnected += OnEventPlayerDisconnected;
            MultiplayerManager.Instance.onPlayerJoined += OnEventPlayerJoined;
            MultiplayerManager.Instance.onLobbyEventPlayerJoinFull += OnEventJoinFailed;
            MultiplayerManager.Instance.onLobbyEventPlayerJoinHostLeft += OnEventJoinFailedHostLeft;
        }
    }

    public override void OnPushed() {
        base.OnPushed();
        
        m_bLobbyLaunched = false;
        m_bDisconnectPopupDisplaying = false;
        
        Instance = this;
        // Replaces the base close handler with OnBtnCloseClick, which disconnects everything
        // before returning to main.
        btnClose.RemoveEventHandler(_OnBtnCloseClick);
        btnClose.AddUniqueEventHandler(OnBtnCloseClick);
        if (btnRefresh != null) {
            btnRefresh.AddUniqueEventHandler(OnBtnBsRefresh);
        }

        initializeMultiplayerCallbacks(true);
    }
    
    public override void OnPopped() {
        base.OnPopped();
        
        btnClose.evClick -= OnBtnCloseClick;
        if (btnRefresh != null) {
            btnRefresh.evClick -= OnBtnBsRefresh;
        }

        initializeMultiplayerCallbacks(false);
    }
    
    void OnBtnCloseClick(UIButton src) {
        MultiplayerManager.Instance.DisconnectAll();
        MultiplayerManager.Instance.GoToMain(() => {
            MultiplayerManager.Instance.StartMapMusic(true);
        });
        
    }
    
    /// <summary>
    /// Checks at the end of each frame until roomPanel stops searching. If rooms were found, the
    /// refresh button appears 5 s later; if none were, it appears at once.
    /// </summary>
    IEnumerator WaitDuringSearch() {
        while (roomPanel.isSearching) {
            yield return new WaitForEndOfFrame();
        }

        if (!roomPanel.isEmpty) {
            yield return new WaitForSeconds(5);
        }
        
        btnRefresh.SetActive(true);
        
    }

    /// <summary>
    /// Nearby-device discovery is unsubscribed before the reconnect and subscribed again
    /// afterwards. A new search runs only if the rebuilt list is empty.
    /// </summary>
    void OnBtnBsRefresh(UIButton src) {
        btnRefresh.SetActive(false);
        NearbyDevices.Instance.Unsubscribe();

        var keepLastRoom = src == btnRefresh ? true : false;
        keepLastRoom = false;
        RefreshPanel(keepLastRoom);

        if (roomPanel.isEmpty) {
            StartCoroutine(roomPanel.SearchRoom());
            StartCoroutine(WaitDuringSearch());
        }
        NearbyDevices.Instance.Subscribe();

    }

    void OnEventPlayerConnected(NetworkPlayer pPlayer) {
        Debug.Log("UIMultiplayerRoom.OnEventPlayerConnected: " + (pPlayer != null? pPlayer.ToString(): "Removing player"));
        SyncPeersWithPasscodeProtection(Passcode);
    }
    
    void OnEventPlayerDisconnected(NetworkPlayer pPlayer) {       
        Debug.Log("UIMultiplayerRoom.OnEventPlayerDisconnected: " + pPlayer);
        
        // Only the local player's own disconnect shows a message. Input is re-enabled before the
        // box opens.
        if (pPlayer != null && pPlayer.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {


            if (!m_bDisconnectPopupDisplaying) {
                m_bDisconnectPopupDisplaying = true;
                string title = "-";
                string message = GameData.Instance.Localization.Get(eLocalizationId.LID_player_disconnect); //UI DONE
                string ok = GameData.Instance.Localization.Get(eLocalizationId.LABEL_OK); //UI DONE
                InputManager.Instance.Enabled = true;
                UIMessageBox.Open(title, message, false, () => {
                    m_bDisconnectPopupDisplaying = false; 
                }, null, null, ok, string.Empty, false);
            }
            
        } 
    }
    
    void OnEventPlayerJoined(NetworkPlayer pPlayer, int iSelectedLevel) {      
        Debug.Log("UIMultiplayerRoom.OnEventPlayerJoined: " + pPlayer);

        // The wait panel is closed on every join, including other players' joins.
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
        
        // If it is a local player joined room. Open up multiplayer lobby.
        if (pPlayer != null && pPlayer.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
            
            // Looked up before the branch but used only when the lobby was already launched. In
            // that case the existing lobby gets the new level and resyncs its players instead of a
            // second lobby opening.
            UIPanel lobbyPanel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_MULTIPLAYER_LOBBY);
            if (!m_bLobbyLaunched) {
                m_bLobbyLaunched = true;
                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_LOBBY, eGUI_Control.GUI_NORMAL
                    , (UIPanel p)=> {
                        var ui = p as UIMultiplayerLobby;
                        if (ui != null) {
                            ui.Initialize(iSelectedLevel);
                        }
                    }
                    );

            } else if (lobbyPanel != null) {
                
                UIMultiplayerLobby lobby = lobbyPanel.GetComponent<UIMultiplayerLobby>();
                if (lobby != null) {
                    lobby.SelectedLevel = iSelectedLevel;
                    lobby.SyncPlayers();
                }
            }
        }
    }

    /// <summary>
    /// A full room only closes the wait panel. The host-left case below also restarts the search
    /// and explains why.
    /// </summary>
    void OnEventJoinFailed (NetworkPlayer pServer)
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
    }
    void OnEventJoinFailedHostLeft () 
    {    
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
        PerformSearch();
        string title = GameData.Instance.Localization.Get(eLocalizationId.LID_network_error); //UI DONE
        // The localized host label is formatted into the room-closed message.
        string message = String.Format(GameData.Instance.Localization.Get(eLocalizationId.LID_room_closed_because_p1_left), GameData.Instance.Localization.Get(eLocalizationId.LID_Host)); //UI DONE
        string ok = GameData.Instance.Localization.Get(eLocalizationId.LABEL_OK); //UI DONE
        InputManager.Instance.Enabled = true;
        UIMessageBox.Open(title, message, false, () => {
        }, null, null, ok, string.Empty, false);
    }

    /* Displays 'loading UI' for the next 'fSecond' period after calling this function.
     * Dismisses and reports an error if the result is not delivered within the time.
     */
    public void DisplayLoadingWithTimeout() {
		
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null);
        StartCoroutine(DismissLoadingAfterTimeout(10.0f));
    }
	
    IEnumerator DismissLoadingAfterTimeout(float fSecond) {
        yield return new WaitForSeconds(fSecond);
        
        // If the wait panel is still in the stack, no join result closed it within the time, so
        // the wait panel is closed here, the message is shown and a fresh search starts.
        UIPanel uiWait = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_WAIT);
        if (uiWait != null) {
            
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

            if (!m_bDisconnectPopupDisplaying) {
                m_bDisconnectPopupDisplaying = true;
                string szTitle = ".";
                string szMessage = GameData.Instance.Localization.Get(eLocalizationId.LID_player_disconnect);
                string szOk = GameData. Instance.Localization.Get(eLocalizationId.LABEL_OK); //UI DONE

                InputManager.Instance.Enabled = true;
                UIMessageBox.Open(szTitle, szMessage, false, () => {
                    m_bDisconnectPopupDisplaying = false;
                    
                }, null, null, szOk, string.Empty, false);
            }

            PerformSearch();
        }
    }
    
    void SyncPeers() {
        roomPanel.Clear();
        roomPanel.Init();
    }

    /// <summary>
    /// Rebuilds the room list the same way as SyncPeers, by clearing and reinitializing roomPanel.
    /// </summary>
    void SyncPeersWithPasscodeProtection (string szInputPasscode) {
        roomPanel.Clear();
        roomPanel.Init();
    }
    
}
