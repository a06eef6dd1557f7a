/*
 * Drives a monster that waits out a countdown on its cell and then hops two columns left or right
 * along its row. OnTick runs a state machine. Initialize waits for the monster to go idle. Idle
 * counts down while the bounce clip loops. WaitForEndOfIdleAnim lets the loop finish and picks a
 * landing slot, flipping dir when blocked. ShieldUp pauses 0.3 s before the jump clip starts. Jump
 * follows that clip's horizontal progress. ShieldDown pauses 0.2 s, snaps to the target and
 * returns to Idle with the countdown refilled. At most one landing slot is marked occupied at a
 * time, so other movements skip it.
 */
namespace TelreVo
{
    using System.Collections.Generic;
    using TelreVo.Game.Shared;
    using UnityEngine;

    /// <summary>
    /// Monster that idles for a set time, then hops two columns sideways, reversing at blocked
    /// cells.
    /// </summary>
    public class MonsterMovement_SPP_MOVE_JUMP_HORIZONTAL_LINE : MonsterMovement
    {
        private enum State
        {
            Initialize,
            Jump,
            Idle,
            WaitForEndOfIdleAnim,
            ShieldUp,
            ShieldDown,
        }

        private State state;
        private Vector3 fromPos;
        private Vector3 toPos;
        /// <summary>
        /// Holds +1 or -1; its sign picks the column direction, and UpdateNextJumpPosition flips it
        /// when the way is blocked.
        /// </summary>
        private int dir;
        private float timer;

        private float idleDuration;
        /// <summary>
        /// The slot reserved as the current landing target; it is released on landing, when the
        /// jump is interrupted, or before a new target is claimed.
        /// </summary>
        private Slot occupySlot;
        private Timer shieldTimer;

        public MonsterMovement_SPP_MOVE_JUMP_HORIZONTAL_LINE(StageMonster monster, SkillProperties props, int level) : base(monster, props, level)
        {
            List<SkillParam> skillParams = props.LevelProps[level].Params;
            // Parameter index 0 is the idle time in seconds between hops.
            idleDuration = skillParams[0].GetFloat();

            // The countdown starts full, so the first hop waits one whole idle duration.
            timer = idleDuration;
            occupySlot = null;
        }

        protected override void OnActivate()
        {
            // Activation restarts from Initialize heading right; the countdown is not refilled
            // here and keeps whatever value it had.
            state = State.Initialize;
            dir = 1;
            fromPos = Monster.Position;
        }

        protected override void OnTick(float dt)
        {
            switch (state)
            {
                case State.Initialize:
                    TickInitialize(dt);
                    break;

                case State.Idle:
                    TickIdle(dt);
                    break;

                case State.WaitForEndOfIdleAnim:
                    TickWaitForEndOfIdleAnim(dt);
                    break;

                case State.Jump:
                    TickJump(dt);
                    break;

                case State.ShieldUp:
                    TickShieldUp(dt);
                    break;

                case State.ShieldDown:
                    TickShieldDown(dt);
                    break;
            }
        }

        private void TickInitialize(float dt)
        {
            if (StageMonster.State.Idle == Monster.state)
            {
                // The start and target are recorded only once the monster is idle, so the first
                // hop begins from its settled position.
                fromPos = Monster.Position;
                toPos = fromPos;
                state = State.Idle;
            }
        }

        private void TickIdle(float dt)
        {
            Monster.TakeDamageEnabled = true;
            Monster.BitchSlapEnabled = true;

            // A missing shield is recreated on any idle frame.
            if (null == Monster.Shield && StageMonster.State.Idle == Monster.state)
            {
                Monster.CreateShield();
            }

            if (StageMonster.State.Idle != Monster.state)
            {
                return;
            }

            // Idle 이동은 기본 커스텀 점프 이동 이외에는 Scale을 사용하지 않는다
            if (Monster.currentAnimatorScale != 1f)
            {
                return;
            }

            // The countdown runs only while the bounce clip plays; if it stopped, it restarts
            // looping and this frame is skipped.
            if (false == Monster.faceAnimator.IsPlaying("EnemyBounceInactive"))
            {
                SetIdleMode(WrapMode.Loop);
                Monster.PlayIdleAnim(true);
                return;
            }

            // No countdown while the monster rides a block being dragged.
            if (Stage.Current.Board.dragGroup.ContainsBlock(Monster.ParentBlock))
            {
                return;
            }

            timer -= dt;
            if (timer > 0)
            {
                return;
            }

            // The timer is not refilled here; only ShieldDown refills it, so a failed hop leaves
            // it at or below zero.
            state = State.WaitForEndOfIdleAnim;
        }

        private void TickWaitForEndOfIdleAnim(float dt)
        {
            // Switching to Once lets the current idle loop finish before the hop begins.
            SetIdleMode(WrapMode.Once);

            if (Monster.faceAnimator.isPlaying)
            {
                // Another clip took over while the loop was ending, so the hop is abandoned and
                // looping is restored.
                if (false == Monster.faceAnimator.IsPlaying("EnemyBounceInactive"))
                {
                    SetIdleMode(WrapMode.Loop);
                    state = State.Idle;
                }
                return;
            }

            // Neither direction is free, so the monster stays idle. The countdown is still spent,
            // so the next bounce frame retries at once.
            if (false == UpdateNextJumpPosition())
            {
                state = State.Idle;
                Monster.PlayIdleAnim(true);
                return;
            }

            // Damage stays off from shield-up until TickIdle turns it back on after landing.
            Monster.TakeDamageEnabled = false;
            shieldTimer.Set(0.3f);
            state = State.ShieldUp;
        }

