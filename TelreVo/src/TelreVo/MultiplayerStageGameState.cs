/*
 * Runs one multiplayer stage on this device. Preload builds the stage, the HUD, the friend
 * pictures and the boss sync record, and subscribes handlers to local stage events and to network
 * events from MultiplayerManager; OnDestroy removes the same handlers. Update dispatches on
 * Stage.Current.State through intro, wave spawn, wave arrival, purchased bombs, play and the
 * ending states, and also ticks friend health and the boss-health broadcast. Waves are handed out
 * by messages: clearing a wave sends a take request, the server-role handler may rewrite it, and
 * OnMultiplayerWaveTaken records the assignment, advances NextWaveId and, for the local taker,
 * sets CurrentWaveId and returns to SpawnEnemyWave. The final wave's boss is shared through
 * MonsterHealthSyncList, with the first player to take that wave checking attacks and broadcasting
 * its health.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using System.Text;
using UnityEngine;
using NetworkPlayer = TelreVo.Multiplayer.NetworkPlayer;

namespace TelreVo {
/// <summary>
/// Every field is set up in Preload, and the network handlers read the dictionaries and the sync
/// list created there, so Preload has to run before any game event is delivered.
/// </summary>
public class MultiplayerStageGameState : GameState {
  /// <summary>
  /// Set true in OnMultiplayerWaveTaken once the final boss falls and cleared by
  /// OnMultiplayerShowResult. While it is true, TickWaitForStageFinished keeps resending its
  /// ready-to-show-result message instead of moving on to the result state.
  /// </summary>
  public bool IsWaitingForOthers { get; private set; }

  public static int HOST_INDEX;
  public static int MaxElixirRemaining = 100;
  public static int HOST_NUM = 5;
  /// <summary>
  /// DateTime ticks are 100-nanosecond units, so dividing by this value gives whole seconds.
  /// TickSendHealthChanged relies on that conversion.
  /// </summary>
  public static long TickToSeconds = 10000000L;

  /// <summary>
  /// Counted down in TickWaitForStageFinished and zeroed in TickLastHitEnemyDeath. The stage can
  /// finish only once it is no longer positive.
  /// </summary>
  private float idleTimer;
  private eStageId stageId;
  private RandomSlotBombPlacer randomSlotBombPlacer;
  private IntroSequencer introSequencer;
  private WaveSequencer waveSequencer;
  private VictorySequencer victorySequencer;
  /// <summary>
  /// Created in Preload and shown once, after the first wave is in place. TickShowPurchasedBombs
  /// sets it to null, so later waves pass straight through that state.
  /// </summary>
  private UIPurchasedBombIntro purchasedBombIntro;
  /// <summary>
  /// Makes Logic.OnStartPlay fire only on the first Play tick, even though the stage re-enters Play
  /// after every wave.
  /// </summary>
  private bool isPlayStarted;
  /// <summary>
  /// Maps each PlayerId to one slot per wave, holding the waves that player took in order, with -1
  /// for slots not yet filled. With 3 players and 5 waves, player index 1 starts as
  /// [1,-1,-1,-1,-1], and each take writes the next slot.
  /// </summary>
  private Dictionary<string, int[]> m_pDictionaryWaveAssignment;
  /// <summary>
  /// Seconds gathered since the last boss-health broadcast; TickSendMonsterHealthSync compares it
  /// with fSendMonsterHealthSyncMinSendSeconds.
  /// </summary>
  private float fSendMonsterHealthSyncTime;
  /// <summary>
  /// Whole-second timestamps from UtcNow / TickToSeconds. The last-send value is 0 until the first
  /// send, and that 0 is what triggers an immediate first report.
  /// </summary>
  private long iHealthChangedTime;
  private long iHealthChangedLastSendTime;
  /// <summary>
  /// The test is a strict greater-than on whole seconds, so reports go out once the whole-second
  /// gap exceeds 4, i.e. after about 5 seconds.
  /// </summary>
  private long iHealthChangedMinSendSeconds = 4L;

  public MultiplayerStageGameState(eStageId stageId) {
    this.stageId = stageId;
  } // end of constructor

  // MARK - Multiplayer Boss Battle
  public bool IsFightingBoss { get; private set; }
  /// <summary>
  /// Holds one entry, for the boss of the last wave, built in Preload. The same list object is
  /// updated in place and passed whole to every boss network send.
  /// </summary>
  private List<MPBossHealthSyncEntry> MonsterHealthSyncList;
  /// <summary>
  /// This player's device applies other players' boss hits, broadcasts verified and periodic boss
  /// health, and counts as a host in notifyPlayerLeft. It is set once, in OnMultiplayerWaveTaken.
  /// </summary>
  private NetworkPlayer FirstPlayerInBoss = null;  // the first player who took the boss wave

  /// <summary>
  /// One synchronized monster, found by WaveId together with SlotId, which holds the monster's
  /// StartingSlotIndex. LastDamage and Attacker describe the most recent hit, and CurrentHealth is
  /// the last agreed health.
  /// </summary>
  public class MPBossHealthSyncEntry {
    public int EntryId;
    public int WaveId;
    public int SlotId;
    public int LastDamage;
    public int CurrentHealth;
    public int MaxHealth;
    public NetworkPlayer Attacker;

    /// <summary>
    /// Produces text such as "[MPBossHealthSyncEntry] ToString: 0 (4/12) : 30 =&gt; { 70 / 100 }",
    /// with the attacker id added only when one is set.
    /// </summary>
    public override string ToString() {
      StringBuilder logstr = new StringBuilder();
      logstr.Append("[MPBossHealthSyncEntry] ToString: ");
      logstr.Append(EntryId + " (" + WaveId + "/" + SlotId + ") : " + LastDamage + " => { " + CurrentHealth + " / " + MaxHealth + " }");
      if (null != Attacker) {
        logstr.Append(" Attacker: " + Attacker.PlayerId);
      }
      return logstr.ToString();
    }

  } // end of class MPBossHealthSyncEntry

  /// <summary>
  /// Order matters here. Stage.Current must exist before its Logic events are hooked, and the
  /// friend controller must be initialized before PreloadProfilePictures,
  /// PopulateFriendsForTickHealth and the stage-friend lookup for the local result data.
  /// </summary>
  public override void Preload() {
    base.Preload();
    InputManager.Instance.Enabled = true;
    CharacterPool.Instance.Initialize();
    Stage.Current = Stage.Create(stageId);
    Hud.Instance.Initialize();
    MultiplayerStageFriendController.Instance.Initialize();
    Hud.Instance.btnSettings.gameObject.SetActive(false);
    BoardHintHelper.Initialize();

    // The wave-killed handler is hooked first, and OnDestroy removes it first as well.
    StageLogic logic = Stage.Current.Logic;
    logic.EnemyWaveKilledEvent += OnEnemyWaveKilled;
    // Clears any continue-wait state left over from an earlier session before play begins.
    MultiplayerManager.Instance.WaitingForContinue = false;
    MultiplayerManager.Instance.WaitingPlayers = new List<NetworkPlayer>();
    MultiplayerManager.Instance.onEventGameBacktoworld += OnMultiplayerGameEnd;

    // Multiplayer and battle stages share one track. Bonus stages get their own, and any other
    // type keeps whatever BGMusic the logic already has.
    switch (Stage.Current.Resource.Type) {
      case eStageTypeId.STY_MULTIPLAYER:
      case eStageTypeId.STY_BATTLE:
        logic.BGMusic = "BGM_STAGE_MULTIPLAYER_01";
        break;
      case eStageTypeId.STY_BONUS:
        logic.BGMusic = "BGM_STAGE_BONUS_00";
        break;
      default:
        break;
    }

    PreloadProfilePictures();
    PopulateFriendsForTickHealth();
    MPBosstakeWaveAnimator.Instance.InitializeWithStageId(stageId);

    introSequencer = new IntroSequencer();
    waveSequencer = new WaveSequencer();
    victorySequencer = new VictorySequencer();
    purchasedBombIntro = new UIPurchasedBombIntro();
    Hud.Instance.WaveSequencer = waveSequencer;

    // These two dictionaries start empty for every stage. The intro only fills the wave assignment
    // when it finds the dictionary empty.
    m_pDictionaryPlayerHealth = new Dictionary<string, int>();
    m_pDictionaryWaveAssignment = new Dictionary<string, int[]>();
    // The board stays locked through the intro and wave arrival; TickShowPurchasedBombs unlocks
    // it.
    Stage.Current.Board.InputEnabled = false;
    serverLeft = false;

    Stage.Current.Logic.MonsterDamagedEvent += OnMultiplayerMonsterDamagedByMe;
    Stage.Current.Logic.MultiplayerMonsterCollectedByMe += OnMultiplayerMonsterCollectedByMe;
    Stage.Current.Logic.TouchSlotEvent += OnMultiplayerSlotTouched;
    Stage.Current.Logic.EndDragBlockEvent += OnMultiplayerSlotTouchEnded;
    Stage.Current.Logic.GroupRemovedEvent += OnMultiplayerGroupRemoved;

    MultiplayerManager.Instance.onPlayerDisconnected += OnMultiplayerPlayerDisconnected;
    MultiplayerManager.Instance.onPlayerLeft += OnMultiplayerPlayerLeft;
    MultiplayerManager.Instance.onGameEventMonsterKilled += OnMultiplayerMonsterCollectedByOthers;
    MultiplayerManager.Instance.onGameEventWaveStart += OnMultiplayerWaveStart;
    MultiplayerManager.Instance.onGameEventWaveTakeServerOnly += OnMultiplayerWaveTakeServerOnly;
    MultiplayerManager.Instance.onGameEventWaveTaken += OnMultiplayerWaveTaken;
    MultiplayerManager.Instance.onGameEventShowResult += OnMultiplayerShowResult;
    MultiplayerManager.Instance.onGameEventPlayerDie += OnMultiplayerPlayerDie;
    MultiplayerManager.Instance.onGameEventPlayerRequestHelp += OnMultiplayerPlayerRequestHelp;
    MultiplayerManager.Instance.onGameEventPlayerHealing += OnMultiplayerPlayerHealing;
    MultiplayerManager.Instance.onGameEventPlayerReadyToCollect += OnMultiplayerPlayerReadyToCollect;
    MultiplayerManager.Instance.onGameEventPlayerHealed += OnMultiplayerPlayerHealed;
    MultiplayerManager.Instance.onGameEventPlayerCollected += OnMultiplayerPlayerCollected;
    MultiplayerManager.Instance.onGameEventPlayerHpChanged += OnMultiplayerPlayerHealthChanged;
    MultiplayerManager.Instance.onGameEventAttackBoss += OnMultiplayerAttackBoss;
    MultiplayerManager.Instance.onGameEventBossAttacked += OnMultiplayerBossAttacked;
    MultiplayerManager.Instance.onGameEventMonsterSyncHealth += OnMultiplayerMonsterHealthSync;
    MultiplayerManager.Instance.onGameEventPlayerHealthServerOnly += OnMultiplayerPlayerHealthByClient;
    MultiplayerManager.Instance.onGameEventPlayerHealthSync += OnMultiplayerClientPlayerHealthSync;
    MultiplayerManager.Instance.onGameEventMoveFriendPic += OnMultiplayerMoveFriendPic;

    // The same result object is given to the local player's stage friend, so the scores kept here
    // show up on that friend as well.
    _MyResultData = new MultiplayerFriendResultState.ResultScoreData(MultiplayerManager.Instance.CurrentPlayer);
    MultiplayerStageFriend myStageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(MultiplayerManager.Instance.CurrentPlayer.PlayerId);
    myStageFriend.ResultData = MyResultData;

    // Index of the final wave. OnMultiplayerWaveTaken does not remote-kill that wave when another
    // player reports defeating it, because its boss is shared.
    LastWaveId = Stage.Current.MonsterWaves.Count - 1;

    IsFightingBoss = false;
    Stage.Current.MultiplayerBossDefeated = false;
    FirstPlayerInBoss = null;

    // the boss of the last wave is the only synchronized monster
    MonsterHealthSyncList = new List<MPBossHealthSyncEntry>();
    MonsterWave lastWave = Stage.Current.MonsterWaves[Stage.Current.MonsterWaves.Count - 1];
    StageMonster bossMonster = lastWave.GetBoss();
    // EntryId 0 identifies the single entry. CurrentHealth and MaxHealth both start at the boss's
    // health at load, so an entry that later differs from MaxHealth carries damage done elsewhere.
    MPBossHealthSyncEntry bossEntry = new MPBossHealthSyncEntry();
    bossEntry.EntryId = 0;
    bossEntry.WaveId = Stage.Current.MonsterWaves.Count - 1;
    bossEntry.SlotId = bossMonster.StartingSlotIndex;
    bossEntry.CurrentHealth = (int) bossMonster.Health;
    bossEntry.MaxHealth = (int) bossMonster.Health;
    MonsterHealthSyncList.Add(bossEntry);

    // Hides the single-player wave lineup and the friend anchors; the wave progress bar, seeded
    // with every wave and every game player, shows progress instead.
    Hud.Instance.GetWaveLineUp().SetVisible(false);
    MultiplayerStageFriendController.Instance.MultiplayerStageFriendAnchor_Portrait.gameObject.SetActive(false);
    MultiplayerStageFriendController.Instance.MultiplayerStageFriendAnchor_Landscape.gameObject.SetActive(false);
    MultiplayerWaveProgressBar.Instance.gameObject.SetActive(true);
    MultiplayerWaveProgressBar.Instance.Initialize(Stage.Current.MonsterWaves, MultiplayerManager.Instance.GamePlayers);
  } // end of method Preload

  /// <summary>
  /// Runs on each return of focus: it refreshes the GUI cache, rewrites the local player's name on
  /// the block group, and repositions the progress bar.
  /// </summary>
  public override void OnFocus() {
    base.OnFocus();
    GuiManager.Instance.RefreshCache();
    string szPlayerName = MultiplayerManager.Instance.CurrentPlayer.GetPlayerNameByIndex();
    Hud.Instance.myBlockGroup.MultiplayerPlayerNameText.SetText(szPlayerName);
    MultiplayerWaveProgressBar.Instance.refreshPositions();
  } // end of method OnFocus

  /// <summary>
  /// PendingContinue and MultiplayerWaitForAssignWave do nothing here; network handlers move the
  /// stage out of them. Friend health only advances while the play timer runs, but the boss sync,
  /// the friend controller and the progress bar tick in every state.
  /// </summary>
  public override void Update(float dt) {
    switch (Stage.Current.State) {
      case StageState.Intro:
        TickIntro(dt);
        break;
      case StageState.Play:
        TickPlay(dt);
        break;
      case StageState.GameOver:
        TickGameOver(dt);
        break;
      case StageState.PendingContinue:
        break;
      case StageState.SpawnEnemyWave:
        TickSpawnEnemyWave(dt);
        break;
      case StageState.WaitEnemyInPlace:
        TickWaitEnemyInPlace(dt);
        break;
      case StageState.LastHitEnemyDeath:
        TickLastHitEnemyDeath(dt);
        break;
      case StageState.WaitForStageFinished:
        TickWaitForStageFinished(dt);
        break;
      case StageState.ShowMultiplayerFriends:
        TickShowMultiplayerFriends(dt);
        break;
      case StageState.ShowPurchasedBombs:
        TickShowPurchasedBombs(dt);
        break;
      case StageState.MultiplayerWaitForAssignWave:
        break;
      default:
        break;
    }

    if (!Stage.Current.PlayTimer.IsPaused) {
      TickFriendHealth(dt);
    }
    TickSendMonsterHealthSync(dt);

    if (null != MultiplayerStageFriendController.Instance) {
      MultiplayerStageFriendController.Instance.Tick(dt);
    }
    MultiplayerWaveProgressBar.Instance.Tick(dt);
  } // end of method Update

  /// <summary>
  /// Waits for the player fly-in started by TickIntro to bring the progress bar back to Idle, then
  /// starts the stage logic and moves on to spawn the first wave.
  /// </summary>
  private void TickShowMultiplayerFriends(float dt) {
    if (MultiplayerWaveProgressBar.Instance.CurrentState == MultiplayerWaveProgressBar.State.Idle) {
      Stage.Current.Logic.OnStageStart();
      Stage.Current.State = StageState.SpawnEnemyWave;
    }
  } // end of method TickShowMultiplayerFriends

  /// <summary>
  /// While the purchased-bomb intro exists, it is ticked until done. After that, pause, input and
  /// Play are restored and the intro is dropped, so this state finishes at once on every later
  /// wave.
  /// </summary>
  private void TickShowPurchasedBombs(float dt) {
    if (null != purchasedBombIntro) {
      purchasedBombIntro.Tick(dt);
      if (!purchasedBombIntro.IsDone) {
        return;
      }
    }

    Hud.Instance.EnablePauseButton(true);
    Hud.Instance.MultiplayerDarkFieldHighPriority(false, Hud.DarkFieldColor);
    Stage.Current.Board.InputEnabled = true;
    Stage.Current.State = StageState.Play;
    purchasedBombIntro = null;
  } // end of method TickShowPurchasedBombs

  /// <summary>
  /// Advances the circle bar and stage timer of each remote friend gathered by
  /// PopulateFriendsForTickHealth.
  /// </summary>
  private void TickFriendHealth(float dt) {
    for (int i = 0; i < friendsForTickHealth.Count; i++) {
      friendsForTickHealth[i].CircleTimeBar.TickHealth(dt);
      friendsForTickHealth[i].StageTimer.TickHealth(dt);
    }
  } // end of method TickFriendHealth

  /// <summary>
  /// Waits until the HUD timer's shatter animation has finished before highlighting the last
  /// touched block and waiting for the stage to finish.
  /// </summary>
  private void TickGameOver(float dt) {
    Hud.Instance.Tick(dt);
    if (Hud.Instance.stageTimer.IsShatterDone) {
      Hud.Instance.HighlightLastTouchBlock();
      Stage.Current.State = StageState.WaitForStageFinished;
    }
  } // end of method TickGameOver

  public override void OnLoseFocus() {
    base.OnLoseFocus();
  } // end of method OnLoseFocus

  /// <summary>
  /// Removes every handler that Preload added. A handler left attached would go on firing into this
  /// state after it is gone. Friend pictures are shut down and the list emptied before the HUD
  /// shuts down.
  /// </summary>
  public override void OnDestroy() {
    base.OnDestroy();
    Stage.Current.Logic.EnemyWaveKilledEvent -= OnEnemyWaveKilled;
    MultiplayerManager.Instance.onEventGameBacktoworld -= OnMultiplayerGameEnd;

    for (int i = 0; i < friendPictures.Count; i++) {
      if (null != friendPictures[i]) {
        friendPictures[i].Shutdown();
      }
    }
    friendPictures.Clear();

    Hud.Instance.Shutdown();
    BoardHintHelper.Destroy();

    Stage.Current.Logic.MonsterDamagedEvent -= OnMultiplayerMonsterDamagedByMe;
    Stage.Current.Logic.MultiplayerMonsterCollectedByMe -= OnMultiplayerMonsterCollectedByMe;
    Stage.Current.Logic.TouchSlotEvent -= OnMultiplayerSlotTouched;
    Stage.Current.Logic.EndDragBlockEvent -= OnMultiplayerSlotTouchEnded;
    Stage.Current.Logic.GroupRemovedEvent -= OnMultiplayerGroupRemoved;

    MultiplayerManager.Instance.onPlayerDisconnected -= OnMultiplayerPlayerDisconnected;
    MultiplayerManager.Instance.onPlayerLeft -= OnMultiplayerPlayerLeft;
    MultiplayerManager.Instance.onGameEventMonsterKilled -= OnMultiplayerMonsterCollectedByOthers;
    MultiplayerManager.Instance.onGameEventWaveStart -= OnMultiplayerWaveStart;
    MultiplayerManager.Instance.onGameEventWaveTakeServerOnly -= OnMultiplayerWaveTakeServerOnly;
    MultiplayerManager.Instance.onGameEventWaveTaken -= OnMultiplayerWaveTaken;
    MultiplayerManager.Instance.onGameEventShowResult -= OnMultiplayerShowResult;
    MultiplayerManager.Instance.onGameEventPlayerDie -= OnMultiplayerPlayerDie;
    MultiplayerManager.Instance.onGameEventPlayerRequestHelp -= OnMultiplayerPlayerRequestHelp;
    MultiplayerManager.Instance.onGameEventPlayerHealing -= OnMultiplayerPlayerHealing;
    MultiplayerManager.Instance.onGameEventPlayerReadyToCollect -= OnMultiplayerPlayerReadyToCollect;
    MultiplayerManager.Instance.onGameEventPlayerHealed -= OnMultiplayerPlayerHealed;
    MultiplayerManager.Instance.onGameEventPlayerCollected -= OnMultiplayerPlayerCollected;
    MultiplayerManager.Instance.onGameEventPlayerHpChanged -= OnMultiplayerPlayerHealthChanged;
    MultiplayerManager.Instance.onGameEventAttackBoss -= OnMultiplayerAttackBoss;
    MultiplayerManager.Instance.onGameEventBossAttacked -= OnMultiplayerBossAttacked;
    MultiplayerManager.Instance.onGameEventMonsterSyncHealth -= OnMultiplayerMonsterHealthSync;
    MultiplayerManager.Instance.onGameEventPlayerHealthServerOnly -= OnMultiplayerPlayerHealthByClient;
    MultiplayerManager.Instance.onGameEventPlayerHealthSync -= OnMultiplayerClientPlayerHealthSync;
    MultiplayerManager.Instance.onGameEventMoveFriendPic -= OnMultiplayerMoveFriendPic;
  } // end of method OnDestroy

  /// <summary>
  /// Drives the intro. When the intro sequencer finishes, the starting wave assignment is seeded if
  /// it is still empty, a continue is sent, and the player fly-in starts.
  /// </summary>
  public void TickIntro(float dt) {
    Stage.Current.Tick(dt);
    Hud.Instance.Tick(dt);
    introSequencer.Tick(dt);
    Hud.Instance.EnablePauseButton(false);

    if (introSequencer.IsDone) {
      if (0 == m_pDictionaryWaveAssignment.Count) {
        // every player starts with the wave of its own index
        CurrentWaveId = MultiplayerManager.Instance.CurrentPlayer.PlayerIndex;
        // The first unassigned wave follows the ones taken at the start. With 3 players, waves 0
        // to 2 are in play and NextWaveId becomes 3.
        NextWaveId = MultiplayerManager.Instance.GamePlayers.Count;
        int iNumberOfWaves = Stage.Current.MonsterWaves.Count;

        for (int i = 0; i < MultiplayerManager.Instance.GamePlayers.Count; i++) {
          // Players are fetched by index, so entry i of the dictionary belongs to the player whose
          // PlayerIndex is i.
          NetworkPlayer player = MultiplayerManager.Instance.getNetworkPlayerByPlayerIndex(i, MultiplayerManager.Instance.GamePlayers);
          int[] waveAssignment = new int[iNumberOfWaves];
          for (int w = 0; w < iNumberOfWaves; w++) {
            waveAssignment[w] = -1;
          }
          // The first slot records the starting wave, which is the player's own index; every later
          // slot waits for a take message.
          waveAssignment[0] = player.PlayerIndex;
          m_pDictionaryWaveAssignment.Add(player.PlayerId, waveAssignment);
        }
      }

      Hud.Instance.MultiplayerSendContinue();
      MultiplayerWaveProgressBar.Instance.StartPlayerFlyIn();
      Stage.Current.State = StageState.ShowMultiplayerFriends;
    }
  } // end of method TickIntro

  /// <summary>
  /// Ignored once the shared boss is down. Otherwise a take request for the next wave is sent and
  /// the board is locked until OnMultiplayerWaveTaken answers.
  /// </summary>
  private void OnEnemyWaveKilled(bool is_final_wave) {
    Stage stage = Stage.Current;
    if (stage.MultiplayerBossDefeated) {
      return;
    }

    // Next-available is one past the wave being requested, held at the last wave. With 5 waves and
    // NextWaveId 4, 5 is out of range, so it stays 4. A take where taken equals next-available
    // marks the boss wave in OnMultiplayerWaveTaken.
    int iNextAvailableWaveId = NextWaveId + 1;
    if (iNextAvailableWaveId >= Stage.Current.MonsterWaves.Count) {
      iNextAvailableWaveId = NextWaveId;
    }

    // After a normal wave the stage idles in MultiplayerWaitForAssignWave, which Update does not
    // tick, until the take reply sets SpawnEnemyWave.
    if (!is_final_wave) {
      stage.State = StageState.MultiplayerWaitForAssignWave;
    }
    MultiplayerManager.Instance.SendActIngameWaveTake(MultiplayerManager.Instance.CurrentPlayer, CurrentWaveId, NextWaveId, iNextAvailableWaveId);

    Hud.Instance.darkField.gameObject.SetActive(true);
    stage.Board.InputEnabled = false;
    // Matching is switched back on in TickWaitEnemyInPlace once the next wave is in place.
    stage.Logic.IsBlockMatchingEnabled = false;
  } // end of method OnEnemyWaveKilled

  /// <summary>
  /// Releases every detonatable block that has a Detonator and sits on an unlocked slot; empty
  /// slots and other blocks are skipped.
  /// </summary>
  private void DetonateBoardBombs() {
    Board board = Stage.Current.Board;
    for (int i = 0; i < board.Slots.Length; i++) {
      Slot slot = board.Slots[i];
      if (null == slot || slot.isLocked || null == slot.block || !slot.block.CanDetonate) {
        continue;
      }

      Block block = slot.block;
      if (null == block.Detonator) {
        continue;
      }
      block.OnRelease();
    }
  } // end of method DetonateBoardBombs

  /// <summary>
  /// A linear search on both wave and slot that returns null when nothing matches. Several callers
  /// use the result without checking for null, so incoming entries and local boss hits must name
  /// the entry built in Preload.
  /// </summary>
  public MPBossHealthSyncEntry getBossHealthSyncEntry(int iWaveId, int iSlotId, List<MPBossHealthSyncEntry> entries) {
    for (int i = 0; i < entries.Count; i++) {
      MPBossHealthSyncEntry entry = entries[i];
      if (entry.WaveId == iWaveId && entry.SlotId == iSlotId) {
        return entry;
      }
    }

    return null;
  } // end of method getBossHealthSyncEntry

  /// <summary>
  /// Matches the local monster by StartingSlotIndex only. The damage is a reference health minus
  /// the entry's CurrentHealth, where the reference is myEntry's health when given and otherwise
  /// the monster's own health. Returns null when no monster matches or outside the boss fight, so
  /// callers fall back to the reported health.
  /// </summary>
  public StageMonster syncHealthForEntry(MPBossHealthSyncEntry damageEntry, MPBossHealthSyncEntry myEntry) {
    StageMonster monsterForDamage = Stage.Current.Monsters.Find( ( StageMonster m ) => {
      return m.StartingSlotIndex == damageEntry.SlotId;
    });

    // shortcut
    if (null == monsterForDamage) {
      return null;
    }

    NetworkPlayer attacker = damageEntry.Attacker;
    int damageToBeSent = 0;
    if (null != myEntry) {
      // Example: local boss at 500, entry reports 420, so 80 is inflicted. A report above the
      // local value gives a negative difference, which is passed on as well.
      damageToBeSent = myEntry.CurrentHealth - damageEntry.CurrentHealth;
    } else {
      damageToBeSent = ((int)monsterForDamage.Health) - damageEntry.CurrentHealth;
    }

    if( IsFightingBoss ) {
      if (0 != damageToBeSent) {
        DamageMetadata meta = new DamageMetadata {
          Source = DamageSource.HERO,
          EnableDamageLabel = false
        };
        monsterForDamage.InflictDamage(attacker, null, damageToBeSent, Vector3.zero, meta, true, true, false);
        // Overwrites the incoming entry's LastDamage with the amount actually applied here;
        // OnMultiplayerBossAttacked later animates with this value.
        damageEntry.LastDamage = damageToBeSent;
      }
    }
    else {
      return null;
     }
    
    return monsterForDamage;
  } // end of method syncHealthForEntry

  /// <summary>
  /// Applies the entry's reported LastDamage rather than a health difference, crediting the current
  /// player when no attacker came with the entry. It returns null when the monster is missing or no
  /// boss fight is on, and otherwise returns the monster even when the damage is 0.
  /// </summary>
  public StageMonster inflictDamageForEntry(MPBossHealthSyncEntry entry) {
    StageMonster bossMonster = Stage.Current.Monsters.Find( ( StageMonster m ) => {
      return m.StartingSlotIndex == entry.SlotId;
    });
    if (null != bossMonster) {
      if( IsFightingBoss ) {
        NetworkPlayer attacker = (null == entry.Attacker) ? MultiplayerManager.Instance.CurrentPlayer : entry.Attacker;

        int damage = entry.LastDamage;
        if (0 != damage) {
          DamageMetadata meta = new DamageMetadata {
            Source = DamageSource.HERO,
            EnableDamageLabel = false
          };
          bossMonster.InflictDamage(attacker, null, damage, Vector3.zero, meta, true, true, false);
        }
      }
      else {
        return null;
      }
    }
    return bossMonster;
  } // end of method inflictDamageForEntry

  /// <summary>
  /// Boss phase is taken to be NextWaveId equal to CurrentWaveId. In that case each entry's
  /// CurrentHealth is refreshed from the first local monster on the same starting slot, and true is
  /// returned; otherwise the list is left as it is and false is returned.
  /// </summary>
  public bool readMonsterHealthToDamageSyncList(List<MPBossHealthSyncEntry> syncList) {
    bool isFightingBoss = (NextWaveId == CurrentWaveId) ? true : false;
    if (!isFightingBoss) {
      return false;
    }
    for (int i = 0; i < syncList.Count; i++) {
      MPBossHealthSyncEntry entry = syncList[i];
      for (int m = 0; m < Stage.Current.Monsters.Count; m++) {
        StageMonster monster = Stage.Current.Monsters[m];
        if ( monster.StartingSlotIndex == entry.SlotId) {
          entry.CurrentHealth = (int) monster.Health;
          break;
        }
      }
    }
    return true;
  } // end of method readMonsterHealthToDamageSyncList

  /// <summary>
  /// Only the first player to take the boss wave handles this. Each entry's attacker is copied into
  /// the local list, hits from others are applied here and the resulting health is read back, and
  /// then the whole list is broadcast as verified.
  /// </summary>
  public void OnMultiplayerAttackBoss(List<MPBossHealthSyncEntry> entries) {
    if(null!=FirstPlayerInBoss && FirstPlayerInBoss.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
      for (int i = 0; i < entries.Count; i++) {
        MPBossHealthSyncEntry thisEntry = entries[i];

        MPBossHealthSyncEntry syncEntry = getBossHealthSyncEntry( thisEntry.WaveId, thisEntry.SlotId, MonsterHealthSyncList );
        syncEntry.Attacker = thisEntry.Attacker;
        if (null != syncEntry.Attacker && syncEntry.Attacker.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {

          // this is a wave I performed attack, already syncronized, thus don't need to do inflict damage
          syncEntry.CurrentHealth = thisEntry.CurrentHealth;
        } else {

          // this is another client who's doing the attack
          StageMonster bossMonster = inflictDamageForEntry(thisEntry);
          if (null != bossMonster) {
            syncEntry.CurrentHealth = (int) bossMonster.Health;
          } else {
            // Outside the boss fight nothing is applied, so the reported health is accepted as it
            // stands.
            syncEntry.CurrentHealth = thisEntry.CurrentHealth;
          }
        }

      }
      MultiplayerManager.Instance.SendActIngameAttackBossVerified(MonsterHealthSyncList);
    }
  } // end of method OnMultiplayerAttackBoss

  /// <summary>
  /// Handles the verified list. Because the difference between local health and reported health is
  /// applied, the device that made the hit, which has already lost that health, sees a difference
  /// of 0 and applies nothing more.
  /// </summary>
  public void OnMultiplayerBossAttacked(List<MPBossHealthSyncEntry> entries) {
    for (int i = 0; i < entries.Count; i++) {
      MPBossHealthSyncEntry thisEntry = entries[i];

      MPBossHealthSyncEntry syncEntry = getBossHealthSyncEntry( thisEntry.WaveId, thisEntry.SlotId, MonsterHealthSyncList );

      StageMonster bossMonster = syncHealthForEntry(thisEntry, null);
      if (null != bossMonster) {
        syncEntry.CurrentHealth = (int) bossMonster.Health;
        // The attack animation plays only when the entry names an attacker and the local player is
        // itself in the boss fight.
        if (null != thisEntry.Attacker && MultiplayerWaveProgressBar.Instance.IsPlayerInBoss(MultiplayerManager.Instance.CurrentPlayer)) {
          MultiplayerWaveProgressBar.Instance.StartPlayerAttackBoss(thisEntry.Attacker, bossMonster, thisEntry.LastDamage);
        }
      } else {
        syncEntry.CurrentHealth = thisEntry.CurrentHealth;
      }
      // The attacker is cleared so that a later send carries only a fresh local hit.
      syncEntry.Attacker = null;
    }
  }

  /// <summary>
  /// Applies the periodic health broadcast from the first boss player by the same difference rule,
  /// with no animation and without touching Attacker.
  /// </summary>
  public void OnMultiplayerMonsterHealthSync(List<MPBossHealthSyncEntry> entries) {
    for (int i = 0; i < entries.Count; i++) {
      MPBossHealthSyncEntry thisEntry = entries[i];

      MPBossHealthSyncEntry syncEntry = getBossHealthSyncEntry( thisEntry.WaveId, thisEntry.SlotId, MonsterHealthSyncList );

      StageMonster bossMonster = syncHealthForEntry(thisEntry, null);
      if (null != bossMonster) {
        syncEntry.CurrentHealth = (int) bossMonster.Health;
      } else {
        syncEntry.CurrentHealth = thisEntry.CurrentHealth;
      }
    }
  } // end of method OnMultiplayerMonsterHealthSync


  /// <summary>
  /// Latest health percentage reported by each client, keyed by PlayerId; later reports overwrite
  /// earlier ones. A server-role device broadcasts it from TickSendHealthChanged.
  /// </summary>
  private Dictionary<string, int> m_pDictionaryPlayerHealth;
  public void OnMultiplayerPlayerHealthByClient(NetworkPlayer pPlayer, int iCurrentHealth) {
    m_pDictionaryPlayerHealth[pPlayer.PlayerId] = iCurrentHealth;
  } // end of method OnMultiplayerPlayerHealthByClient

  /// <summary>
  /// Pushes each broadcast health value to both the friend picture and the stage friend of that
  /// player. Either one may be missing, and 0 is passed as the previous percent.
  /// </summary>
  public void OnMultiplayerClientPlayerHealthSync(Dictionary<string, int> pDictionaryHealth) {
    Dictionary<string, int>.Enumerator enumerator = pDictionaryHealth.GetEnumerator();
    while(enumerator.MoveNext()) {
      string szKey = enumerator.Current.Key;
      int iHealth = enumerator.Current.Value;
      StageFriendPic friendPic = getFriendProfileByDeviceId(szKey);
      if(null != friendPic) {
        friendPic.OnPlayerHealthChanged(0, iHealth);
      }
      MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(szKey);
      if(null != stageFriend) {
        stageFriend.OnPlayerHealthChanged(0, iHealth);
      }
    }
  } // end of method OnMultiplayerClientPlayerHealthSync

  // MARK END - Multiplayer Boss Battle

  private int CurrentSlotId = -1;
  /// <summary>
  /// Both start with no drag: CurrentSlotId stays -1 until the first drag ends on a slot, and
  /// isDragged is set by a touch and cleared when the touch ends.
  /// </summary>
  private bool isDragged = false;

  /// <summary>
  /// Detonates on this board the slots another player reported as popped.
  /// </summary>
  public void OnMultiplayerSlotPoppedByOthers(NetworkPlayer pPlayer, List<HexCoord> slots) {
    Board board = Stage.Current.Board;
    board.detonateSlots(slots, 0.1f, false);
  } // end of method OnMultiplayerSlotPoppedByOthers

  /// <summary>
  /// Rebuilds the hex coordinate from the slot index sent by OnMultiplayerSlotTouchEnded or
  /// OnMultiplayerMonsterCollectedByMe, then shows the sender's picture and moves it there.
  /// </summary>
  public void OnMultiplayerMoveFriendPic(NetworkPlayer pPlayer, int iSlotId) {
    StageFriendPic friendPic = getFriendProfileByDeviceId(pPlayer.PlayerId);
    if (null != friendPic) {
      HexCoord hc = HexUtils.HexCoordFromIndex(iSlotId);
      friendPic.SetActive(true);
      friendPic.MoveToHexCoord(hc);
    }
  } // end of method OnMultiplayerMoveFriendPic

  /// <summary>
  /// Acts only on messages addressed to the local player; the picture animated is the sender's.
  /// iPostChargeState is not read.
  /// </summary>
  public void OnMultiplayerFriendChargeFill(NetworkPlayer pPlayerFrom, NetworkPlayer pPlayerTo, int iPostChargeState) {
    if(!MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pPlayerTo.PlayerId)) {
      return;
    }

    StageFriendPic friendPic = getFriendProfileByDeviceId(pPlayerFrom.PlayerId);
    if (null != friendPic) {
      friendPic.ChargeCollaborationByFriend();
    }
  } // end of method OnMultiplayerFriendChargeFill

  /// <summary>
  /// Same addressing rule as the charge fill, but it plays the charge use on the sender's picture.
  /// </summary>
  public void OnMultiplayerFriendChargeUse(NetworkPlayer pPlayerFrom, NetworkPlayer pPlayerTo, int iPostChargeState) {
    if(!MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pPlayerTo.PlayerId)) {
      return;
    }

    StageFriendPic friendPic = getFriendProfileByDeviceId(pPlayerFrom.PlayerId);
    if (null != friendPic) {
      friendPic.ChargeUseByFriend();
    }
  } // end of method OnMultiplayerFriendChargeUse

  /// <summary>
  /// Sets the block-clear score to the stage's running total instead of adding to it, so repeated
  /// calls never double-count. It always returns true.
  /// </summary>
  public bool OnMultiplayerGroupRemoved(Group group) {
    MyResultData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_BLOCKCLEARCOUNT, Stage.Current.TotalBlocksCleared);
    return true;
  } // end of method OnMultiplayerGroupRemoved

  /// <summary>
  /// Updates the healed player's displays for everyone. On the healed device, the rescue bar shows
  /// the blocks already delivered: with MaxBlocksToHeal 10 and 3 remaining it shows 7 of 10. Once
  /// the remaining count reaches 0, the healed player itself sends the healed message.
  /// </summary>
  public void OnMultiplayerPlayerHealing(NetworkPlayer pHealer, NetworkPlayer pHealed, int iBlockCount, int iTotalBlockCount) {
    StageFriendPic friendPic = getFriendProfileByDeviceId(pHealed.PlayerId);
    if (null != friendPic) {
      friendPic.OnPlayerHealing(iBlockCount, iTotalBlockCount);
    }
    MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(pHealed.PlayerId);
    if (null != stageFriend) {
      stageFriend.OnPlayerHealing(iBlockCount, iTotalBlockCount);
    }

    bool bIsMe = MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pHealed.PlayerId);
    bool iAmHealer = MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pHealer.PlayerId);
    if (bIsMe) {
      StageFriendPic healerFriendPic = getFriendProfileByDeviceId(pHealer.PlayerId);
      //  rescue progress

      //  Progress Percentage
      Hud.Instance.stageTimer.SetRescueBarPercentage(NetworkPlayer.MaxBlocksToHeal - iTotalBlockCount, NetworkPlayer.MaxBlocksToHeal, healerFriendPic);

      if (0 == iTotalBlockCount) {
        MultiplayerManager.Instance.SendActHealed();
      }
    }
    MultiplayerHintFlasher.OnRescueBombUsed(iAmHealer, pHealer.GetPlayerNameByIndex());
  } // end of method OnMultiplayerPlayerHealing

  /// <summary>
  /// Gives the rescued player the rescue elixir percentage. On that player's own device, time is
  /// added back based on how far the timer has run past the rescue point, and then the dark screen
  /// and the board lock are lifted.
  /// </summary>
  public void OnMultiplayerPlayerHealed(NetworkPlayer pHealed) {
      float iPercentToApply = GameDefinitions.DEF_STAGE_MULTIPLAYER_RESCUED_ELIXIR_PERCENT;

      MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(pHealed.PlayerId);
      if (null != stageFriend) {
        stageFriend.OnPlayerHealed(iPercentToApply);
      }

      bool bIsMe = MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pHealed.PlayerId);

      MultiplayerHintFlasher.OnRescueComplete(bIsMe, pHealed.GetPlayerNameByIndex());

      if(bIsMe) { // The healed exit from dead
        // With Duration 60 and percent 30, rescueStart is 60 - 0.3*60 = 42; with CurrentTime 55,
        // 13 is passed to AddTime. No time is added when CurrentTime is 42 or less.
        float rescueStart = Stage.Current.Properties.Duration - (iPercentToApply/100f)*Stage.Current.Properties.Duration;
        float clearTimeAdded = Stage.Current.PlayTimer.CurrentTime - rescueStart;
        if (clearTimeAdded > 0) {
          Stage.Current.Logic.AddTime(clearTimeAdded);
        }

        darkenScreen(false);
        Stage.Current.Board.InputEnabled = true;
      }
  } // end of method OnMultiplayerPlayerHealed

  /// <summary>
  /// Swaps the healed player's rescue bubble for the collect bubble.
  /// </summary>
  public void OnMultiplayerPlayerReadyToCollect(NetworkPlayer pHealer, NetworkPlayer pHealed) {
    StageFriendPic friendPic = getFriendProfileByDeviceId(pHealed.PlayerId);
    if(null != friendPic) {
      friendPic.RescueBubble.SetActive(false);
      friendPic.CollectBubble.SetActive(true);
    }
  } // end of method OnMultiplayerPlayerReadyToCollect

  /// <summary>
  /// Collection goes through the same path as healing, applied to the collected player.
  /// </summary>
  public void OnMultiplayerPlayerCollected(NetworkPlayer pCollector, NetworkPlayer pCollected) {
    OnMultiplayerPlayerHealed(pCollected);
  }

  /// <summary>
  /// Passes the percentage change on to both displays of that player, skipping whichever does not
  /// exist.
  /// </summary>
  public void OnMultiplayerPlayerHealthChanged(NetworkPlayer pPlayer, int iPrevPercent, int iCurrentPercent) {
    StageFriendPic friendPic = getFriendProfileByDeviceId(pPlayer.PlayerId);
    if (null != friendPic) {
      friendPic.OnPlayerHealthChanged(iPrevPercent, iCurrentPercent);
    }
    MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(pPlayer.PlayerId);
    if (null != stageFriend) {
      stageFriend.OnPlayerHealthChanged(iPrevPercent, iCurrentPercent);
    }
  } // end of method OnMultiplayerPlayerHealthChanged

  /// <summary>
  /// Detonates a circle from the centre slot: col = Columns / 2, row = NumRows(col) / 2, and radius
  /// rounds half the column count, so with 7 columns (int)(3.5 + 0.5) = 4. An empty centre slot is
  /// excluded from the blast.
  /// </summary>
  private void ClearBoard() {
    // get the center slot
    int col = HexUtils.Columns / 2;
    int row = HexUtils.NumRows(col) / 2;
    Slot detonatingSlot = Stage.Current.Board.GetSlot(col, row);

    // setting up the detonator
    BombDetonator detonator = new BombDetonator();
    detonator.IgnoreCenterSlot = ( null == detonatingSlot.block );
    detonator.radius = (int)(HexUtils.Columns / 2.0f + 0.5f);
    detonator.pattern = BlockDetonator.Pattern.Circle;
    detonator.Detonate(detonatingSlot, 0.0f);

    // a casual gag to celebrate our numerous and epic moments
    AudioUtils.FireCustomEvent("BombBuildup");
    BoardVfx.Instance.cameraShake.Shake(10.0f, 0.5f);
  }

  /// <summary>
  /// Returns null for a null or empty id; otherwise returns the first picture whose player id
  /// matches. The do/while(false) only serves as a block that can be left with break.
  /// </summary>
  public StageFriendPic getFriendProfileByDeviceId(string szDeviceId) {
    StageFriendPic friendPic = null;
    do {
      if(null == szDeviceId || 0 == szDeviceId.Length) {
        break;
      }

      friendPic = friendPictures.Find( (StageFriendPic e) => {
        return szDeviceId.Equals(e.Player.PlayerId);
      });

    } while(false);

    return friendPic;
  } // end of method getFriendProfileByDeviceId

  /// <summary>
  /// Adds every non-null stage friend that has a player other than the local one. The list is only
  /// added to, so this runs once, from Preload.
  /// </summary>
  public void PopulateFriendsForTickHealth() {
    int iArrayLength = MultiplayerStageFriendController.Instance.stageFriends.Length;
    for(int i=0; i<iArrayLength; i++) {
      MultiplayerStageFriend friend = MultiplayerStageFriendController.Instance.stageFriends[i];
      if(null != friend && null != friend.Player && !friend.Player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
        friendsForTickHealth.Add(friend);
      }
    }
  } // end of method PopulateFriendsForTickHealth

  private List<MultiplayerStageFriend> friendsForTickHealth = new List<MultiplayerStageFriend>();
  /// <summary>
  /// Boss health goes out at most once per 1.2 seconds.
  /// </summary>
  private float fSendMonsterHealthSyncMinSendSeconds = 1.2f;
  /// <summary>
  /// The timer is reset to 0 rather than reduced, so any time past 1.2 s is dropped. Only the first
  /// boss player refreshes the list from local health and broadcasts it.
  /// </summary>
  public void TickSendMonsterHealthSync(float dt) {
    fSendMonsterHealthSyncTime += dt;
    if(fSendMonsterHealthSyncTime < fSendMonsterHealthSyncMinSendSeconds) {
      return;
    }
    fSendMonsterHealthSyncTime = 0.0f;

    if (null != FirstPlayerInBoss && FirstPlayerInBoss.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
      // MonsterHealthSyncList
      
      readMonsterHealthToDamageSyncList(MonsterHealthSyncList);

      MultiplayerManager.Instance.SendActIngameMonsterHealthSync(MonsterHealthSyncList);
    }
  } // end of method TickSendMonsterHealthSync



  /// <summary>
  /// Pictures of remote players only, created in PreloadProfilePictures and shut down in OnDestroy.
  /// </summary>
  private List<StageFriendPic> friendPictures;
  /// <summary>
  /// Picks one start column per remote player, by total player count: 5 gives 0,6,2,4; 4 gives
  /// 1,5,3; 3 gives 2,4; 2 gives 3. Positions go out in GamePlayers order, skipping the local
  /// player and anyone without device broadcast data, and every picture starts hidden until a move
  /// event shows it.
  /// </summary>
  public void PreloadProfilePictures() {
    int iNumberOfPlayer = MultiplayerManager.Instance.GamePlayers.Count;

    friendPictures = new List<StageFriendPic>();
    List<Vector2> vectorsToStart = new List<Vector2>();
    switch(iNumberOfPlayer) {
      case 5:
        vectorsToStart.Add(new Vector2(0.0f, 0.0f));
        vectorsToStart.Add(new Vector2(6.0f, 0.0f));
        //Fall Through
        goto case 3;
      case 3:
        //A Team, down side
        vectorsToStart.Add(new Vector2(2.0f, 0.0f));
        //B Team, center
        vectorsToStart.Add(new Vector2(4.0f, 0.0f));
        break;
      case 4:
        //A Team, down side
        vectorsToStart.Add(new Vector2(1.0f, 0.0f));
        vectorsToStart.Add(new Vector2(5.0f, 0.0f));
        //Fall Through
        goto case 2;
      case 2:
        //A Team, down side
        vectorsToStart.Add(new Vector2(3.0f, 0.0f));
        break;
    }

    //Get my team index
    int vectorIndexPosition = 0;
    for (int i=0; i<iNumberOfPlayer; i++) {
      NetworkPlayer player = MultiplayerManager.Instance.GamePlayers[i];
      if (null == player.Device || null == player.Device.BroadcastData) {
        continue;
      }

      int x = 0;
      int y = 0;
      bool isActive = false;

      if (player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
        continue;
      } else {
        isActive = true;
        x = (int) vectorsToStart[vectorIndexPosition].x;
        y = (int) vectorsToStart[vectorIndexPosition].y;
        vectorIndexPosition++;
      }

      StageFriendPic friend = Stage.Current.AddMultiplayerFriendPic (x, y, player);
      friendPictures.Add (friend);
      isActive = false;
      friend.SetActive (isActive);
    }
  } // end of method PreloadProfilePictures

  MultiplayerFriendResultState _ResultState;
  public MultiplayerFriendResultState ResultState { get { return _ResultState; } }
  protected MultiplayerFriendResultState.ResultScoreData _MyResultData;
  public MultiplayerFriendResultState.ResultScoreData MyResultData { get { return _MyResultData; } }

  /// <summary>
  /// The waiting time starts at the maximum, so the first resend check in TickWaitForStageFinished
  /// or TickPlay fires at once. Both methods share this one counter.
  /// </summary>
  private float fWaitingTimeMax = NetworkPlayer.RESENDTIME;
  private float fWaitingTime = NetworkPlayer.RESENDTIME;
  /// <summary>
  /// Finishing waits until the board settles (a busy board only holds it while matching and falling
  /// are both enabled), pending elements are cleaned up, idleTimer has run out and all heroes are
  /// idle. It then resends readiness while waiting for others, or else swaps to FromStage or pushes
  /// the result.
  /// </summary>
  public void TickWaitForStageFinished ( float dt ) {
    Stage.Current.Tick( dt );

    Stage stage = Stage.Current;
    if ( stage != Stage.Current ) {
      return;
    }

    Hud.Instance.Tick( dt );

    idleTimer -= dt;
    if ( !stage.Board.IsIdle && stage.Board.MatchingEnabled && stage.Board.BlockFallingEnabled ) {
      return;
    }

    stage.CleanupElements(false);

    if ( stage.HasPendingElements() ) {
      return;
    }

    if ( idleTimer > 0.0f || !stage.HeroesAllIdle() ) {
      return;
    }

    // go through the result element
    if ( IsWaitingForOthers ) {
        fWaitingTime += dt;		  
		  if(fWaitingTime >= fWaitingTimeMax) {
			  fWaitingTime = 0.0f;
			  // The dead penalty is 1 when the local player is dead and 0 otherwise, and it is
			  // refreshed on every resend.
			  MyResultData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DEADPENALTY, MultiplayerManager.Instance.CurrentPlayer.IsDead() ? 1 : 0);
			  MultiplayerManager.Instance.SendActIngameReadyToShowResult(MyResultData);
		  }
      return;
    }

    if ( stage.FromStage != null ) {
      Stage.SwapStage( stage, stage.FromStage );
    } else {
      PushResultGameState();
    }
  } // end of method TickWaitForStageFinished

  /// <summary>
  /// The result state is built once and given this state's result data; this state is popped before
  /// the result is pushed, so returning does not come back here.
  /// </summary>
  public void PushResultGameState() {
    Stage.Current.State = StageState.Result;
    InputManager.Instance.Enabled  = true;
    InputManager.Instance.Touches.Clear();

    if(null == ResultState) {
      _ResultState = new MultiplayerFriendResultState();
      _ResultState.MyResultDataFromHost = MyResultData;
    }

    GameStateManager.Instance.Pop();
    GameStateManager.Instance.Push( ResultState );
    DebugPrintWaveAssignment();
  } // end of method PushResultGameState

  /// <summary>
  /// Hides the help button, ends any rescue display, and opens the continue panel; when that panel
  /// is popped, the game goes back to main and then disconnects all.
  /// </summary>
  public void OnMultiplayerGameEnd(List<NetworkPlayer> playerList) {
    Hud.Instance.btnFriendRequestHelp.SetActive(false);
    if ( Hud.Instance.stageTimer.CurrentState != HudStageTimer.State.Normal ) {
      Hud.Instance.MultiplayerWaitRescueEnd();
    }
    // open result panel
    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_CONTINUE_STAGE, eGUI_Control.GUI_NORMAL, delegate(UIPanel p) {
      UIContinueStage continueStage = p as UIContinueStage;
      if(null != continueStage) {
        continueStage.evOnPopped += delegate() {
          MultiplayerManager.Instance.GoToMain(() => {MultiplayerManager.Instance.DisconnectAll();});
        };
      }
    });
  } // end of method OnMultiplayerGameEnd

  /// <summary>
  /// Adds the damage, truncated to int, to the damage score and shows the hit on the local player's
  /// displays. For a boss, a non-zero hit, or a zero hit on a boss below 5 health counted as 1,
  /// fills the shared entry and sends it to the first boss player.
  /// </summary>
  public void OnMultiplayerMonsterDamagedByMe (StageMonster monster, StageCharacter attacker, float damage,  DamageMetadata meta ) {
    int newValue = MyResultData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DAMAGEDONE) + (int)damage;
    MultiplayerFriendResultState.ResultScoreData resultData = MyResultData;
    resultData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DAMAGEDONE, newValue);
    _MyResultData = resultData;

    int eventDamage = (int)damage;

    StageFriendPic friendPic = getFriendProfileByDeviceId(MultiplayerManager.Instance.CurrentPlayer.PlayerId);
    if (null != friendPic && null != friendPic.gameObject && friendPic.gameObject.activeSelf) {
      friendPic.OnPlayerAttack( MultiplayerManager.Instance.CurrentPlayer, monster, eventDamage, (int)monster.Health);
    }

    MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(MultiplayerManager.Instance.CurrentPlayer.PlayerId);
    if (null != stageFriend && null != stageFriend.gameObject && stageFriend.gameObject.activeSelf) {
      stageFriend.OnPlayerAttack( MultiplayerManager.Instance.CurrentPlayer, monster, eventDamage, (int)monster.Health);
    }

    // Example: 0.6 damage truncates to 0. That is sent as 1 when the monster has 3 health left,
    // and nothing is sent at 40 health.
    if (0 == eventDamage) {
      if (monster.Health < 5.0f) {
        eventDamage = 1;
      } else {
        return;
      }
    }

    if (monster.isBoss) {
      // Assemble the info of the current network player's attack on monster
      MPBossHealthSyncEntry syncEntry = getBossHealthSyncEntry( monster.StartingWaveIndex, monster.StartingSlotIndex, MonsterHealthSyncList);
      syncEntry.CurrentHealth = (int) monster.Health;
      syncEntry.LastDamage = eventDamage;
      syncEntry.Attacker = MultiplayerManager.Instance.CurrentPlayer;

      MultiplayerManager.Instance.SendActIngameAttackBoss(MonsterHealthSyncList);
    }
  } // end of method OnMultiplayerMonsterDamagedByMe

  /// <summary>
  /// Adds one to the tap score. Only a boss collection is broadcast, carrying the wave that comes
  /// next; every collection moves the local picture to the monster's slot and tells the others.
  /// </summary>
  public void OnMultiplayerMonsterCollectedByMe (StageMonster monster) {
    int newValue = MyResultData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ENEMYTAPCOUNT) + 1;
    MultiplayerFriendResultState.ResultScoreData resultData = MyResultData;
    resultData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ENEMYTAPCOUNT, newValue);
    _MyResultData = resultData;

    bool bAllMonsterDead = Stage.Current.Monsters.TrueForAll(delegate(StageMonster m) {
      return m.IsDead;
    });

    // Counts monsters that are not both dead and collected; the wave moves on only when every
    // monster is dead and this count is 0.
    int iMonsterLeft = 0;
    Stage.Current.Monsters.ForEach(delegate(StageMonster m) {
      if(!m.IsDead || !m.IsCollected) {
        iMonsterLeft++;
      }
    });

    int iNumberOfWaves = Stage.Current.Setup.MonsterWaves.Count;
    int iCurrentWaveId = Stage.Current.CurrentMonsterWaveIndex;
    // With 5 waves, current wave 4 and everything collected, the result is 5, which is out of
    // range and so becomes -1.
    int iNextWaveId = (bAllMonsterDead && iMonsterLeft == 0) ? iCurrentWaveId + 1 : iCurrentWaveId;
    if(iNextWaveId >= iNumberOfWaves) {
      iNextWaveId = -1;
    }
    
    //Send by Boss name should be fine
    if(monster.isBoss) {
      MultiplayerManager.Instance.SendActMonsterKilled(monster.StartingSlotIndex, iCurrentWaveId, iNextWaveId);
    }

    DebugAllMonsterState();

    StageFriendPic friendPic = getFriendProfileByDeviceId(MultiplayerManager.Instance.CurrentPlayer.PlayerId);
    if(null != friendPic && friendPic.gameObject.activeSelf) {
      friendPic.OnPlayerAttack( MultiplayerManager.Instance.CurrentPlayer, monster, 0, (int)monster.Health);
    }
    MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(MultiplayerManager.Instance.CurrentPlayer.PlayerId);
    if (null != stageFriend && stageFriend.gameObject.activeSelf) {
      stageFriend.OnPlayerAttack( MultiplayerManager.Instance.CurrentPlayer, monster, 0, (int)monster.Health);
    }

    Vector3 monsterPosition = monster.Position;
    HexCoord hc = HexUtils.WorldToHex( monsterPosition );
    int iSlotId = HexUtils.HexCoordToIndex(hc.q, hc.r);
    MultiplayerManager.Instance.SendEventMoveFriendPic(iSlotId);

    if (monster.isBoss) {
      MyResultData.SetScore (MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_FLAGGETCOUNT, 1);
    }
  } // end of method OnMultiplayerMonsterCollectedByMe

  /// <summary>
  /// Kills the reported monster locally by its starting slot. The defeat hint only shows when a
  /// following wave id came with the message; without the local monster, a boss is assumed when the
  /// wave is the last one.
  /// </summary>
  public void OnMultiplayerMonsterCollectedByOthers(NetworkPlayer pAttacker, int iMonsterId, int iWaveId, int iNextWaveId) {
    if (null == pAttacker || null == Stage.Current || null == Stage.Current.Monsters) {
      return;
    }

    StageMonster killedMonster = Stage.Current.Monsters.Find( ( StageMonster m ) => {
      return m.StartingSlotIndex == iMonsterId;
    });
    if (null != killedMonster) {
      killedMonster.DieForReal();
    }

    if (iNextWaveId > -1) {
      bool bIsMe = MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pAttacker.PlayerId);
      bool bIsBoss = false;
      if (null != killedMonster) {
        bIsBoss = killedMonster.isBoss;
      } else {
        bIsBoss = (iWaveId == Stage.Current.MonsterWaves.Count - 1);
      }
      MultiplayerHintFlasher.OnDefeatWave(bIsMe, iWaveId, pAttacker.GetPlayerNameByIndex(), bIsBoss);
    }
  } // end of method OnMultiplayerMonsterCollectedByOthers

  private void DebugAllMonsterState() {
    for (int iWave = 0; iWave < Stage.Current.MonsterWaves.Count; iWave++) {
      MonsterWave wave = Stage.Current.MonsterWaves[iWave];
      for (int i = 0; i < wave.Monsters.Count; i++) {
        StageMonster monster = wave.Monsters[i];
      }
    }
  } // end of method DebugAllMonsterState

  /// <summary>
  /// Marks that a touch began, so the end handler can tell a drag apart from a bare release.
  /// </summary>
  public void OnMultiplayerSlotTouched (Slot slot) {
    isDragged = true;
    MultiplayerManager.Instance.DebugPrintNetworkPlayer(MultiplayerManager.Instance.GamePlayers);
  }

  /// <summary>
  /// Acts only when a dragged touch ends on a slot other than the last one. The first such drag
  /// shows the local picture and hides the block group, and each new slot is broadcast so others
  /// move this player's picture.
  /// </summary>
  public void OnMultiplayerSlotTouchEnded (Slot slot) {
    if(null != slot) {
      int iSlotId = HexUtils.HexCoordToIndex(slot.hc.q, slot.hc.r);

      if(isDragged && iSlotId != CurrentSlotId) {

        if(-1 == CurrentSlotId) {
          StageFriendPic friendPic = getFriendProfileByDeviceId(MultiplayerManager.Instance.CurrentPlayer.PlayerId);
          if (null != friendPic) {
            friendPic.MoveToHexCoord(HexUtils.HexCoordFromIndex(iSlotId));
            friendPic.SetActive(true);
            Hud.Instance.myBlockGroup.gameObject.SetActive(false);
          }
        }

        CurrentSlotId = iSlotId;
        MultiplayerManager.Instance.SendEventMoveFriendPic(iSlotId);
      }
    }
    isDragged = false;
  } // end of method OnMultiplayerSlotTouchEnded

  public void OnMultiplayerWaveStart(NetworkPlayer pServer, int iWaveId) {
  }

  /// <summary>
  /// The manager decides whether this player's leave still needs a popup; if not, nothing happens.
  /// A leaver counts as host when it has the server role, is the local player, or is the first boss
  /// player, and that locks the board and sends both buttons back to main.
  /// </summary>
  public void notifyPlayerLeft(NetworkPlayer pPlayer) {
    bool bPopupSent = MultiplayerManager.Instance.MultiplayerPopupPlayerLeft(pPlayer.PlayerId);
    if(!bPopupSent) {
      return;
    }

    MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(pPlayer.PlayerId);
    if(null != stageFriend) {
      stageFriend.EnableLeftGameIndicator(true);
    }

    Localization l= GameData.Instance.Localization;
    string pName = pPlayer.GetPlayerNameByIndex(true);	// Cut the name if too long
    string szTitle = string.Format( l.Get( eLocalizationId.LCID_CONTINUE_PLAYER_LEFT ), pName);
    string szText = string.Empty;
    string szOk = GameData.Instance.Localization.Get(eLocalizationId.LABEL_OK);
    string szCancel = GameData.Instance.Localization.Get(eLocalizationId.LCID_MULTIPLAYER_EXIT);

    bool bHostLeft = false;
    if(NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER == pPlayer.MultiplayerRole
       || pPlayer.PlayerId == MultiplayerManager.Instance.CurrentPlayer.PlayerId) {
      bHostLeft = true;
    } else {
      if(null != FirstPlayerInBoss && FirstPlayerInBoss.PlayerId == pPlayer.PlayerId) {
        bHostLeft = true;
      }
    }

    if(bHostLeft) {
      serverLeft = true;
      Stage.Current.Board.InputEnabled = false;
      UIMessageBox.Open (szText, szTitle, false
                         , delegate() 
      {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        MultiplayerManager.Instance.GoToMain(() => {MultiplayerManager.Instance.DisconnectAll();});
      }
                         , delegate() 
      {
        MultiplayerManager.Instance.GoToMain(() => {MultiplayerManager.Instance.DisconnectAll();});
      }, null, szOk, szCancel, /* bRemoteMessage = */false);
    } else if (!serverLeft && pPlayer != MultiplayerManager.Instance.CurrentPlayer) {
      UIMessageBox.Open (szText, szTitle, false
                         , delegate() 
      {
        Stage.Current.Board.InputEnabled = true;	  
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
      }
                         , delegate() {}, null, szOk, szCancel, false);
    }
  } // end of method notifyPlayerLeft

  /// <summary>
  /// Disconnects and voluntary leaves both go through the same notice.
  /// </summary>
  public void OnMultiplayerPlayerDisconnected(NetworkPlayer pPlayer) {
    notifyPlayerLeft(pPlayer);
  } // end of method OnMultiplayerPlayerDisconnected

  public void OnMultiplayerPlayerLeft(NetworkPlayer pPlayer) {
    notifyPlayerLeft(pPlayer);
  } // end of method OnMultiplayerPlayerLeft

  // MARK - NOT A MULTIPLAYER METHOD ---------------------
  public void darkenScreen(bool bDarken) {
    if (Stage.Current.State == StageState.Result) {
      return;
    }
    if (bDarken) {
      if ( Hud.Instance.stageTimer.CurrentState != HudStageTimer.State.RescueBarIndicator ) {
        Hud.Instance.MultiplayerWaitRescueBegin();
      }
    } else {
      if ( Hud.Instance.stageTimer.CurrentState != HudStageTimer.State.Normal ) {
        Hud.Instance.MultiplayerWaitRescueEnd();
      }
    }
  } // end of method darkenScreen
  // MARK END - NOT A MULTIPLAYER METHOD -----------------
  public override void OnApplicationDidBecomeActive( string param, out bool cancelReboot ) {
    // Always sets cancelReboot, whatever the param.
    cancelReboot = true;
  } // end of method OnApplicationDidBecomeActive

  /// <summary>
  /// Reports the share of stage time still left as a whole percent. With Duration 60 and
  /// CurrentTime 15, that is 45 * 100 / 60 = 75. The first call sends at once, later ones after
  /// more than 4 seconds; a server-role device also broadcasts every client's reported health.
  /// </summary>
  private void TickSendHealthChanged ( float dt ) {
    // health time sequence percentage
    float time = Stage.Current.Properties.Duration - Stage.Current.PlayTimer.CurrentTime;
    int t  = (int)( time * 100.0f / Stage.Current.Properties.Duration );

    bool bTriggerNotifyByTimeLimit = false;
    if (0 == iHealthChangedLastSendTime) {
      bTriggerNotifyByTimeLimit = true;
      iHealthChangedLastSendTime = DateTime.UtcNow.Ticks / TickToSeconds;
    }
    iHealthChangedTime = DateTime.UtcNow.Ticks / TickToSeconds;
    bTriggerNotifyByTimeLimit = bTriggerNotifyByTimeLimit || ((iHealthChangedTime - iHealthChangedLastSendTime) > iHealthChangedMinSendSeconds);

    if(bTriggerNotifyByTimeLimit) {
      MultiplayerManager.Instance.SendActSpecPlayerHealth(t);
      //Player act sync
      if (MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER) {
        MultiplayerManager.Instance.SendActBroadPlayerHealth(m_pDictionaryPlayerHealth);
      }

      iHealthChangedLastSendTime = iHealthChangedTime;
    }
  } // end of method TickSendHealthChanged

  /// <summary>
  /// The boss being defeated elsewhere kills the local wave and, if this device is not yet on the
  /// last wave, jumps there and replays its arrival. Running out of time without that defeat
  /// resends a death message on the shared timer. Clearing the stage during the boss fight starts
  /// the ending, while clearing it outside the boss fight does nothing here.
  /// </summary>
  private void TickPlay ( float dt ) {
    if ( !isPlayStarted ) {
      Stage.Current.Logic.OnStartPlay();
      isPlayStarted = true;
    }

    Stage.Current.Tick ( dt );
    Stage stage = Stage.Current;
    Hud.Instance.Tick ( dt );
    if (!stage.PlayTimer.IsFinished) {

      TickSendHealthChanged( dt );
    }
    if( stage.MultiplayerBossDefeated && !stage.Rules.IsStageCleared() ) {
      KillAllMonstersInWave(MultiplayerManager.Instance.CurrentPlayer, CurrentWaveId);
      int LastWaveId = Stage.Current.MonsterWaves.Count-1;
      if (CurrentWaveId != LastWaveId ) {
        CurrentWaveId = Stage.Current.MonsterWaves.Count-1;
        waveSequencer.Begin(LastWaveId, true);
        Stage.Current.State = StageState.WaitEnemyInPlace;
        return;
      }
    }

    if( stage.PlayTimer.IsFinished && !Stage.Current.MultiplayerBossDefeated ) {
      fWaitingTime += dt;
		  if(fWaitingTime >= fWaitingTimeMax) {
			  fWaitingTime = 0.0f;
			  MyResultData.SetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DEADPENALTY, 1);
			  MultiplayerManager.Instance.SendActIngamePlayerDie(MyResultData);
			  // The board is locked, and the rescue darkening only starts when no continue panel
			  // is open.
			  Stage.Current.Board.InputEnabled = false;

			  // if already result, don't open
        UIContinueStage oResult = GuiManager.Instance.GetPanelInStack( eGUI_Id.GUI_CONTINUE_STAGE ) as UIContinueStage;
        if ( null == oResult ) {
          this.darkenScreen(true);
        }
		  }
      return;
    } else if( stage.Rules.IsStageCleared() ) {
      if (IsFightingBoss) {
        BeginEndSequence();
      }
    }
  } // end of method TickPlay

  /// <summary>
  /// Ends any rescue display, cancels skills, starts the victory sequence and pauses the timer.
  /// Pausing also stops friend health ticks in Update.
  /// </summary>
  private void BeginEndSequence () {
    if ( Hud.Instance.stageTimer.CurrentState == HudStageTimer.State.RescueBarIndicator ) {
      Hud.Instance.MultiplayerWaitRescueEnd();
    }
    Hud.Instance.MultiplayerDarkFieldHighPriority(false, Hud.DarkFieldColor);

    Stage.Current.CancelAllSkills();
    victorySequencer.Begin();
    Stage.Current.PlayTimer.Pause( true );
    Stage.Current.State = StageState.LastHitEnemyDeath;

  }   // end of method BeginEndSequence

  /// <summary>
  /// Keeps the board locked and waits for an idle board with falling enabled, no pending elements,
  /// no pause and an idle progress bar. It then starts CurrentWaveId's arrival and ticks it once on
  /// that same frame.
  /// </summary>
  private void TickSpawnEnemyWave ( float dt ) {
    Stage.Current.Board.InputEnabled = false;

    Stage.Current.Tick ( dt );
    Stage stage = Stage.Current;

    Hud.Instance.Tick ( dt );

    if ( !stage.Board.IsIdle ||
         !stage.Board.BlockFallingEnabled ||
         stage.HasPendingElements() ||
         stage.Pause ) {
      return;
    }

    if ( MultiplayerWaveProgressBar.Instance.CurrentState != MultiplayerWaveProgressBar.State.Idle ) {
      return;
    }

    stage.State = StageState.WaitEnemyInPlace;
    waveSequencer.Begin(CurrentWaveId, false );
    waveSequencer.Tick(dt);
  } // end of method TickSpawnEnemyWave

  /// <summary>
  /// When the wave is in place, matching is switched back on and the stage goes to
  /// ShowPurchasedBombs, which only shows an intro on the first pass. Arriving on the boss wave
  /// starts the boss fight.
  /// </summary>
  private void TickWaitEnemyInPlace ( float dt ) {
    Stage stage = Stage.Current;

    waveSequencer.Tick(dt);
    if ( !waveSequencer.IsDone ) {
	    return;
    }

    stage.Logic.IsBlockMatchingEnabled = true;
    if ( null != purchasedBombIntro ) {
      purchasedBombIntro.Begin();
      Hud.Instance.MultiplayerDarkFieldHighPriority(true, Hud.DarkFieldColor);
    }
    Stage.Current.State = StageState.ShowPurchasedBombs;

    bool bLast = (NextWaveId == CurrentWaveId) ? true : false;
    if (bLast) {
      IsFightingBoss = true;

      // initial health sync from server to client
      for (int i = 0; i < MonsterHealthSyncList.Count; i++) {
        MPBossHealthSyncEntry entry = MonsterHealthSyncList[i];
        if (entry.CurrentHealth != entry.MaxHealth) {
          syncHealthForEntry(entry, null);
        }
      }
    }
  } // end of method TickWaitEnemyInPlace

  /// <summary>
  /// idleTimer is zeroed, so finishing depends only on board, element and hero state.
  /// </summary>
  private void TickLastHitEnemyDeath ( float dt ) {
    victorySequencer.Tick(dt);

    if ( !victorySequencer.IsDone ) {
      return;
    }
    idleTimer = 0.0f;
    Stage.Current.State = StageState.WaitForStageFinished;
  } // end of method TickLastHitEnemyDeath
  
  /// <summary>
  /// CurrentWaveId is the wave this device fights, starting as -1 and then set to its player index.
  /// NextWaveId is the first unassigned wave, held at the last index, and equals CurrentWaveId once
  /// this device is on the boss wave.
  /// </summary>
  private int CurrentWaveId = -1;
  private int LastWaveId = -1;
  private int NextWaveId = -1;
  /// <summary>
  /// Set when a host-type player leaves, and used to hold back further leave dialogs.
  /// </summary>
  private bool serverLeft = false;
  
  /// <summary>
  /// Runs only on the server-role device. The taken wave is forced to the server's NextWaveId,
  /// unless the taker's history already names a wave after the defeated one; in that case the take
  /// was already settled and nothing is resent. Example: 5 waves, NextWaveId 3, wave 1 defeated
  /// with nothing after it, so wave 3 is sent with 4 as next.
  /// </summary>
  public void OnMultiplayerWaveTakeServerOnly(NetworkPlayer pTakerPlayer, int iDefeatedWaveId, int iTakenWaveId, int iNextAvailableWaveId) {
    // only do this workaround when take
    if ( MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER ) {
      if (iTakenWaveId != NextWaveId) {
        iTakenWaveId = NextWaveId;
      }

      bool bPossibleAssignStage = false;

      int[] waveAssignment;
      if (m_pDictionaryWaveAssignment.TryGetValue(pTakerPlayer.PlayerId, out waveAssignment)) {
        for (int i = 0; i < waveAssignment.Length; i++) {
          if (waveAssignment[i] == iDefeatedWaveId && i < waveAssignment.Length-1) {
            if (-1 != waveAssignment[i+1]) {
              bPossibleAssignStage = true;
              iTakenWaveId = waveAssignment[i+1];
              break;
            } else {
              break;
            }
          }
        }
      }

      int iTmpNextAvailableWaveId = bPossibleAssignStage ? NextWaveId : (NextWaveId+1);
      if (iTmpNextAvailableWaveId >= Stage.Current.MonsterWaves.Count) {
        iTmpNextAvailableWaveId = Stage.Current.MonsterWaves.Count-1;
      }
      NextWaveId = iTmpNextAvailableWaveId;
      if (!bPossibleAssignStage) {
        MultiplayerManager.Instance.SendActIngameWaveTake(pTakerPlayer, iDefeatedWaveId, iTakenWaveId, iTmpNextAvailableWaveId);  // this is the server only message if the client hangs
      }
    }
  } // end of method OnMultiplayerWaveTakeServerOnly

  /// <summary>
  /// Writes the taken wave into the slot after the defeated one in the taker's history; if that
  /// slot is already filled, the message is a repeat and is ignored. Taken equal to defeated means
  /// the final boss fell, and taken equal to next-available means the boss wave has begun.
  /// </summary>
  public void OnMultiplayerWaveTaken(NetworkPlayer pTakerPlayer, int iDefeatedWaveId, int iTakenWaveId, int iNextAvailableWaveId) {
    int[] waveAssignment;
    if( m_pDictionaryWaveAssignment.TryGetValue(pTakerPlayer.PlayerId, out waveAssignment) ) {
      for (int i = 0; i < waveAssignment.Length; i++) {
        if (waveAssignment[i] == iDefeatedWaveId && i < waveAssignment.Length-1) {
          if (-1 != waveAssignment[i+1]) {
            return;
          }
          waveAssignment[i+1] = iTakenWaveId;
          break;
        }
      }
    }

    bool bLast = false;
    if(iDefeatedWaveId == iTakenWaveId) {
      IsWaitingForOthers = true;

      Stage.Current.MultiplayerBossDefeated = true;
      Stage.Current.MultiplayerBossKiller = pTakerPlayer;
      MultiplayerHintFlasher.OnDefeatWave( (pTakerPlayer == MultiplayerManager.Instance.CurrentPlayer), iTakenWaveId, pTakerPlayer.GetPlayerNameByIndex(), true);
      // this is the final wave !!!!!!!!
      return;
    } else {
      if(iTakenWaveId == iNextAvailableWaveId) {
        bLast = true;

        if (null == FirstPlayerInBoss) {
          FirstPlayerInBoss = pTakerPlayer;
        }
      }
    }
    // Every device copies the next-available index from the message, which keeps NextWaveId the
    // same across players.
    NextWaveId = iNextAvailableWaveId;

    // Local player take
    bool bShouldShowContinueScreen = false;
    if(MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pTakerPlayer.PlayerId)) {
      // Push continue screen over
      CurrentWaveId = iTakenWaveId;
      MultiplayerWaveProgressBar.Instance.StartProgressPlayer(pTakerPlayer, iTakenWaveId);

      Stage.Current.State = StageState.SpawnEnemyWave;

      bShouldShowContinueScreen = true;
    } else {
      // other client take
      if(iDefeatedWaveId != LastWaveId) {
        KillAllMonstersInWave(pTakerPlayer, iDefeatedWaveId);
      }

      MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(pTakerPlayer.PlayerId);
      MultiplayerWaveProgressBar.Instance.DarkenMonsterIcon(iDefeatedWaveId);
      MultiplayerWaveProgressBar.Instance.StartProgressPlayer(stageFriend.Player, iTakenWaveId);
    }
    // The wave number is passed 1-based; the last flag and whether any player is engaged in the
    // boss wave pick the hint.
    MultiplayerHintFlasher.OnPlayerNextWave(bShouldShowContinueScreen, (iTakenWaveId + 1), pTakerPlayer.GetPlayerNameByIndex(), bLast, (MPBosstakeWaveAnimator.Instance.GetEngagedCount() > 0) );
  } // end of method OnMultiplayerWaveTaken

  /// <summary>
  /// Ignores wave ids out of range, such as the -1 CurrentWaveId before the intro assigns one.
  /// </summary>
  private void KillAllMonstersInWave(NetworkPlayer pAttacker, int iWaveId) {
    if (iWaveId < 0 || iWaveId >= Stage.Current.MonsterWaves.Count) {
      return;
    }
    MonsterWave wave = Stage.Current.MonsterWaves[iWaveId];
    for (int i = 0; i < wave.Monsters.Count; i++) {
      StageMonster monster = wave.Monsters[i];

      monster.MultiplayerRemoteKill();
    }
  }

  /// <summary>
  /// Lets TickWaitForStageFinished stop resending and go on to the result.
  /// </summary>
  public void OnMultiplayerShowResult(NetworkPlayer pServer) {
    IsWaitingForOthers = false;
  }

  /// <summary>
  /// The picture plays the death unless that player already waits for collection. The hint shows
  /// only while the stage friend is not yet marked dead, so a repeated death message shows no
  /// second hint.
  /// </summary>
  public void OnMultiplayerPlayerDie(NetworkPlayer pPlayerDie) {
    StageFriendPic friendPic = getFriendProfileByDeviceId(pPlayerDie.PlayerId);
    if(null != friendPic && !friendPic.Player.WaitCollect) {
      friendPic.OnPlayerDie();
    }

    MultiplayerStageFriend stageFriend = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(pPlayerDie.PlayerId);
    if(null != stageFriend && !stageFriend.IsDead) {
      MultiplayerHintFlasher.OnPlayerDied(MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pPlayerDie.PlayerId), pPlayerDie.GetPlayerNameByIndex());
    }
    if (null != stageFriend) {
      stageFriend.OnPlayerDie();
    }
  }

  /// <summary>
  /// Shows the help bubble on the requesting player's picture, if one exists.
  /// </summary>
  public void OnMultiplayerPlayerRequestHelp(NetworkPlayer pPlayer) {
    StageFriendPic friendPic = getFriendProfileByDeviceId(pPlayer.PlayerId);
    if(null != friendPic) {
      friendPic.SayHelp();
    }
  }

  /// <summary>
  /// Builds one line per player listing its wave assignment in the order the waves were taken.
  /// </summary>
  public void DebugPrintWaveAssignment() {
    Dictionary<string, int[]>.Enumerator enumerator = m_pDictionaryWaveAssignment.GetEnumerator();
    while(enumerator.MoveNext()) {
      string szKey = enumerator.Current.Key;
      int[] waveAssignment = enumerator.Current.Value;
      StringBuilder logstr = new StringBuilder();
      logstr.Append(szKey + " : ");
      for (int i = 0; i < waveAssignment.Length; i++) {
        logstr.Append(waveAssignment[i] + ", ");
      }
    }
  } // end of method DebugPrintWaveAssignment
} // end of class MultiplayerStageGameState
} // end of namespace
