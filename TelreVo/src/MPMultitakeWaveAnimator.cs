/*
 * Plays the animation for a multiplayer moment when several takers receive enemy waves at once.
 * StartMultiTake assigns the waves, builds one entry per taker and sets MMWA_START. After that,
 * Tick must be called every frame to move through the states. Monsters fly to points on a ring
 * around the origin, the local player's take is flashed, and monsters then fly to the wave
 * progress bar. Finally, the board's blocks are released back into their slots row by row. The
 * phases share fTime as a clock that is reset at each hand-off, and entries, targetPositions and
 * labels all use the same taker index. DoneWaveSequencer restores HUD and stage state and sets
 * MMWA_DONE, which IsDone reports.
 */
using System.Collections.Generic;
using TelreVo;
using TelreVo.Math;
using TelreVo.Multiplayer;
using UnityEngine;
using Random = UnityEngine.Random;

public class MPMultitakeWaveAnimator : MonoBehaviour
{
    /// <summary>
    /// One record per taker. startPositions and flytocenterLocalEulerAngles line up with monsters
    /// by index, so monsters[j] owns startPositions[j]. flytocenterLocalEulerAngles stays null
    /// until the fly-to-center phase completes, and the fly-to-rocket phase reads it.
    /// </summary>
    public class MultiWaveEntry
    {
        public MultiplayerStageFriend takerfriend;
        public List<StageMonster> monsters;
        public List<Vector3> startPositions;
        public int waveId;
        public List<Vector3> flytocenterLocalEulerAngles;
    }
    /// <summary>
    /// The order of the values is not the order of play. The flow runs from StartMultiTake to
    /// MMWA_START and then to fly-to-center (or jump-in), flash take info, fly-to-rocket, wave in
    /// place and move board, ending at MMWA_DONE. Board travel returns to jump-in when its timer
    /// runs out.
    /// </summary>
    public enum State
    {
        MMWA_START,
        MMWA_FLYTOCENTER,
        MMWA_FLYTOROCKET,
        MMWA_FLASHTAKEINFO,
        MMWA_WS_JUMPIN,

        // wave sequencer
        MMWA_WS_WAVEINPLACE,
        MMWA_WS_MOVEBOARD,
        MMWA_WS_BOARDTRAVEL,
        MMWA_DONE
    }

    public ParticleSystem fx;
    public Transform activeRocket;
    public AnimationCurve positionCurve;
    public AnimationCurve scaleCurve;
    public AnimationCurve positionCurve2;
    public AnimationCurve scaleCurve2;
    public AnimationCurve rotationCurve2;
    public List<Transform> labels = new List<Transform>();
    /// <summary>
    /// Filled again on every take, with one ring point per taker. These are world positions,
    /// because they are assigned to transform.position.
    /// </summary>
    public List<Vector3> targetPositions = new List<Vector3>();
    public float targetScale;

    private bool spawnNew;
    private List<MultiWaveEntry> entries = new List<MultiWaveEntry>();
    /// <summary>
    /// Only created by StartMultiTake once its count check passes. Until then it is null, which
    /// keeps Tick from doing anything.
    /// </summary>
    private List<int> CurrentFriendIndex;
    private List<int> CurrentMonsterWaveIndex;

    public float inDelay = 0.1f;
    public float outDelay  = 0.1f;
    /// <summary>
    /// The single clock for every timed phase. Each phase resets it to zero before handing over, so
    /// each phase's curves start at t = 0.
    /// </summary>
    private float fTime = 0f;
    /// <summary>
    /// The share of the one-second t range used to pop a label in or out. With 0.1, a label grows
    /// while t goes from 0.8 to 0.9 and shrinks while t goes from 0 to 0.1.
    /// </summary>
    private float labelDuration = 0.1f;
    /// <summary>
    /// Block slot indices grouped by hex row, indexed by row. SetupBoardAnimator fills it, and
    /// TickMoveBoard takes indices out of it as blocks are released.
    /// </summary>
    private List<int>[] boardSlotIndices;
    private Slot[] boardSlots;
    /// <summary>
    /// Holds each slot's block while the slot is emptied and locked during the board drop. The
    /// array index matches boardSlots.
    /// </summary>
    private Block[] boardBlocks;
    private Timer boardDelay;

