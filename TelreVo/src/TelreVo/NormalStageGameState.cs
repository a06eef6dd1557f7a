/*
 * Drives one stage as a state machine keyed on Stage.Current.State. Preload creates the stage, its
 * sequencers and its music, and subscribes to enemy-wave kills; Update routes each frame to one
 * Tick method, and those methods move the state forward. A cleared wave goes SpawnEnemyWave,
 * WaitEnemyInPlace, ShowHint, ShowPurchasedBombs and back to Play. When the rules report the stage
 * done, it either goes ElixirFinished to PendingContinue or GameOver, or goes LastHitEnemyDeath to
 * WaitForStageFinished. Every ending funnels into PushResultGameState, which swaps this state for
 * the result state.
 */
#pragma warning disable 0219, 168
using UnityEngine;
using TelreVo.Game.Shared;

using DStageData = TelreVo.Game.Shared.StageData;
using Store.Model;

namespace TelreVo {

    public class NormalStageGameState : GameState {
        /// <summary>
        /// Countdown in seconds shared by the finishing states: set to 1.0 for a cleared bonus
        /// stage, 0 before the victory sequence and 2.0 after it, then decremented each tick until
        /// it reaches zero.
        /// </summary>
        float idleTimer;
        eStageId stageId;
        RandomSlotBombPlacer randomSlotBombPlacer;
        IntroSequencer introSequencer;
        WaveSequencer waveSequencer;
        VictorySequencer victorySequencer;
        UIPurchasedBombIntro purchasedBombIntro;
        /// <summary>
        /// Guards the one-time start-of-play work done on the first Play tick.
        /// </summary>
        bool isPlayStarted;
        int totalShowNormalHint;                            // 스테이지 입장 시 보여준 normal 힌트의 총 개수

        // constructor
        public NormalStageGameState(eStageId stageId) {
            this.stageId = stageId;
            this.totalShowNormalHint = 0;
        }

        // enter
        public override void Preload() {
            base.Preload();

            // Board input is still switched off at the end of Preload; only the input manager is
            // enabled here.
            InputManager.Instance.Enabled = true;
            CharacterPool.Instance.Initialize();
            BoardVfx.Instance.Load();
            Stage.Current = Stage.Create(stageId);
            Hud.Instance.Initialize();

            var logic = Stage.Current.Logic;
            // Must be removed in OnDestroy, which unsubscribes through Stage.Current, so the
            // current stage has to be the same one at that point.
            logic.EnemyWaveKilledEvent += OnEnemyWaveKilled;

            // Only the bonus type gets the bonus track; normal, boss, battle and any unlisted type
            // all fall back to the normal track.
            switch (Stage.Current.Resource.Type) {
            case eStageTypeId.STY_NORMAL:
            case eStageTypeId.STY_BOSS:
            case eStageTypeId.STY_BATTLE:
                logic.BGMusic = "BGM_STAGE_NORMAL_00";
                break;

            case eStageTypeId.STY_BONUS:
                logic.BGMusic = "BGM_STAGE_BONUS_00";
                break;

            default:
                logic.BGMusic = "BGM_STAGE_NORMAL_00";
                break;
            }

            BoardHintHelper.Initialize();

            this.introSequencer = new IntroSequencer();
            this.waveSequencer = new WaveSequencer();
            this.victorySequencer = new VictorySequencer();
            this.purchasedBombIntro = new UIPurchasedBombIntro();

            Stage.Current.Board.InputEnabled = false;
        }

        public override void OnFocus() {
            base.OnFocus();
            GuiManager.Instance.RefreshCache();
        }

