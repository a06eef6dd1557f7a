/*
 * Runs the animated hand-off from the main stage into a secret stage and back, as a stage element
 * ticked by whichever stage is current. Setup zooms the main board in on a block. A swap phase
 * then creates the secret stage at the midpoint of its timer, and the element moves itself into
 * the new stage's element list when the swap event fires. The secret board then scales up,
 * optionally after an intro flash and hint, and ReturnToMainStage runs the same steps in reverse
 * before a short wait makes Tick report Finished. A separate flash timer fades the HUD dark field
 * alongside the phases.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelreVo {
    using TelreVo.Game.Shared;

    public class StageTransitionElement : StageElement {
        public UITextMeshShadow label;

        /// <summary>
        /// Scale of the main board anchor when fully zoomed in; its x component also turns the
        /// block position into the anchor offset in Setup.
        /// </summary>
        private static readonly Vector3 zoomInScale = new Vector3(4.0f, 4.0f, 1.0f);
        /// <summary>
        /// Phases of the transition; Tick dispatches on the current one and returns true only in
        /// Finished, while Null leaves the element idle, ticking only the fade.
        /// </summary>
        private enum State {
            Null,
            TransitionOutMainStage,
            TransitionInSecretStage,
            TransitionOutSecretStage,
            TransitionInMainStage,
            SwapStage,
            Wait,
            ShowSecretStageIntro,
            ShowHint,
            ShowSecretStageOutro,
            Finished,
        }

        private TelreVo.Game.Shared.eStageId secretStageId; // 돌아가기 위해 기억해놔야됨
        private Stage mainStage;
        private Stage secretStage;
        /// <summary>
        /// Cleared before each swap and set by OnSwapStage; the swap phase will not leave until it
        /// is true, however long its timer has run.
        /// </summary>
        private bool stageIsSwapped;
        /// <summary>
        /// Makes repeated ReturnToMainStage calls no-ops; nothing here clears it again.
        /// </summary>
        private bool isReturning;
        private Vector3 fromPosition;
        private Vector3 toPosition;
        /// <summary>
        /// True while entering the secret stage and false while returning; it picks the direction
        /// of both board scale lerps and the scale snapped to at the end.
        /// </summary>
        private bool zoomIn;
        /// <summary>
        /// Colour endpoints and running flag of the dark field fade, set by PlayFlash and advanced
        /// by TickFading on flashTimer, independent of the phase timer.
        /// </summary>
        private Color currentColor;
        private Color targetColor;
        private bool isUpdatingFlash;
        private Timer timer;
        private Timer flashTimer;
        private State state = State.Null;
        /// <summary>
        /// Phase entered once the swap phase ends; OnStageStart resets it to Null, which sends the
        /// swap phase into the intro instead of the plain scale-in.
        /// </summary>
        private State nextState;
        private UIStageHint stageHint = null;

        /// <summary>
        /// Set by Initialize and cleared by Shutdown, so it refers to a transition only while one
        /// is alive.
        /// </summary>
        public static StageTransitionElement Instance { get; private set; }

        public bool ForcePlayTimerCountdown { get; set; }
        public bool UseFromStageTimeLeft { get; set; }
        /// <summary>
        /// When set, the swap phase starts no HUD secret stage flash and CheckShouldShowOutro skips
        /// the treasure failure outro.
        /// </summary>
        public bool SkipIntroOutro { get; set; }

        /// <summary>
        /// Prepares the element on the main stage before Setup: the invalid hex keeps it off the
        /// board, PersistOnStageDone and disabled auto removal keep it alive across both stages,
        /// and the main stage's elements, monsters and goo stay hidden until Shutdown restores
        /// them.
        /// </summary>
        public override void Initialize(params object[] args) {
            base.Initialize();

            Hc = new HexCoord(-1,-1);
            Instance = this;
            PersistOnStageDone = true;
            AutoRemoveByTick = false;

            gameObject.SetActive(true);

            label.SetActive(false);

            this.ForcePlayTimerCountdown = true;
            this.UseFromStageTimeLeft = false;

            mainStage = Stage.Current;
            mainStage.HideAllStageElements(true);
            mainStage.HideAllStageMonsters(true, true);

            mainStage.GooManager.Enable(false);
        }

        /// <summary>
        /// Starts the entry: pauses the main stage, gives the zoom-in half a second and aims the
        /// board anchor so the target block ends at the origin at 4x scale. For example, a block at
        /// local (1, -2, 0) gives a target of (-4, 8, 20), since z is forced to 20 at both ends.
        /// </summary>
        public void Setup(eStageId toStageId, Vector3 blockLocalPos, bool useSecretStageMusic = false) {
            mainStage.Pause = true;
            this.state = State.TransitionOutMainStage;
            if (useSecretStageMusic) {
                AudioUtils.PlayInSequence(true, "BGM_STAGE_SECRET_00");
            }
            this.timer.Set(0.5f);
            this.stageIsSwapped = false;

            this.isReturning = false;
            this.secretStageId = toStageId;
            this.fromPosition = BoardConfig.Instance.boardAnchor.localPosition;
            this.toPosition = -blockLocalPos * StageTransitionElement.zoomInScale.x;
            this.fromPosition.z = this.toPosition.z = 20;
            this.zoomIn = true;

            Hud.Instance.darkField.color = Color.clear;
            Hud.Instance.darkField.gameObject.SetActive(true);
            PlayFlash(Color.clear, Color.black, 0.3f);

            Hud.Instance.boardOutline.Clear();
        }

        /// <summary>
        /// Starts the exit: the zoom-out begins wherever the board anchor sits now and ends at the
        /// origin, and stageIsSwapped is cleared so the coming swap phase waits for the swap back.
        /// </summary>
        public void ReturnToMainStage() {
            if(this.isReturning)
                return;
            this.isReturning = true;
            mainStage.Pause = true;
            secretStage.Enable(false);
            secretStage.Pause = true;
            this.state = State.TransitionOutSecretStage;
            if(!string.IsNullOrEmpty(Stage.Current.Logic.BGMusic))
                AudioUtils.PlayInSequence(true, Stage.Current.Logic.BGMusic);
            this.timer.Set(0.5f);
            this.stageIsSwapped = false;

            Transform boardAnchor = BoardConfig.Instance.boardAnchor;
            this.fromPosition = boardAnchor.localPosition;
            this.toPosition = Vector3.zero;
            this.zoomIn = false;

            Hud.Instance.darkField.color = Color.clear;
            Hud.Instance.darkField.gameObject.SetActive(true);
            PlayFlash(Color.clear, Color.black, 0.3f);

            Hud.Instance.boardOutline.Clear();
        }

        /// <summary>
        /// Undoes Initialize on the main stage, shows its attackers again, restarts face animations
        /// and resets the secret board anchor to full scale; Pause is cleared on Stage.Current,
        /// whichever stage that is at the time.
        /// </summary>
        public override void Shutdown() {
            Stage.Current.Pause = false;
            mainStage.HideAllStageElements(false);
            mainStage.HideAllStageMonsters(false, true);
            mainStage.GooManager.Enable(true);
            HideAttackers(mainStage, false);

            Hud.Instance.stageTimer.StopShake();
            PlayFaceAnimator(mainStage.Monsters);

            Transform boardAnchor2 = BoardConfig.Instance.boardAnchor2;
            boardAnchor2.localScale = Vector3.one;
            Instance = null;
        }

        /// <summary>
        /// Advances the current phase first, then the fade, and reports done only after the Wait
        /// phase has moved to Finished.
        /// </summary>
        public override bool Tick(float dt)
        {
            switch (this.state)
            {
                case State.TransitionOutMainStage:
                case State.TransitionInMainStage:
                    TickTransitionForMainStage(dt);
                    break;
                case State.TransitionInSecretStage:
                case State.TransitionOutSecretStage:
                    TickTransitionForSecretStage(dt);
                    break;
                case State.SwapStage:
                    TickSwapStage(dt);
                    break;
                case State.Wait:
                    TickWait(dt);
                    break;
                case State.ShowSecretStageIntro:
                    TickShowSecretStageIntro(dt);
                    break;
                case State.ShowSecretStageOutro:
                    TickShowSecretStageOutro(dt);
                    break;
                case State.ShowHint:
                    TickShowHint(dt);
                    break;
            }

            // Runs in every phase, so a flash started in one phase keeps fading across phase
            // changes.
            TickFading(dt);

            return (State.Finished == this.state);
        }

        /// <summary>
        /// Holds until the HUD secret stage flash reports done, then moves on to the hint.
        /// </summary>
        private void TickShowSecretStageIntro(float dt) {
            if(!Hud.Instance.secretStageFlasher.IsDone) return;
            this.state = State.ShowHint;
        }

        /// <summary>
        /// Lets the treasure failure text play out its 1.5 second timer before swapping back to the
        /// main stage.
        /// </summary>
        private void TickShowSecretStageOutro(float dt) {
            this.timer.Update(dt);
            if(!this.timer.IsFinished) return;
            this.state = State.TransitionInMainStage;
            ReturningMainStage();
        }

        /// <summary>
        /// Spawns the hint from the pool on first entry, set up with the current stage's id, and
        /// advances its animation each tick. If no hint is obtained the phase ends at once. On the
        /// end, the secret stage is unpaused, the dark field fades back to clear and the phase
        /// drops to Null, leaving the element idle on the secret stage.
        /// </summary>
        private void TickShowHint(float dt) {
            this.timer.Update(dt);
            if(this.stageHint == null) {
                if(this.stageHint == null) {
                    const string PREFAB_PATH = "UI/StageHint";
                    GameObject prefab = Resources.Load<UIStageHint>(PREFAB_PATH).gameObject;
                    GameObject instanceObj = ObjectPool.Instance.SpawnObject(prefab, Vector3.zero);
                    this.stageHint = instanceObj.GetComponent<UIStageHint>();
                }
                if(this.stageHint) {
                    eStageId stageID = Stage.Current.Resource.Id;
                    this.stageHint.Initialize(stageID);
                }
            }
            bool isEnd = this.stageHint ? this.stageHint.AnimateTransition(dt) : true;
            if(isEnd) {
                if(this.stageHint) this.stageHint.OnDestroy();
                OnSecretStageDone();
                PlayFlash(Color.black, Color.clear, 0.3f); // 페이드 out 하면서 화면이 이동해야되는 것을 가만히 있는.. 느낌을 줄임
                this.state = State.Null;
            }
        }

        /// <summary>
        /// Zooms the main board anchor. Going in, the scale goes from 1 to 4 with normalized
        /// progress; going out, the 1 - normalized factor takes it from 4 back to 1, while the
        /// position always lerps from fromPosition to toPosition. At progress 0.5 on the way in,
        /// the scale is (2.5, 2.5, 1). On finish the values are snapped and the phase chains into
        /// the swap or into the final wait.
        /// </summary>
        private void TickTransitionForMainStage(float dt) {
            Transform boardAnchor = BoardConfig.Instance.boardAnchor;
            this.timer.Update(dt);
            if (this.timer.IsFinished) {
                boardAnchor.localScale = this.zoomIn ? zoomInScale : Vector3.one;
                boardAnchor.localPosition = this.toPosition;

                switch (this.state) {
                    case State.TransitionOutMainStage:
                        SetSwapStageProperties(State.TransitionInSecretStage, 0.2f);
                        break;
                    case State.TransitionInMainStage:
                        OnMainStageDone();
                        break;
                }
            } else {
                float normalized = this.timer.Normalized();
                boardAnchor.localScale = Vector3.Lerp(Vector3.one, zoomInScale, this.zoomIn ? normalized : (1.0f - normalized));
                boardAnchor.localPosition = Vector3.Lerp(this.fromPosition, this.toPosition, normalized);

                if (state == State.TransitionOutMainStage
                    && this.timer.CurrentTime < 0.5f) // 너무 줌인 하면 Attacker 가 튀어나와서?
                {
                    HideAttackers(mainStage, true);
                }
            }
        }

        /// <summary>
        /// Scales the secret board anchor between zero and one: up on entry, down on exit, snapping
        /// to the end value when the timer finishes. Finishing the exit chains into the swap back
        /// with a 0.2 second timer; finishing the entry unpauses the secret stage.
        /// </summary>
        private void TickTransitionForSecretStage(float dt) {
            Transform boardAnchor2 = BoardConfig.Instance.boardAnchor2;
            this.timer.Update(dt);
            if (this.timer.IsFinished) {
                boardAnchor2.localScale = this.zoomIn ? Vector3.one : Vector3.zero;

                switch (this.state) {
                    case State.TransitionOutSecretStage:
                        float transitionInTime = 0.2f;
                        SetSwapStageProperties(State.TransitionInMainStage, transitionInTime);
                        break;
                    case State.TransitionInSecretStage:
                        OnSecretStageDone();
                        break;
                }
            } else {
                float normalized = this.timer.Normalized();
                boardAnchor2.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, this.zoomIn ? normalized : (1.0f - normalized));

                if(state == State.TransitionOutSecretStage
                    && this.timer.CurrentTime < 0.5f) // 너무 줌인 하면 Attacker 가 튀어나와서?
                {
                    HideAttackers(secretStage, true);
                }
            }
        }

        /// <summary>
        /// Does the actual swap at the midpoint: prev and cur are the normalized progress before
        /// and after this tick, so crossing 0.5 triggers the work on a single tick. With a 0.2
        /// second timer that is the tick that passes 0.1 seconds. After the timer ends, the phase
        /// still waits for stageIsSwapped, then goes to the intro if OnStageStart cleared
        /// nextState, otherwise to nextState, each with a fresh 0.5 second timer.
        /// </summary>
        private void TickSwapStage(float dt) {
            float prev = this.timer.Normalized();
            this.timer.Update(dt);
            if (this.timer.IsFinished) {
                if (!this.stageIsSwapped) return;
                if(this.nextState == State.Null) {
                    this.state = State.ShowSecretStageIntro;
                    StageTreasureBoxUnlockReq expReq = this.secretStage.Resource.TreasureBoxUnlockReq;
                    if(!this.SkipIntroOutro) {
                        // The flash argument is true when the secret stage's treasure box has an
                        // unlock requirement.
                        Hud.Instance.FlashSecretStage(eUnlockRequireType.NULL != expReq.ReqType);
                    }
                } else {
                    this.state = this.nextState;
                }
                this.timer.Set(0.5f);
            } else {
                float cur = this.timer.Normalized();
                if(prev < 0.5f && cur >= 0.5f) {
                    switch(this.nextState) {
                        case State.TransitionInSecretStage:
                            CreateSecretStage();
                            break;
                        case State.TransitionInMainStage:
                            CheckShouldShowOutro();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs at the midpoint of the return swap. If the secret stage's treasure box had a valid
        /// condition that was not met, the failure sound and text play and the swap back is
        /// deferred to the outro phase; otherwise the stages are swapped back now.
        /// </summary>
        private void CheckShouldShowOutro() {
            if(this.secretStage.TreasureBoxMgr.HasValidCondition()
                && !this.secretStage.GotTreasureBox
                && !this.SkipIntroOutro)
            {
                AudioUtils.FireCustomEvent("TreasureLost");
                Hud.Instance.FlashText(GameData.Instance.Localization.Get(eLocalizationId.STAGE_TREASURE_FLASH_FAILURE), 1.5f);
                this.state = State.ShowSecretStageOutro;
                this.timer.Set(1.5f);
            } else {
                ReturningMainStage();
            }
        }

        /// <summary>
        /// Lerps the HUD dark field between the PlayFlash colours. When a fade towards a fully
        /// transparent colour ends, the field is hidden and left at half-transparent black, so
        /// whatever shows it next starts from that colour rather than clear.
        /// </summary>
        private void TickFading(float dt) {
            if(!this.isUpdatingFlash)
                return;

            this.flashTimer.Update(dt);
            if(this.flashTimer.IsFinished) {
                this.isUpdatingFlash = false;
                Hud.Instance.darkField.color = this.targetColor;
                this.currentColor = this.targetColor;
                if(this.targetColor.a == 0.0f) {
                    Hud.Instance.darkField.color = new Color(0f,0f,0f,0.5f);
                    Hud.Instance.darkField.gameObject.SetActive(false);
                }
                return;
            }

            float curProgress = this.flashTimer.Normalized();
            Hud.Instance.darkField.color = Color.Lerp(this.currentColor, this.targetColor, curProgress);
        }

        /// <summary>
        /// Last phase: after its 0.3 second timer, the HUD registers incoming columns and Tick
        /// starts returning true.
        /// </summary>
        private void TickWait(float dt) {
            this.timer.Update(dt);
            if (this.timer.IsFinished) {
                Hud.Instance.RegisterIncomingColumns();
                this.state = State.Finished;
            }
        }

        /// <summary>
        /// Enters the swap phase; the state parameter is where the swap leads once it completes.
        /// </summary>
        private void SetSwapStageProperties(State state, float duration) {
            this.state = State.SwapStage;
            this.nextState = state;
            this.timer.Set(duration);
        }

        /// <summary>
        /// Builds the secret stage from the current one and hands the element over to it. The
        /// element leaves the main stage's list here and is re-added to Stage.Current in
        /// OnSwapStage. The secret stage starts paused, with its board anchor at zero scale until
        /// the scale-in or OnStageStart grows it.
        /// </summary>
        private void CreateSecretStage() {
            secretStage = Stage.CreateSecretStage(Stage.Current, secretStageId, this.ForcePlayTimerCountdown);
            secretStage.UseFromStageTimeLeft = this.UseFromStageTimeLeft;
            mainStage.UseFromStageTimeLeft = this.UseFromStageTimeLeft;

            mainStage.Pause = false;
            secretStage.Pause = true;
            mainStage.Elements.Remove(this);
            secretStage.Logic.OnSwapStageEvent += OnSwapStage;
            secretStage.Logic.StageStartEvent += OnStageStart;

            Transform boardAnchor2 = BoardConfig.Instance.boardAnchor2;
            boardAnchor2.localScale = Vector3.zero;

            Stage.SwapStage(mainStage, secretStage);
            Hud.Instance.SwapWaveLineUp(secretStage);
        }

        /// <summary>
        /// Swaps back to the main stage, subscribing to its swap event so OnSwapStage re-adds the
        /// element there and releases the swap phase, and fades the dark field to clear.
        /// </summary>
        private void ReturningMainStage() {
            secretStage.Elements.Remove(this);
            mainStage.Logic.OnSwapStageEvent += OnSwapStage;
            Stage.SwapStage(secretStage, mainStage);
            Hud.Instance.SwapWaveLineUp(mainStage);
            PlayFlash(Color.black, Color.clear, 0.3f);
            secretStage.Pause = false;
        }

        /// <summary>
        /// Handles either stage's swap event; it unsubscribes from both so it fires once per swap,
        /// then joins the now current stage's elements and releases the swap phase.
        /// </summary>
        private void OnSwapStage(Stage from, Stage to) {
            if(mainStage != null) mainStage.Logic.OnSwapStageEvent -= OnSwapStage;
            if(secretStage != null) secretStage.Logic.OnSwapStageEvent -= OnSwapStage;

            Stage.Current.Elements.Add(this);
            stageIsSwapped = true;
        }

        /// <summary>
        /// One-shot handler for the secret stage's start event: clearing nextState routes the swap
        /// phase to the intro, and the secret board is shown at full scale at once.
        /// </summary>
        private void OnStageStart() {
            secretStage.Logic.StageStartEvent -= OnStageStart;
            this.nextState = State.Null;

            Transform boardAnchor2 = BoardConfig.Instance.boardAnchor2;
            boardAnchor2.localScale = Vector3.one;
        }

        /// <summary>
        /// Starts the short final wait once the main board is back at scale one at the origin.
        /// </summary>
        private void OnMainStageDone() {
            this.state = State.Wait;
            this.timer.Set(0.3f);

            // 혹시 보드가 정지해있을지 모르니 강제로 리프레쉬 함.
            Hud.Instance.RequestBoardOutlineRefresh = true;
        }

        private void OnSecretStageDone() {
            secretStage.Pause = false;
            PlayFaceAnimator(secretStage.Monsters);

            // 혹시 보드가 정지해있을지 모르니 강제로 리프레쉬 함.
            Hud.Instance.RequestBoardOutlineRefresh = true;
        }

        /// <summary>
        /// Only heroes that are not idle are shown or hidden; idle ones are left as they are.
        /// </summary>
        private void HideAttackers(Stage stage, bool hide) {
            List<StageHero> heroes = stage.Heroes;
            for (int i = 0; i < heroes.Count; i++) {
                if (heroes[i].IsIdle) continue;
                heroes[i].gameObject.SetActive(!hide);
            }
        }

        /// <summary>
        /// Restarts face animations, skipping monsters already collected.
        /// </summary>
        private void PlayFaceAnimator(List<StageMonster> monsters)
        {
            for(int i = 0; i < monsters.Count; ++i) {
                if(monsters[i].IsCollected) continue;
                monsters[i].faceAnimator.Play();
            }
        }

        /// <summary>
        /// Starts a dark field fade from curColor to tarColor over dur seconds, replacing any fade
        /// in progress.
        /// </summary>
        private void PlayFlash(Color curColor, Color tarColor, float dur)
        {
            this.isUpdatingFlash = true;
            this.currentColor = curColor;
            this.targetColor = tarColor;
            this.flashTimer.Set(dur);
        }
    }
}
