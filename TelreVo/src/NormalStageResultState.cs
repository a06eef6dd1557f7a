/*
 * Handles the end of a normal stage. On its first focus it packs the stage's score, coins, hero
 * attack counts, friend, candy and mission data into a StageClear request and sends it behind a
 * wait panel. A separate friend-ranking refresh is started just before that request goes out. When
 * the server answers, the state logs analytics and shows a level-up panel if there is one. It then
 * builds the exit flow: an empty backdrop panel whose focus pulls queued result panels, plus map
 * sequences for stars, missions and bonus stages. Destroying the state shuts the current stage
 * down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;
using UnityEngine;

public class NormalStageResultState : GameState {
    private static bool   PreloadRequested = false;
    private static bool   PreloadError     = false;
    private static StageClearResponseDto PreloadResponseDto = null;
	private bool didSendResult = false;
    
    private bool checkGacha = false;
    
    private static Action<UIPanel> onIdleReadyDel;
    
    private static Action<UIPanel> onIdle2ReadyDel;
    
    private static Action onMissionClearReadyDel;
    
    private static ErrorCallback onSendMissionProgressErrorDel;
    
    private static UIPanel.PanelEventHandler onPopUIResultAnimDel;
    
    private static UIPanel.PanelEventHandler onPopUIEventResultAnimDel;
    
    private static Action<UIPanel> onPopUIMissionClearAnimDel;
    
    public static void PreloadResult( Stage stage ) {
    }
    
    public override void OnDestroy() {
        base.OnDestroy();
        
        // The stage is shut down only after the base teardown has run.
        Stage.Current.Shutdown();
    }
    
    public override void OnFocus() {
        base.OnFocus();
        
        // The flag is cleared on every focus; ShowStarAcquired sets it to true again when the
        // server reports more star sticks.
        Player.Instance.HasNewlyUnlockedStar = false;
        
        int gachaCost = GachaHelper.GetGachaCost(true, false);
        InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
        // checkGacha is true when CanAdd rejects taking gachaCost diamonds out of the inventory.
        // It is captured here, before the server response refreshes the player, and
        // SetupExitPanelQueue later reads it to decide whether to run CheckCanGacha.
        checkGacha = !InventoryHelper.CanAdd(inventory, eItemTypeId.Diamond, -gachaCost);
		
		// The guard keeps the result from being sent again when this state regains focus after
		// overlay panels close.
		if (!didSendResult) {
			SendResult();
			didSendResult = true;
		}
    }

    public override void OnLoseFocus ()
    {
        base.OnLoseFocus ();
    }

    private void SendResult() {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null, null);
        
        Stage stage = Stage.Current;
        
        StageClear requestDto = new StageClear();
        requestDto.StageId = stage.Resource.Id;
        requestDto.Coin = stage.Coins;
        requestDto.Score = stage.Score;
        requestDto.AllClearCount = stage.AllBlocksClearedCount;
        requestDto.TreasureChest = stage.GotTreasureBox;
        requestDto.StarStickJetCount= stage.StarStickCount;
        
        // Monsters that are still alive and monsters ready to be collected are reported together
        // as one count.
        requestDto.AliveMonsterCount = stage.GetMonsterCount( true ) + stage.GetReadyToCollectCount();
        requestDto.ElementHeroAttackCount = CreateElementHeroAttackCount(stage);
        requestDto.AttackerHistory = stage.Logic.StageExp.Records;
        requestDto.LuckyBlockAppearCount = stage.LuckyBlockAppearCount;
        requestDto.CharacterXPBoost = stage.Logic.CharacterXPBoost;
        requestDto.GotLeaderFlag = stage.GotLeaderFlag;
        requestDto.ScoreBonusXPMultiplier = stage.Logic.StageScore.GetScoreBonusXPMultiplier();
        
        if (Friends.HasFriendBlock)         {
            var friend = Friends.SelectedFriendBlock;
            requestDto.FriendPlayerId = friend.Dto.PlayerId;
            // FriendHeroAttackCount holds the main hero at index 0 and the sub hero at index 1,
            // matching the column layout of ElementHeroAttackCount.
            requestDto.FriendMainHeroAttackCount = stage.FriendHeroAttackCount[0];
            requestDto.FriendSubHeroAttackCount  = stage.FriendHeroAttackCount[1];
        }
        else
        {
            requestDto.FriendPlayerId = string.Empty;
            requestDto.FriendMainHeroAttackCount = 0;
            requestDto.FriendSubHeroAttackCount  = 0;
        }
        
        requestDto.IsPreCandyEvent  = stage.IsPreCandyEvent;
        if (stage.IsCandyEvent)
        {
            requestDto.Candy = stage.Candy;
            requestDto.MultiplierPercentage = stage.CandyMultiplierPercentage;
        }
        else
        {
            requestDto.Candy                = 0;
            requestDto.MultiplierPercentage = 0;
        }

        // The star stick count is written into the stage's changed history items before that list
        // is attached to the request, so the server receives it with the other history changes.
        HistoryHelper.SetHistoryValue(stage.PlayerStageHistory.changedHistoryItems, eUnlockRequireType.URT_STARSTICK_COUNT, string.Empty, stage.StarStickCount, 1);  
        requestDto.ChangedHistoryItems = stage.PlayerStageHistory.changedHistoryItems;
        
        // Check nullness.
        var missionDto = Player.Instance.UserState.Dto.Mission;
        // A player with no mission sends eMissionId.NULL, but the current mission progress is sent
        // either way.
        requestDto.MissionId            = (missionDto != null) ? missionDto.Id : eMissionId.NULL;
        requestDto.MissionProgressValue = stage.MissionManager.GetCurrentProgress();
        
        // The ranking request runs on its own callback and does not wait for the StageClear call
        // or affect it.
        UpdateStageRanking();
        
        Analytics.LogEvent( AnalyticsEvent.ClearStageSend.ToString().ToUpper() + "_" + Stage.Current.Resource.Id.ToString(), 1, null );
 
        // Only a success callback is passed, so OnSendResultOK drives everything that follows. The
        // wait panel opened above is closed there.
        Connection.Instance.Server.StageClear( requestDto, OnSendResultOK, null );
    }
    
    Dictionary<eElementTypeId, int[]> CreateElementHeroAttackCount(Stage stage)
    {
        // Builds a map from each real element to a two-slot array [main, sub] read from the row of
        // stage.ElementHeroAttackCount indexed by the enum's int value. For example, if row 2
        // holds 5 and 3, the element with value 2 maps to {5, 3}.
        Dictionary<eElementTypeId, int[]> data = new Dictionary<eElementTypeId, int[]>();
        IList<eElementTypeId> elementTypes = EnumUtils.GetValues<eElementTypeId>();
        foreach (var elementTypeId in elementTypes)
        {
            // COUNT and NULL are sentinel values of the enum and have no row of their own, so they
            // are skipped.
            if (elementTypeId == eElementTypeId.COUNT || eElementTypeId.NULL == elementTypeId)
            {
                continue;
            }
            
            int attackCountMain = stage.ElementHeroAttackCount[(int)elementTypeId, 0];
            int attackCountSub  = stage.ElementHeroAttackCount[(int)elementTypeId, 1];
            data.Add(elementTypeId, new int[]{attackCountMain, attackCountSub});
        }
        return data;
    }
    
    // Result
    private void OnSendResultOK(Response response) {
        // The wait panel is closed before the type check, so it goes away even when the response
        // is not a StageClearResponseDto, in which case nothing else is shown.
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
        
        StageClearResponseDto resDto = response.Object as StageClearResponseDto;
        if (resDto == null) {
            return;
        }
        
        // Event names are the uppercased enum name plus, for per-stage events, "_" and the stage
        // id. For example, Score on a given stage logs both "SCORE" and "SCORE_" followed by that
        // stage id.
        Analytics.LogEvent( AnalyticsEvent.Score.ToString().ToUpper(), 1, new Dictionary<string, string>{ { "Sum", Stage.Current.Score.ToString() } } );
        Analytics.LogEvent( AnalyticsEvent.Score.ToString().ToUpper() + "_" + Stage.Current.Resource.Id.ToString(), 1, new Dictionary<string, string>{ { "Sum", Stage.Current.Score.ToString() } } );
        if (resDto.StageCleared) {
            Analytics.LogEvent( AnalyticsEvent.Coins.ToString().ToUpper(), 1, new Dictionary<string, string>{ { "Sum", Stage.Current.Coins.ToString() } } );
            Analytics.LogEvent( AnalyticsEvent.Coins.ToString().ToUpper() + "_" + Stage.Current.Resource.Id.ToString(), 1, new Dictionary<string, string>{ { "Sum", Stage.Current.Coins.ToString() } } );
            
            Analytics.LogEvent( AnalyticsEvent.ClearStage.ToString().ToUpper() + "_" + Stage.Current.Resource.Id.ToString(), 1, null );
            if (!Stage.Current.Progression.AllMonsterDefeated) {
                Analytics.LogEvent( AnalyticsEvent.AllClear.ToString().ToUpper() + "_" + Stage.Current.Resource.Id.ToString(), 1, null );
            }
            
            // Star stick events are logged only when the server's old and new counts differ. They
            // are keyed by the new count, and then by the new count and the stage.
            if (resDto.OldStarStickCount != resDto.NewStarStickCount) {
                Analytics.LogEvent( AnalyticsEvent.StarStick.ToString().ToUpper(), 1, new Dictionary<string, string>{ { "Sum", resDto.NewStarStickCount.ToString() } } );
                Analytics.LogEvent( AnalyticsEvent.StarStick.ToString().ToUpper() + "_" + resDto.NewStarStickCount, 1, null );
                Analytics.LogEvent( AnalyticsEvent.StarStick.ToString().ToUpper() + "_" + resDto.NewStarStickCount + "_" + Stage.Current.Resource.Id.ToString(), 1, null );
            }
            
            if (resDto.TreasureBoxRewardPackId != eRewardPackId.NULL) {
                Analytics.LogEvent( AnalyticsEvent.TreasureBox.ToString().ToUpper() + "_" + Stage.Current.Resource.Id.ToString(), 1, null );
                
                Analytics.LogEvent( AnalyticsEvent.TreasureBox.ToString().ToUpper() + "_" + resDto.TreasureBoxItemType.ToString(), 1, new Dictionary<string, string>{ { "Sum", resDto.TreasureBoxItemAmt.ToString() } } );
            }
        } else {
            Analytics.LogEvent( AnalyticsEvent.GameOver.ToString().ToUpper() + "_" + Stage.Current.Resource.Id.ToString(), 1, null );
        }
        
        // Character level up
        if (resDto.LevelUpCharacters != null) {
            
            GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_CHARACTER_LEVEL_UP, eGUI_Control.GUI_NORMAL, 
                // Open
                delegate(UIPanel p) {
                    UICharacterLevelUp ui = p as UICharacterLevelUp;
                    if (ui != null) {
                        ui.LevelUpCharacters = resDto.LevelUpCharacters;
                        ui.OldTotalGachaPoint = resDto.OldTotalGachaPoint;
                        ui.NewTotalGachaPoint = resDto.NewTotalGachaPoint;
                    }
                    
                    ui.evOnPopped += delegate() {
                        SetupExitPanelQueue(resDto, Stage.Current.IsCandyEvent);
                    };
                }, 
                null, null);
        } else {
            SetupExitPanelQueue(resDto, Stage.Current.IsCandyEvent);
        }
    }
    
    private void SetupExitPanelQueue(StageClearResponseDto resDto, bool isEvent) 
    {
        // The empty panel acts as the backdrop. Each time it gains focus it forces the next queued
        // panel to open, so the panels queued below appear in turn over it.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, 
            // Open
            delegate(UIPanel p) {
                if (p != null) {
                    p.evOnFocus += delegate() {
                        GuiManager.Instance.ForceFetchQueuedPanel(true);
                    };
                    // The stage is disabled and the dark field hidden, and the stage background is
                    // moved onto the panel's layer. It ends at local position (0, 0, -190), with
                    // the world position reset first.
                    Stage.Current.Enable(false);
                    
                    Hud.Instance.darkField.gameObject.SetActive(false);
                    
                    // Draw the background behind the stage.
                    Hud.Instance.StageBackground.layer = p.gameObject.layer;
                    Vector3 resultAnim_StageBgPos = Vector3.zero;
                    resultAnim_StageBgPos.z = -190.0f;
                    Hud.Instance.StageBackground.transform.position = Vector3.zero;
                    Hud.Instance.StageBackground.transform.localPosition = resultAnim_StageBgPos;
                }
            }
            , null, null);
        
        GetPlayerResponseDto getPlayerResponseResDto = resDto.GetPlayerResponseDto;        
        // Player state is replaced with the server copy before any queued panel or helper runs, so
        // CheckCanGacha and the star count read post-clear values.
        Player.Instance.InitializeFromServerLocal(getPlayerResponseResDto);        
        
        // The gacha tutorial takes precedence; the affordability check runs only when no tutorial
        // is shown.
        if (resDto.ShowGachaTutorial) {
            ShowGachaTutorial();
        } else if (checkGacha) {
            CheckCanGacha(resDto);
        }
        
        // The roulette path queues the roulette, plays the bonus stage submarine exit and returns
        // early. It skips the star, mission, treasure, result, rank, ranking and unlock steps
        // below.
        if (resDto.EnableRoulette) {
            GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_ROULETTE, eGUI_Control.GUI_NORMAL, delegate(UIPanel p) {
                if (p != null) {
                    p.evOnPopped += delegate() {
                        // Roulette will snap to characters. So need to close the background first.
                        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, true);
                        GuiManager.Instance.ForceFetchQueuedPanel(false);
                    };
                }
            }, null, null);
            
            ShowBonusStageComplete();
            return;
        }
        
        // Stars are shown only when the count went up; a drop or no change shows nothing.
        if (resDto.OldStarStickCount < resDto.NewStarStickCount) {
            ShowStarAcquired();
        }
        
        if (resDto.ShowMissionComplete) {
            ShowMissionComplete();
        }
        
        if (resDto.TreasureBoxRewardPackId != eRewardPackId.NULL) {
            // The treasure panel is queued with GUI_PURGE_PREVIOUS rather than GUI_NORMAL.
            GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_TREASURE_GET, eGUI_Control.GUI_PURGE_PREVIOUS, delegate(UIPanel p) {
                UITreasureGet ui = p as UITreasureGet;
                if (ui != null) {
                    ui.InitializeWithSingleplayerStageResult(resDto);
                }
            }, null, null);
        }
        
        // Event stages get the candy result panel, and others the normal result panel. Either one
        // closes the backdrop when popped and then fetches the next queued panel.
        if (isEvent) {
            GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_EVENT_RESULT, eGUI_Control.GUI_NORMAL, 
                // Open
                delegate(UIPanel p) {
                    UIEventResult ui = p as UIEventResult;
                    ui.Initialize(
                        resDto.GetPlayerResponseDto.Player.Inventory.Candy
                        , resDto.TotalCandyMultiplier
                        , resDto.OldCandyTicket
                        , Stage.Current.Candy
                        , Stage.Current.CandyMultiplierPercentage
                        , Stage.Current.Resource.MaxCandy
                        );
                    
                    ui.evOnPopped += delegate() {
                        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, true);
                        GuiManager.Instance.ForceFetchQueuedPanel(false);
                    };
                }, null, null);
            
        } else {
            GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_RESULT, eGUI_Control.GUI_NORMAL, 
                // Open
                delegate(UIPanel p) {
                    UIResult ui = p as UIResult;
                    
                    if( ui != null )
                    {
                        ui.resDto = resDto;
                        
                        ui.evOnPopped += delegate() {                        
                            GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, true );
                            GuiManager.Instance.ForceFetchQueuedPanel(false);
                        };
                    }
                    
                }, null, null);
        }
        
        
        if (resDto.PlayerStats != null) {
            if (PlayerHelper.PlayerDidRankUp(resDto.PlayerStats)) {
                GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_PLAYER_RANK_UP, eGUI_Control.GUI_NORMAL,
                    // Open
                    delegate(UIPanel p) {
                        UIPlayerRankUp ui = p as UIPlayerRankUp;
                        if( ui != null )
                            ui.stats = resDto.PlayerStats;
                    }, null, null );
            }

            // The ranking overtake and high score panels are skipped for event stages.
            if (resDto.WeeklyRankingUp != null && !isEvent) {
                GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_FRIEND_RANKING_OVERTAKE, eGUI_Control.GUI_NORMAL, 
                    // Open
                    delegate(UIPanel p) {
                        UIFriendRankingOvertake ui = (UIFriendRankingOvertake)p;
                        
                        ui.WeeklyRankingUp  = resDto.WeeklyRankingUp;
                        ui.Reward           = resDto.friendRankingOvertakeNPCReward;
                    }, null, null );
            }

            // A progression score of 0 counts as not having played, so a reported new high score
            // opens no panel then.
            bool didPlayStage = Stage.Current.Progression.Score > 0;
            if (resDto.PlayerStats.NewHighScore > 0 && !isEvent && didPlayStage) {
                GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_HIGHSCORE, eGUI_Control.GUI_NORMAL, null, null, null );
            }
        }
        
        if (resDto.UnlockedCharacters != null)
        {
            for (int i = 0; i < resDto.UnlockedCharacters.Count; i++)
            {
                eCharacterId characterId = resDto.UnlockedCharacters[i];
                // Each unlocked character is flagged as new, with its hero or monster kind looked
                // up from character data.
                PlayerState.UpdateNewCharacterUnlock(characterId, true, GameData.Instance.CharacterData.IsHero(characterId));
            }
        }
    }
    
    // Split the heroes and monsters list
    private void SplitCharacterList(List<eCharacterId> list, ref List<eCharacterId> heroes, ref List<eCharacterId> monsters) {
        // Appends to the lists the caller passes in without clearing them, so both must be
        // non-null. Order from the input list is kept within each list.
        CharacterData characterData = GameData.Instance.CharacterData;

        foreach (eCharacterId charaId in list) {
            if (characterData.IsHero(charaId)) {
                heroes.Add(charaId);
            } else {
                monsters.Add(charaId);
            }
        }
    }    
    
    private void ShowGachaTutorial() {
        // The sequence opens the gacha time panel with both Initialize flags set to true.
        GUIOpenSequence seq = new GUIOpenSequence(eGUI_Id.GUI_GACHA_TIME);
        seq.OpenAction = delegate() {
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_GACHA_TIME, eGUI_Control.GUI_NORMAL,
                delegate(UIPanel p) {
                    UIGachaTime ui = p as UIGachaTime;
                    ui.Initialize(true, true);
                }
            , null, null );
        };
        SequenceManager.Instance.InsertSequence(seq);
    }
    
    /// <summary>
    /// Runs only after a cleared stage and when CheckShouldPromptGacha passes with this stage's
    /// coins. It then tests CanGacha with the third argument set to true and then to false. If
    /// either call passes, PlayerHelper.CheckCanGacha(false) is called.
    /// </summary>
    private void CheckCanGacha(StageClearResponseDto resDto) {
        if (!resDto.StageCleared) {
            return;
        }
        
        PlayerDto player = Player.Instance.UserState.Dto;
        if (!PlayerHelper.CheckShouldPromptGacha(player, Stage.Current.Coins)) {
            return;
        }        
        
        List<ProgressionDto> progressionList = Player.Instance.UserState.Progression;
        CharacterData characterData = GameData.Instance.CharacterData;
        ProgressionData progressionData = GameData.Instance.ProgressionData;
        
        if (   GachaHelper.CanGacha(player, progressionList, true,  false, characterData, progressionData)
            || GachaHelper.CanGacha(player, progressionList, false, false, characterData, progressionData)
        ) {
            PlayerHelper.CheckCanGacha(false);
        }
    }
    
    private void ShowMissionComplete() {
        // Sends out the bonus stage submarine
        eAreaId areaId = PlayerHelper.GetAreaFromStage(Stage.Current.Resource.Id, GameData.Instance.ProgressionData);
        // The bonus stage is looked up from the area that contains the cleared stage. If that area
        // has none, no sequence is inserted.
        eStageId bonus_stage_id = PlayerHelper.GetBonusStageInArea(areaId, 
                                                                   GameData.Instance.ProgressionData,
                                                                   GameData.Instance.StageData);
        
        if (bonus_stage_id == eStageId.NULL) {
            return;
        }
        
        
        // Three sequences are inserted in order: the submarine rising at the bonus stage, a camera
        // focus on it, then a 1 second timer.
        SubmarineSequence seq;
        seq = new SubmarineSequence();
        seq.stageId = bonus_stage_id;
        seq.isRising = true;
        SequenceManager.Instance.InsertSequence(seq);
        
        // Focus to the new stage before the next stage select is open
        CameraFocusToStage seq_focus = new CameraFocusToStage();
        seq_focus.NextStageId = bonus_stage_id;
        SequenceManager.Instance.InsertSequence(seq_focus);
        
        TimerSequence wait = new TimerSequence();
        wait.Timer = 1.0f;      // We want the time to be longer than CameraFocusSequence
        // When the timer starts, it hides the bonus stage button and shows the localized clear
        // text as green floating text.
        wait.StartAction = delegate() {
            UIStageButton btn = World.Instance.GetStageButton(bonus_stage_id.ToString());
            btn.SetActive(false);
            
            Localization loc = GameData.Instance.Localization;
            string notif = loc.Get(eLocalizationId.SBS_CLEAR);
            
            WorldHud.Instance.SpawnFloatingText(notif, Vector3.zero, Color.green, 1f, false  );
        };
        SequenceManager.Instance.InsertSequence(wait);
    }
    
    private void ShowBonusStageComplete() {
        // The submarine sinks (isRising false) at the current stage and the camera then focuses on
        // it, reversing what ShowMissionComplete does.
        SubmarineSequence seq;
        seq = new SubmarineSequence();
        seq.stageId = Stage.Current.Resource.Id;
        seq.isRising = false;
        SequenceManager.Instance.InsertSequence(seq);
        
        CameraFocusToStage seq_focus = new CameraFocusToStage();
        seq_focus.NextStageId = Stage.Current.Resource.Id;
        SequenceManager.Instance.InsertSequence(seq_focus);
    }
 
    private void ShowStarAcquired() {
        Player.Instance.HasNewlyUnlockedStar = true;
        
        StampRewardUnveilSequence seq = new StampRewardUnveilSequence();
        // The total star stick count across all progression is given to the sequence here and to
        // the stamp panel when it opens.
        seq.newlyAcquiredCount = PlayerHelper.GetAllStarStickCount(Player.Instance.UserState.Progression);
        seq.StartAction = delegate() {
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_STAMP, eGUI_Control.GUI_NORMAL, 
                delegate(UIPanel panel) {
                    seq.panel = panel as UIStamp;
                    seq.panel.newlyAcquiredCount = PlayerHelper.GetAllStarStickCount(Player.Instance.UserState.Progression);
                }, null, null );
        };
        SequenceManager.Instance.InsertSequence(seq);  

        // If our stamp belongs to a different album, focus camera to it
        eAreaId areaId = PlayerHelper.GetAreaFromStage(Stage.Current.Resource.Id, GameData.Instance.ProgressionData);
        int stageAreaIndex = AreaManager.GetAreaIndex(areaId.ToString());
        int stampAreaIndex = UIStamp.GetStampVolume();
        // The camera moves to the stamp album's area only when its index differs from the stage's
        // area index.
        if (stageAreaIndex != stampAreaIndex) {
            
            CameraFocusToStage seq_focus = new CameraFocusToStage();
            
            // The index is zero-padded to two digits, so 3 becomes "03" and the target is
            // SBS_AREA03_NORMAL_STAGE01, while 12 stays "12". Enum.Parse throws if no eStageId
            // member has the built name.
            string stampAreaIndexStr = stampAreaIndex>9? stampAreaIndex.ToString() : "0"+stampAreaIndex.ToString();   
            eStageId stampAreaStage = (eStageId)System.Enum.Parse(typeof(eStageId), string.Format("SBS_AREA{0}_NORMAL_STAGE01", stampAreaIndexStr));
            seq_focus.NextStageId = stampAreaStage;
            seq_focus.Speed = 5200;
            
            SequenceManager.Instance.InsertSequence(seq_focus);  
        }
    }
    
    /////////////////////////
    // PAUSE-STATE
    
    public override void OnApplicationDidBecomeActive( string param, out bool cancelReboot ) {
        // Always reports cancelReboot as true and ignores param, so resuming the app in this state
        // asks the caller not to reboot.
        cancelReboot = true;
    }
    
    private void UpdateStageRanking() {
        // No ranking refresh is made for candy event stages.
        if (Stage.Current.IsCandyEvent) {
            return;
        }
        
        eStageId stageId = Stage.Current.Resource.Id;
 
        Connection.Instance.Server.StageInfo(stageId, 
        delegate(Response response) {
            // A response whose status is not Success leaves the stored ranking untouched.
            StageInfoResponseDto resDto = (StageInfoResponseDto) response.Object;
            if( resDto.Status != OperationStatus.Success ){
                return;
            }
            
            StageRankingData data = AreaRankingData.GetStageRankingData(stageId);

            List<StageFriendsDto.Friend> friends = resDto.Friends.Friends;
            // Friends are sorted by score from high to low, with ties broken by PlayerId in
            // descending order.
            friends.Sort(delegate(
                StageFriendsDto.Friend l, StageFriendsDto.Friend r) {
                    int score = r.Score.CompareTo(l.Score);
                    if (score == 0) {
                        score = r.PlayerId.CompareTo(l.PlayerId);
                    }
                    return score;
                });
            
            // The id list is rebuilt from scratch. A repeated PlayerId keeps only its first,
            // highest-scoring position; for example, A 300, B 700 and A 500 become B, A.
            data.PlayerIds.Clear();
            for (int i = 0; i < friends.Count; i++) {
                if (data.PlayerIds.Contains(friends[i].PlayerId)) {
                    continue;
                }
                data.PlayerIds.Add(friends[i].PlayerId);
            }            
            AreaRankingData.SetStageRankingData(data);
        }, 
        delegate(ErrorResponse error) {
            // The error handler only returns true.
            return true;
        });
    }
}