        public override void Update(float dt) {
            switch (Stage.Current.State) {
            case StageState.Intro: this.TickIntro(dt); break;
            case StageState.Play: this.TickPlay(dt); break;
            case StageState.GameOver: this.TickGameOver(dt); break;
            case StageState.ElixirFinished: this.TickElixirFinished(dt); break;
            case StageState.PendingContinue: break;
            case StageState.SpawnEnemyWave: this.TickSpawnEnemyWave(dt); break;
            case StageState.WaitEnemyInPlace: this.TickWaitEnemyInPlace(dt); break;
            case StageState.ShowHint: this.TickShowHint(dt); break;
            case StageState.ShowPurchasedBombs: this.TickShowPurchasedBombs(dt); break;
            case StageState.LastHitEnemyDeath: this.TickLastHitEnemyDeath(dt); break;
            case StageState.StageClearAnimation: this.TickStageClearAnimation(dt); break;
            case StageState.WaitForStageFinished: this.TickWaitForStageFinished(dt); break;
            }

            // Runs after every branch, including PendingContinue, so a queued stage switch is
            // applied on the same frame whatever the state.
            Stage.ActivatePendingStage();
        }

        private void TickShowPurchasedBombs(float dt) {
            // The intro object is dropped after its first run, so every later entry into this
            // state skips straight to restoring the dark field and resuming play.
            if (this.purchasedBombIntro != null) {
                this.purchasedBombIntro.Tick(dt);
                if (!this.purchasedBombIntro.IsDone) {
                    return;
                }
            }

            // Puts the dark field back at the position saved in TickShowHint, undoing the z of
            // -100 used while the hint was shown.
            Hud.Instance.darkField.gameObject.transform.localPosition = this.originDarkPos;
            Hud.Instance.darkField.gameObject.SetActive(false);
            this.purchasedBombIntro = null;

            Stage.Current.State = StageState.Play;
        }

        UIStageHint stageHint;
        Vector3 originDarkPos;
        bool isHintInit;

        /// <summary>
        /// Shows the stage hint once per stage, lazily spawning the hint object and initializing it
        /// with a dimmed dark field. It then advances its transition until done and moves on to the
        /// purchased-bomb intro.
        /// </summary>
        private void TickShowHint(float dt) {
            Hud.Instance.Tick(dt);

            // Once one hint has been shown (counter above zero), or on a secret stage, later waves
            // bypass the hint entirely and go straight to the bomb intro.
            if ((this.totalShowNormalHint > 0) || Stage.Current.Rules.IsSecretStage()) {        // 쇼 힌트이지만 랜덤 힌트를 적용하지 않음.
                if (this.purchasedBombIntro != null) {
                    this.purchasedBombIntro.Begin();
                }
                Stage.Current.State = StageState.ShowPurchasedBombs;
                return ;
            }

            // Setup runs on the first tick after entering; the hint object is spawned only once
            // and reused, while isHintInit makes it reinitialize on each entry.
            if ((this.stageHint == null) || (isHintInit == false)) {
                if (this.stageHint == null) {
                    var stageHintPref = Resources.Load<UIStageHint>("UI/StageHint");
                    var stageHintGo = ObjectPool.Instance.SpawnObject(stageHintPref.gameObject);
                    this.stageHint = stageHintGo.GetComponent<UIStageHint>();
                }

                if (this.stageHint != null) {
                    eStageId stageId = Stage.Current.Resource.Id;

                    // stage hints initialize
                    this.stageHint.Initialize(stageId);

                    // - dark field view
                    {
                        this.originDarkPos = Hud.Instance.darkField.gameObject.transform.localPosition;
                        Hud.Instance.darkField.gameObject.SetActive(true);
                        var localPos = Hud.Instance.darkField.gameObject.transform.localPosition;
                        localPos.z = -100;
                        Hud.Instance.darkField.gameObject.transform.localPosition = localPos;
                        Hud.Instance.darkField.color = Hud.DarkFieldColor;
                    }

                    this.isHintInit = true;
                }
            }
            

            // A missing hint object counts as finished, so the state cannot stall here.
            bool isDone = (this.stageHint != null) ? this.stageHint.AnimateTransition(dt) : true; ;
            if (isDone) {
                if (this.stageHint != null) {
                    this.stageHint.OnDestroy();
                    Hud.Instance.darkField.color = Hud.DarkFieldColor;
                }

                this.totalShowNormalHint++;

                if (this.purchasedBombIntro != null) {
                    this.purchasedBombIntro.Begin();
                }
                Stage.Current.State = StageState.ShowPurchasedBombs;

                // Cleared so the next entry into ShowHint initializes the hint again.
                this.isHintInit = false;
            }
        }

