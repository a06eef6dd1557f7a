/*
 * Makes a monster leap up, fire a volley of spikes at random board blocks from the top of its arc,
 * and come back down. Activate sets PendingActivate, which waits for the monster to be idle,
 * bouncing and stationary before InitializeJump picks and locks a target slot and disables
 * movement, damage and BitchSlap. Jump advances jumpT. At the halfway point, Fire alternates
 * Charge and FireWait, and each Charge spawns one projectile, until spawnCount reaches zero. Then
 * Jump finishes and restores the monster. OrientToTarget runs after every active tick and turns
 * the body toward the target, placing it on a parabola driven by jumpT. Each spike destroys its
 * block and then flies to the stage timer to subtract timeReduction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// Monster jumps to a random location and shoot projectiles.
    /// At the moment, it will attack a random location that are within the board.
    /// </summary>
    public class MonsterSkill_SPP_SPIT_PROJECTILE : MonsterSkill
    {
        private enum State
        {
            Idle,
            PendingActivate,
            Jump,
            Charge,
            FireWait,
        }


        /// <summary>
        /// For creating spikes. Only used as reference.
        /// </summary>
        public SpriteRenderer projectileSpriteTemplate;

        /// <summary>
        /// Colors indexed by the skill's visual rank, so the rank must be 0 through 4.
        /// </summary>
        private Color[] spikeColors = new Color[]
        {
            Color.white,
            Color.white,
            Color.red,
            Color.green,
            Color.green,
        };

        /// <summary>
        /// At 2 per second, jumpT goes from 0 to 1 in half a second and reaches the firing point of
        /// 0.5 after a quarter second.
        /// </summary>
        const float MaxSpeed    = 200 * 0.01f;      // meters per second.
        const float MaxHeight   = 1 * 100;          // in centimeters.
        const float ChargeDelay = 0.3f;

        const float FireDelay       = 0.8f;
        const float LastFireDelay   = 0.284f;
        /// <summary>
        /// A fraction of the remaining angle is used per tick: at dt = 1/60, about 0.21 of the gap
        /// closes each frame.
        /// </summary>
        const float RotateSpeed = 4 * Mathf.PI;           // radians per second

        #region Private members

        private int         maxCount;
        private int         spawnCount;
        private float       timeReduction;

        private float       delayTimer;
        private State       state;

        private Vector3         startPos;
        private float           jumpT;
        private float           currAngle;
        private float           targetAngle;
        private Vector3         targetPos;
        private Slot            targetSlot;

        #endregion

        public MonsterSkill_SPP_SPIT_PROJECTILE()
            : base()
        {
        }

        public override void Initialize(StageMonster monster)
        {
            base.Initialize(monster);
            state = State.Idle;

            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];

            // Param 0 is the number of spikes per jump and param 1 is the seconds taken off the
            // stage timer per hit.
            maxCount = levelProps.Params[0].GetInt();
            timeReduction = levelProps.Params[1].GetFloat();

            targetSlot = null;
            currAngle = 0f;
        }

        public override void OnMonsterKilled(DamageMetadata meta)
        {
            base.OnMonsterKilled(meta);

            // Dying mid-volley restores movement, damage and BitchSlap, the same way the end of a
            // jump does.
            spawnCount = 0;
            Monster.SetMovementActive(true);

            Monster.faceAnimator.enabled = !Monster.isBoss;

            Monster.ParentBlock = null;
            Monster.TakeDamageEnabled = true;
            Monster.BitchSlapEnabled = true;
        }

        public override void Activate()
        {
            base.Activate();
            state = State.PendingActivate;
        }

        /// <summary>
        /// Wait for any anims to finish playing before we DisableAllAnimations.
        /// </summary>
        void PendingActivateTick(float dt)
        {
            if(Monster == null)
            {
                IsActive = false;
                return;
            }

            // Each check that fails leaves the state unchanged, so the same checks are retried on
            // the next tick until all pass.
            if (SkillBar.IsInSkillMode)
            {
                return;
            }

            if (!Monster.IsIdle)
            {
                return;
            }

            if (!Monster.faceAnimator.IsPlaying("EnemyBounceInactive"))
            {
                return;
            }

            if (!Monster.IsStationary())
            {
                return;
            }

            // Reached only when no skill mode is on and the monster is idle, stationary and
            // playing the bounce animation.
            Monster.SetMovementActive(false);

            InitializeJump();
            state = State.Jump;
        }

        public override void Tick(float dt)
        {
            // This check comes before IsActive, so a moving monster pauses the whole state
            // machine, including PendingActivate.
            if (!Monster.IsStationary())
            {
                return;
            }

            if (!IsActive)
            {
                return;
            }

            switch (state)
            {
                case State.PendingActivate:
                    PendingActivateTick(dt);
                    break;

                case State.Idle:
                    IdleTick(dt);
                    break;

                case State.Jump:
                    JumpTick(dt);
                    break;

                case State.Charge:
                    ChargeTick(dt);
                    break;

                case State.FireWait:
                    FireWaitTick(dt);
                    break;
            }

            // Runs after the state step so the position uses the jumpT and targetPos just updated.
            OrientToTarget(dt);
        }

        /// <summary>
        /// Find an available slot in Stage.
        /// </summary>
        Slot FindAvailableSlot()
        {
            Slot ret = null;

            // The first random block that is not locked, gummy or mini supplies the slot; if none
            // qualifies, null is returned.
            StageUtils.ProcessRandomBlocks(delegate(Block block)
            {
                if (block.IsLocked
                    || block.Type == BlockType.BTY_GUMMY_BLOCK || block.Type == BlockType.BTY_MINI_BLOCK)
                {
                    return false;
                }

                ret = block.Slot;
                return true;
            });

            return ret;
        }

        /// <summary>
        /// Creates a spike from Monster to toSlot.
        /// </summary>
        void SpawnProjectile(Slot toSlot)
        {
            SpriteRenderer sprite = ObjectPool.Instance.SpawnObject(projectileSpriteTemplate.gameObject, Monster.Position, null, null).GetComponent<SpriteRenderer>();
            sprite.gameObject.SetActive(true);

            Vector3 origScale = sprite.transform.localScale;
            sprite.color = spikeColors[GameData.Instance.SkillData.GetVisualRank(Monster.Skill.Props, Monster.Skill.Level)];

            // The spike flies to the slot at 1800; on arrival it destroys the block, hides the
            // sprite, and the same sprite is reused for a second flight to the stage timer at
            // 2200.
            StageMonsterProjectile.CreateOrientTowards(sprite.gameObject, Monster.Position, toSlot, 1800f, delegate(StageMonsterProjectile projectile)
            {
                DestroyBlock(toSlot);

                sprite.gameObject.SetActive(false);

                StageProjectile.Create(sprite, projectile.to, Hud.Instance.stageTimer.transform.position, 2200f, 0, delegate(StageProjectile proj)
                {
                    // The penalty is applied only when the second flight lands at the timer, not
                    // when the block is hit.
                    Stage.Current.Logic.AddTime(-timeReduction);

                    Hud.Instance.SpawnFloatingText("-" + timeReduction.ToString(), proj.toPos, Color.red, 1f, false);

                    Transform splode = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, proj.toPos, null, null).transform;
                    splode.localScale = Vector3.one;

                    BoardVfx.Instance.cameraShake.Shake(4, 0.4f);
                    Hud.Instance.ScreenFlash(new Color(1, 0, 0, 0.6f), 0.5f);

                    AudioUtils.FireCustomEvent("CactusShootHit");
                }
                ).sprite.transform.localScale = origScale;
            }
            );

            AudioUtils.FireCustomEvent("CactusShoot00");
        }

        void PlayAudio(string clipName, float delay = 0)
        {
            StartCoroutine(PlayAudioCR(clipName, delay));
        }

        IEnumerator PlayAudioCR(string clipName, float delay)
        {
            while (delay > 0)
            {
                delay -= Time.deltaTime;
                yield return null;
            }
        }

        void InitializeJump()
        {
            startPos = Monster.Position;
            jumpT = 0;
            Monster.SetMovementActive(false);
            Monster.ParentBlock = null;
            Monster.TakeDamageEnabled = false;
            Monster.BitchSlapEnabled = false;

            Monster.faceAnimator.Stop();

            // The volley size is fixed here, before targeting, so a failed search below has to
            // zero it again.
            spawnCount = maxCount;

            targetSlot = FindAvailableSlot();
            if (null == targetSlot)
            {
                // With no target, the monster is restored at once; spawnCount is 0, so the Jump
                // state set afterwards runs jumpT out to 1 without firing.
                spawnCount = 0;
                Monster.Position = startPos;
                Monster.SetMovementActive(true);

                Monster.faceAnimator.enabled = !Monster.isBoss;

                Monster.ParentBlock = null;
                Monster.TakeDamageEnabled = true;
                Monster.BitchSlapEnabled = true;
                Monster.PlayIdleAnim(false);
            }
            else
            {
                // The slot is marked locked so it stays claimed while the spike is on its way.
                targetSlot.isLocked = true;
                currAngle = 0;

                targetPos = targetSlot.Position;
                targetPos.z = startPos.z;
            }
        }

        void Fire()
        {
            AudioUtils.FireCustomEvent("LockBlockSpawn0");
            AudioUtils.FireCustomEvent("LockBlockSpawn1");

            // Setting Charge stops JumpTick from advancing jumpT, so the monster holds near the
            // top of its arc while it fires.
            state = State.Charge;
            delayTimer = ChargeDelay;

            Monster.shakeRange = 10;
            Monster.faceAnimator.Stop();
            Monster.faceAnimator.Play("EnemySpitReverse");

            // Null only on follow-up shots, since FireWaitTick clears targetSlot to force a fresh
            // random pick.
            if (null == targetSlot)
            {
                // pick another target
                targetSlot = FindAvailableSlot();
            }

            // target disappear on us :(
            if (null == targetSlot)
            {
                // end early
                spawnCount = 0;
                // A target 10 above the start gives diff (0,-10), which the 90-degree turn makes
                // (10,0), so atan2 gives 0 and the body rotates back upright as it descends.
                targetPos = startPos;
                targetPos.y += 10.0f;
                state = State.Jump;
                return;
            }

            targetSlot.isLocked = true;
            targetPos = targetSlot.Position;
            targetPos.z = startPos.z;
        }

        void IdleTick(float dt)
        {
            // Idle only deactivates; Initialize sets it and a finished jump leaves the skill in
            // it.
            IsActive = false;
        }

        void JumpTick(float dt)
        {
            // move from start to target
            jumpT += dt * MaxSpeed;

            // fire once halfway through the jump
            if (jumpT >= 0.5f && spawnCount > 0)
            {
                Fire();
                return;
            }

            // At jumpT 1 the parabola height is zero, so restoring startPos causes no visible
            // snap.
            if (jumpT >= 1)
            {
                state = State.Idle;
                IsActive = false;
                targetSlot = null;

                Monster.offsetAnchor.transform.localRotation = Quaternion.identity;
                Monster.ClearAndStopAllAnimations();

                Monster.Position = startPos;
                Monster.SetMovementActive(true);

                Monster.faceAnimator.enabled = !Monster.isBoss;

                Monster.ParentBlock = null;
                Monster.TakeDamageEnabled = true;
                Monster.BitchSlapEnabled = true;
                Monster.PlayIdleAnim(false);
            }
        }

        void ChargeTick(float dt)
        {
            Monster.shakeRange = 5;

            delayTimer -= dt;
            if (delayTimer > 0)
            {
                return;
            }

            // The count is decremented before firing, so with maxCount 3 the shots leave 2, 1 and
            // 0, and the last one gets the shorter LastFireDelay.
            spawnCount--;
            SpawnProjectile(targetSlot);
            delayTimer = (spawnCount == 0) ? LastFireDelay : FireDelay;

            state = State.FireWait;
        }

        void FireWaitTick(float dt)
        {
            delayTimer -= dt;
            if (delayTimer > 0)
            {
                return;
            }

            // Each remaining shot goes back through Fire, which picks a new random slot and
            // charges again.
            if (spawnCount > 0)
            {
                // continue firing
                targetSlot = null;
                Fire();
            }
            else
            {
                // resume movement
                targetPos = startPos;
                targetPos.y += 10.0f;
                state = State.Jump;
            }
        }

        void OrientToTarget(float dt)
        {
            // During PendingActivate the jump has not been set up, so the monster's position is
            // left alone.
            if (!IsActive || state == State.PendingActivate)
            {
                return;
            }

            Vector3 diff = startPos - targetPos;

            // add 90 degrees since facing is vertical (pointing up towards 0,1,0)
            diff = Quaternion.Euler(0, 0, Mathf.Rad2Deg * 0.5f * Mathf.PI) * diff;

            // measured in radians [-pi, pi]
            targetAngle = Mathf.Atan2(diff.y, diff.x);

            // wraparound angle, but choose between rotating cw and ccw.
            float deltaAngle = WrapAngle(targetAngle - currAngle);

            // get angle delta
            float rotateAmount = deltaAngle * RotateSpeed * dt;

            // if the delta is bigger than delta angle, then snap it to be the same.
            if (Mathf.Abs(rotateAmount) > Mathf.Abs(deltaAngle))
            {
                rotateAmount = deltaAngle;
            }

            // add to currAngle so it can spin back and forth between different target angles.
            currAngle += rotateAmount;

            // wraparound again.
            currAngle = WrapAngle(currAngle);

            // this angle now in degrees
            float deg = currAngle * Mathf.Rad2Deg;

            // rotate the offset anchor so the spikes now move towards the right location.
            float boulderRotationAngle = WrapAngle(deg + 180);
            Vector3 boulderTranslation = Quaternion.Euler(0, 0, boulderRotationAngle) * Vector3.up;

            // Peaks at jumpT 0.5 with 4 * (-0.25 + 0.5) * 100 = 100, which matches MaxHeight, and
            // is 0 at jumpT 0 and 1.
            float jumpCurveHeight = 4 * (-jumpT * jumpT + jumpT) * 100;
            Monster.Position = startPos + jumpCurveHeight * boulderTranslation;
            Monster.offsetAnchor.transform.localRotation = Quaternion.Euler(0, 0, deg);
        }

        float WrapAngle(float angle)
        {
            // Applies at most one 2pi correction, so the result lies in [-pi, pi] only for inputs
            // within 3pi of zero.
            if (angle > Mathf.PI)
            {
                angle -= 2 * Mathf.PI;
            }
            else if (angle < -Mathf.PI)
            {
                angle += 2 * Mathf.PI;
            }

            return angle;
        }

        /// <summary>
        /// Delete this block and spawn a circular VFX effect.
        /// </summary>
        void DestroyBlock(Slot slot)
        {
            // The call with a float goes to the inherited overload that removes the block; this
            // overload adds the explosion and camera shake.
            DestroyBlock(slot, 0f);

            Vector3 pos = slot.Position;
            pos.z = UIDepthDefinition.StageElements;

            Transform splode = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos, null, null).transform;
            splode.localScale = Vector3.one;

            BoardVfx.Instance.cameraShake.Shake(1.0f * 10f, 0.5f);
        }
    }
}
