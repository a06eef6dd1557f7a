/*
 * Runs a boss skill as a timed state machine. While lock blocks from the last spit remain, it
 * waits; after a short pause it shakes, then turns board blocks into hidden tap blocks in a
 * circle, line or core pattern. It then leaps along a spline onto the board, reveals the blocks on
 * landing and leaps back. Tick advances the current state and then resizes a shield that is up
 * while the monster cannot take damage. OnSuccess and OnFail move a step index that picks per-step
 * durations, jet counts and sizes, and send the machine back to Idle. Idle, WaitToJumpIn, Shake
 * and WaitForResult pause while the skill bar is in skill mode and for four seconds after, and the
 * monster is damageable during that pause.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo {
    public class MonsterSkill_SPP_SPIT_TAP_LOCK_BLOCK : MonsterSkill {
        /// <summary>
        /// Seconds Idle waits, after every lock block has gone, before starting the next jump.
        /// </summary>
        private const float DelayBeforeSpit = 2f;
        /// <summary>
        /// Scale of the shield when shown; GetShieldScale returns either this or 0.
        /// </summary>
        private const float ShieldDefaultScale = 2.1f;
        private const float ShieldWobbleSpeed = 2.1f;
        private const float ShieldIdleWobbleScale = 0.08f;

        /// <summary>
        /// Phases of one spit cycle, advanced in declaration order by the tick methods; only
        /// BeginSpit, through OnSuccess or OnFail, takes WaitForResult back to Idle.
        /// </summary>
        private enum State {
            Idle,
            WaitToJumpIn,
            Shake,
            JumpIn,
            WaitToJumpBack,
            JumpBack,
            WaitForResult
        }

        private State state;
        /// <summary>
        /// Per-step values from the level props, all indexed by successIndex, so reqJetCounts and
        /// sizes (when read) need at least as many entries as autoClearDurations.
        /// </summary>
        private float[] autoClearDurations;
        private int[] reqJetCounts;
        private int[] sizes;
        /// <summary>
        /// When true, the line pattern marks no critical block and instead registers this monster
        /// on the static BossTapBlock.LastBlockMonster.
        /// </summary>
        private bool showBandaidOnLastBlock;
        /// <summary>
        /// Current step into the per-step arrays, kept between 0 and autoClearDurations.Length - 1
        /// by OnSuccess and OnFail.
        /// </summary>
        private int successIndex;

        private enum Pattern {
            Circle,
            Line,
            Core
        }

        // Fields.
        private float delayBeforeSpit;
        /// <summary>
        /// Reused for the 0.5 s shake, the 0.8 s jump in, the 0.5 s stay on the board and the 0.8 s
        /// jump back.
        /// </summary>
        private Timer jumpTimer;
        /// <summary>
        /// Three points: start, apex, end. Built in ShakeTick and reversed in place on landing, so
        /// the jump back reuses the same apex.
        /// </summary>
        private Spline.Path path;
        /// <summary>
        /// Blocks placed by the current spit; Idle waits until none is alive and then clears it.
        /// </summary>
        private List<BossTapBlock> lockBlocks;
        private Vector3 jumpBackPos;
        private Vector3 jumpToBoardPos;
        private Pattern pattern;
        private MonsterShield shield;
        /// <summary>
        /// Counts down the damage window opened by skill mode; see CheckWaitForSkill.
        /// </summary>
        private Timer damageDelayTimer;

        public override void Initialize(StageMonster monster) {
            base.Initialize(monster);

            state = State.Idle;
            lockBlocks = new List<BossTapBlock>();
            delayBeforeSpit = 0f;
            successIndex = 0;

            // Params by position: 0 auto-clear durations, 1 bandaid flag, 2 pattern, 3 required
            // jet counts, 4 line sizes.
            var skillProps = Props.LevelProps[monster.skillLevel];
            autoClearDurations = skillProps.Params[0].GetFloatArray();
            showBandaidOnLastBlock = skillProps.Params[1].GetBool();
            pattern = skillProps.Params[2].GetEnum<Pattern>("NULL");
            reqJetCounts = skillProps.Params[3].GetIntArray();
            sizes = skillProps.Params[4].GetIntArray();
            damageDelayTimer.Set(0f);

            // Starts undamageable; GetShieldScale only shows the shield while this is false.
            Monster.TakeDamageEnabled = false;
        }

        public override void Shutdown() {
            base.Shutdown();

            if (shield != null) {
                shield.Destroy();
                shield = null;
            }
        }

        public override void Tick(float dt) {
            if (!IsActive) {
                return;
            }

            // The shield is created at scale 0 once the monster is idle; UpdateShield then moves
            // it to its target scale with an impact wobble.
            if (shield == null && Monster.state == StageMonster.State.Idle) {
                shield = MonsterShield.Create(Monster, 0f, ShieldIdleWobbleScale, ShieldWobbleSpeed, Monster.face.transform);
                shield.EnableUpDownAnimation = false;
                shield.SetImpactWobble(0.4f, 0.8f, 1f, true);
            }

            switch (state) {
                case State.Idle:
                    IdleTick(dt);
                    break;
                case State.WaitToJumpIn:
                    WaitToJumpInTick(dt);
                    break;
                case State.Shake:
                    ShakeTick(dt);
                    break;
                case State.JumpIn:
                    JumpInTick(dt);
                    break;
                case State.WaitToJumpBack:
                    WaitToJumpBackTick(dt);
                    break;
                case State.JumpBack:
                    JumpBackTick(dt);
                    break;
                case State.WaitForResult:
                    WaitForResultTick(dt);
                    break;
            }

            // Runs after the state step so the shield reflects any TakeDamageEnabled change made
            // this frame.
            UpdateShield(dt);
        }

        // Return true while still waiting for the skill mode to end.
        private bool CheckWaitForSkill(float dt) {
            // Every frame in skill mode restarts the 4 s window, so the pause lasts for the whole
            // skill mode plus 4 s after it ends.
            if (SkillBar.IsInSkillMode) {
                damageDelayTimer.Set(4f);
            }

            damageDelayTimer.Update(dt);

            Monster.TakeDamageEnabled = !damageDelayTimer.IsFinished;

            return Monster.TakeDamageEnabled;
        }


        private void IdleTick(float dt) {
            if (CheckWaitForSkill(dt)) return;

            // Any block alive, just return.
            for (int i = 0; i < lockBlocks.Count; ++i) {
                BossTapBlock block = lockBlocks[i];
                if (block != null && block.gameObject != null) {
                    return;
                }
            }

            // Every entry is dead here, so the list is emptied before the next allocation adds to
            // it.
            lockBlocks.Clear();

            // Delay a bit after all blocks cleared.
            if (delayBeforeSpit < DelayBeforeSpit) {
                // delayBeforeSpit is reset only by Initialize and BeginSpit, so this pause happens
                // once per cycle.
                delayBeforeSpit += dt;
                return;
            }

            state = State.WaitToJumpIn;
        }

        private void WaitToJumpInTick(float dt) {
            if (CheckWaitForSkill(dt)) return;

            // If stage monster is outside, wait it to move inside.
            if (Mathf.Abs(Monster.Position.y) > 250f) {
                return;
            }

            // Movement stays off until JumpBackTick finishes.
            Monster.SetMovementActive(false);
            Monster.shakeRange = 3f;

            jumpTimer.Set(0.5f);
            state = State.Shake;
        }

        private void ShakeTick(float dt) {
            jumpTimer.Update(dt);

            if (!jumpTimer.IsFinished) {
                Monster.shakeRange = 3f;
                return;
            }

            // The skill-mode check runs only once the shake timer ends, so a started shake always
            // completes first.
            if (CheckWaitForSkill(dt)) return;

            // Allocate blocks.
            bool ok = AllocateLockBlocks(ref jumpToBoardPos);
            // On failure the state stays Shake with the timer finished, so allocation is retried
            // every frame; shakeRange stays 3 because it is only cleared below.
            if (!ok) {
                return;
            }

            Monster.shakeRange = 0f;

            // Set up path.
            jumpBackPos = Monster.Position;

            Vector3 topPos = jumpToBoardPos;
            // The apex is the landing point raised by the world y of hex row MaxRows + 10.
            topPos.y = jumpToBoardPos.y + HexUtils.HexToWorld(0, HexUtils.MaxRows + 10).y;
            topPos.z = jumpToBoardPos.z;

            path = new Spline.Path();
            // JumpInTick later rewrites points 0 and 2 for the return leg.
            path.path = new Vector3[] { Monster.Position, topPos, jumpToBoardPos };

            jumpTimer.Set(0.8f);
            state = State.JumpIn;
        }

        private void JumpInTick(float dt) {
            jumpTimer.Update(dt);

            if (jumpTimer.IsFinished) {
                BoardVfx.Instance.cameraShake.Shake(60f, 0.5f);

                // Particle effect.
                Vector3 pos = Monster.face.transform.position + new Vector3(0f, -490f, 4f);
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxMonsterJumpLandGoo, pos, null, null);

                // Activate blocks.
                for (int i = 0; i < lockBlocks.Count; ++i) {
                    lockBlocks[i].SetActive(true);
                }

                // Reverses the path: from the landing point, over the same apex, back to where the
                // jump began.
                path.path[0] = Monster.Position;
                path.path[2] = jumpBackPos;

                jumpTimer.Set(0.5f);
                state = State.WaitToJumpBack;
                return;
            } else {
                // Normalized timer progress from 0 to 1 places the monster along the whole path
                // over the 0.8 s leg.
                Monster.Position = Spline.InterpConstantSpeed(path, jumpTimer.Normalized(), EasingType.Linear, true, true);
            }
        }

        private void WaitToJumpBackTick(float dt) {
            jumpTimer.Update(dt);

            if (!jumpTimer.IsFinished) {
                return;
            }

            // Damage is switched off for the return leg; a later skill-mode check in WaitForResult
            // can turn it on again.
            Monster.TakeDamageEnabled = false;

            jumpTimer.Set(0.8f);
            state = State.JumpBack;
        }

        private void JumpBackTick(float dt) {
            jumpTimer.Update(dt);

            if (jumpTimer.IsFinished) {
                // Movement resumes only here, once the monster is back at jumpBackPos.
                Monster.SetMovementActive(true);
                state = State.WaitForResult;
                return;
            } else {
                Monster.Position = Spline.InterpConstantSpeed(path, jumpTimer.Normalized(), EasingType.Linear, true, true);
            }
        }

        private void WaitForResultTick(float dt) {
            // Nothing advances from here; the cycle restarts only when OnSuccess or OnFail calls
            // BeginSpit.
            if (CheckWaitForSkill(dt)) return;
        }

        /// <summary>
        /// Blocks reported through this callback also keep Idle waiting while they are alive.
        /// </summary>
        public override void OnBossTapBlockAllocated(BossTapBlock block) {
            base.OnBossTapBlockAllocated(block);
            lockBlocks.Add(block);
        }

        public override void OnSuccess() {
            base.OnSuccess();

            // Success raises the step, capped at the last entry: with three durations the index
            // goes 0, 1, 2, 2.
            successIndex = Mathf.Min(successIndex + 1, autoClearDurations.Length - 1);

            BeginSpit();
        }

        public override void OnFail() {
            base.OnFail();

            // Failure lowers the step, never below 0.
            successIndex = Mathf.Max(successIndex - 1, 0);

            BeginSpit();
        }

        private void BeginSpit() {
            Monster.TakeDamageEnabled = false;

            // Reset so Idle again waits DelayBeforeSpit once the blocks are gone.
            delayBeforeSpit = 0f;
            state = State.Idle;
        }

        /// <summary>
        /// Has StageUtils.ProcessRandomBlocks visit blocks and records the slot of a block the
        /// callback accepts: an unlocked element block that is not a lock tap, lock tap magnet or
        /// core tap block. Returns null when none is accepted.
        /// </summary>
        private Slot FindRandomAvailableSlot() {
            Slot availableElement = null;
            StageUtils.ProcessRandomBlocks(delegate (Block block) {
                if (block.Type == BlockType.BTY_LOCK_TAP_MAGNET || block.Type == BlockType.BTY_LOCK_TAP || block.IsLocked || block.Type == BlockType.BTY_CORE_TAP_BLOCK || !StageLogic.IsElementBlockId(block.Id)) return false;
                availableElement = block.Slot;
                return true;
            });
            return availableElement;
        }

        /// <summary>
        /// Returns the slot at hc only if the slot is unlocked and holds an in-place, unlocked
        /// element block that is not already a lock tap, lock tap magnet or core tap block. A cell
        /// already converted fails this test, so a cell visited twice is converted once.
        /// </summary>
        private Slot GetSlot(HexCoord hc) {
            Slot slot = Stage.Current.Board.GetSlot(hc);
            if (null == slot || slot.isLocked || null == slot.block || !slot.block.IsInPlace || slot.block.IsLocked)
                return null;

            Block block = slot.block;
            if (block.Type == BlockType.BTY_LOCK_TAP_MAGNET || block.Type == BlockType.BTY_LOCK_TAP
                || block.Type == BlockType.BTY_CORE_TAP_BLOCK || !StageLogic.IsElementBlockId(block.Id))
                return null;

            return slot;
        }

        /// <summary>
        /// Any pattern value not handled returns false, which leaves ShakeTick retrying.
        /// </summary>
        private bool AllocateLockBlocks(ref Vector3 jumpPos) {
            switch (pattern) {
                case Pattern.Circle:
                    return AllocateCircleLockBlocks(ref jumpPos);
                case Pattern.Line:
                    return AllocateLineLockBlocks(ref jumpPos);
                case Pattern.Core:
                    return AllocateCoreTapBlock(ref jumpPos);
            }

            return false;
        }

        private bool AllocateCircleLockBlocks(ref Vector3 jumpPos) {
            // Find a slot with normal blocks.
            Slot slot = FindRandomAvailableSlot();
            if (null == slot) {
                return false;
            }

            LockTapBlock block = (LockTapBlock)BlockPool.Instance.Allocate(BlockType.BTY_LOCK_TAP, BlockId.BBS_LOCK_TAP, slot.Position, null, false, null);
            block.Slot = slot;
            block.Position = slot.Position;

            // On failure the block returns to the pool before slot.block has been replaced, so the
            // board is unchanged and ShakeTick retries next frame.
            if (!block.InitializeBig(slot.block, autoClearDurations[successIndex], reqJetCounts[successIndex], Monster)) {
                BlockPool.Instance.Free(block);
                Monster.shakeRange = 3f;
                return false;
            }

            lockBlocks.Add(block);

            // Only now does the slot point to the new block; it stays hidden until JumpInTick
            // activates it on landing.
            block.IsInPlace = true;
            block.Slot = slot;
            slot.block = block;
            block.SetActive(false);

            // jumpPos is above of 5-1 slot.
            HexCoord hc = HexUtils.GetNeighbourRadius(block.Slot.hc, 5, 1);
            jumpPos = HexUtils.HexToWorld(ref hc);
            jumpPos.y += 340f;
            // The landing point is 340 above the neighbouring hex, with z 10 less than the
            // block's.
            jumpPos.z = block.Position.z - 10f;

            return true;
        }

        private bool AllocateLineLockBlocks(ref Vector3 jumpPos) {
            // Stage center slot.
            Slot centerSlot = Stage.Current.Board.GetSlot(HexUtils.Columns / 2, HexUtils.MaxRows / 2);

            // Fails, and ShakeTick retries, if the centre slot is missing, locked, empty or its
            // block is not in place.
            if (null == centerSlot || centerSlot.isLocked || null == centerSlot.block || !centerSlot.block.IsInPlace) {
                return false;
            }

            // jumpPos is above of center slot.
            jumpPos = HexUtils.HexToWorld(ref centerSlot.hc);
            jumpPos.y += 340f;
            jumpPos.z -= 50f;

            // Without per-step sizes each ray is Columns cells long. Steps 0 and 1 make one line
            // through the centre, a random direction d and its opposite (d + 3) % 6. From step 2 a
            // second line, turned one direction further, is added, giving six rays.
            if (sizes == null || sizes.Length == 1) {
                if (successIndex < 2) {
                    int direction = Stage.Current.Rand.RangeInt(0, 6);
                    AllocateLine(centerSlot.hc, direction, HexUtils.Columns);
                    AllocateLine(centerSlot.hc, (direction + 3) % 6, HexUtils.Columns);
                } else {
                    int direction = Stage.Current.Rand.RangeInt(0, 6);
                    AllocateLine(centerSlot.hc, direction, HexUtils.Columns);
                    AllocateLine(centerSlot.hc, (direction + 3) % 6, HexUtils.Columns);
                    direction = (direction + 1) % 6;
                    AllocateLine(centerSlot.hc, direction, HexUtils.Columns);
                    AllocateLine(centerSlot.hc, (direction + 3) % 6, HexUtils.Columns);
                }
            } else {
                // Each ray includes the centre cell, so the pair covers 2 * length - 1 cells: size
                // 5 gives length 3 and 5 cells, size 4 gives length 2 and 3 cells.
                int length = (int)(0.5f + sizes[successIndex] * 0.5f);
                int direction = Stage.Current.Rand.RangeInt(0, 6);
                AllocateLine(centerSlot.hc, direction, length);
                AllocateLine(centerSlot.hc, (direction + 3) % 6, length);
            }

            if (lockBlocks.Count == 0) {
                return false;
            }

            if (showBandaidOnLastBlock) {
                BossTapBlock.LastBlockMonster = Monster;
            } else {
                // Cells rejected by GetSlot are skipped, so fewer blocks than the line length may
                // exist; an empty lockBlocks list returns false above, so the spit is retried.
                int index = Stage.Current.Rand.RangeInt(0, lockBlocks.Count);
                lockBlocks[index].SetCriticalTap(Monster);
            }

            return true;
        }

        /// <summary>
        /// Walks length cells starting at startHc itself, one neighbour in direction each step;
        /// cells that GetSlot rejects still count toward length.
        /// </summary>
        private void AllocateLine(HexCoord startHc, int direction, int length) {
            Vector3 startPos = HexUtils.HexToWorld(ref startHc);

            // From the start slot along the given direction.
            HexCoord hc = startHc;
            for (int i = 0; i < length; ++i) {
                AllocateLineBlock(hc, startPos);
                hc = HexUtils.GetNeighbour(hc, direction);
            }
        }

        private void AllocateLineBlock(HexCoord hc, Vector3 fromPos) {
            Slot slot = GetSlot(hc);
            if (null == slot) return;

            LockTapBlock block = (LockTapBlock)BlockPool.Instance.Allocate(BlockType.BTY_LOCK_TAP, BlockId.BBS_LOCK_TAP, slot.Position, null, false, null);
            block.Slot = slot;
            block.Position = slot.Position;

            // Jet count comes before duration here, unlike InitializeBig. fromPos is the centre's
            // world position. A failure skips only this cell and the line continues.
            if (!block.InitializeMoveToPosition(slot.block, reqJetCounts[successIndex], autoClearDurations[successIndex], fromPos, false, 0f)) {
                BlockPool.Instance.Free(block);
                Monster.shakeRange = 3f;
                return;
            }

            lockBlocks.Add(block);

            block.IsInPlace = true;
            block.Slot = slot;
            slot.block = block;
            block.SetActive(false);
        }

        /// <summary>
        /// Same steps as AllocateCircleLockBlocks, but places a core tap block.
        /// </summary>
        private bool AllocateCoreTapBlock(ref Vector3 jumpPos) {
            // Find a slot with normal blocks.
            Slot slot = FindRandomAvailableSlot();
            if (null == slot) {
                return false;
            }

            CoreTapBlock block = (CoreTapBlock)BlockPool.Instance.Allocate(BlockType.BTY_CORE_TAP_BLOCK, BlockId.BBS_CORE_TAP, slot.Position, null, false, null);
            block.Slot = slot;
            block.Position = slot.Position;

            if (!block.Initialize(slot.block, autoClearDurations[successIndex], reqJetCounts[successIndex], Monster)) {
                BlockPool.Instance.Free(block);
                Monster.shakeRange = 3f;
                return false;
            }

            lockBlocks.Add(block);

            block.IsInPlace = true;
            block.Slot = slot;
            slot.block = block;
            block.SetActive(false);

            // jumpPos is above of 5-1 slot.
            HexCoord hc = HexUtils.GetNeighbourRadius(block.Slot.hc, 5, 1);
            jumpPos = HexUtils.HexToWorld(ref hc);
            jumpPos.y += 340f;
            jumpPos.z = block.Position.z - 10f;

            return true;
        }

        private void UpdateShield(float dt) {
            if (shield == null) {
                return;
            }

            float scale = GetShieldScale();

            // GetSlot is not involved here; GetShieldScale returns only 0 or ShieldDefaultScale,
            // so this wobble fires on each switch between showing and hiding.
            if (shield.Scale != scale) {
                // Special animation when Scale changes.
                shield.SetImpactWobble(0.3f, 2f, 3f, true);
                shield.Scale = scale;
            }

            shield.Tick(dt);
        }

        private float GetShieldScale() {
            if (shield == null) {
                return ShieldDefaultScale;
            }

            // Hide the shield while the monster can take damage.
            if (Monster.TakeDamageEnabled) {
                return 0f;
            }

            // Without a critical tap block the shield stays up.
            LockTapBlock block = LockTapBlock.FindCriticalTapBlock();
            if (null == block) {
                return ShieldDefaultScale;
            }

            LockTapBlock.State state = block.state;

            // Shown while the critical block is Hidden, moving into position or counting down; any
            // other state hides it.
            bool visible = (state == LockTapBlock.State.Hidden
                            || state == LockTapBlock.State.MoveIntoPosition
                            || state == LockTapBlock.State.Countdown);

            return visible ? ShieldDefaultScale : 0f;
        }
    }
}