        /// <summary>
        /// Waits for the elixir bottle shatter started in TickElixirFinished to finish before
        /// leaving for the result state.
        /// </summary>
        private void TickGameOver(float dt) {
            Hud.Instance.Tick(dt);
            Hud.Instance.HighlightLastTouchBlock();

            if (Hud.Instance.stageTimer.IsShatterDone) {
                PushResultGameState();
            }
        }

        /// <summary>
        /// First tick after time runs out: the stage keeps ticking while skills are locked and
        /// cancelled every frame. Once the timer shake (started at 1.7 in TickPlay) is done, the
        /// stage either offers a continue or fails.
        /// </summary>
        private void TickElixirFinished(float dt) {
            var stage = Stage.Current;

            Hud.Instance.Tick(dt);
            stage.Tick(dt);

            // 마지막 매치해서 없앤 블럭 강조.
            Hud.Instance.HighlightLastTouchBlock();

            // - lock skill and cancel mouse dragging
            Stage.Current.SkillBar.Skill.SetSkillLock(true, Skill.SkillLockSource.StageEnd);
            Stage.Current.CancelAllSkills();

            /// 스테이지 컨티뉴.
            if (!Hud.Instance.stageTimer.IsShakeDone) {
                return;
            }

            // The continue path hands control to PendingContinue, which Update does not tick, so
            // the stage waits there; the board input is turned back on for it.
            if (stage.Rules.AllowStageContinue()) {
                stage.Rules.CheckStageContinue();
                stage.State = StageState.PendingContinue;

                Hud.Instance.textFlasher.Stop();
                Hud.Instance.TimesUp.gameObject.SetActive(false);

                AudioUtils.StopBus("StageGameOver");
                stage.Board.InputEnabled = true;
            }
            /// 스테이지 종료(실패).
            else {
                stage.State = StageState.GameOver;
                // A failed stage ends with zero score; the per-stage score record is cleared too.
                stage.Score = 0;
                stage.Logic.StageScore.Clear();
                Hud.Instance.ShatterElixirBottle();
                Hud.Instance.GetWaveLineUp().gameObject.SetActive(false);
                stage.Board.OnGameOver();
            }
        }

        public override void OnLoseFocus() {
            base.OnLoseFocus();
        }

        public override void OnDestroy() {
            base.OnDestroy();

            Stage.Current.Logic.EnemyWaveKilledEvent -= OnEnemyWaveKilled;

            Hud.Instance.Shutdown();
            BoardHintHelper.Destroy();
        }

        public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
        {
            // Resuming the app never reboots during a stage, and no other work is done.
            cancelReboot = true;
        }

        /// <summary>
        /// Advances normal play until the rules report the stage done, then picks the ending. A
        /// sub-stage reached from another stage (FromStage set) returns after WaitForStageFinished,
        /// a failure runs the time-up sequence, and a clear either idles briefly (bonus) or plays
        /// the victory sequence.
        /// </summary>
        private void TickPlay(float dt) {
            if (!this.isPlayStarted) {
                Stage.Current.Logic.OnStartPlay();
                // The stage id is turned into a string by concatenating it with an empty string.
                TutorialController.CheckTutorial(this.stageId +"", null);
                this.isPlayStarted = true;
                Hud.Instance.EnablePauseButton(true);
            }

            var stage = Stage.Current;

            // While intro elements are still running, neither the stage nor the HUD is ticked.
            if (!stage.TickIntroElements(dt)) {
                return;
            }

            stage.Tick(dt);
            Hud.Instance.Tick(dt);

            if (!stage.Rules.IsStageDone()) {
                return;
            }

            if (stage.FromStage != null) {
                stage.State = StageState.WaitForStageFinished;
                stage.Logic.OnStageDone();
            }
            else {
                stage.Logic.OnGameEnded();

                // playing first ElixirFinished
                if (!stage.Rules.IsStageCleared()) {
                    AudioUtils.FireCustomEvent("StageGameOver");
                    stage.State = StageState.ElixirFinished;
                    Hud.Instance.OnStageDone();
                    Hud.Instance.stageTimer.Shake(1.7f);
                    stage.PlayTimer.Pause(pause: true);
                    Hud.Instance.TimesUp.gameObject.SetActive(true);
                    Hud.Instance.TimesUp.Play();
                    stage.Board.InputEnabled = false;
                }
                else {
                    // A cleared bonus stage skips the victory sequence and waits 1.0 second before
                    // finishing.
                    if (stage.Resource.Type == eStageTypeId.STY_BONUS) {
                        stage.State = StageState.WaitForStageFinished;
                        this.idleTimer = 1.0f;
                    }
                    else {
                        /// end game and win
                        bool hasBossMonster = Stage.Current.HasBossMonster();
                        AudioUtils.FireCustomEvent(hasBossMonster ? "StageClearBoss" : "StageClearNormal");

                        stage.State = StageState.LastHitEnemyDeath;
                        stage.CleanupTreasureElement();
                        this.idleTimer = 0.0f;
                        stage.PlayTimer.Pause(pause: true);
                        this.victorySequencer.Begin();
                        Stage.Current.SkillBar.Skill.SetSkillLock(true, Skill.SkillLockSource.StageEnd);
                        Stage.Current.CancelAllSkills();
                    }
                }
            }
        }

