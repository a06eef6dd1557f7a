/*
 * Runs the pre-stage multiplayer lobby screen: it shows one rocket slot per player, flags players
 * who picked the same element, tracks who is ready, and lets the host start a shared countdown
 * that opens the stage-start panel. Data flows from MultiplayerManager events (join, leave,
 * detail, ready, show shop) into PlayerList, and every path ends in SyncPlayers. SyncPlayers loads
 * slots, then runs VerifyClash and VerifyReady. Those two set the clash and ready flags that
 * DetermineReadyMessage and DetermineOkButtonState turn into button and message state. InitialLoad
 * must run before anything else, because it builds entryList, PlayerList and ClashEntries, and
 * OnPushed/OnPopped attach and detach the manager events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Multiplayer;

public class UIMultiplayerLobby : UIPanel
{
    /// <summary>
    /// Each value doubles as an index into objReadyMessages: the first three are host-side messages
    /// and the next three are client-side. ERM_MAX only marks the count.
    /// </summary>
    public enum EREADYMSG {
        ERM_SERVER_INITIAL = 0,
        ERM_SERVER_CLIENTS_READY,
        ERM_SERVER_CONFLICT,

        ERM_CLIENT_INITIAL,
        ERM_CLIENT_SERVER_READY,
        ERM_CLIENT_CONFLICT,

        ERM_MAX,
    }
    public Transform[] rocketTransformArray;
    public UIMultiplayerRocket rocketItem;
    public GameObject passcodeObject;
    public UITextMeshShadow textPasscode; 
    public UIButton btnChange;
    public UILunchBox_ElementPair lunchBox;
    public SpriteRenderer charBoss;
    public UITextMeshShadow textBossLevel;
    public GameObject darkField;
    public UIGraphicNumber countdown;
    public UITextMeshShadow connectionWarning;
    public UITextMeshShadow memberCountHint;
    public UITextMeshShadow memberCountHintReward;

    /// <summary>
    /// Rocket clones, one per rocketTransformArray slot. Slot i shows PlayerList[i].
    /// </summary>
    private UIMultiplayerRocket[] entryList;

    private Coroutine btnChangePulsateAnim;
    private Coroutine btnOKPulsateAnim;

    /// <summary>
    /// Time of the last accepted OK press, used for a 3-second debounce in onBtnOkClicked.
    /// </summary>
    private float m_fLastOkPressed = 0;
    public GameObject[] objReadyMessages;
 
    private UIButton btnOk;
    public UIButton btnOkServer;
    public UIButton btnOkClient;

    public UIMultiplayerWaitListStatusMessage statusMessage;

    /// <summary>
    /// Last countdown second that played a beep, so each second beeps at most once.
    /// </summary>
    int lastCountdownDisplay = -1;
    int StartGameCountdownSeconds = 5;

    /// <summary>
    /// Players stored by their PlayerIndex, sized to MultiplayerManager.MaximumPeers. Empty slots
    /// are null.
    /// </summary>
    private TelreVo.Multiplayer.NetworkPlayer[] PlayerList;
    public bool StartGameCountdownStarted { get; private set; }

    /// <summary>
    /// True when the local player counts as ready. VerifyReady forces it true for the host.
    /// </summary>
    private bool MeReady;
    /// <summary>
    /// True only when every occupied slot is ready and the host is not alone; drives the host's OK
    /// button and ready message.
    /// </summary>
    private bool AllReady;
    public bool HasClash { get; private set; }
    public bool MeClash { get; private set; }
    
    public int SelectedLevel { get; set; }
    public string Passcode { get; private set; }
    public byte[] Payload { get; private set; }
    /// <summary>
    /// Slots whose element matches a different player's element; rebuilt from scratch on every
    /// VerifyClash.
    /// </summary>
    public List<UIMultiplayerRocket> ClashEntries { get; private set; }
    /// <summary>
    /// Slot index of the local player as last found by SyncPlayers. It stays 0 until a slot is
    /// recognised as the local player's.
    /// </summary>
    private int myEntryIndex;

    public UIButton testOtherConflict;
    public UIButton testAllReady;
    public UIButton[] testReady;

    private eCharacterId m_eBossId;
    private int m_iBossLevel;
    private eSkillId m_eBossSkillId;
    private int m_iBossSkillLevel;

    /// <summary>
    /// Gates the pulsate animations; set true by OnPreShow and OnFocus.
    /// </summary>
    private bool isShow;

    public void Initialize(int stageId)
    {
        isShow = false;

        // A CLOSE mode is promoted to CREATE, so this overload always builds the host layout.
        if (World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.CLOSE)
        {
            World.MultiplayerSelectedMode = (int)World.MULTIPLAYER_SELECTED_MODE.CREATE;
        }
        InitialLoad(stageId);
        SyncPlayers();

    }

    /// <summary>
    /// Loads the same way as the single-argument overload but leaves isShow and the selected mode
    /// untouched; the extra arguments are not read.
    /// </summary>
    public void Initialize(int stageId, int totalPlayer, int playerIndex, int scenarioCase)
    {
        InitialLoad(stageId);
        SyncPlayers(); // must make sure players are aligned BEFORE calling verification functions
    }

    /// <summary>
    /// Builds the slots, boss face and host/client controls, then fills PlayerList. It must run
    /// before SyncPlayers, which indexes entryList by PlayerList's length, so rocketTransformArray
    /// needs at least MaximumPeers entries.
    /// </summary>
    private void InitialLoad(int stageId)
    {        
        SelectedLevel = stageId;

        entryList = new UIMultiplayerRocket[rocketTransformArray.Length]; 
        for (int i = 0; i < rocketTransformArray.Length; ++i) { 
            // Each rocket is cloned at its anchor's local pose and then parented to the anchor.
            entryList[i] = Object.Instantiate(rocketItem, rocketTransformArray[i].localPosition, rocketTransformArray[i].localRotation) as UIMultiplayerRocket;
            if (entryList[i] != null)
            {
                entryList[i].transform.parent = rocketTransformArray[i];
                // One random phase per rocket is applied to all of its animation states, so the
                // rockets animate out of step with each other.
                float normalizedTime = Random.Range(0.0f, 1.0f);

                foreach(AnimationState state in entryList[i].rocketAnim)
                {
                    state.normalizedTime = normalizedTime;
                }

                entryList[i].Initialize();
            }
        }

        // The template rocket is hidden once the clones exist.
        rocketItem.SetActive(false);

        // StageUtils.FindBoss fills the four boss fields through its out parameters. The face
        // sprite is only loaded when it reports a boss, but m_iBossLevel is shown in OnPreShow
        // either way.
        bool bStageHasBoss = StageUtils.FindBoss((eStageId)SelectedLevel, out m_eBossId, out m_iBossLevel, out m_eBossSkillId, out m_iBossSkillLevel);
        if (bStageHasBoss)
        {
            StageCharacter.LoadFaceIntoSprite(charBoss, m_eBossId, m_eBossSkillId, m_iBossSkillLevel, false);
        }

        // In CREATE mode the host OK button is used and a connection is reopened with the
        // passcode; otherwise the client OK button is used and the passcode stays hidden.
        if (World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.CREATE)
        {
            btnOkServer.SetActive(true);
            btnOkClient.SetActive(false);
            btnOk = btnOkServer;

            passcodeObject.SetActive(true);
            MultiplayerWorldHud mpWorldHud = WorldHud.Instance as MultiplayerWorldHud;
            if (mpWorldHud != null && mpWorldHud.HasPasscode())
            {
                Passcode = mpWorldHud.GetPasscodeString();
            }
            else
            {
                // Without a HUD passcode, "-1" is sent to DisconnectAndReconnect and the passcode
                // display is hidden.
                Passcode = "-1";
                passcodeObject.SetActive(false);
            }
            Payload = MultiplayerManager.Instance.DisconnectAndReconnect(false, Passcode, SelectedLevel); 
        }
        else
        {
            btnOkServer.SetActive(false);
            btnOkClient.SetActive(true);
            btnOk = btnOkClient;

            passcodeObject.SetActive(false);
        }

        PlayerList = new TelreVo.Multiplayer.NetworkPlayer[MultiplayerManager.Instance.MaximumPeers];
        ClashEntries = new List<UIMultiplayerRocket>();

        // Resets AllReady and refreshes the message and OK state before any player is loaded.
        SetAllReady(false);
        populatePlayerListFromLobbyPlayers();

        if (TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
        {
            // For the host, slot 0 is set to itself and slots 1 and up are cleared before
            // SyncPlayers runs. MeReady is set only afterwards, so that first sync still sees the
            // earlier value.
            this.OnEventUpdatePlayerDetail(TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer, 0, 1); // first in the lobby, must be me
            MeReady = true;
        }
        else
        {
            MeReady = false;
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // Only the host gets the "you are the host" status line, using the name at index 0.
        if (TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole ==
            TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
        {
            Localization localization = GameData.Instance.Localization;
            string name = MultiplayerManager.Instance.CurrentPlayer.GetPlayerNameByIndex(false, 0); //this player's index
            string message = string.Format(localization.Get(eLocalizationId.MULTI_YOU_ARE_THE_HOST), name);

            this.statusMessage.SetStatusMessage(message, eCharacterId.NULL, 0, -1, 0, 0, -1);
        }
    }

    /// <summary>
    /// Turns the colliders off, so taps on OK, close and change no longer register while the
    /// countdown runs.
    /// </summary>
    void SetEnableAllButtons(bool enabled)
    {
        btnOk.collider2D.enabled = enabled;
        btnClose.collider2D.enabled = enabled;
        btnChange.collider2D.enabled = enabled;
    }

    #region MUTLIPLAYER

    /// <summary>
    /// Copies manager lobby players into PlayerList by each player's own PlayerIndex. Indexes
    /// outside 0..MaximumPeers-1 are dropped, and a later player with the same index overwrites an
    /// earlier one.
    /// </summary>
    private void populatePlayerListFromLobbyPlayers()
    {
        for (int i = 0; i < MultiplayerManager.Instance.LobbyPlayers.Count; ++i)
        {
            TelreVo.Multiplayer.NetworkPlayer np = MultiplayerManager.Instance.LobbyPlayers[i];
            int iPlayerIndex = np.PlayerIndex;

            if (iPlayerIndex >= 0 && iPlayerIndex < PlayerList.Length)
            {
                PlayerList[iPlayerIndex] = np;
            }
        }
    }

    #endregion

    public override void OnFocus()
    {
        base.OnFocus();
        isShow = true;
    }

    /// <summary>
    /// Starts the scale pulse only if none is running and stops it only if one is. Both do nothing
    /// while isShow is false, so calls made before the panel is shown are ignored.
    /// </summary>
    private void pulsateBtnChange(bool isAnimate)
    {
        if (isShow == true)
        {
            if (isAnimate)
            {
                if (btnChangePulsateAnim == null)
                {
                    // Pulses between scale 1 and 1.05 on x and y with the 1.8 value passed to
                    // AnimPulsate; the coroutine handle is kept so it can be stopped.
                    btnChangePulsateAnim = StartCoroutine(TransformUtils.AnimPulsate(btnChange.transform, Vector3.one, new Vector3(1.05f, 1.05f, 1), 1.8f));
                }
            }
            else
            {
                if (btnChangePulsateAnim != null)
                {
                    StopCoroutine(btnChangePulsateAnim);
                    btnChangePulsateAnim = null;
                }
            }
        }
    }

    /// <summary>
    /// Same start/stop rule as pulsateBtnChange, applied to whichever OK button InitialLoad chose.
    /// </summary>
    private void pulsateBtnOK(bool isAnimate)
    {
        if (isShow == true)
        {
            if (isAnimate)
            {
                if (btnOKPulsateAnim == null)
                {
                    btnOKPulsateAnim = StartCoroutine(TransformUtils.AnimPulsate(btnOk.transform, Vector3.one, new Vector3(1.05f, 1.05f, 1), 1.8f));
                }
            }
            else
            {
                if (btnOKPulsateAnim != null)
                {
                    StopCoroutine(btnOKPulsateAnim);
                    btnOKPulsateAnim = null;
                }
            }
        }
    }


    #region MULTIPLAYER

    /// <summary>
    /// Pushes PlayerList into the rocket slots, then recomputes clash and ready state. VerifyClash
    /// must come before VerifyReady because a clash clears every slot's ready flag, which
    /// VerifyReady then reads.
    /// </summary>
    public void SyncPlayers()
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);
        for (int i = 0; i < PlayerList.Length; ++i)
        {
            // LoadPlayer gets the slot's player (possibly null) and a 1-based display number, and
            // its result says whether the slot belongs to the local player.
            bool isEntryMine = entryList[i].LoadPlayer(PlayerList[i], i + 1);

            if (isEntryMine)
            {
                myEntryIndex = i;
                // The change button is highlighted for the host, for a client who is not yet
                // ready, or for anyone in a clash.
                if (TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER ||
                    !MeReady || MeClash)
                {
                    toggleBtnChange(true);
                }

                Color colorElement = ElementColor.GetHSLColor(entryList[i].Element);
                lunchBox.bg0.color = colorElement;
                lunchBox.bg1.color = colorElement;
                // The lunch box shows the local player's main and sub hero and is tinted with
                // their element colour. The left icon is then moved to x = 0.
                lunchBox.leftEle.characterIcon.Set(PlayerList[i].PlayerDto.MainHero.Id, PlayerList[i].PlayerDto.MainHero.SkillLevel);
                lunchBox.rightEle.characterIcon.Set(PlayerList[i].PlayerDto.SubHero.Id, PlayerList[i].PlayerDto.SubHero.SkillLevel);
                var leftIconTransform = lunchBox.leftEle.transform.localPosition;
                leftIconTransform.x = 0.0f;
                lunchBox.leftEle.transform.localPosition = leftIconTransform;
            }

            // Every slot except the local player's gets the overlay.
            entryList[i].SetRocketOverlay(!isEntryMine); // show overlay if entry is not mine
            entryList[i].HideRocketForRocketlessUI();
        }
        VerifyClash();
        VerifyReady();
    }

    /// <summary>
    /// Marks as clashing every slot whose element equals that of another slot held by a different
    /// player ID. Example: A fire, B fire, C water puts A and B in ClashEntries and leaves C clear.
    /// </summary>
    public void VerifyClash()
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);
        HasClash = false;
        MeClash = false;
        ClashEntries.Clear();

		for (int i = 0; i < entryList.Length; ++i) {
			UIMultiplayerRocket entry = entryList[i];

            entry.SetConflict(false);
            if (entry.NetPlayer != null)
            {
                for (int j = 0; j < entryList.Length; ++j)
                {
                    if (i != j && entryList[j].NetPlayer != null)
                    {
                        // Two slots holding the same player ID are not compared, so a player
                        // listed twice does not clash with themselves.
                        if (entry.NetPlayer.PlayerId.Equals(entryList[j].NetPlayer.PlayerId))
                        {
                            //means, i and j are pointing to the same thing, so skip
                            continue;
                        }

                        if (entry.Element == entryList[j].Element)
                        {
                            ClashEntries.Add(entry);
                            HasClash = true;
                            // One match is enough, so each slot is added to ClashEntries at most
                            // once.
                            break;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < ClashEntries.Count; ++i)
        {
            ClashEntries[i].SetConflict(true);

            // When the local player is in the clash, the change button is highlighted, and a
            // pending ready-to-shop is withdrawn through SendActReadyToShop(false).
            if (ClashEntries[i].NetPlayer.PlayerId.Equals(TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.PlayerId))
            {
                MeClash = true;
                toggleBtnChange(true);                

                //if I was holding on to ready to shop... and I realized someone else had the element, let me back to the lobby so I can change element, and let other available ones reach shop, I will have to change too
                if (TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.CurrentGameState == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP)
                {
                    TelreVo.Multiplayer.MultiplayerManager.Instance.SendActReadyToShop(false);
                }
            }
        }

        // Any clash un-readies every slot and moves READYTOSHOP players back to LOBBY on the local
        // copies only; no message is sent for the other players.
        if (ClashEntries.Count > 0)
        {
            //reset everyone to lobby state     
            for(int i = 0; i< entryList.Length; ++i)
            {
                if(entryList[i] != null)
                {
                    entryList[i].SetReady(false);
                    if (entryList[i].NetPlayer != null && entryList[i].NetPlayer.CurrentGameState == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP)
                    {
                        entryList[i].NetPlayer.CurrentGameState = TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_LOBBY;
                    }
                }
            }

            toggleBtnChange(true);
        }
    }

    /// <summary>
    /// Stores the local player's own flag, then marks the first slot with a matching ID. When a
    /// slot matches, the method returns at once, so VerifyReady only runs here when no slot
    /// matched.
    /// </summary>
    public void SetPlayerReady(string szPlayerId, bool bReady)
    {
        if (TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(szPlayerId))
        {
            MeReady = bReady;
        }

        for (int i = 0; i < entryList.Length; ++i)
        {
            if (entryList[i].NetPlayer != null && entryList[i].NetPlayer.PlayerId.Equals(szPlayerId))
            {
                entryList[i].SetReady(bReady);
                return;
            }
        }

        VerifyReady();
    }

    /// <summary>
    /// Beeps once per new positive second; the number display is refreshed on every tick. Example:
    /// ticks 5, 5, 4, 0 beep at 5 and 4 only.
    /// </summary>
    void GameStartCountdownTick(int secondsLeft)
    {
        if (lastCountdownDisplay != secondsLeft)
        {
            if (secondsLeft > 0)
            {
                AudioUtils.FireCustomEvent("CountdownBeep");
                lastCountdownDisplay = secondsLeft;
            }
        }
        
        countdown.SetNumber(secondsLeft);
    }

    /// <summary>
    /// Runs when the countdown ends. A ready player goes on to the stage-start panel. A player who
    /// never became ready gets an error box, and its OK closes the top panel and then the lobby.
    /// </summary>
    void ReallyShowShop()
    {
        countdown.SetActive(false);
        darkField.SetActive(false);
        connectionWarning.SetActive(false);

        if (MeReady)
        {
            // Adds a temporary progression entry for the selected stage in the multiplayer area
            // before the stage-start panel opens.
            Player.Instance.UserState.MultiplayerInsertTemporaryProgressionDto((eStageId)SelectedLevel, eAreaId.ABS_MULTIPLAYER_AREA01_00); // need to insert in faker progression so that mid launch can be read correctly + star power doesn't fail server from complete mid launch as a shortcut
            // Stage-start is opened directly only when a multiplayer room panel is still on the
            // stack; otherwise it is opened from a coroutine.
            UIMultiplayerRoom panel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_MULTIPLAYER_ROOM) as UIMultiplayerRoom;
            if (panel != null)
            {
                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_START_STAGE, eGUI_Control.GUI_PURGE_ALL,
                    (p) => {
                        UIStartStage startStage = p as UIStartStage;
                        if (startStage != null)
                        {
                            startStage.stageId = (eStageId)SelectedLevel;
                        }
                    });
            }
            else
            {
                StartCoroutine(CoOpenPanel()); // MUST NOT close panel with GUI_NORMAL, as it will mess around with the stacking (see UIMultiplayerRoom)
            }
        }
        else
        {
            string titleText = GameData.Instance.Localization.Get(eLocalizationId.ERROR);
            string messageText = string.Format(GameData.Instance.Localization.Get(eLocalizationId.MULTI_LOBBY_3_DURING_SHOP_PLAYER_LEFT), GameData.Instance.Localization.Get(eLocalizationId.MULTI_MULTIPLAYER_GENERIC));
            string okButtonText = GameData.Instance.Localization.Get(eLocalizationId.LABEL_OK);
            UIMessageBox.Open(titleText, messageText, false, delegate()
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MULTIPLAYER_LOBBY, eGUI_Control.GUI_NORMAL);
            }, null, null, okButtonText);
        }
    }

    /// <summary>
    /// Opens stage-start with GUI_PURGE_ALL and sets its stageId. The open happens in the
    /// coroutine's first step, before the one-frame yield.
    /// </summary>
    IEnumerator CoOpenPanel()
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_START_STAGE, eGUI_Control.GUI_PURGE_ALL,
                    (p) =>
                    {
                        UIStartStage startStage = p as UIStartStage;
                        if (startStage != null)
                        {
                            startStage.stageId = (eStageId)SelectedLevel;
                        }
                    });
        yield return null;
    }

    /// <summary>
    /// Re-syncs the slots and announces that the sending player finished the boss battle; the
    /// broadcast bytes are not read.
    /// </summary>
    private void OnEventUpdateBroadcastData(TelreVo.Multiplayer.NetworkPlayer pPlayer, byte[] byBroadcastData)
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);
        this.SyncPlayers();

        //show status message
        Localization localization = GameData.Instance.Localization;
        string name = pPlayer.GetPlayerNameByIndex(false, -1); 
        string message = string.Format(localization.Get(eLocalizationId.MULTI_LOBBY_2_BOSS_BATTLE_COMPLETE), name);
        statusMessage.SetStatusMessage(message, eCharacterId.NULL, 0, -1, 0, 0, -1);
    }
    /// <summary>
    /// Places the player at the given index and nulls every slot from iPlayerCount upward, then
    /// re-syncs. Example: with 4 slots and iPlayerCount 2, slots 2 and 3 are cleared.
    /// </summary>
    private void OnEventUpdatePlayerDetail(TelreVo.Multiplayer.NetworkPlayer pPlayer, int iPlayerIndex, int iPlayerCount)
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);
        if (iPlayerIndex >= 0 && iPlayerIndex < PlayerList.Length)
        {
            PlayerList[iPlayerIndex] = pPlayer;
        }

        for (int i = iPlayerCount; i < PlayerList.Length; ++i)
        {
            PlayerList[i] = null;
        }

        this.SyncPlayers();

    }

    /// <summary>
    /// Formats the localized member count from the manager's lobby list, not from PlayerList, and
    /// shows the damage-reward hint.
    /// </summary>
    private void UpdateMemberCountHint()
    {
        Localization localization = GameData.Instance.Localization;
        string message = localization.Get(eLocalizationId.MULTI_LOBBY_COUNT);
        int iPlayerCount = TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers.Count;
        message = string.Format(message, iPlayerCount);
        memberCountHint.SetText(message);

        memberCountHintReward.SetActive(true);
        memberCountHintReward.SetText(localization.Get(eLocalizationId.MULTI_LOBBY_DAMAGE_REWARD));
    }

    private void OnEventPlayerJoined(TelreVo.Multiplayer.NetworkPlayer pPlayer, int iSelectedLevel)
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);
        // A new arrival cancels any all-ready state until VerifyReady inside SyncPlayers sets it
        // again.
        AllReady = false;
        
        this.SyncPlayers();

        Localization localization = GameData.Instance.Localization;        
        // A joining host gets no "joined" line; only non-host arrivals are announced.
        if (pPlayer.MultiplayerRole != TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
        {
            string name = pPlayer.GetPlayerNameByIndex(false, -1);
            string message = string.Format(localization.Get(eLocalizationId.MULTI_LOBBY_NAME_JOINED), name);
            statusMessage.SetStatusMessage(message, eCharacterId.NULL, 0, -1, 0, 0, -1);

        }

        UpdateMemberCountHint();
    }

    /// <summary>
    /// Clears every PlayerList slot that holds the leaving player's ID, then handles the leave by
    /// role before re-syncing.
    /// </summary>
    private void OnEventPlayerLeft(TelreVo.Multiplayer.NetworkPlayer pPlayer)
    {
        for (int i = 0; i < PlayerList.Length; ++i)
        {
            if (PlayerList[i] != null && PlayerList[i].PlayerId.Equals(pPlayer.PlayerId))
            {
                PlayerList[i] = null;
            }
        }

        Localization localization = GameData.Instance.Localization;        
        string name = pPlayer.GetPlayerNameByIndex(true, -1);
        string message = string.Format(localization.Get(eLocalizationId.MULTI_LOBBY_NAME_LEFT), name);

        // If the host left and it is not the local player, a message box's OK purges all panels,
        // disconnects and reopens the multiplayer room. If the local player is the leaving host,
        // it only disconnects.
        if (pPlayer.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
        {
            if (pPlayer != MultiplayerManager.Instance.CurrentPlayer)
            {
                string title = string.Empty;
                UIMessageBox.Open(title,
                    message,
                    false,
                    delegate()
                    {
                        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL);

                        TelreVo.Multiplayer.MultiplayerManager.Instance.DisconnectAll();

                        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_ROOM, eGUI_Control.GUI_NORMAL);
                    },
                    null, null);
            }
            else
            {
                TelreVo.Multiplayer.MultiplayerManager.Instance.DisconnectAll();
            }

        }
        else
        {
            statusMessage.SetStatusMessage(message, eCharacterId.NULL, 0, -1, 0, 0, -1);
            // When a client leaves, the host re-checks readiness so one fewer player can complete
            // the set.
            if (TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
            {
                this.VerifyReady();
            }
        }
        
        this.SyncPlayers();
        UpdateMemberCountHint();
    }
    
    /// <summary>
    /// Disconnects are handled exactly like leaves.
    /// </summary>
    private void OnEventPlayerDisconnected(TelreVo.Multiplayer.NetworkPlayer pPlayer)
    {
        OnEventPlayerLeft(pPlayer);
    }

    #endregion MULTIPLAYER

    private void onBtnOkClicked(UIButton btn)
    {
        // Presses within 3 seconds of the last accepted press are ignored. Example: a press at
        // 10.0 s is accepted, and one at 11.5 s (difference 1.5) is dropped.
        float fDiff = Time.time - m_fLastOkPressed;
        if(fDiff < 3.0f)
        {
            return; // prevent double tap on ok button
        }
        m_fLastOkPressed = Time.time;


        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayer(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);        
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayer(TelreVo.Multiplayer.MultiplayerManager.Instance.AllPlayers);        
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayer(TelreVo.Multiplayer.MultiplayerManager.Instance.ConnectedPeers);
        // Once the start countdown runs, OK does nothing.
        if (StartGameCountdownStarted == true) return;

        // A clashing player can only be pointed at the change button; nothing is sent.
        if (MeClash)
        {
            toggleBtnChange(true);
        }
        else
        {
            if (TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
            {
                // The host cannot start while any slot clashes, even if it is not the host's own.
                if (HasClash)
                {
                    return;
                }

                int iReadyToPlayCount = TelreVo.Multiplayer.MultiplayerManager.Instance.CountAllPlayerState(
                    TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP, 
                    TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);

                // The host itself is not counted, so every other lobby player must be in
                // READYTOSHOP, and at least one must exist. Example: 4 lobby players need 3 ready;
                // a host alone gets 0 and sees the retry message.
                bool bAllReady = (iReadyToPlayCount > 0) && (iReadyToPlayCount == TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers.Count - 1);
                if (bAllReady)
                {
                    // The host marks itself ready first so the loop below does not unconfirm it.
                    TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.CurrentGameState = TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP;

                    for (int i = 0; i < TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers.Count; ++i)
                    {
                        if (TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers[i].CurrentGameState !=
                            TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP)
                        {
                            // Players who are not ready are unconfirmed and then dropped by
                            // DisconnectUnconfirmedPeers before the start message goes out, so
                            // only ready players take part.
                            TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers[i].UnconfirmPlayer();
                        }
                    }

                    TelreVo.Multiplayer.MultiplayerManager.Instance.DisconnectUnconfirmedPeers();
                    TelreVo.Multiplayer.MultiplayerManager.Instance.SendActStartShop(SelectedLevel);
                }
                else
                {
                    UIMessageBox.Open(string.Empty,
                        GameData.Instance.Localization.Get(eLocalizationId.ERROR_MULTI_MANUAL_RETRY_2)
                        , false
                        , delegate()
                        {
                            return; // do nothing
                        }
                        , null
                        , null
                        );
                }
            }
            else
            {
                // Acts as a toggle: a client in LOBBY sends ready = true, and a client in any
                // other state sends ready = false. The OK button is then dimmed.
                TelreVo.Multiplayer.MultiplayerManager.Instance.SendActReadyToShop(TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.CurrentGameState == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_LOBBY);
                TelreVo.Multiplayer.MultiplayerManager.Instance.DisconnectUnconfirmedPeers();

                setBtnOkEnable(false);
            }
        }
    }

    /// <summary>
    /// Closes the panel, tells peers this player is leaving and disconnects. A host also gets its
    /// elixir refunded and the map music and stage buttons restored; a client refreshes the room
    /// panel if it is on the stack.
    /// </summary>
    private void onBtnCloseClicked(UIButton btn)
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        TelreVo.Multiplayer.MultiplayerManager.Instance.SendActLeaveGame();
        TelreVo.Multiplayer.MultiplayerManager.Instance.DisconnectAll();

        if (World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.CREATE)
        {
            WorldHud.Instance.elixirGroup.RefundElixir();

            TelreVo.Multiplayer.MultiplayerManager.Instance.StartMultiplayerMapMusic(false);
            MultiplayerWorld.GetInstance().SetStageButtonsActive(true);
        }
        else
        {
            UIMultiplayerRoom panel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_MULTIPLAYER_ROOM) as UIMultiplayerRoom;
            if (panel != null)
            {
                panel.RefreshPanel(false);
            }
        }
    }

    /// <summary>
    /// Fills the "server ready" label with the host's name, using the local player when no
    /// connected server is known. It activates every ready message, and DetermineReadyMessage must
    /// run afterwards to leave just one visible.
    /// </summary>
    private void InitializeReadyMessageForHostStart()
    {
        TelreVo.Multiplayer.NetworkPlayer pConnectedServerPlayer = TelreVo.Multiplayer.MultiplayerManager.Instance.getNetworkPlayerConnectedServer();

        if (pConnectedServerPlayer == null)
        {
            pConnectedServerPlayer = TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer;
        }
       
        for (int i = 0; i < objReadyMessages.Length; ++i)
        {
            objReadyMessages[i].SetActive(true);
        }

        string serverPlayerName = pConnectedServerPlayer.GetPlayerNameByIndex(false, -1);
        // Looks up the label by its hierarchy path under the panel; renaming those objects breaks
        // this lookup.
        UITextMeshShadow textMessage = base.gameObject.transform.Find(@"extraStatusMessages/labelClientServerReady/TextMessage").gameObject.GetComponent<UITextMeshShadow>();
        string message = string.Format(GameData.Instance.Localization.Get(eLocalizationId.MULTI_LOBBY_READY_SERVER), serverPlayerName);
        textMessage.SetText(message);
    }
    
    
    /// <summary>
    /// Order matters here: the ready messages are set up before one is chosen, and isShow is set
    /// before the OK state is applied.
    /// </summary>
    public override void OnPreShow()
    {        
        base.OnPreShow();
        statusMessage.SetStatusCountdown(null, -1, null, null);
        textPasscode.SetText(Passcode);
        textBossLevel.SetText(m_iBossLevel.ToString());
        InitializeReadyMessageForHostStart();
        DetermineReadyMessage();
        isShow = true;
        DetermineOkButtonState();
    }

    /// <summary>
    /// Replaces the base close handler with onBtnCloseClicked and subscribes to the manager events.
    /// OnPopped must undo each subscription, or the manager keeps calling into a popped panel.
    /// </summary>
    public override void OnPushed()
    {
        base.OnPushed();
        
        btnOk.AddUniqueEventHandler(onBtnOkClicked);
        btnClose.RemoveEventHandler(_OnBtnCloseClick);
        btnClose.AddUniqueEventHandler(onBtnCloseClicked);
        btnChange.AddUniqueEventHandler(OnChangeCharacterClicked);

        #region MULTIPLAYER
        TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerJoined += OnEventPlayerJoined;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerLeft += OnEventPlayerLeft;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerDisconnected += OnEventPlayerDisconnected;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onLobbyEventPlayerDetail += OnEventUpdatePlayerDetail;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onEventUpdateBroadcastData += OnEventUpdateBroadcastData;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onEventShowShop += OnEventShowShop;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onLobbyEventReadyToShop += OnEventReadyToShop;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onLobbyEventExtraAllPlayerReadyToShop += OnEventAllPlayerReadyToShop;
        #endregion
    }
 
    /// <summary>
    /// Removes the handlers and manager subscriptions added in OnPushed.
    /// </summary>
    public override void OnPopped()
    {
        base.OnPopped();

        btnOk.evClick -= onBtnOkClicked;
        btnClose.RemoveEventHandler(onBtnCloseClicked);
        btnChange.evClick -= OnChangeCharacterClicked;

        #region MULTIPLAYER
        TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerJoined -= OnEventPlayerJoined;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerLeft -= OnEventPlayerLeft;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onPlayerDisconnected -= OnEventPlayerDisconnected;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onLobbyEventPlayerDetail -= OnEventUpdatePlayerDetail;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onEventUpdateBroadcastData -= OnEventUpdateBroadcastData;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onEventShowShop -= this.OnEventShowShop;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onLobbyEventReadyToShop -= this.OnEventReadyToShop;
        TelreVo.Multiplayer.MultiplayerManager.Instance.onLobbyEventExtraAllPlayerReadyToShop -= this.OnEventAllPlayerReadyToShop;       
 
        #endregion
    }
    // _OnBtnCloseClick from UIPanel

    public void SetReadyMessage(EREADYMSG ermMessage)
    {
        // An enum value with no matching object is ignored and the current message stays.
        // Otherwise exactly one message is shown.
        if ((int)ermMessage >= objReadyMessages.Length)
        {
            return;
        }

        for (int i = 0; i < objReadyMessages.Length; ++i)
        {
            objReadyMessages[i].SetActive(false);
        }

        objReadyMessages[(int)ermMessage].SetActive(true);
    }

    /// <summary>
    /// Picks the host or client message set by mode. A local clash hides OK and pulses the change
    /// button; otherwise AllReady chooses between the ready message and the initial message.
    /// </summary>
    public void DetermineReadyMessage()
    {
        EREADYMSG ermInitial = EREADYMSG.ERM_CLIENT_INITIAL;
        EREADYMSG ermServerReady = EREADYMSG.ERM_CLIENT_SERVER_READY;
        EREADYMSG ermConflict = EREADYMSG.ERM_CLIENT_CONFLICT;

        if(World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.CREATE)
        {
            ermInitial = EREADYMSG.ERM_SERVER_INITIAL;
            ermServerReady = EREADYMSG.ERM_SERVER_CLIENTS_READY;
            ermConflict = EREADYMSG.ERM_SERVER_CONFLICT;
        }

        if (MeClash)
        {
            btnOk.SetActive(false);
            SetReadyMessage(ermConflict);

            pulsateBtnChange(true);
        }
        else
        {
            btnOk.SetActive(true);
            pulsateBtnChange(false); 

            if (AllReady)
            {
                SetReadyMessage(ermServerReady);
            }
            else
            {
                SetReadyMessage(ermInitial);
            }
        }
    }

    /// <summary>
    /// Tints the change button with the dark colour of the local slot's element, or half-grey when
    /// off, and switches its label colour and animation flag. It reads entryList[myEntryIndex], so
    /// it depends on SyncPlayers having found the local slot.
    /// </summary>
    private void toggleBtnChange(bool isEnable)
    {
        if (btnChange.buttonSprite != null)
        {
            Color spriteColor = isEnable ? ElementColor.GetDarkElementColor(entryList[myEntryIndex].Element) : new Color(0.5f, 0.5f, 0.5f, 0.5f);

            btnChange.SetSpriteColor(spriteColor);
            btnChange.label.SetSkinColor(isEnable ? UITextMeshShadow.SkinColor.Red : UITextMeshShadow.SkinColor.Black);

        }
        btnChange.isAnimate = isEnable;
    }

    /// <summary>
    /// Changes only how OK looks (full or half alpha and label colour); clicks are still handled.
    /// </summary>
    private void setBtnOkEnable(bool enable)
    {
        if (btnOk.buttonSprite != null)
        {
            Color spriteColor = enable ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.5f);
            btnOk.SetSpriteColor(spriteColor);
            btnOk.label.SetSkinColor(enable ? UITextMeshShadow.SkinColor.Green : UITextMeshShadow.SkinColor.Black);
        }
    }

    /// <summary>
    /// The host's OK looks active only when everyone is ready. A client's OK looks active only
    /// while the client is not ready, and the client's change button follows the same state.
    /// </summary>
    private void DetermineOkButtonState()
    {
        bool bEnableOk = true;
        if (World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.CREATE)
        {           
            bEnableOk = AllReady; // if all ready then allow to click ok to start
        }
        else
        {
            bEnableOk = !MeReady; // if not ready in Lobby then allow to click "Ok = Ready"
        }

        setBtnOkEnable(bEnableOk);

        if(TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_CLIENT)
        {
            toggleBtnChange(bEnableOk); // given that the client has not clicked "Ok = Ready"
        }
    }

    /// <summary>
    /// AllReady is true only when every occupied slot is ready. The host counts as ready, but a
    /// host alone in the lobby makes it false. Example: host plus two clients with one ready gives
    /// false.
    /// </summary>
    public void VerifyReady()
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);

        bool bAllReady = true;
        for (int i = 0; i < entryList.Length; ++i)
        {
            if (entryList[i] != null && entryList[i].NetPlayer != null)
            {
                TelreVo.Multiplayer.NetworkPlayer np = entryList[i].NetPlayer;

                if (np == TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer)
                {
                    // MeReady is reloaded from the local slot; a host is then forced to ready.
                    MeReady = entryList[i].IsReady;

                    if (np.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
                    {
                        MeReady = true;
                        if (TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers.Count == 1)
                        {
                            bAllReady = false;
                        }
                    }

                    bAllReady = bAllReady && MeReady;
                }
                else
                {
                    bAllReady = bAllReady && entryList[i].IsReady;
                }
            }
        }

        SetAllReady(bAllReady);
    }

    /// <summary>
    /// Every AllReady change goes through here so the ready message and OK state are refreshed
    /// together.
    /// </summary>
    private void SetAllReady(bool bAllReady)
    {
        this.AllReady = bAllReady;

        DetermineReadyMessage();
        DetermineOkButtonState();
    }

    /// <summary>
    /// Applies one player's ready change. A player dropping out while AllReady is set clears
    /// AllReady at once.
    /// </summary>
    private void OnEventReadyToShop(TelreVo.Multiplayer.NetworkPlayer pPlayer, bool bReady)
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);

        if (pPlayer != null)
        {
            this.SetPlayerReady(pPlayer.PlayerId, bReady);
        }

        if (this.AllReady && !bReady)
        {
            this.SetAllReady(false);
        }
    }

    /// <summary>
    /// Sets AllReady from the event alone; the passed player list is not checked.
    /// </summary>
    private void OnEventAllPlayerReadyToShop(List<TelreVo.Multiplayer.NetworkPlayer> pLobbyPlayers)
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);
        SetAllReady(true);
    }

    /// <summary>
    /// Runs once per panel because of the StartGameCountdownStarted guard. It dims the screen,
    /// locks the buttons and starts a StartGameCountdownSeconds countdown whose end calls
    /// ReallyShowShop.
    /// </summary>
    private void OnEventShowShop(List<TelreVo.Multiplayer.NetworkPlayer> pPlayers)
    {
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);
        if (StartGameCountdownStarted == true) return;

        StartGameCountdownStarted = true;

        TelreVo.Multiplayer.NetworkPlayer pConnectedServerPlayer = TelreVo.Multiplayer.MultiplayerManager.Instance.getNetworkPlayerConnectedServer();        
        // getNetworkPlayerConnectedServer is used without the null fallback that
        // InitializeReadyMessageForHostStart has.
        string name = pConnectedServerPlayer.GetPlayerNameByIndex(false, -1); 
        string message = string.Format(GameData.Instance.Localization.Get(eLocalizationId.MULTI_LOBBY_1_HOST_STARTED), name);
        statusMessage.SetStatusMessage(message, eCharacterId.NULL, 0, -1, 0, 0, -1);
     
        darkField.SetActive(true);
        countdown.SetActive(true);
        connectionWarning.SetActive(true);
        SetEnableAllButtons(false); ///can't back door this event with the buttons

        // Ready and not-ready players differ only in the countdown label; both end in
        // ReallyShowShop, which decides by MeReady.
        if (MeReady)
        {
            statusMessage.SetStatusCountdown(GameData.Instance.Localization.Get(eLocalizationId.MULTI_LOBBY_STARTING_IN), StartGameCountdownSeconds, delegate()
            {
                ReallyShowShop();
            }, delegate(int secondsLeft) 
            {
                GameStartCountdownTick(secondsLeft);
            });
        }
        else
        {
            statusMessage.SetStatusCountdown(GameData.Instance.Localization.Get(eLocalizationId.MULTI_LOBBY_TELEPORT_IN), StartGameCountdownSeconds, delegate()
            {
                ReallyShowShop();
            }, delegate(int secondsLeft) 
            {
                GameStartCountdownTick(secondsLeft);
            });
        }
    }

    #region UI HANDLERS
    /// <summary>
    /// Opens element selection over the lobby only for a client who is not ready or for the host.
    /// The new panel receives the local player's data and current element from the myEntryIndex
    /// slot.
    /// </summary>
    private void OnChangeCharacterClicked(UIButton src)
    {
        #region MULTIPLAYER
        TelreVo.Multiplayer.MultiplayerManager.Instance.PtManager.DebugPrintAllPlayersInRoom();
        TelreVo.Multiplayer.MultiplayerManager.Instance.DebugPrintNetworkPlayerCurrentGameState(TelreVo.Multiplayer.MultiplayerManager.Instance.LobbyPlayers);
        if(!MeReady || TelreVo.Multiplayer.MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
        {
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_SELECT_ELEMENT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE,
            (panel) =>
                {
                    UIMultiplayerSelectElement multiplayerSelectChar = panel as UIMultiplayerSelectElement;
                    if (multiplayerSelectChar != null)
                    {
                        multiplayerSelectChar.Initialize(PlayerList[myEntryIndex].PlayerDto, entryList[myEntryIndex].Element);
                    }
                });
        }
        #endregion MULTIPLAYER
    }
    #endregion UI HANDLERS
}