        private void TickJump(float dt)
        {
            // If the idle animation restarted, the jump was interrupted; release the reserved
            // slot.
            if (Monster.faceAnimator.IsPlaying("EnemyBounceInactive"))
            {
                if (null != occupySlot) {
                    occupySlot.IsOccupiedByMonsterMovement = false;
                }
                state = State.Idle;
                return;
            }

            {
                // Forcing the jump clip to play once makes IsPlaying turn false when it ends,
                // which is what moves the state to ShieldDown.
                AnimationState clip = Monster.faceAnimator["EnemyMoveJump"];
                if (clip != null)
                {
                    if (clip.wrapMode != WrapMode.Once)
                    {
                        clip.wrapMode = WrapMode.Once;
                    }
                }
            }

            Monster.TakeDamageEnabled = false;
            Monster.BitchSlapEnabled = false;

            // Horizontal progress comes from the animation event handler so movement stays in sync
            // with the jump clip.
            float normalized = Monster.animationEventHandler.horizontalMoveT;
            // At full progress the monster reattaches and plays touchdown; this can repeat on each
            // frame until the clip stops.
            if (normalized >= 1f)
            {
                Monster.EnableAttachToBlocks(true);
                Monster.animationEventHandler.TriggerMonsterTouchdownBlockAnimation();
            }
            Monster.Position = Vector3.Lerp(fromPos, toPos, normalized);

            if (Monster.faceAnimator.IsPlaying("EnemyMoveJump"))
            {
                return;
            }

            shieldTimer.Set(0.2f);
            state = State.ShieldDown;
        }

        private void TickShieldUp(float dt)
        {
            shieldTimer.Update(dt);
            if (shieldTimer.IsFinished)
            {
                state = State.Jump;
                
                // The idle clip is stopped so the jump clip starts from its beginning.
                Monster.faceAnimator.Stop();
                Monster.faceAnimator.Play("EnemyMoveJump");

                // The monster is detached from blocks for the whole hop.
                Monster.EnableAttachToBlocks(false);
                return;
            }
        }

        private void TickShieldDown(float dt)
        {
            shieldTimer.Update(dt);
            if (shieldTimer.IsFinished)
            {
                // Snapping to toPos removes any gap left by the last lerp frame, and the target
                // becomes the next start.
                Monster.Position = toPos;
                fromPos = toPos;

                Monster.EnableAttachToBlocks(true);

                timer = idleDuration;
                state = State.Idle;
                
                Monster.faceAnimator.Stop();
                SetIdleMode(WrapMode.Loop);
                Monster.PlayIdleAnim(true);

                // The reference is kept, so the next UpdateNextJumpPosition clears the same flag
                // again before claiming a new slot.
                if (null != occupySlot) {
                    occupySlot.IsOccupiedByMonsterMovement = false;
                }
                return;
            }
        }

        private bool UpdateNextJumpPosition()
        {
            Slot nextLandingSlot = GetNextSlot();
            if (null == nextLandingSlot)
            {
                // For example, at q = 5 heading right with q = 7 locked, dir becomes -1 and q = 3
                // is tried; if that fails too, dir stays reversed.
                dir = -dir;
                nextLandingSlot = GetNextSlot();
                if (null == nextLandingSlot)
                {
                    // With no target the hop collapses onto the current position.
                    fromPos = Monster.Position;
                    toPos = fromPos;
                    return false;
                }
            }

            // Only one slot stays reserved: the previous target is released before the new one is
            // claimed.
            if (null != occupySlot) {
                occupySlot.IsOccupiedByMonsterMovement = false;
            }
            occupySlot = nextLandingSlot;
            occupySlot.IsOccupiedByMonsterMovement = true;


            fromPos = Monster.Position;
            toPos = nextLandingSlot.Position;
            toPos.z = fromPos.z;
            return true;
        }

        private Slot GetNextSlot()
        {
            HexCoord monsterHc = HexUtils.WorldToHex(Monster.Position);

            // Two columns at the same r is the next cell on the same horizontal line of the hex
            // grid.
            Slot slot = Stage.Current.Board.GetSlot(monsterHc.q + (dir * 2), monsterHc.r);
            // A missing or locked slot stops the hop in this direction.
            if (null == slot || slot.isLocked)
            {
                return null;
            }

            // A slot already reserved by another movement is skipped.
            if (slot.IsOccupiedByMonsterMovement) {
                return null;
            }
            Block block = slot.block;

            // An empty slot is allowed; only the two tap-lock block types are refused.
            if (null != block)
            {
                if (BlockType.BTY_LOCK_TAP_SLIDE == block.Type ||
                    BlockType.BTY_LOCK_TAP_MAGNET == block.Type)
                    return null;
            }


            // A cell holding another monster is refused even when its slot is otherwise free.
            if (null != Stage.Current.Logic.FindMonsterByHexCoord(slot.hc))
            {
                return null;
            }

            return slot;
        }

        private void SetIdleMode(WrapMode wrapMode)
        {
            // The wrap mode is changed only when the clip exists and differs, so setting the same
            // mode each frame costs nothing.
            AnimationState clip = Monster.faceAnimator["EnemyBounceInactive"];
            if (clip != null)
            {
                if (clip.wrapMode != wrapMode)
                {
                    clip.wrapMode = wrapMode;
                }
            }
        }
    }
}