        /// <summary>
        /// Holds the next wave until the board is fully settled. That means an idle board, no
        /// pending elements, all heroes idle, no pause and no active removers; then the wave
        /// sequencer starts and gets its first tick on the same frame.
        /// </summary>
        private void TickSpawnEnemyWave(float dt) {
            var stage = Stage.Current;

            stage.Tick(dt);
            Hud.Instance.Tick(dt);

            bool isBusy = !stage.Board.IsIdle
                || stage.HasPendingElements()
                || !stage.HeroesAllIdle()
                || stage.Pause
                || (stage.Board.removerList.GetActiveRemoverCount() > 0);
            if (isBusy) {
                return;
            }

            this.waveSequencer.Begin();
            this.waveSequencer.Tick(dt);

            stage.State = StageState.WaitEnemyInPlace;
        }

        private void TickWaitEnemyInPlace(float dt) {
            var stage = Stage.Current;

            this.waveSequencer.Tick(dt);

            if (this.waveSequencer.IsDone) {
                // Matching was turned off in OnEnemyWaveKilled; it comes back only once the new
                // wave is in place.
                stage.Logic.IsBlockMatchingEnabled = true;
                stage.State = StageState.ShowHint;
            }
        }

        private void TickLastHitEnemyDeath(float dt) {
            this.victorySequencer.Tick(dt);

            if (!this.victorySequencer.IsDone) {
                return;
            }

            // After the victory sequence, WaitForStageFinished waits at least 2.0 seconds before
            // leaving the stage.
            this.idleTimer = 2.0f;
            Stage.Current.State = StageState.WaitForStageFinished;
        }

        /// <summary>
        /// Waits until the stage is quiet and idleTimer has expired, then leaves the stage. A
        /// sub-stage returns to its main stage; otherwise the result state is pushed.
        /// </summary>
        public void TickWaitForStageFinished(float dt) {
            var stage = Stage.Current;

            Stage.Current.Tick(dt);
            // Ticking may replace Stage.Current; when it does, this tick stops so nothing is done
            // against the old stage.
            if (stage != Stage.Current) {
                return;
            }

            Hud.Instance.Tick(dt);
            this.idleTimer -= dt;

            // The board counts as busy only when it is not idle while both matching and falling
            // are enabled; with either disabled it is treated as settled.
            bool isBoardBusy = !stage.Board.IsIdle && stage.Board.MatchingEnabled && stage.Board.BlockFallingEnabled;
            if (isBoardBusy) {
                return;
            }

            // Cleanup runs before the pending check, so elements it removes no longer hold the
            // state here.
            stage.CleanupElements(false);

            if (stage.HasPendingElements()) {
                return;
            }

            // wait for everyone to finish attack
            if ((this.idleTimer > 0) || !stage.HeroesAllIdle()) {
                return;
            }

            if (stage.FromStage != null) {
                StageTransitionElement.Instance.ReturnToMainStage();
            }
            else {
                PushResultGameState();
            }
        }

