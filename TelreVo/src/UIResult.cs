/*
 * Drives the result screen shown after a stage ends. OnPreShow fills in the score, best score and
 * coin label, and picks which retry button to use and whether Next shows, based on the server's
 * clear response. After initialWaitTime it starts the lineup scroll, whose coin events count the
 * coin label up. OnShow wires the buttons and plays audio. Each button goes through ClosePanel,
 * which may first show a stage-upgrade panel and then calls LoadMainScene to queue follow-up
 * popups and load the "Main" scene. resDto and rouletteCoin must be set before OnPreShow, and
 * stage_id carries the chosen destination from the click handlers into LoadMainScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UIResult : UIPanel {
    /// <summary>
    /// Server response for the finished stage. Null is treated like a failed stage for the coin
    /// label and audio, and it also turns off the upgrade, friend-request and candy-ticket steps.
    /// </summary>
    public TelreVo.Game.ServiceModel.Dtos.StageClearResponseDto resDto {
        get;
        set;
    }
    /// <summary>
    /// When positive, this replaces Stage.Current.Coins as the coin amount on a cleared stage; zero
    /// or below keeps the stage's own count.
    /// </summary>
    public int rouletteCoin {
        get;
        set;
    }
    
    public override string debugName() {
        return "UIResult";
    }
    
    public UIButton btnBack;
    
    /// <summary>
    /// Holds either btnRetryWithIcon or btnRetryWithText, as chosen in OnPreShow; OnShow and
    /// OnPopped wire and unwire whichever one was chosen.
    /// </summary>
    private UIButton btnRetry;
    
    public UIButton btnNext;
    
    public UIButton btnRetryWithIcon;
    
    public UIButton btnRetryWithText;
    
    public UIGraphicNumber textScore;
    
    public UITextMeshShadow textHighScore;
    
    public UITextMeshShadow textCoin;
    
    public GameObject iconCoin;
    
    /// <summary>
    /// Seconds OnPreShow waits, through Invoke, before StartAnimation runs.
    /// </summary>
    public float initialWaitTime = 2f;
    
    public UITextMeshShadow textScratch;
    
    public UIScratchableExSprite scratchable;
    
    public UIResult_ScoreProgressBar scoreProgressBar;
    
    public UIResult_Lineup scrollLineup;
    
    /// <summary>
    /// Running total of coins reported by the lineup's CoinCollectEvent, shown in textCoin.
    /// </summary>
    private int coinCollected = 0;
    
    private Coroutine blinkAnimation;
    
    /// <summary>
    /// Destination used by LoadMainScene: NULL means return to the map without opening a stage. It
    /// is written by ClosePanel and OnBtnNextClick.
    /// </summary>
    private eStageId stage_id;
    
    public override void OnPushed() {
        base.OnPushed();
        // Next starts hidden and is shown only by OnPreShow when the response reports a cleared
        // stage.
        btnNext.SetActive(false);
    }
    
    public override void OnPopped() {
        base.OnPopped();
        // Handlers are removed from the button btnRetry points to at this moment, the one
        // OnPreShow picked and OnShow wired.
        btnBack.evClick -= new UIButton.ButtonEventHandler(OnBtnGoBackClick);
        btnRetry.evClick -= new UIButton.ButtonEventHandler(OnBtnRetryClick);
        btnNext.evClick -= new UIButton.ButtonEventHandler(OnBtnNextClick);
        if (blinkAnimation != null) {
            StopCoroutine(blinkAnimation);
        }
        TelreVo.Friends.Clear();
    }
    
    public override void OnPreShow() {
        scoreProgressBar.Initalize();
        scoreProgressBar.SetActive(false);
        scrollLineup.Refresh(resDto);
        // Removing before adding keeps exactly one subscription if the panel is shown again.
        scrollLineup.CoinCollectEvent -= OnCoinCollectEvent;
        scrollLineup.CoinCollectEvent += OnCoinCollectEvent;
        var stageId = TelreVo.Stage.Current.Resource.Id;
        var progStageDto = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
        this.textScore.SetNumber(TelreVo.Stage.Current.Logic.StageScore.TotalScore);
        string strScoreBest = GameData.Instance.Localization.Get(eLocalizationId.RESULT_SCORE_BEST);
        // A stage with no progression entry yet shows a best score of 0.
        int highScore = (progStageDto != null ? progStageDto.Score : 0);
        this.textHighScore.SetText(strScoreBest + ": " + highScore);
        // Default choice; every branch below sets btnRetry again.
        this.btnRetry = this.btnRetryWithIcon;
        if(resDto != null) {
            if(resDto.StageCleared) {
                var coin = TelreVo.Stage.Current.Coins;
                if(rouletteCoin > 0) {
                    coin = rouletteCoin;
                }
                var monsterWaves = TelreVo.Stage.Current.MonsterWaves;
                // Without monster waves the final coin count is written at once. With waves the
                // label starts at "0", and the lineup pays coins out through CoinCollectEvent so
                // the label counts up.
                if(monsterWaves == null) {
                    this.textCoin.SetText(coin.ToString());
                }
                else {
                    this.textCoin.SetText("0");
                    scrollLineup.SetCoinReceived(coin);
                }
                this.btnRetry = this.btnRetryWithIcon;
                this.btnRetry.SetText(eLocalizationId.RetryButton);
                this.btnNext.SetText(eLocalizationId.RESULT_NEXT_STAGE);
                this.btnNext.SetActive(true);
            }
            else {
                // Failed stage: the text-style retry button is used and Next keeps the hidden
                // state set in OnPushed.
                this.textCoin.SetActive(true);
                this.textCoin.SetText("0");
                this.btnRetry = this.btnRetryWithText;
            }
        }
        else {
            this.textCoin.SetText("0");
            // With no response, the coins still go to the lineup so the label counts up from "0",
            // but Next stays hidden.
            scrollLineup.SetCoinReceived(TelreVo.Stage.Current.Coins);
            this.btnRetry = this.btnRetryWithText;
        }
        // Bonus stages hide both Retry and Next, leaving only Back.
        if(GameData.Instance.StageData.IsBonusStage(stageId)) {
            this.btnRetry.SetActive(false);
            this.btnNext.SetActive(false);
        }
        else {
            this.btnRetry.SetActive(true);
        }

        InitScratchable();

        // Called by name, so renaming StartAnimation also requires changing this string.
        Invoke("StartAnimation", initialWaitTime);
    }
    
    #region UpgradeStage
    /// <summary>
    /// True only when the stage was cleared, the current setup is not the last in the resource's
    /// setup list, the treasure box and leader flag are each held from earlier progress or this
    /// run, and the spawned star-stick count equals a maximum of at most 3. starCount is set before
    /// any early return. Example: max 3, spawned 3, treasure box held before, leader flag gained
    /// now gives true; spawned 2 gives false.
    /// </summary>
    private bool UpgradeStage(out int starCount) {
        starCount = TelreVo.Stage.Current.Logic.SpawnedStarStickCount;
        if(resDto == null || !resDto.StageCleared) {
            return false;
        }
        var setupResources = TelreVo.Stage.Current.Resource.Setups;
        // Setups must hold at least one entry, or indexing Count - 1 throws.
        var lastSetupResource = setupResources[setupResources.Count - 1];
        if(lastSetupResource != null) {
            var currentSetupHash = TelreVo.Stage.Current.Setup.GetHashCode();
            var lastSetupHash = lastSetupResource.GetHashCode();
            // Equal hash codes are taken to mean the player already plays the final setup, so
            // there is nothing to upgrade to.
            if(currentSetupHash == lastSetupHash) {
                return false;
            }
        }
        bool gotTreasureBox = TelreVo.Stage.Current.GotTreasureBox;
        bool gotLeaderFlag = TelreVo.Stage.Current.GotLeaderFlag;
        int maxStarStickCount = TelreVo.Stage.Current.Logic.MaxStarStickCount;
        var hasAllClear = (TelreVo.Stage.Current.Logic.OldProgressionTreasureBox || gotTreasureBox) && (TelreVo.Stage.Current.Logic.OldProgressionAllclear || gotLeaderFlag);
        return hasAllClear && starCount == maxStarStickCount && maxStarStickCount <= 3;
    }
    #endregion
    
    #region Progress bar
    private void StartAnimation() {
        scrollLineup.AllowScroll();
        // The progress bar runs five times as long as the lineup's estimated scroll time.
        scoreProgressBar.SetDuration(scrollLineup.GetEstimatedTime() * 5f);
    }
    #endregion
    
    #region Scratchable
    private void InitScratchable() {
        bool active = false;
        scratchable.SetActive(active);
        textScratch.SetActive(active);
        if(!active) {
            return;
        }
        textScratch.SetText(eLocalizationId.RESULT_SCRATCH);
        blinkAnimation = StartCoroutine(BlinkText(textScratch, 0, 1f, 0.5f));
    }
    #endregion
    
    public override void OnShow() {
        base.OnShow();
        // The friend request opens before the buttons are wired; it uses GUI_KEEP_PREVIOUS_ACTIVE,
        // so this panel stays active underneath.
        ShowFriendRequestPanel();
        btnBack.AddUniqueEventHandler(new UIButton.ButtonEventHandler(OnBtnGoBackClick));
        btnRetry.AddUniqueEventHandler(new UIButton.ButtonEventHandler(OnBtnRetryClick));
        btnNext.AddUniqueEventHandler(new UIButton.ButtonEventHandler(OnBtnNextClick));
        // Playlist auto-advance is switched off before the result track or game-over sound plays;
        // a null response gets the game-over sound.
        AudioUtils.PlaylistAutoAdvance(false);
        if(resDto != null) {
            if(resDto.StageCleared) {
                AudioUtils.PlayInSequence(true, new string[] {
                    "BGM_STAGE_RESULT_SCREEN_00"
                });
            }
            else {
                AudioUtils.PlayInSequence(true, new string[] {
                    "SE_STAGE_GAME_OVER_01"
                });
            }
        }
        else {
            AudioUtils.PlayInSequence(true, new string[] {
                "SE_STAGE_GAME_OVER_01"
            });
        }
    }
    
    void OnCoinCollectEvent(int coin) {
        coinCollected += coin;
        // Each event adds to the total, so events of 5 and then 3 show 8.
        textCoin.SetText(coinCollected, 0.5f);
    }
    
    private void ClosePanel(eStageId stage_id) {
        this.stage_id = stage_id;
        int starCount;
        if(this.UpgradeStage(out starCount)) {
            // When the upgrade applies, the upgrade panel opens over this one and LoadMainScene is
            // deferred until that panel is popped; starCount is captured by the callback.
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_STAGE_UPGRADE, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel p) {
                var upgradePanel = p as UIStageUpgrade;
                if(upgradePanel != null) {
                    upgradePanel.Initialize(starCount);
                    upgradePanel.evOnPopped += LoadMainScene;
                }
            }, null);
            return;
        }
        LoadMainScene();
    }

    private void LoadMainScene() {
        // scratch exposure tracking
        if(scratchable.activeSelf() && scratchable.IsRevealed()) {
            AreaRankingData.SetTreasureHintRevealed(TelreVo.Stage.Current.Resource.Id, true);
        }
        // Closes the current panels first; the follow-up popups below are only queued as sequences
        // and run later.
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        // Area-clear handling runs on a boss stage when the leader flag was gained and, going by
        // the old progression flag, not every monster had been defeated before.
        if(TelreVo.Stage.Current.Resource.Type == eStageTypeId.STY_BOSS && TelreVo.Stage.Current.GotLeaderFlag &&
            !TelreVo.Stage.Current.Logic.OldAllMonstersDefeatedFlag) {
            var newArea = PlayerHelper.GetAreaFromStage(TelreVo.Stage.Current.Resource.Id, GameData.Instance.ProgressionData);
            // Reaching area 3 while area 4 is not live queues a diamond message, and reaching area
            // 2 queues a tutorial message. These, like the area-clear panel, use InsertSequence,
            // whereas the later popups use AddSequence.
            if(newArea == eAreaId.ABS_AREA03_00 && !GameDataCommon.IsLiveArea(eAreaId.ABS_AREA04_00)) {
                GUIOpenSequence diamondGetSe = new GUIOpenSequence(eGUI_Id.GUI_NULL);
                diamondGetSe.StartAction = delegate {
                    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, delegate(UIPanel p) {
                        AudioUtils.FireCustomEvent("DiamondPurchase");
                        var panel = p as UIMessageBox;
                        panel.extraInfo.SetActive(false);
                        panel.title.SetText(GameData.Instance.Localization.Get(eLocalizationId.MESSAGE_TITLE_INFO), UITextIcon.eHintBubble.WHITE_BUBBLE);
                        panel.text.SetText(GameData.Instance.Localization.Get(eLocalizationId.AREA_CLEAR_DIAMOND_GET), UITextIcon.eHintBubble.WHITE_BUBBLE);
                        panel.btnCancel.SetActive(false);
                        panel.btnClose.SetActive(false);
                        panel.RefreshButtonPosition();
                    }, null);
                };
                SequenceManager.Instance.InsertSequence(diamondGetSe);
            }
            else if(newArea == eAreaId.ABS_AREA02_00) {
                GUIOpenSequence tutorialSe = new GUIOpenSequence(eGUI_Id.GUI_NULL);
                tutorialSe.StartAction = delegate {
                    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, delegate(UIPanel p) {
                        var panel = p as UIMessageBox;
                        panel.extraInfo.SetActive(false);
                        panel.title.SetText(GameData.Instance.Localization.Get(eLocalizationId.MESSAGE_TITLE_INFO), UITextIcon.eHintBubble.WHITE_BUBBLE);
                        panel.text.SetText(GameData.Instance.Localization.Get(eLocalizationId.AREA_CLEAR_TUTORIAL), UITextIcon.eHintBubble.WHITE_BUBBLE);
                        panel.btnCancel.SetActive(false);
                        panel.btnClose.SetActive(false);
                        panel.RefreshButtonPosition();
                    }, null);
                };
                SequenceManager.Instance.InsertSequence(tutorialSe);
            }
            // In this branch the area-clear panel is queued for newArea whether or not one of the
            // messages above was queued.
            GUIOpenSequence gui = new GUIOpenSequence(eGUI_Id.GUI_NULL);
            gui.gui_id = eGUI_Id.GUI_AREA_CLEAR;
            gui.StartAction = delegate {
                var areaClear = (UIAreaClear)GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_AREA_CLEAR, eGUI_Control.GUI_NORMAL);
                areaClear.Initialize(newArea);
            };
            SequenceManager.Instance.InsertSequence(gui);
        }

        // Add a review invite after a boss stage if it has not been shown yet
        if(CampaignManager.instance.HasCampaign(eCampaignId.RATE_APP) &&
            TelreVo.Stage.Current.Resource.Type == eStageTypeId.STY_BOSS &&
            !UIReviewInvite.HasShown &&
            !Player.Instance.UserState.Summary.DoneAppReview) {
            GUIOpenSequence gui = new GUIOpenSequence(eGUI_Id.GUI_NULL);
            gui.gui_id = eGUI_Id.GUI_REVIEW_INVITE;
            gui.StartAction = delegate {

                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_REVIEW_INVITE, eGUI_Control.GUI_NORMAL);
            };
            SequenceManager.Instance.AddSequence(gui);
        }

        NewFlags newFlags = PlayerState.GetNewFlags();
        // The multiplayer unlock popup is queued only while its viewed flag is unset and the event
        // area is available.
        if(!newFlags.isViewedMultiplayerPopup) {
            var opened = PlayerHelper.IsEventAreaAvailable(eEventAreaId.SBS_MULTIAREA01_NEW_STAGE01, Player.Instance.UserState.Progression);
            if(opened) {
                GUIOpenSequence gui = new GUIOpenSequence(eGUI_Id.GUI_NULL);
                gui.gui_id = eGUI_Id.GUI_MULTIPLAYER_UNLOCK;
                gui.StartAction = delegate {

                    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_UNLOCK, eGUI_Control.GUI_NORMAL);
                };
                SequenceManager.Instance.AddSequence(gui);
            }
        }

        // Show received candy tickets
        if(resDto != null && resDto.CandyTicket > 0) {
            var localization = GameData.Instance.Localization;
            var title = localization.Get(eLocalizationId.CANDY_TICKET_TITLE);
            // The count is placed in front of the icon markup, so 2 tickets give "2
            // ^FONTPIC_ITY_CANDY_TICKET^" as the argument to the localized message.
            var iconMarkup = resDto.CandyTicket +  " ^FONTPIC_ITY_CANDY_TICKET^";
            var msg = localization.GetWithArgs(eLocalizationId.CANDY_TICKET_GET, iconMarkup);
            GUIOpenSequence gui = new GUIOpenSequence(eGUI_Id.GUI_NULL);
            gui.gui_id = eGUI_Id.GUI_MESSAGE_BOX;
            gui.StartAction = delegate {
                AudioUtils.FireCustomEvent("DiamondPurchase");
                UIMessageBox.Open(title, msg, false, delegate() {
                    // Closing the message box closes the current panel so the sequence can move
                    // on.
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
                }, null, null, string.Empty, string.Empty, false);
            };
            SequenceManager.Instance.AddSequence(gui);
        }

        // For Retry, or for Next with a real next stage, a stage-open sequence is queued only if
        // that stage's progression entry exists and has CollectedCoinReward set.
        if(this.stage_id != eStageId.NULL) {
            ProgressionStageDto stageDto = PlayerHelper.GetStageDto(this.stage_id, Player.Instance.UserState.Progression);
            if(stageDto != null && stageDto.CollectedCoinReward) {
                StartStageOpen startStage = new StartStageOpen();
                startStage.StageId = this.stage_id;
                SequenceManager.Instance.AddSequence(startStage);
            }
        }

        // If a treasure-get panel is open, the Main scene is not loaded here.
        if(GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_TREASURE_GET) != null) {
            return;
        }
        WorldGameState new_state = new WorldGameState();
        GameStateManager.Instance.LoadStage("Main", new_state);
    }
    
    #region Friend request panel
    private void ShowFriendRequestPanel() {
        if(resDto == null) {
            return;
        }
        if(!resDto.ShowFriendRequest) {
            return;
        }
        // When matchmaking friend requests are blocked, the request still shows at counts 0, 1 and
        // 2, and each showing raises the count; at 3 or more it is skipped.
        if(Player.Instance.UserState.MatchmakingFriendBlock) {
            if(Player.Instance.UserState.MatchmakingCount >= 3) {
                return;
            }
            Player.Instance.UserState.MatchmakingCount = (Player.Instance.UserState.MatchmakingCount + 1);
        }
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_REQUEST, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null);
    }
    #endregion
    
    private IEnumerator BlinkText(UITextMeshShadow textMesh, int loopCount, float onDuration, float offDuration) {
        var looping = (loopCount <= 0);
        while(looping || loopCount > 0) {
            if(textMesh == null) {
                break;
            }
            textMesh.SetText(eLocalizationId.RESULT_SCRATCH);
            yield return new WaitForSeconds(onDuration);
            if(textMesh == null) {
                break;
            }
            textMesh.SetText(eLocalizationId.RESULT_SCRATCH_2);
            yield return new WaitForSeconds(offDuration);
            if(!looping) {
                loopCount--;
            }
        }
        if(textMesh != null) {
            textMesh.SetActive(true);
        }
        blinkAnimation = null;
    }
    
    private void OnBtnRetryClick(UIButton src) {
        // Retry reopens the current stage, and the handler removes itself so a second tap cannot
        // run ClosePanel again.
        this.ClosePanel(TelreVo.Stage.Current.Resource.Id);
        src.evClick -= new UIButton.ButtonEventHandler(this.OnBtnRetryClick);
    }
    
    private void OnBtnGoBackClick(UIButton src) {
        // Back passes NULL, so LoadMainScene returns to the map without queuing a stage open.
        this.ClosePanel(eStageId.NULL);
        src.evClick -= new UIButton.ButtonEventHandler(this.OnBtnGoBackClick);
    }

    private void OnBtnNextClick(UIButton src) {
        // Finds the stage after the current one from progression. When one exists, a camera focus
        // is queued before closing; a NULL result closes the same way as Back.
        stage_id = PlayerHelper.GetNextStageId(Player.Instance.UserState.Progression, TelreVo.Stage.Current.Resource.Id, GameData.Instance.ProgressionData);
        if(stage_id != eStageId.NULL) {
            CameraFocusToStage camera_focus = new CameraFocusToStage();
            camera_focus.NextStageId = stage_id;
            SequenceManager.Instance.AddSequence(camera_focus);
        }
        ClosePanel(stage_id);
        src.evClick -= new UIButton.ButtonEventHandler(this.OnBtnNextClick);
    }
}
