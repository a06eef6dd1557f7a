/*
 * Drives the HUD panel for a cooperative multiplayer skill combo as a state machine that an
 * outside caller advances through Tick. SkillLaunch is called for each player who activates a
 * skill. The first call makes the panel scale in near screen center, and each new player joins
 * SkillRoster and raises the banner level. The panel then flies to an anchor chosen by device
 * orientation and counts down m_fSkillTimeout seconds, until it times out or every game player has
 * joined; a full roster sends it back to center to slam down and hit every monster. skillComboEnd
 * returns to None on these paths and also on the manager's skill-end event, which Initialize binds
 * and Shutdown unbinds.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// Initialize must run before SkillLaunch, because SkillRoster and spawnedIcons are only
    /// created there; in single player Initialize returns before creating them.
    /// </summary>
    public class MultiplayerSkillComboHud : MonoBehaviour
    {
        public SkillComboState CurrentState { get; private set; }

        /// <summary>
        /// Set when the local player joins the combo. It is consumed either by Tick once the state
        /// is past MoveToHud or by TickLaunchSkillFirst, and either way it fires the SkillBar's
        /// pending skill once.
        /// </summary>
        private bool m_bNeedLaunchSkill = false;

        /// <summary>
        /// The anchor is picked by orientation on every frame of the flight, and the panel is
        /// reparented under it when the flight ends.
        /// </summary>
        public GameObject Anchor_Landscape;
        public GameObject Anchor_Portrait;

        public GameObject CharacterIconTemplate;

        public ex3DSprite spriteSkillComboBanner;
        public ex3DSprite spriteSkillComboChance;
        public ex3DSprite spriteSkillComboSuccess;
        public ex3DSprite spriteSkillComboSuccessLevel;
        public UIGraphicNumber uinumSkillComboLevel;

        public UIGraphicNumber uinumSkillComboCountdown;

        public ParticleSystem effectComboSuccess;
        public ParticleSystem effectComboRays;

        private Vector3 m_vecOriginalPosition;
        /// <summary>
        /// Scale of the panel while docked at the HUD. MoveToCenter grows it from this back to 1,
        /// and SlamDown shrinks it from 1 back to this.
        /// </summary>
        private float m_fScaleHud = 0.25f;
        private Vector3 m_vecMoveToHudStart;
        private Vector3 m_vecMoveToCenterStart;

        /// <summary>
        /// Per-phase timers in seconds, accumulated from dt. After ScaleAppear, m_fTickScaleAppear
        /// is reused as a countdown that holds the panel before the flight starts.
        /// </summary>
        private float m_fTickScaleAppear;
        private float m_fTickMoveToHud;
        private float m_fTickMoveToCenter;
        private float m_fTickMoveToCenterDelay;
        private float m_fTickSlamDown;

        /// <summary>
        /// m_fSkillTick climbs from 0 toward m_fSkillTimeout only in SkillAnimation and
        /// LaunchSkillFirst, so earlier states show the full timeout on the countdown.
        /// </summary>
        private float m_fSkillTick;
        private float m_fSkillTimeout;

        /// <summary>
        /// Holds distinct players, matched by PlayerId. When its count equals GamePlayers.Count,
        /// every player has joined.
        /// </summary>
        public List<NetworkPlayer> SkillRoster { get; private set; }

        /// <summary>
        /// Pooled character icons parented to this panel. ReleaseSpawnedIcons returns them to the
        /// pool when the combo ends.
        /// </summary>
        private List<UICharacterIcon> spawnedIcons;

        /// <summary>
        /// Tick compares these states by their integer values, so the declaration order is part of
        /// the logic. ShowSuccessfulPlayers and Shake have no case in Tick.
        /// </summary>
        public enum SkillComboState
        {
            None, //숨어있음
            ScaleAppear, //그 자리에서 크기만 서서히 키움
            MoveToHud, //협력필살이 날라감
            SkillAnimation, //협력필살이 연출중. 아직 참여 안했으면 대상자..
            LaunchSkillFirst,   //협력필살기 연출이 끝났음. 내 미니언에 스킬 발동. 시간초과로 끝나는 경우 처리
            MoveToCenter,   //연출이 끝난 후 손가락 GUI로 이동
            ShowSuccessfulPlayers,
            Shake, //오른쪽 GUI는 손가락을 나타내며 위아래로 흔들림
            SlamDown, //손가락 GUI는 쿵하고 아래로 메쳐짐
        };

        private long skillStartTime = -1; //when >0, countdown running
        public static long skillTimeout = -1;

        /// <summary>
        /// Last whole-second countdown value for which the countdown sound was fired.
        /// </summary>
        private int lastCountdownDisplay = -1;

        //Actions
        public Action onEventSkillTimeout { get; set; }

        /// <summary>
        /// In single player the panel is hidden and nothing is created or bound, so Shutdown then
        /// unbinds a handler that was never added. The current position is saved as the home spot
        /// that skillComboEnd restores.
        /// </summary>
        public void Initialize()
        {
            MultiplayerManager.Instance.DebugPrintNetworkPlayer(MultiplayerManager.Instance.GamePlayers);

            if (Stage.Current.IsMultiplayer)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
                return;
            }

            CurrentState = SkillComboState.None;
            m_vecOriginalPosition = gameObject.transform.position;
            m_fSkillTick = 0.0f;
            m_fSkillTimeout = GameDefinitions.DEF_STAGE_MULTIPLAYER_SKILL_CHAIN_CHANCE_SECONDS_COUNT;
            SkillRoster = new List<NetworkPlayer>();
            m_bNeedLaunchSkill = false;

            // The rays stay hidden until SkillLaunch starts a combo.
            effectComboRays.gameObject.SetActive(false);

            spawnedIcons = new List<UICharacterIcon>();

            //bind event
            MultiplayerManager.Instance.onGameEventSkillEnd += OnGameEventSkillEnd;
        }

        /// <summary>
        /// In None nothing happens. Otherwise the countdown is refreshed first and then the current
        /// state's step runs, so states without a case only update the number.
        /// </summary>
        public void Tick(float dt)
        {
            if (CurrentState == SkillComboState.None) return;

            // The local skill waits until the panel has landed at the HUD, which is any state from
            // SkillAnimation onward.
            if (m_bNeedLaunchSkill && (int)CurrentState > (int)SkillComboState.MoveToHud)
            {
                Stage.Current.SkillBar.ReallyActivateSkill(Stage.Current.SkillBar.MPPendingActivate);
                m_bNeedLaunchSkill = false;
            }

            // The cast truncates toward zero. For example, a timeout of 10 and a tick of 3.7 gives
            // 6.3, which shows as 6.
            int displayCountdown = (int)(m_fSkillTimeout - m_fSkillTick);
            if (displayCountdown != lastCountdownDisplay) // Always send the first count down
            {
                AudioUtils.FireCustomEvent("MPSkillComboChanceCountdown");
                lastCountdownDisplay = displayCountdown;
            }

            // The clamp comes after the sound check. In LaunchSkillFirst the tick keeps growing
            // past the timeout, so each further second (-1, -2, ...) still fires the sound while
            // the display stays at 0.
            if (displayCountdown < 0) displayCountdown = 0;
            uinumSkillComboCountdown.SetNumber(displayCountdown);

            switch (CurrentState)
            {

                case SkillComboState.ScaleAppear: TickScaleAppear(dt); break;
                case SkillComboState.MoveToHud: TickMoveToHud(dt); break;
                case SkillComboState.SkillAnimation: TickSkillAnimation(dt); break;
                case SkillComboState.LaunchSkillFirst: TickLaunchSkillFirst(dt); break;
                case SkillComboState.MoveToCenter: TickMoveToCenter(dt); break;
                case SkillComboState.SlamDown: TickSlamDown(dt); break;
            }
        }

        /// <summary>
        /// Grows the scale from 0 to 1 along the transition curve over 0.5 s, with z scale fixed at
        /// 1.
        /// </summary>
        private void TickScaleAppear(float dt)
        {
            float fFinalScale = 1.0f;
            float fScaleAppearDuration = 0.5f;

            m_fTickScaleAppear += dt;
            float fFactor = CurveHelper.Instance.UIPanelTransitionIn.Evaluate(Mathf.Clamp01(m_fTickScaleAppear / fScaleAppearDuration));

            Vector3 vecScale = Vector3.one * fFinalScale * fFactor;
            vecScale.z = 1.0f;
            gameObject.transform.localScale = vecScale;

            if (m_fTickScaleAppear >= fScaleAppearDuration)
            {
                CurrentState = SkillComboState.MoveToHud;
                m_fTickMoveToHud = 0.0f;

                effectComboRays.gameObject.SetActive(false);
                m_vecMoveToHudStart = this.transform.position;
                // The value 2 gives TickMoveToHud a 2-second hold before the flight begins.
                m_fTickScaleAppear = 2;
            }
        }

        /// <summary>
        /// After the hold, moves the panel over 0.8 s from its start toward the anchor while
        /// shrinking it from 1 to m_fScaleHud. For example, a curve value of 0.5 gives a scale of 1
        /// - 0.5 * 0.75 = 0.625.
        /// </summary>
        private void TickMoveToHud(float dt)
        {
            if (m_fTickScaleAppear > 0)
            {
                m_fTickScaleAppear -= dt;
                return;
            }

            float fFinalScale = m_fScaleHud;

            float fStartScale = 1.0f;

            float fDurationMoveToHud = 0.8f;

            m_fTickMoveToHud += dt;

            float fFactor = (CurveHelper.Instance.UISteepEaseOut.Evaluate(Mathf.Clamp01(m_fTickMoveToHud / fDurationMoveToHud)));


            Vector3 vecTargetPosition;
            DeviceOrientation orientation = FluidUICamera.GetFluidUICamera().currentOrientation;
            Transform target = null;
            if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight)
            {
                target = Anchor_Landscape.transform;
            }
            else
            {
                target = Anchor_Portrait.transform;
            }

            vecTargetPosition = target.position;

            Vector3 vecMoveDistance = vecTargetPosition - m_vecMoveToHudStart;
            vecMoveDistance.z = Hud.Instance.darkField.gameObject.transform.position.z - 1.0f;
            Vector3 vecCurrentDistance = fFactor * vecMoveDistance;
            gameObject.transform.position = m_vecMoveToHudStart + vecCurrentDistance;

            float fCurrentScale = fStartScale - (fFactor * (fStartScale - fFinalScale));
            Vector3 vecScale = Vector3.one * fCurrentScale;
            vecScale.z = 1.0f;
            gameObject.transform.localScale = vecScale;

            if (m_fTickMoveToHud >= fDurationMoveToHud)
            {
                // Parenting to the anchor keeps the panel on the HUD, and the zero local position
                // snaps it onto the anchor exactly.
                gameObject.transform.parent = target;
                gameObject.transform.localPosition = Vector3.zero;

                m_fTickMoveToHud = 0.0f;

                CurrentState = SkillComboState.SkillAnimation;

                // If everyone joined during the flight, the wait is skipped and the panel goes
                // straight to launching.
                if (SkillRoster.Count == MultiplayerManager.Instance.GamePlayers.Count)
                {
                    CurrentState = SkillComboState.LaunchSkillFirst;
                }

                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxDeathDust, this.transform.position + Vector3.forward * UIDepthDefinition.BringToFront, null, null);
                // vecScale is reused here as a position, with z placed one unit in front of
                // darkField.
                vecScale = this.transform.position;
                vecScale.z = Hud.Instance.darkField.transform.position.z - 1.0f;
                this.transform.position = vecScale;

                uinumSkillComboCountdown.gameObject.SetActive(true);
                // The dark overlay is lifted while the panel waits for the other players.
                Hud.Instance.darkField.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Waits for other players to join. At timeout, the server tells the others the skill has
        /// ended, local listeners are notified, and the combo is torn down on this device.
        /// </summary>
        private void TickSkillAnimation(float dt)
        {
            m_fSkillTick += dt;
            if (m_fSkillTick >= m_fSkillTimeout)
            {
                //서버면 send skill end
                if (MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
                {
                    MultiplayerManager.Instance.SendActSkillEnd();
                }

                if (onEventSkillTimeout != null)
                {
                    onEventSkillTimeout.Invoke();
                }

                skillComboEnd();
            }
        }
        /// <summary>
        /// Reached once everyone has joined. A timeout here only hides the countdown and does not
        /// end the combo. Firing the pending local skill uses up the whole frame.
        /// </summary>
        private void TickLaunchSkillFirst(float dt)
        {
            m_fSkillTick += dt;
            if (m_fSkillTick >= m_fSkillTimeout)
            {
                uinumSkillComboCountdown.gameObject.SetActive(false);
            }

            if (m_bNeedLaunchSkill)
            {
                Stage.Current.SkillBar.ReallyActivateSkill(Stage.Current.SkillBar.MPPendingActivate);
                m_bNeedLaunchSkill = false;
                return;
            }

            // The move toward center waits until the stage is in Play and the skill bar has left
            // skill mode.
            if (Stage.Current.State != StageState.Play) return;

            if (!SkillBar.IsInSkillMode)
            {
                CurrentState = SkillComboState.MoveToCenter;
                m_fTickMoveToCenter = 0;
                // The move to center is held back by one second before it starts.
                m_fTickMoveToCenterDelay = 1.0f;
                m_vecMoveToCenterStart = gameObject.transform.position;

                uinumSkillComboCountdown.SetActive(false);
                spriteSkillComboChance.gameObject.SetActive(false);
                Hud.Instance.darkField.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// After the delay, moves over 0.6 s to the point 100 units above the origin and grows the
        /// panel from m_fScaleHud back to 1 along hitReflexCurve. For example, a curve value of 0.5
        /// gives 0.25 + 0.5 * 0.75 = 0.625.
        /// </summary>
        private void TickMoveToCenter(float dt)
        {
            if (m_fTickMoveToCenterDelay > 0.0f)
            {
                m_fTickMoveToCenterDelay -= dt;
                return;
            }

            float fStartScale = 1.0f;
            float fFinalScale = m_fScaleHud;
            float fDurationMoveToHud = 0.6f;

            m_fTickMoveToCenter += dt;

            float fFactor = BoardVfx.Instance.hitReflexCurve.Evaluate(Mathf.Clamp01(m_fTickMoveToCenter / fDurationMoveToHud));

            // This is the same spot where SkillLaunch places the panel when a combo starts.
            Vector3 vecTargetPosition = Vector3.zero + Vector3.up * 100;

            Vector3 vecMoveDistance = vecTargetPosition - m_vecMoveToCenterStart;
            Vector3 vecCurrentDistance = fFactor * vecMoveDistance;
            Vector3 vecCurrentPos = m_vecMoveToCenterStart + vecCurrentDistance;
            // Depth is fixed one unit in front of darkField, which was shown again before this
            // move.
            vecCurrentPos.z = Hud.Instance.darkField.transform.position.z - 1.0f;
            gameObject.transform.position = vecCurrentPos;

            float fCurrentScale = fFinalScale + (fFactor * (fStartScale - fFinalScale));
            vecCurrentPos = Vector3.one * fCurrentScale;
            vecCurrentPos.z = 1.0f;
            gameObject.transform.localScale = vecCurrentPos;

            // On arrival it plays the impact effect, shows the success sprite and rays, and lays
            // out the icons for the whole roster.
            if (m_fTickMoveToCenter >= fDurationMoveToHud)
            {
                CurrentState = SkillComboState.SlamDown;

                m_fTickSlamDown = 0;

                // Show impact particle effect
                GameObject fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxSkillCharged, gameObject.transform.position, null, null);
                fx.particleSystem.Play();

                spriteSkillComboSuccess.gameObject.SetActive(true);
                effectComboRays.gameObject.SetActive(true);
                effectComboRays.Play();

                this.ShowParticipatedPlayers(null);
                AudioUtils.FireCustomEvent("MPSkillComboSuccess");
            }
        }

        /// <summary>
        /// First holds for 2 s, stopping the rays when the hold ends. It then shrinks the panel
        /// from 1 to m_fScaleHud over 1.7 s and strikes at 3.7 s in total. For example, at 2.85 s
        /// the curve input is 0.85 / 1.7 = 0.5.
        /// </summary>
        private void TickSlamDown(float dt)
        {
            float fDurationShake = 2.0f;
            float fDurationSlamDown = 1.7f;
            float fStartScale = m_fScaleHud;

            //this one is the time to wait to shake less.
            if (m_fTickSlamDown <= fDurationShake)
            {
                m_fTickSlamDown += dt;
                if (m_fTickSlamDown > fDurationShake)
                {
                    effectComboRays.gameObject.SetActive(false);
                }
                return;
            }
            m_fTickSlamDown += dt;
            float fCurveScale = CurveHelper.Instance.UISteepEaseOut.Evaluate(Mathf.Clamp01((m_fTickSlamDown - fDurationShake) / fDurationSlamDown));

            // A curve value of 0 keeps the scale at 1, and 1 gives m_fScaleHud.
            float fCurrentScale = 1 - ((1 - fStartScale) * fCurveScale);

            Vector3 vecScale = Vector3.one * fCurrentScale;
            vecScale.z = 1.0f;
            gameObject.transform.localScale = vecScale;

            if (m_fTickSlamDown >= (fDurationShake + fDurationSlamDown))
            {
                // The finishing blow ends the combo, setting the state to None, so this branch
                // runs only once. A longer white flash is then started after the 1.0 s flash
                // inside it.
                skillComboWaitForFinishingBlow();
                Hud.Instance.ScreenFlash(Color.white, 1.5f);
            }
        }

        public void Shutdown()
        {
            MultiplayerManager.Instance.onGameEventSkillEnd -= OnGameEventSkillEnd;
        }

        /// <summary>
        /// Display participating multiplayer characters under the combo banner
        /// </summary>
        private void ShowParticipatedPlayers(NetworkPlayer showOnlyThis)
        {
            // With a player given, spawns one icon at y -350 unless an icon with the same hero id
            // already exists. With null, lays out every roster player in a row at y -490. Icons
            // are keyed by main hero id, so two players with the same hero share one icon.
            if (showOnlyThis != null)
            {
                //check if already exist
                var currentIcon = spawnedIcons.Find((e) => { return e.characterId == showOnlyThis.PlayerDto.MainHero.Id; });
                if (currentIcon != null) { return; }

                //Spawn icon
                GameObject spawn = ObjectPool.Instance.SpawnObject(CharacterIconTemplate, this.transform.position, this.transform, null);
                spawn.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);
                spawn.transform.localPosition = new Vector3(0, -350, -60);

                UICharacterIcon characterIcon = spawn.GetComponent<UICharacterIcon>();
                characterIcon.Set(showOnlyThis.PlayerDto.MainHero.Id, showOnlyThis.PlayerDto.MainHero.SkillLevel, false);
                spawnedIcons.Add(characterIcon);
            }
            else
            {
                for (int a = 0; a < SkillRoster.Count; a++)
                {
                    var pl = SkillRoster[a];
                    Vector3 pos = Vector3.zero;

                    pos.x = DrUtils.GetXAlignPosition(SkillRoster.Count, a, 160);
                    pos.y = -490;
                    pos.z = -60;

                    //try to find existing
                    var currentIcon = spawnedIcons.Find((e) => { return e.characterId == pl.PlayerDto.MainHero.Id; });
                    // An existing icon, such as the first player's icon from SkillLaunch, is moved
                    // into the row instead of being spawned again.
                    if (currentIcon != null)
                    {
                        currentIcon.transform.localPosition = pos;
                        continue;
                    }

                    //create new
                    GameObject spawn = ObjectPool.Instance.SpawnObject(CharacterIconTemplate, this.transform.position, this.transform, null);
                    spawn.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);
                    spawn.transform.localPosition = pos;

                    UICharacterIcon characterIcon = spawn.GetComponent<UICharacterIcon>();
                    characterIcon.Set(pl.PlayerDto.MainHero.Id, pl.PlayerDto.MainHero.SkillLevel, false);
                    spawnedIcons.Add(characterIcon);
                }
            }
        }

        /// <summary>
        /// Returns every icon to the pool and clears the list, so the next combo spawns fresh
        /// icons.
        /// </summary>
        private void ReleaseSpawnedIcons()
        {
            for (int i = 0; i < spawnedIcons.Count; i++)
            {
                ObjectPool.Instance.ReleaseObject(spawnedIcons[i].gameObject);
            }
            spawnedIcons.Clear();
        }

        /// <summary>
        /// Called for each skill activation, including repeats by the same player. The banner level
        /// is the roster size minus one: the first player shows the "chance" banner (0), and the
        /// second shows level 1.
        /// </summary>
        public void SkillLaunch(NetworkPlayer pPlayer)
        {
            AudioUtils.FireCustomEvent("MPFriendSkillActivate");

            // Only the first activation after None resets the panel. Later activations only join
            // the combo that is already running.
            if (CurrentState == SkillComboState.None)
            {
                CurrentState = SkillComboState.ScaleAppear;
                m_fTickScaleAppear = 0;
                this.transform.localScale = Vector3.zero;
                this.transform.position = Vector3.up * 100;
                // The flight start is set here and set again when ScaleAppear finishes.
                m_vecMoveToHudStart = this.transform.position;

                SkillRoster.Clear();
                m_fSkillTick = 0;

                effectComboRays.gameObject.SetActive(true);
                effectComboRays.Play();

                Hud.Instance.darkField.gameObject.SetActive(true);
                uinumSkillComboCountdown.gameObject.SetActive(false);

                // Only the first joiner's icon is shown at this stage, and the full row appears at
                // the end of MoveToCenter.
                this.ShowParticipatedPlayers(pPlayer);
            }

            NetworkPlayer newRoster = SkillRoster.Find((NetworkPlayer p) => p.PlayerId.Equals(pPlayer.PlayerId));
            if (newRoster == null)
            {
                SkillRoster.Add(pPlayer);

                // Stage friends are looked up by PlayerId. Joiners with a friend entry light their
                // effect, and the local player without one gets a camera shake.
                MultiplayerStageFriend mpSF = MultiplayerStageFriendController.Instance.getStageFriendByDeviceId(pPlayer.PlayerId);
                bool bIsMyPlayer = (pPlayer.PlayerId == MultiplayerManager.Instance.CurrentPlayer.PlayerId);
                if (mpSF != null)
                {
                    mpSF.showSkillActivateEffect(true);
                }
                else if (bIsMyPlayer)
                {
                    BoardVfx.Instance.cameraShake.Shake(30.0f, 0.5f);
                }

                if (bIsMyPlayer)
                {
                    // Launch skill once the appear animation is finished.
                    m_bNeedLaunchSkill = true;
                    // If the local player completes the roster while others are waiting, the state
                    // goes to LaunchSkillFirst so the skill fires there.
                    if (SkillRoster.Count == MultiplayerManager.Instance.GamePlayers.Count &&
                        CurrentState == SkillComboState.SkillAnimation)
                    {
                        CurrentState = SkillComboState.LaunchSkillFirst;
                    }
                }
            }

            // When a remote player completes the roster, the state is still SkillAnimation and
            // jumps straight to MoveToCenter with a 1 s delay. When the local player completes it,
            // the state was already switched above and this branch does nothing.
            if (SkillRoster.Count == MultiplayerManager.Instance.GamePlayers.Count)
            {
                showSkillComboBanner(SkillRoster.Count - 1);

                if (CurrentState == SkillComboState.SkillAnimation == true)
                {
                    CurrentState = SkillComboState.MoveToCenter;
                    m_fTickMoveToCenter = 0;
                    m_vecMoveToCenterStart = gameObject.transform.position;
                    m_fTickMoveToCenterDelay = 1.0f;
                }
            }
            else
            {
                showSkillComboBanner(SkillRoster.Count - 1);
            }

        }

        /// <summary>
        /// Negative hides every part, 0 shows the chance banner, and any higher number shows the
        /// success banner with that level. The countdown is hidden in all three cases.
        /// </summary>
        public void showSkillComboBanner(int iSkillComboLevel)
        {
            if (iSkillComboLevel < 0)
            {
                spriteSkillComboBanner.gameObject.SetActive(false);
                spriteSkillComboChance.gameObject.SetActive(false);
                spriteSkillComboSuccess.gameObject.SetActive(false);
                spriteSkillComboSuccessLevel.gameObject.SetActive(false);
                uinumSkillComboLevel.SetActive(false);
                uinumSkillComboCountdown.SetActive(false);
            }
            else if (iSkillComboLevel == 0)
            {
                spriteSkillComboBanner.gameObject.SetActive(true);
                spriteSkillComboChance.gameObject.SetActive(true);
                spriteSkillComboSuccess.gameObject.SetActive(false);
                spriteSkillComboSuccessLevel.gameObject.SetActive(false);
                uinumSkillComboLevel.SetActive(false);
                uinumSkillComboCountdown.SetActive(false);
                AudioUtils.FireCustomEvent("MPSkillComboChance");
            }
            else
            {
                spriteSkillComboBanner.gameObject.SetActive(true);
                spriteSkillComboChance.gameObject.SetActive(false);
                spriteSkillComboSuccess.gameObject.SetActive(true);
                spriteSkillComboSuccessLevel.gameObject.SetActive(true);
                uinumSkillComboLevel.SetActive(true);
                uinumSkillComboCountdown.SetActive(false);
                uinumSkillComboLevel.SetNumber(iSkillComboLevel);
                AudioUtils.FireCustomEvent("MPSkillComboLevelUp");
            }
        }


        /// <summary>
        /// Bound in Initialize to the manager's skill-end event. The combo ends whatever list
        /// arrives, including null.
        /// </summary>
        public void OnGameEventSkillEnd(List<NetworkPlayer> skillCasters)
        {
            if (skillCasters != null)
            {
                MultiplayerManager.Instance.DebugPrintNetworkPlayer(skillCasters);
            }
            skillComboEnd();
        }

        /// <summary>
        /// Puts the HUD back to idle. m_fSkillTick is set to -1, and the next SkillLaunch resets it
        /// to 0.
        /// </summary>
        private void skillComboEnd()
        {
            m_fSkillTick = -1.0f;
            skillStartTime = 0;

            MultiplayerStageFriend[] stageFriends = MultiplayerStageFriendController.Instance.stageFriends;

            // Null entries in the friend array are skipped.
            for (int i = 0; i < stageFriends.Length; ++i)
            {
                if (stageFriends[i] != null)
                {
                    stageFriends[i].showSkillActivateEffect(false);
                }
            }

            showSkillComboBanner(-1);
            CurrentState = SkillComboState.None;
            gameObject.transform.position = m_vecOriginalPosition;

            ReleaseSpawnedIcons();
        }

        /// <summary>
        /// Shakes the camera, flashes the screen, and then has the local main hero deal each
        /// monster a tenth of its max health (500 gives 50). Each monster is then teleported to a
        /// random active slot.
        /// </summary>
        private void skillComboWaitForFinishingBlow()
        {
            BoardVfx.Instance.cameraShake.Shake(30.0f, 0.5f);
            Hud.Instance.ScreenFlash(Color.white, 1.0f);

            List<Slot> activeSlots = Stage.Current.Board.activeSlots;
            StageHero myHero = CharacterPool.Instance.GetHeroTemplate(Stage.Current.MyBlockId, CharacterRole.Main);

            // One metadata object is shared by every hit, marked as all-clear damage from the
            // skill combo source.
            DamageMetadata meta = new DamageMetadata();
            meta.AttackGroup = new TelreVo.Group();
            meta.AllClearDamage = true;
            meta.Source = DamageSource.MPSKILLCOMBO;

            Stage.Current.Monsters.ForEach((monster) =>
            {
                float totalDamage = monster.maxHealth / 10f;

                // Alright, you fight it out by yourself
                monster.OnDamage(myHero, totalDamage, monster.Position, meta);

                // Teleport monster to random position
                Slot targetSlot = activeSlots[UnityEngine.Random.Range(0, activeSlots.Count)];
                monster.Teleport(targetSlot.Position);
            });

            // Skill is finished
            skillComboEnd();
        }

        private void Update_Unused()
        {
            if (skillStartTime > 0)
            {
                var delta = DateTime.UtcNow.Ticks - this.skillStartTime;
                var seconds = delta / MultiplayerStageGameState.TickToSeconds;
                if (seconds > skillTimeout)
                {
                    skillStartTime = 0;

                    //서버면 send skill end
                    if (MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER)
                    {
                        MultiplayerManager.Instance.SendActSkillEnd();
                    }

                    if (onEventSkillTimeout != null)
                    {
                        onEventSkillTimeout.Invoke();
                    }
                }
                int counter = (int)(skillTimeout - seconds);
                if (counter < 0) counter = 0;

                uinumSkillComboCountdown.SetNumber(counter);
            }
        }
    }
}