        private void TickStageClearAnimation(float dt) {
            Hud.Instance.Tick(dt);
            this.idleTimer -= dt;

            if (this.idleTimer > 0.0f) {
                return;
            }
            PushResultGameState();
        }

        /// <summary>
        /// The pause button stays disabled every frame of the intro. Once the intro sequencer is
        /// done, the stage logic is told the stage has started, and this call repeats on each later
        /// intro tick.
        /// </summary>
        public void TickIntro(float dt) {
            Stage.Current.Tick(dt);
            Hud.Instance.Tick(dt);
            this.introSequencer.Tick(dt);
            Hud.Instance.EnablePauseButton(false);

            if (this.introSequencer.IsDone) {
                Stage.Current.Logic.OnStageStart();
            }
        }

        /// <summary>
        /// Starts a wave change only during Play. If no monsters are counted, or some are ready to
        /// collect, nothing happens. Otherwise the timer is paused and input and matching are
        /// blocked until the next wave is in place.
        /// </summary>
        void OnEnemyWaveKilled(bool is_final_wave) {
            var stage = Stage.Current;

            // 다음 wave는 보스의 특수 공격 혹은 부하 몬스터 생산 이벤트로 생성됨
            if (stage.State != StageState.Play) {
                return;
            }

            if ((stage.GetMonsterCount(true) == 0) || (stage.GetReadyToCollectCount() > 0)) {
                return;
            }

            stage.PlayTimer.Pause(pause: true);
            stage.State = StageState.SpawnEnemyWave;
            Hud.Instance.darkField.gameObject.SetActive(true);
            stage.Board.InputEnabled = false;
            stage.Logic.IsBlockMatchingEnabled = false;
        }

        /// <summary>
        /// Releases every detonatable block that has a detonator, skipping null slots, locked slots
        /// and empty slots.
        /// </summary>
        void DetonateBoardBombs() {
            var board = Stage.Current.Board;
            int slotIndex;

            for (slotIndex = 0 ; slotIndex < board.Slots.Length ; slotIndex++) {
                var slot = board.Slots[slotIndex];
                if (slot == null) { continue; }
                if (slot.isLocked || (null == slot.block) || !slot.block.CanDetonate) { continue; }

                Block block = slot.block;
                if (block.Detonator == null) { continue; }

                block.OnRelease();
            }
        }

        /// <summary>
        /// Forces a win: ten attack counts (five elements times main and sub roles) are set to 70,
        /// and the remaining waves are cleared. It also adds 100 coins, 10000 score and the leader
        /// flag before going to the result state.
        /// </summary>
        public void ForceEndGame() {
            int count = 70;     // 보스를 물리칠 수 있는 데미지보다 크도록 지정
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_TREE, (int)CharacterRole.Main] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_TREE, (int)CharacterRole.Sub] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_FIRE, (int)CharacterRole.Main] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_FIRE, (int)CharacterRole.Sub] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_LIGHT, (int)CharacterRole.Main] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_LIGHT, (int)CharacterRole.Sub] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_WATER, (int)CharacterRole.Main] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_WATER, (int)CharacterRole.Sub] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_DARK, (int)CharacterRole.Main] = count;
            Stage.Current.ElementHeroAttackCount[(int)eElementTypeId.ETY_DARK, (int)CharacterRole.Sub] = count;
            Stage.Current.MonsterWaves = null;

            Stage.Current.Coins += 100;
            Stage.Current.Score += 10000;
            Stage.Current.GotLeaderFlag = true;
            Hud.Instance.darkField.gameObject.SetActive(true);

            PushResultGameState();
        }

        /// <summary>
        /// Replaces this state with the result state. Stale touches are dropped and input is
        /// re-enabled first; the pop happens before the push, so the result sits where this state
        /// was.
        /// </summary>
        void PushResultGameState() {
            Stage.Current.State = StageState.Result;
            InputManager.Instance.Touches.Clear();
            InputManager.Instance.Enabled = true;
            GameStateManager.Instance.Pop();

            var result = new NormalStageResultState();
            GameStateManager.Instance.Push(result);
        }
    }
}
