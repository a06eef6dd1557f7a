/*
 * Runs a shell defence as a state machine driven from Tick. Activate queues PendingActivate, which
 * waits for the monster to stand still and then calls EnableMonster(false) to hide the face, turn
 * off damage and movement, and parent the shell to the face. One timer is reused across the timed
 * phases: 0.5 s rising, shieldDuration inside, 0.4 s wobbling and 0.2 s lowering, with each phase
 * setting it for the next. EnableMonster(true) undoes all of this when the last phase ends, on
 * Reset, or when movement is detected.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo {
    /// <summary>
    /// Snaps the monster to its hex and hides it in a shell for shieldDuration seconds, ending
    /// early if the monster starts moving.
    /// </summary>
    public class MonsterSkill_SPP_SHIELD_ON_ATTACK : MonsterSkill {
        /// <summary>
        /// The phases run in declared order from PendingActivate to ShieldDown and then return to
        /// Inactive. Reset and the movement check also jump straight to Inactive.
        /// </summary>
        enum State {
            Inactive,
            PendingActivate,
            ShieldUp,
            InsideShield,
            ShieldDownBegin,
            ShieldDown,
        }

        public GameObject shield;
        /// <summary>
        /// This is the local offset the shell slides to while hidden. It is static and shared by
        /// every instance, lerped out from zero on the way up and back to zero on the way down.
        /// </summary>
        private static Vector3 ShieldOffset = new Vector3(0, -30f, 0);

        private State state = State.Inactive;
        /// <summary>
        /// Holds the seconds spent in InsideShield, taken from Params[0] of the level properties.
        /// </summary>
        private float shieldDuration;

        /// <summary>
        /// These are the endpoints of the ShieldUp lerp: where the monster stood once stationary,
        /// and its hex centre.
        /// </summary>
        private Vector3 fromMonsterPos;
        private Vector3 toMonsterPos;
        private Timer timer;

        private Transform cachedShieldTransform;
        private Vector3 shadowLocalPos;
        private Transform cachedShadowTransform;

        private float angle;

        //------------------------------------------------------------------------------------------
        public override void OnCreate(StageMonster monster, SkillProperties props, int level) {
            base.OnCreate(monster, props, level);
        }

        /// <summary>
        /// Does not call base.Initialize; shadow's original local position is saved so it can be
        /// restored later.
        /// </summary>
        public override void Initialize(StageMonster monster) {
            shieldDuration = LevelProps.Params[0].GetFloat();
            cachedShieldTransform = shield.transform;
            cachedShadowTransform = monster.shadow.transform;
            shadowLocalPos = cachedShadowTransform.localPosition;
        }

        public override void Activate() {
            base.Activate();
            state = State.PendingActivate;
        }

        public override void OnBitchSlap() {
            base.OnBitchSlap();

            if (state == State.InsideShield) {
                // Keeps the shell centred on the face after a slap knocks it while inside.
                cachedShieldTransform.localPosition = Vector3.zero;
            }
        }

        public override void Reset() {
            // The monster is restored first, even when the skill never ran, and only then is the
            // state cleared.
            base.Reset();
            EnableMonster(true);
            IsActive = false;
            state = State.Inactive;
        }

        //------------------------------------------------------------------------------------------
        public override void Tick(float dt) {
            if (!IsActive) { return; }

            // Any movement outside the pending state cancels the skill and restores the monster.
            if (state != State.PendingActivate && !Monster.IsStationary()) {
                IsActive = false;
                state = State.Inactive;
                EnableMonster(true);
                return;
            }

            // The health bar follows TakeDamageEnabled every tick, so it stays hidden while
            // EnableMonster(false) is in effect.
            Monster.healthBar.Enable(Monster.TakeDamageEnabled);

            switch (state) {
                case State.PendingActivate: PendingActivateTick(); break;
                case State.ShieldUp: ShieldUpTick(dt); break;
                case State.InsideShield: WaitTick(dt); break;
                case State.ShieldDownBegin: ShieldDownBeginTick(dt); break;
                case State.ShieldDown: ShieldDownTick(dt); break;
                default: break;
            }
        }

        void PendingActivateTick() {
            // The movement check in Tick skips PendingActivate, so movement here only delays the
            // shell and does not cancel it.
            if (!Monster.IsStationary()) { return; }

            EnableMonster(false);
            fromMonsterPos = Monster.Position;
            toMonsterPos = Monster.GetSnapToHexWorldPosition();
            // Rise takes 0.5 s while lerping onto the snapped hex position.
            timer.Set(0.5f);
            state = State.ShieldUp;

            AudioUtils.FireCustomEvent("RankResultOvertake1");
            AudioUtils.FireCustomEvent("CactusShoot00");
        }

        void ShieldUpTick(float dt) {
            timer.Update(dt);

            if (timer.IsFinished) {
                cachedShieldTransform.localPosition = ShieldOffset;
                cachedShieldTransform.localRotation = Quaternion.identity;
                // The same timer now counts the configured stay inside the shell.
                timer.Set(shieldDuration);
                state = State.InsideShield;
                return;
            }

            // normalized of 0 to 1
            float t = timer.Normalized();

            Monster.Position = Vector3.Lerp(fromMonsterPos, toMonsterPos, t);
            cachedShieldTransform.localPosition = Vector3.Lerp(Vector3.zero, ShieldOffset, t);
            // The wobble amplitude is 25*(1-t) degrees, so at t=0.5 it swings up to 12.5 degrees
            // and settles to 0 as the rise ends.
            cachedShieldTransform.localRotation = Quaternion.Euler(
                0f, 0f, Mathf.Sin(t * 360f * 10f) * (1 - t) * 25);

            var shadowDownPos = shadowLocalPos;
            // The shadow drops to y = -50 while the shell is up and rises back in ShieldDownTick.
            shadowDownPos.y = -50;
            cachedShadowTransform.localPosition = Vector3.Lerp(shadowLocalPos, shadowDownPos, t);
        }

        void WaitTick(float dt) {
            timer.Update(dt);

            if (timer.IsFinished) {
                // 0.4 s of growing wobble, then 0.2 s to lower the shell.
                timer.Set(0.4f);
                state = State.ShieldDownBegin;

                return;
            }
        }

        void ShieldDownBeginTick(float dt) {
            timer.Update(dt);

            if (timer.IsFinished) {
                cachedShieldTransform.localRotation = Quaternion.identity;
                timer.Set(0.2f);
                state = State.ShieldDown;
                AudioUtils.FireCustomEvent("SkillSlash01");
                return;
            }

            float t = timer.Normalized();

            // The amplitude here grows as 15*t degrees, for example 7.5 at t=0.5. It is reset to
            // identity when the phase ends.
            cachedShieldTransform.localRotation = Quaternion.Euler(
                0f, 0f, Mathf.Sin(t * 360f * 10f) * t * 15);
        }

        void ShieldDownTick(float dt) {
            timer.Update(dt);
            if (timer.IsFinished) {
                // The monster is restored before IsActive is cleared, so every change made by
                // EnableMonster(false) is undone.
                EnableMonster(true);
                IsActive = false;
                state = State.Inactive;
                return;
            }

            float t = timer.Normalized();

            cachedShieldTransform.localPosition = Vector3.Lerp(ShieldOffset, Vector3.zero, t);

            var shadowDownPos = shadowLocalPos;
            shadowDownPos.y = -50;
            cachedShadowTransform.localPosition = Vector3.Lerp(shadowDownPos, shadowLocalPos, t);
        }

        /// <summary>
        /// Parents the shell to the face while hidden and back to this object afterwards; the miss
        /// event is removed first before adding so it is never subscribed twice.
        /// </summary>
        void EnableMonster(bool enable) {
            Monster.TakeDamageEnabled = enable;
            // Slaps stay enabled in both modes.
            Monster.BitchSlapEnabled = true;
            Monster.face.color = enable ? Color.white : Color.clear;
            Monster.healthBar.Enable(enable);
            Monster.SetMovementActive(enable);
            // The shell is shown exactly while the monster is hidden.
            shield.SetActive(!enable);

            if (enable) {
                Monster.movement.Activate();
                // Reparenting to this object and zeroing the transforms removes the face parenting
                // and any offset or tilt left from the shell phases.
                cachedShieldTransform.parent = transform;
                cachedShieldTransform.localPosition = Vector3.zero;
                cachedShieldTransform.localRotation = Quaternion.identity;
                cachedShadowTransform.localPosition = shadowLocalPos;
                cachedShadowTransform.localRotation = Quaternion.identity;

                // Removing the handler here stops OnMissedAttack from firing after the shell is
                // lowered. Removing a delegate that was never added is harmless for C# events.
                Stage.Current.Logic.MonsterMissedAttackEvent -= OnMissedAttack;

                Monster.PlayIdleAnim(false);
            } else {
                Monster.ClearAndStopAllAnimations();
                cachedShieldTransform.parent = Monster.face.transform;
                cachedShieldTransform.localPosition = Vector3.zero;
                // Local scale is reset after reparenting, so the shell's size follows the face's
                // scale.
                cachedShieldTransform.localScale = Vector3.one;

                Stage.Current.Logic.MonsterMissedAttackEvent -= OnMissedAttack;
                Stage.Current.Logic.MonsterMissedAttackEvent += OnMissedAttack;
            }
        }

        /// <summary>
        /// The callback returns false to pass over lock and jet lock blocks, and true to accept any
        /// other block, whose slot is stored in result. Result stays null if the callback never
        /// accepts a block.
        /// </summary>
        private Slot FindBitchSlapDestination() {
            Slot result = null;

            StageUtils.ProcessRandomBlocks(
                (block) => {
                    if (block.Type == BlockType.BTY_LOCK || block.Type == BlockType.BTY_JET_LOCK_BLOCK) {
                        return false;
                    }

                    result = block.Slot; 
                    return true; 
                }
            );

            return result;
        }

        void OnMissedAttack(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta) {
            // The subscription lasts through ShieldDownBegin and ShieldDown until
            // EnableMonster(true) runs. That is why events for other monsters and for every phase
            // but InsideShield are filtered out here.
            if (
                !IsActive ||
                monster != Monster ||
                state != State.InsideShield
            ) {
                return;
            }

            // A missed attack while the monster is hidden in the shell only sets its shakeRange to
            // 8.
            Monster.shakeRange = 8f;
        }
    }
}