    private bool boardIsIdle = false;
    private int boardSlotId = 0;
    private float fadeTimer;
    private bool isBoss;
    private float bossTimer;
    private AnimationState zoomIn;
    private Animation activeBoardAnimator;
    private bool shownText;

    public static MPMultitakeWaveAnimator Instance { get; private set; }
    public State state { get; private set; }

    /// <summary>
    /// The first instance becomes the singleton and starts in MMWA_DONE, so IsDone is true before
    /// any take. Any later instance leaves Instance unchanged.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            Instance.state = State.MMWA_DONE;
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public bool IsDone()
    {
        return state == State.MMWA_DONE;
    }

    /// <summary>
    /// The wave id list is stored before the length check. If the two lists differ in length, the
    /// method returns without touching CurrentFriendIndex or the state.
    /// </summary>
    public void StartMultiTake(List<MultiplayerStageFriend> takers, List<int> waveIds)
    {
        CurrentMonsterWaveIndex = waveIds;
        if (takers.Count != waveIds.Count)
        {
            return;
        }

        CurrentFriendIndex = new List<int>();

        // Assign waves to all takers
        for (var i = 0; i < takers.Count; i++)
        {
            var taker = takers[i];
            taker.CurrentWaveId = waveIds[i];

            var wave = waveIds[i];

            // Only the local player's wave is actually spawned. Every other taker's wave is
            // discarded, starting from that taker's rocket position.
            if (taker.Player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId))
            {
                Stage.Current.Logic.SpawnNextEnemyWave(wave);
            }
            else
            {
                var startPos = taker.RocketObject.transform.position;
                Stage.Current.Logic.DiscardNextEnemyWave(wave, startPos);
            }
        }

