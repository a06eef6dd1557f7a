/*
 * Drives a monster skill that hops the monster up from its spot, spawns a series of gimmicks on
 * board slots from near the top of the hop, and then lands it back where it started. Activate only
 * arms the skill. Tick runs a small state machine (PendingActivate, Jump, Charge, FireWait), and
 * after each step OrientToTarget places the monster on the hop arc, leaning by an angle eased
 * toward the current target. Targets come from FindAvailableSlot, a ring-by-ring hex search around
 * the start position whose cursor lives in fields, so each shot resumes where the last one
 * stopped. Movement, damage and slapping are switched off during the hop and switched back on by
 * the no-target, landing and killed paths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo {
    public class MonsterSkill_SPP_MULTIPLE_SPAWN_GIMMICK : MonsterSkill {
        enum State {
            Idle,
            PendingActivate,
            Jump,
            Charge,
            FireWait,
        }

        private const float MaxSpeed = 2f;
        private const float MaxHeight = 100f;
        /// <summary>
        /// ChargeDelay is the number of seconds spent in Charge after Fire before a gimmick spawns;
        /// FireDelay is the pause in FireWait after each spawn before the next Fire or the descent.
        /// </summary>
        private const float ChargeDelay = 0.3f;
        private const float FireDelay = 0.284f;
        /// <summary>
        /// This is 4π rad/s used as a proportional gain, not a fixed turn rate: each tick turns
        /// deltaAngle * RotateSpeed * dt, which is about 21% of the remaining angle at dt = 1/60.
        /// </summary>
        private const float RotateSpeed = 360 * 2 * Mathf.Deg2Rad;

        private List<TelreVo.Game.Shared.eGimmickId> gimmickIds;
        /// <summary>
        /// Read from the skill parameters in Initialize: maxCount is the number of shots per hop
        /// and is copied into spawnCount when a hop starts; maxRequiredJetCount is handed to each
        /// lock block that is stacked onto another block.
        /// </summary>
        private int maxCount;
        private int spawnCount;
        private float delayTimer = 0;
        private int maxRequiredJetCount;
        private State state = State.Idle;
        private Vector3 startPos;
        /// <summary>
        /// Hop progress from 0 to 1, advanced only in Jump at 2 per second; it stays at its value
        /// from just past 0.5 through Charge and FireWait, so the monster hangs near the peak while
        /// firing.
        /// </summary>
        private float jumpT = 0;
        private float currAngle;
        private float targetAngle;
        private Vector3 targetPos;

        /// <summary>
        /// Search cursor for FindAvailableSlot: current hex, walking direction, ring radius and
        /// steps taken along the current side. It is kept between calls so successive shots
        /// continue one search instead of finding the same slot again.
        /// </summary>
        private HexCoord searchHc;
        private int searchDirection;
        private int searchRadius;
        private int searchRadiusIndex;
        private Slot targetSlot;

        //------------------------------------------------------------------------------------------
        public override void Initialize(StageMonster monster) {
            base.Initialize(monster);
            state = State.Idle;

            TelreVo.Game.Shared.SkillLevelProperties props = Props.LevelProps[monster.skillLevel];

            gimmickIds = new List<TelreVo.Game.Shared.eGimmickId>();
            // Params[1] holds gimmick names separated by '|'; names that GetEnum cannot parse are
            // dropped, so the list can be shorter than the split result.
            string[] ids = props.Params[1].Value.Split('|');
            for (int i = 0; i < ids.Length; ++i) {
                TelreVo.Game.Shared.eGimmickId gimmickId;
                if (DrUtils.GetEnum(out gimmickId, ids[i])) {
                    gimmickIds.Add(gimmickId);
                }
            }

            maxCount = props.Params[3].GetInt();
            maxRequiredJetCount = props.Params[4].GetInt();

            targetSlot = null;
            currAngle = 0;

        }

        public override void OnMonsterKilled(DamageMetadata meta) {
            base.OnMonsterKilled(meta);
            // Clears pending shots and hands the monster back to normal control, matching the
            // restore done on landing; the face animator stays off for bosses.
            spawnCount = 0;

            Monster.SetMovementActive(true);
            Monster.faceAnimator.enabled = !Monster.isBoss;
            Monster.ParentBlock = null;
            Monster.TakeDamageEnabled = true;
            Monster.BitchSlapEnabled = true;

        }

        public override void Activate() {
            base.Activate();
            // The hop does not start here; PendingActivateTick waits until the monster is idle and
            // no skill mode is running.
            state = State.PendingActivate;
        }

        void PendingActivateTick(float dt) {

            if (Monster == null) {
                IsActive = false;
                return;
            }

            if (!Monster.IsIdle) {
                return;
            }

            if (SkillBar.IsInSkillMode) {
                return;
            }

            // If InitializeJump finds no target it restores the monster, but Jump is still
            // entered; with spawnCount at 0 the hop plays through without firing and ends at jumpT
            // 1.
            InitializeJump();
            AudioUtils.FireCustomEvent("LockBlockSpawn0");
            state = State.Jump;
        }

        public override void Tick(float dt) {
            if (!IsActive) {
                return;
            }

            // The shield is recreated whenever it is gone and the monster is idle, regardless of
            // the skill state.
            if (Monster.Shield == null && Monster.state == StageMonster.State.Idle) {
                Monster.CreateShield();
            }

            switch (state) {
                case State.PendingActivate: PendingActivateTick(dt); break;
                case State.Idle: IdleTick(dt); break;
                case State.Jump: JumpTick(dt); break;
                case State.Charge: ChargeTick(dt); break;
                case State.FireWait: FireWaitTick(dt); break;
                default: break;
            }

            // Runs after the state handler, so position and lean follow the jumpT and targetPos
            // just updated; once JumpTick deactivates the skill, this stops moving the monster.
            OrientToTarget(dt);
        }

        /// <summary>
        /// Walks hex rings around the start hex, covering each ring of radius R as six sides of R
        /// steps and turning with (d + 1) % 6 after each side, so radius 1 checks 6 hexes and
        /// radius 2 checks 12. The first slot GetSlot accepts is returned; the radius grows up to
        /// HexUtils.Columns, and null comes back when nothing matches.
        /// </summary>
        private Slot FindAvailableSlot() {
            Slot slot = null;
            if (searchRadius == 0) {
                slot = GetSlot(searchHc);
                ResetSearch(++searchRadius);
                if (slot != null) {
                    return slot;
                }
            }

            while (searchRadius < HexUtils.Columns) {
                for (int i = 0; i < 6; ++i) {
                    while (searchRadiusIndex < searchRadius) {
                        slot = GetSlot(searchHc);
                        if (slot != null) {
                            // Stepping before returning makes the next call start on the following
                            // hex rather than test this one again.
                            ++searchRadiusIndex;
                            searchHc = HexUtils.GetNeighbour(searchHc, searchDirection);
                            return slot;
                        } else {
                            ++searchRadiusIndex;
                            searchHc = HexUtils.GetNeighbour(searchHc, searchDirection);
                        }
                    }

                    searchDirection = (searchDirection + 1) % 6;
                    searchRadiusIndex = 0;
                }

                ResetSearch(++searchRadius);
            }

            return slot;
        }

        /// <summary>
        /// Accepts two kinds of slot at the search position: a lock block in Countdown whose
        /// JetsLeft is below its MaxRequiredJetCount, or a hero block that is in place and can
        /// detonate, with neither the slot nor the block locked.
        /// </summary>
        private Slot GetSlot(HexCoord hc) {
            Slot slot = Stage.Current.Board.GetSlot(searchHc);
            if (slot != null && slot.block != null && slot.block.Type == TelreVo.Game.Shared.BlockType.BTY_LOCK) {
                LockBlock lockBlock = slot.block as LockBlock;

                if (lockBlock.JetsLeft < lockBlock.MaxRequiredJetCount && lockBlock.state == LockBlock.State.Countdown) {
                    return slot;
                } else {
                    return null;
                }
            } else if (slot != null && !slot.isLocked && slot.block != null && slot.block.Type == TelreVo.Game.Shared.BlockType.BTY_HERO && slot.block.IsInPlace && slot.block.CanDetonate && !slot.block.IsLocked) {
                return slot;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Places the cursor on the hex that GetNeighbourRadius gives for the start hex with 3 and
        /// the radius, facing direction 5, with no steps taken on the current side.
        /// </summary>
        private void ResetSearch(int radius) {
            searchRadius = radius;
            searchDirection = 5;
            searchRadiusIndex = 0;
            searchHc = HexUtils.GetNeighbourRadius(HexUtils.WorldToHex(startPos), 3, searchRadius);
        }

        // 뽑기 로직
        private void SpawnGimmick(Slot toSlot) {
            // Any id other than BTY_GMK_LOCK spawns nothing, although ChargeTick has already
            // counted the shot.
            var gimmickId = gimmickIds[Stage.Current.Rand.RangeInt(0, gimmickIds.Count)];
            switch (gimmickId) {
                case TelreVo.Game.Shared.eGimmickId.BTY_GMK_LOCK:
                    SpawnLockBlock(toSlot);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Launches a new lock block from the monster toward toSlot and decides on arrival. If the
        /// slot is empty or its block is inactive, the new block is freed. If the slot already
        /// holds a lock block, that block gains one jet and the new one is freed. Otherwise the new
        /// lock block wraps the existing block and takes its place in the slot.
        /// </summary>
        private void SpawnLockBlock(Slot toSlot) {
            LockBlock block = BlockPool.Instance.Allocate(
                TelreVo.Game.Shared.BlockType.BTY_LOCK,
                TelreVo.Game.Shared.BlockId.BBS_LOCK,
                Monster.Position
            ) as LockBlock;
            // 날라가는 동안은 board에서는 없도록. slot이 null (monster도 마찬가지)
            block.Slot = null;
            block.IsInPlace = false;
            StageMonsterProjectile.Create(block.gameObject, this.Monster.Position, toSlot, 1800f, delegate (StageMonsterProjectile projectile) {
                var placeBlock = projectile.ToSlot.block;

                if (placeBlock == null || !placeBlock.gameObject.activeSelf) {
                    block.DestroyOnFree = true;
                    BlockPool.Instance.Free(block);
                    return;
                }

                if (placeBlock.Type == TelreVo.Game.Shared.BlockType.BTY_LOCK) {
                    LockBlock lockBlock = placeBlock as LockBlock;

                    lockBlock.IncreaseJetCount(1, projectile.from);
                    lockBlock.IsInPlace = true;
                    block.DestroyOnFree = true;
                    BlockPool.Instance.Free(block);

                    ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, projectile.ToSlot.Position);

                    // The arrival sound is delayed 0.7 s through a coroutine on this component.
                    PlayAudio("LockBlockSpawn2", 0.7f);
                } else {
                    // 받는 자리가 비어 있지 않은 경우
                    // 겹쳐서 올리기

                    projectile.ToSlot.block.SetConnections(0);

                    // The existing block is read from the slot and passed to Initialize before the
                    // slot is repointed at the new block; reversing these steps would pass the new
                    // block to itself.
                    block.Position = projectile.ToSlot.Position;
                    block.Initialize(projectile.ToSlot.block, 1, maxRequiredJetCount, projectile.from);

                    projectile.ToSlot.block = block;
                    block.Slot = projectile.ToSlot;

                    block.IsInPlace = true;
                    ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, projectile.ToSlot.Position);

                    PlayAudio("LockBlockSpawn2", 0.7f);
                }
            });
            AudioUtils.FireCustomEvent("LockBlockSpawn1");
        }

        void PlayAudio(string clipName, float delay = 0) {
            StartCoroutine(PlayAudioCR(clipName, delay));
        }

        /// <summary>
        /// Counts down with Time.deltaTime each frame rather than the skill's dt; a delay of 0
        /// fires the event on the first step without waiting a frame.
        /// </summary>
        IEnumerator PlayAudioCR(string clipName, float delay) {
            while (delay > 0) {
                delay -= Time.deltaTime;
                yield return null;
            }
            AudioUtils.FireCustomEvent(clipName);
        }

        /// <summary>
        /// Records startPos, which every later position and search is relative to, disables monster
        /// control, loads spawnCount and takes the first target. Marking the slot locked makes
        /// GetSlot reject it if it holds a hero block.
        /// </summary>
        void InitializeJump() {
            startPos = Monster.Position;
            jumpT = 0;

            Monster.SetMovementActive(false);
            Monster.ParentBlock = null;
            Monster.TakeDamageEnabled = false;
            Monster.BitchSlapEnabled = false;
            Monster.ClearAndStopAllAnimations();

            spawnCount = maxCount;
            ResetSearch(1);
            targetSlot = FindAvailableSlot();

            if (null == targetSlot) {
                spawnCount = 0;
                Monster.Position = startPos;

                Monster.SetMovementActive(true);
                Monster.faceAnimator.enabled = !Monster.isBoss;
                Monster.ParentBlock = null;
                Monster.TakeDamageEnabled = true;
                Monster.BitchSlapEnabled = true;

                Monster.PlayIdleAnim(false);
                return;
            }

            targetSlot.isLocked = true;
            currAngle = 0;

            targetPos = targetSlot.Position;
            // Giving the target the monster's z means to - from in OrientToTarget has no depth
            // component.
            targetPos.z = startPos.z;
        }

        /// <summary>
        /// Starts one shot: enters Charge for ChargeDelay and plays the spit animation. A null
        /// target, as cleared by FireWaitTick, is refilled from the continuing search; if none is
        /// found or skill mode is on, the remaining shots are dropped and the descent resumes from
        /// the current jumpT.
        /// </summary>
        void Fire() {
            state = State.Charge;
            delayTimer = ChargeDelay;

            Monster.shakeRange = 10f;
            Monster.faceAnimator.Stop();
            Monster.faceAnimator.Play("EnemySpit");

            if (null == targetSlot) {
                targetSlot = FindAvailableSlot();
            }

            if (null == targetSlot || SkillBar.IsInSkillMode) {
                spawnCount = 0;
                AudioUtils.FireCustomEvent("LockBlockSpawn0");
                state = State.Jump;
                return;
            }

            targetSlot.isLocked = true;

            targetPos = targetSlot.Position;
            targetPos.z = startPos.z;
        }

        void IdleTick(float dt) {

        }

        void JumpTick(float dt) {
            // Because jumpT advances at twice dt, 0.5 is reached after 0.25 s and 1 after 0.5 s of
            // Jump time; the height 400 * (t - t²) peaks at 100 when t = 0.5.
            jumpT += 2f * dt;

            if (jumpT >= 0.5f && spawnCount > 0) {
                Fire();
                return;
            }

            if (jumpT >= 1f) {
                // Landing restores the start position and rotation, hands the monster back to
                // normal control and deactivates the skill.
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

        void ChargeTick(float dt) {
            delayTimer -= dt;

            if (delayTimer > 0) {
                return;
            }

            // The shot is counted before spawning, so FireWaitTick sees the remaining count.
            --spawnCount;
            
            SpawnGimmick(targetSlot);

            delayTimer = FireDelay;
            state = State.FireWait;
        }

        void FireWaitTick(float dt) {
            delayTimer -= dt;

            if (delayTimer > 0) {
                return;
            }

            if (spawnCount > 0) {
                // Clearing targetSlot makes Fire take the next slot from the saved search cursor.
                targetSlot = null;
                Fire();
            } else {
                // With targetPos equal to startPos, to - from is zero and atan2(0, 0) gives 0, so
                // the lean eases back to 0 and the arc offset returns to straight up.
                targetPos = startPos;
                AudioUtils.FireCustomEvent("LockBlockSpawn0");
                state = State.Jump;
            }
        }

        /// <summary>
        /// Takes the direction from startPos to targetPos, rotates it 90° and turns it into a
        /// target angle, then eases currAngle toward that angle. It then offsets the monster from
        /// startPos by the hop height along Vector3.up rotated by currAngle. For example, a target
        /// straight along +x gives a targetAngle of π/2, so once eased the offset points along −x,
        /// 100 units at the peak.
        /// </summary>
        void OrientToTarget(float dt) {
            if (!IsActive) {
                return;
            }

            Vector3 from = startPos;

            Vector3 to = targetPos;

            Vector3 directionVector = to - from;
            directionVector = Quaternion.Euler(0, 0, 90) * directionVector;
            targetAngle = Mathf.Atan2(directionVector.y, directionVector.x);

            float deltaAngle = WrapAngle(targetAngle - currAngle);
            float rot = deltaAngle * RotateSpeed * dt;

            // Without this clamp, rot = deltaAngle * 4π * dt would pass the target for any dt
            // above about 0.08 s.
            if (Mathf.Abs(rot) > Mathf.Abs(deltaAngle)) {
                rot = deltaAngle;
            }

            currAngle += rot;
            currAngle = WrapAngle(currAngle);

            float mu = currAngle * Mathf.Rad2Deg;

            Vector3 dirVec = Quaternion.Euler(0, 0, mu) * Vector3.up;
            float currHeight = 400f * (-jumpT * jumpT + jumpT);
            Monster.Position = startPos + (currHeight * dirVec);

            Monster.offsetAnchor.transform.localRotation = Quaternion.Euler(0, 0, mu);
        }

        /// <summary>
        /// One correction is enough because inputs stay within [-2π, 2π]: either a difference of
        /// two angles in [-π, π], or such an angle plus a step no larger than π. For example, 1.5π
        /// becomes -0.5π.
        /// </summary>
        float WrapAngle(float angle) {
            if (angle > Mathf.PI) {
                angle -= Mathf.PI * 2;
            } else if (angle < -Mathf.PI) {
                angle += Mathf.PI * 2;
            }

            return angle;
        }
    }
}