        fTime = 0f;
        prepareInterimTargetPos(takers, waveIds);
        state = State.MMWA_START;
    }

    /// <summary>
    /// Places takers evenly on a ring whose radius grows by 22 for each taker beyond two. For
    /// example, 4 takers give a radius of 244 at angles 45, 135, 225 and 315 degrees. The half-step
    /// offset (i + 0.5) keeps every point off the vertical axis. Each label sits 100 units further
    /// out along the same angle.
    /// </summary>
    private void prepareInterimTargetPos(List<MultiplayerStageFriend> takers, List<int> waveIds)
    {
        entries = new List<MultiWaveEntry>();
        targetPositions.Clear();
        for (var i = 0; i < takers.Count; i++)
        {
            var entry = new MultiWaveEntry();
            entry.takerfriend = takers[i];
            // This is a reference to the stage's own monster list, not a copy, so later changes to
            // the wave's monsters show up here.
            entry.monsters = Stage.Current.MonsterWaves[waveIds[i]].Monsters;
            entry.startPositions = new List<Vector3>();
            entry.waveId = waveIds[i];
            entries.Add(entry); 

            for (var j = 0; j < entry.monsters.Count; j++)
            {
                entry.startPositions.Add(entry.monsters[j].CachedTransform.position);
            }

            var distanceShift = Vector3.up * (200 + (takers.Count-2) * 22);
            var rotation = Quaternion.Euler(Vector3.forward * (i+0.5f) * 360.0f / takers.Count);
            targetPositions.Add(rotation * distanceShift);

            if (labels != null && i < labels.Count && labels[i] != null)
            {
                labels[i].position = rotation *( distanceShift + Vector3.up * 100.0f);
            }
        }
    }

    void TickStart(float dt)
    {
        // BeginWaveSequencer sets MMWA_WS_JUMPIN, and the next line then sets MMWA_FLYTOCENTER.
        // The HUD setup in BeginWaveSequencer still takes effect.
        BeginWaveSequencer();
        state = State.MMWA_FLYTOCENTER;
    }

    void TickFlyToCenter(float dt)
    {
        fTime += dt;

        // This window is exactly one frame wide, so the effect plays once, on the frame where
        // fTime crosses 0.666 seconds.
        if (fx != null && fTime >= 0.666f && fTime < (0.666f + Time.deltaTime))
        {
            fx.Play();
        }

        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];

            var entryStartDelay = i * inDelay;
            // Each entry runs for one second, and later entries start inDelay seconds later. With
            // inDelay 0.1 and three entries, the third starts at 0.2 and finishes at fTime 1.2.
            var t = Mathf.Clamp01((fTime-entryStartDelay));
            
            for (var j = 0; j < entry.monsters.Count; j++)
            {
                var monster = entry.monsters[j];
                // A monster whose face is still disabled is spawned now, and its start point is
                // moved to the progress bar position for this entry's index.
                if (!monster.face.enabled)
                {
                    monster.SpawnNow(false);
                    entry.startPositions[j] = MultiplayerWaveProgressBar.Instance.GetMonsterPositionAt(i);
                }
                
                monster.CachedTransform.position = Utils.Lerp(entry.startPositions[j], targetPositions[i], positionCurve.Evaluate(t));
                monster.CachedTransform.localScale = Utils.Lerp(Vector3.one, Vector3.one * targetScale, scaleCurve.Evaluate(t));
                var endRotation = Quaternion.LookRotation(Vector3.forward, targetPositions[i]);
                // Turns the monster toward its ring point while it travels there, starting from no
                // rotation.
                monster.CachedTransform.localRotation = Quaternion.Slerp(Quaternion.identity, endRotation, (t));
                
            }

            if (labels != null && i < labels.Count && labels[i] != null)
            {
                // The formula stays at or below zero until t reaches 0.8, so the label stays
                // hidden. It then grows linearly to twice its size at t = 0.9 and stays there.
                labels[i].localScale = Vector3.one * Mathf.Clamp01((t - (1.0f - labelDuration)) / labelDuration + 1.0f) * 2.0f;
            }

            // The last entry has the largest delay, so it finishes last. Its t only equals exactly
            // 1 once the clamp applies, which is when this phase ends.
            if (i == entries.Count-1 && t == 1.0f)
            {
                fTime = 0f;
                state = State.MMWA_FLASHTAKEINFO;

                FlashTakeInfo();

                // Saves each monster's rotation at the end of this phase, because the
                // fly-to-rocket spin starts from these angles.
                for (var k = 0; k < entries.Count; k++)
                {
                    var e = entries[k];
                    e.flytocenterLocalEulerAngles = new List<Vector3>();
                    for (var j = 0; j < e.monsters.Count; j++)
                    {
                        var monster = e.monsters[j];
                        e.flytocenterLocalEulerAngles.Add(monster.CachedTransform.localEulerAngles);
                    }
                }
            }
        }
    }

    void FlashTakeInfo()
    {
        // Sends an intro call with false, 0 and an empty name first. Then it makes a second call
        // only for the entry that belongs to the local player, passing a one-based wave number.
        MultiplayerHintFlasher.OnPlayerIntroWave(false, 0, string.Empty);

        for (var i = 0; i < entries.Count; i++)
        {
            var e = entries[i];
            var isMe = entries[i].takerfriend.Player.PlayerId == MultiplayerManager.Instance.CurrentPlayer.PlayerId;
            if (isMe)
            {
                MultiplayerHintFlasher.OnPlayerIntroWave(isMe, e.waveId + 1, entries[i].takerfriend.Player.GetPlayerNameByIndex());
            }
        }
    }

    void TickFlashTakeInfo(float dt)
    {
        // Holds for one second per taker, so three takers wait three seconds.
        var flashInfoDuration = 1f * entries.Count;

        fTime += dt;
        if (fTime >= flashInfoDuration)
        {
            fTime = 0f;
            state = State.MMWA_FLYTOROCKET;
        }
    }

    void TickFlyToRocket(float dt)
    {
        fTime += dt;

        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];

            var entryEndDelay = i * outDelay;
            // Entries leave in the same staggered order as they arrived, outDelay apart, and each
            // takes one second.
            var t = Mathf.Clamp01((fTime - entryEndDelay));

            // hide the label
            if (labels != null && i < labels.Count && labels[i] != null)
            {
                // Shrinks the label from twice its size to zero during the first labelDuration of
                // the entry's t.
                labels[i].localScale = Vector3.one * Mathf.Clamp01(1.0f - t / labelDuration) * 2.0f;
            }

            // The last entry uses the second set of curves and ends at the monster's own scale.
            // The others use the first curves and end at scale one. Only the last entry's
            // completion moves the state on.
            if (i == entries.Count - 1)
            {
                for (var j = 0; j < entry.monsters.Count; j++)
                {
                    var monster = entry.monsters[j];
                    var endpos = MultiplayerWaveProgressBar.Instance.GetMonsterPositionAt(entry.waveId);
                    monster.CachedTransform.localScale = Utils.Lerp(Vector3.one * targetScale, Vector3.one * monster.scale, t) *scaleCurve2.Evaluate(t);
                    monster.CachedTransform.position = Utils.Lerp(targetPositions[i], endpos, positionCurve2.Evaluate(t));
                    var f = entry.flytocenterLocalEulerAngles[j];
                    // Spins the monster on z from its saved angle to -360 when the bar position is
                    // to the right of the ring point, and to +360 otherwise.
                    monster.CachedTransform.localEulerAngles = Vector3.forward * Utils.Lerp(f.z, (endpos.x>targetPositions[i].x)?-360:360, rotationCurve2.Evaluate(t));

                }

                if (t == 1)
                {
                    fTime = 0f;
                    state = State.MMWA_WS_WAVEINPLACE;
                }
            }
            else
            {
                for (var j = 0; j < entry.monsters.Count; j++)
                {
                    var monster = entry.monsters[j];
                    var endpos = MultiplayerWaveProgressBar.Instance.GetMonsterPositionAt(entry.waveId);
                    monster.CachedTransform.localScale = Utils.Lerp(Vector3.one*targetScale, Vector3.one, scaleCurve.Evaluate(t));
                    monster.CachedTransform.position = Utils.Lerp(targetPositions[i], endpos, positionCurve.Evaluate(t));
                    var f = entry.flytocenterLocalEulerAngles[j];
                    monster.CachedTransform.localEulerAngles = Vector3.forward * Utils.Lerp(f.z, (endpos.x > targetPositions[i].x) ? -360 : 360, rotationCurve2.Evaluate(t));
                }
            }
        }
    }

    /// <summary>
    /// Sets jump-in and prepares the HUD for the sequence. The dark field, the disabled pending
    /// slots and the paused play timer set here are undone in DoneWaveSequencer.
    /// </summary>
    public void BeginWaveSequencer()
    {
        state = State.MMWA_WS_JUMPIN;

        var stage = Stage.Current;
        // This is fetched before the early exit because DoneWaveSequencer calls Stop on it.
        activeBoardAnimator = Hud.Instance.GetBoardAnimator();
        
        // When there are no monsters or the stage is already cleared, the sequence finishes at
        // once.
        if (stage.GetAllMonsterCount() == 0 || stage.Rules.IsStageCleared())
        {
            DoneWaveSequencer();
            return;
        }

        Hud.Instance.darkField.gameObject.SetActive(true);
        Hud.Instance.SetEnablePendingSlots(false);
        stage.PlayTimer.Pause(true);

        if (!stage.IsMultiplayer)
        {
            Hud.Instance.enemyWaveLabel.ShowWaveLabel(stage.CurrentMonsterWaveIndex + 1, stage.MonsterWaves.Count);
        }

        Hud.Instance.starStreamEffect.gameObject.SetActive(true);
    }

    /// <summary>
    /// Stage elements tick in every state, including MMWA_DONE. The switch has no case for
    /// MMWA_DONE, so nothing else runs then.
    /// </summary>
    public void Tick(float dt)
    {
        if(CurrentFriendIndex == null || CurrentMonsterWaveIndex == null)
            return;
        
        TickStageElements(dt);
        switch (state)
        {
            case State.MMWA_START:
                TickStart(dt);
                break;

            case State.MMWA_FLYTOCENTER:
                TickFlyToCenter(dt);
                break;

            case State.MMWA_FLASHTAKEINFO:
                TickFlashTakeInfo(dt);
                break;

            case State.MMWA_FLYTOROCKET:
                TickFlyToRocket(dt);
                break;

            case State.MMWA_WS_JUMPIN:
                TickJumpIn(dt);
                break;

            case State.MMWA_WS_WAVEINPLACE:
                TickWaitForMonstersInPlace(dt);
                break;

            case State.MMWA_WS_MOVEBOARD:
                TickMoveBoard(dt);
                break;

            case State.MMWA_WS_BOARDTRAVEL:
                TickBoardTravel(dt);
                break;
        }
    }

    private void TickStageElements(float dt)
    {
        var stageElementList = Stage.Current.Elements;
        // Walks the list backwards so that RemoveAt does not shift elements that have not been
        // visited yet. An element whose Tick returns true is shut down, removed and returned to
        // the pool.
        for ( var i = stageElementList.Count - 1;i >= 0;i-- )
        {
            var element = stageElementList[i];
            
            if ( element.Tick(dt) )
            {
                element.Shutdown();
                stageElementList.RemoveAt( i );

                ObjectPool.Instance.ReleaseObject( element.gameObject );
                continue;
            }
        }
    }

    void TickBoardTravel(float dt)
    {
        Hud.Instance.Tick( dt );

        // Counts the timer down. Once, when less than one second is left, it shows the wave label
        // for single-player stages. When the timer is no longer positive, it clears the one-shot
        // flag and returns to jump-in.
        if ( bossTimer > 0f )
        {
            bossTimer -= dt;

            if ( bossTimer < 1f && !shownText )
            {
                var stage = Stage.Current;

                if ( !stage.IsMultiplayer )
                {
                    Hud.Instance.enemyWaveLabel.ShowWaveLabel( stage.CurrentMonsterWaveIndex + 1, stage.MonsterWaves.Count );
                }
                
                shownText = true;
            }

            return;
        }
        shownText = false;

        state = State.MMWA_WS_JUMPIN;
    }

    private void TickJumpIn(float dt)
    {
        // Jump-in runs the same fly-to-center animation, so it also moves on to flashing the take
        // info when it finishes.
        TickFlyToCenter(dt);
    }

    bool IsSpecialFirstIntro()
    {
        return Stage.Current.CurrentMonsterWaveIndex == 0 && !Stage.Current.Rules.IsSecretStage();
    }

    void TickWaitForMonstersInPlace_Old(float dt)
    {
        Hud.Instance.Tick( dt );

        Hud.Instance.starStreamEffect.gameObject.SetActive( false );
        Hud.Instance.GetBlocksAnchor().SetActive( true );

        SetupBoardAnimator();

        state = State.MMWA_WS_MOVEBOARD;
    }

    /// <summary>
    /// Completes in a single tick. It shows the blocks anchor, prepares the board drop, deactivates
    /// every monster that belongs to a taker other than the local player, and then starts moving
    /// the board.
    /// </summary>
    void TickWaitForMonstersInPlace(float dt)
    {
        Hud.Instance.Tick(dt);

        Hud.Instance.starStreamEffect.gameObject.SetActive(false);
        Hud.Instance.GetBlocksAnchor().SetActive(true);

        SetupBoardAnimator();

        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            // The test here compares Player objects themselves, not their PlayerId.
            if (entry.takerfriend.Player == MultiplayerManager.Instance.CurrentPlayer)
            {
                continue;
            }

            for (var j = 0; j < entry.monsters.Count; j++)
            {
                var monster = entry.monsters[j];
                monster.SetActive(false);
            }
        }

        state = State.MMWA_WS_MOVEBOARD;
    }

    /// <summary>
    /// Empties and locks every occupied slot and raises its block by 1200 units, while remembering
    /// the block and grouping the slot by its hex row. Every row value must lie in [0,
    /// HexUtils.MaxRows). The high drop velocity set here is lowered to 5500 before the sequence
    /// ends.
    /// </summary>
    private void SetupBoardAnimator()
    {
        boardSlotId = 0;
        boardIsIdle = false;
        boardDelay = new Timer();
        // Starting with zero delay lets the first block release happen without waiting.
        boardDelay.Set(0);
        boardSlots = Stage.Current.Board.Slots;
        boardBlocks = new Block[boardSlots.Length];
        boardSlotIndices = new List<int>[HexUtils.MaxRows];
        var unitDropDownPos = new Vector3(0, 1200f, 0);

        for (var i = 0; i < boardSlots.Length; i++)
        {
            boardBlocks[i] = boardSlots[i].block;

            if (boardBlocks[i] == null)
            {
                continue;
            }

            boardSlots[i].isLocked = true;
            boardSlots[i].block = null;

            boardBlocks[i].transform.localPosition += unitDropDownPos;

            var row = boardSlots[i].hc.r;

            if (boardSlotIndices[row] == null)
            {
                boardSlotIndices[row] = new List<int>();
            }

            boardSlotIndices[row].Add(i);
        }

        Stage.Current.Board.BlockDropVelocity = 9000f;
    }

    /// <summary>
    /// Activates all taken monsters in the board and turns input and pending slots back on. The
    /// play timer stays paused unless ForcePlayTimerCountdown is set.
    /// </summary>
    void DoneWaveSequencer()
    {
        var stage = Stage.Current;

        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            for (var j = 0; j < entry.monsters.Count; j++)
            {
                var monster = entry.monsters[j];
                monster.ActivateInBoard();
            }
        }

        Hud.Instance.SetEnablePendingSlots( true );

        stage.Board.InputEnabled = true;

        stage.Logic.ActivateMonsters();
        stage.Logic.ActivateMonstersToDiscard();

        stage.PlayTimer.Pause( !stage.ForcePlayTimerCountdown );

        Hud.Instance.darkField.gameObject.SetActive( false );
        Hud.Instance.darkField.color = Hud.DarkFieldColor;
        Hud.Instance.enemyWaveLabel.HideWarning();
        Hud.Instance.GetBlocksAnchor().SetActive( true );

        activeBoardAnimator.Stop();
        activeBoardAnimator.transform.localScale = Vector3.one;

        // Monsters that belong to other takers are attached to that taker's MonsterAnchor, with a
        // zero local offset and rotation, a scale of one and the face animator turned off.
        for (var i = 0; i < entries.Count; i++)
        {
            var entry = entries[i];
            for (var j = 0; j < entry.monsters.Count; j++)
            {
                var monster = entry.monsters[j];
                if (!MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(entry.takerfriend.Player.PlayerId))
                {
                    monster.transform.SetParent(entry.takerfriend.MonsterAnchor);
                    monster.transform.localPosition = Vector3.zero;
                    monster.transform.localEulerAngles = Vector3.zero;
                    monster.transform.localScale = Vector3.one;
                    monster.faceAnimator.enabled = false;
                }
            }
        }

        state = State.MMWA_DONE;
    }

    /// <summary>
    /// Each tick past the delay releases at most one block. It picks a random remaining slot in the
    /// current row, returns the block to that slot and unlocks it. A row with nothing left moves to
    /// the next row on its own tick. After the last row, it waits one second, restores the drop
    /// velocity and finishes.
    /// </summary>
    bool TickMoveBoard(float dt)
    {
        Stage.Current.Tick( dt );
        Hud.Instance.Tick( dt );

        boardDelay.Update( dt );

        var nullcolor = Hud.DarkFieldColor;
        nullcolor.a = 0f;
        // Fades the dark field's alpha to zero over 1.1 seconds of fadeTimer.
        Hud.Instance.darkField.color = Color.Lerp( Hud.DarkFieldColor, nullcolor, Mathf.Clamp01( fadeTimer / 1.1f ) );
        fadeTimer += dt;

        if ( !boardDelay.IsFinished )
        {
            return false;
        }

        if ( !boardIsIdle )
        {
            if ( boardSlotId >= HexUtils.MaxRows )
            {
                boardIsIdle = true;
                boardDelay.Set( 1f );
                return false;
            }

            var slotIndices = boardSlotIndices[boardSlotId];

            if ( slotIndices == null || slotIndices.Count == 0 )
            {
                boardSlotId++;
                return false;
            }

            // A row with three blocks therefore releases them over three ticks in random order,
            // and the row advance takes a fourth tick.
            var randomIndex = Random.Range( 0, slotIndices.Count );
            var index = slotIndices[randomIndex];
            slotIndices.RemoveAt( randomIndex );

            var slot = boardSlots[index];
            slot.block = boardBlocks[index];
            slot.isLocked = false;
        }
        else
        {
            Stage.Current.Board.BlockDropVelocity = 5500f;

            DoneWaveSequencer();

            return true;
        }

        return false;
    }
}
