/*
 * Drives a monster that walks the hex board in a straight line and hops away whenever the player
 * drags an element block other than the one it stands on. An inner Movement does the walking, and
 * the outer class runs a state machine from OnTick. StartJump begins every arc, and TickJump
 * finishes it and hands over to stateAfterJump. OnSwapBlocks, subscribed in OnActivate, counts
 * escapes, and each escape is followed by a short scared run until the count reaches the skill's
 * limit. At that limit the monster hops to the board edge, leaps off while draining the play
 * timer, and jumps back in once play resumes. Slots about to be landed on are flagged
 * IsOccupiedByMonsterMovement so other movers avoid them.
 */
namespace TelreVo
{
    using System.Collections.Generic;
    using TelreVo.Game.Shared;
    using UnityEngine;

    public class MonsterMovement_SPP_MOVE_JUMP_AVOID_TAP_ELEMENT : MonsterMovement
    {
        /// <summary>
        /// Jump is a generic arc whose follow-up is held in stateAfterJump; EscapeToEdge, JumpOut
        /// and JumpIn run in that order and end back in Moving through Reset.
        /// </summary>
        private enum State
        {
            Moving,
            Jump,
            RunAroundScared,
            EscapeToEdge,
            JumpOut,
            JumpIn,
        }

        /// <summary>
        /// Local offset of the escape counter under the health bar, applied after it is spawned in
        /// Reset.
        /// </summary>
        private static Vector3 escapeCountLabelOffset = new Vector3(255f, -178, -40);
        private const float MaxHeight = 200f;
        private const float MaxScaredJumpHeight = 60f;
        private const float ScaredJumpDuration = 0.19f;
        private const float RunAroundScaredDuration = 1f;

        /// <summary>
        /// Shows escapes left (escapeCount - numEscapes); it is spawned only when escapeCount is
        /// above zero.
        /// </summary>
        private UIGraphicNumber escapeCountLabel;
        private float jumpHeight;
        /// <summary>
        /// Budget for one scared run, set to RunAroundScaredDuration per escape and reduced by
        /// frame time and by each hop's duration.
        /// </summary>
        private float scaredTimer;

        private State state;
        /// <summary>
        /// State that TickJump switches to on landing.
        /// </summary>
        private State stateAfterJump;
        private Vector3 fromPos;
        private Vector3 toPos;
        private Timer jumpTimer;
        /// <summary>
        /// The shadow's rest offset, captured once so it can be restored after arcs that place the
        /// shadow in world space.
        /// </summary>
        private Vector3 shadowLocalPos;
        private Transform cachedShadowTransform;
        private Transform cachedEscapeLabelTransform;
        private Movement movement;

        /// <summary>
        /// Escapes allowed before leaving the board, read from skill param 3; zero disables both
        /// the edge escape and the counter.
        /// </summary>
        private int escapeCount;
        private int numEscapes;

        /// <summary>
        /// Stage this instance was built for; OnSwapBlocks ignores events once another stage is
        /// current.
        /// </summary>
        private eStageId belongStageId;

        public MonsterMovement_SPP_MOVE_JUMP_AVOID_TAP_ELEMENT(StageMonster monster, SkillProperties props, int level) : base(monster, props, level)
        {
            cachedShadowTransform = monster.shadow.transform;
            shadowLocalPos = cachedShadowTransform.localPosition;

            // Inner walker, ticked only from TickMoving; FindAvailableEscapeSlot steers it by
            // rewriting its direction.
            movement = new Movement(monster, props, level);

            movement.Activate();
            List<SkillParam> skillParams = props.LevelProps[level].Params;
            escapeCount = skillParams[3].GetInt();
            numEscapes = 0;

            belongStageId = Stage.Current.Resource.Id;
        }

        public override void Shutdown()
        {
            base.Shutdown();

            // The label exists only when escapeCount is positive and Reset has run; it goes back
            // to the pool.
            if (escapeCount > 0)
            {
                ObjectPool.Instance.ReleaseObject(escapeCountLabel.gameObject);
                escapeCountLabel = null;
            }
            Stage.Current.Logic.SwapBlocksEvent -= OnSwapBlocks;
        }


        protected override void OnActivate()
        {
            if (state == State.EscapeToEdge)  // Do not process until the monster is arrived at the board
            {
                return;
            }

            Reset();
            // Removing before adding keeps a single subscription when the movement is activated
            // more than once.
            Stage.Current.Logic.SwapBlocksEvent -= OnSwapBlocks;
            Stage.Current.Logic.SwapBlocksEvent += OnSwapBlocks;
        }

        public override void Reset()
        {
            if (state == State.EscapeToEdge)  // Do not process until the monster is arrived at the board
            {
                return;
            }

            base.Reset();

            state = State.Moving;
            movement.Reset();

            Monster.TakeDamageEnabled = true;

            // Spawned under the health bar so it follows the monster; it stays hidden until
            // TickMoving reaches its walking branch.
            if (escapeCount > 0 && null == escapeCountLabel)
            {
                escapeCountLabel = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.graphicNumber, Monster.healthBar.transform.position, Monster.healthBar.transform).GetComponent<UIGraphicNumber>();
                cachedEscapeLabelTransform = escapeCountLabel.transform;

                cachedEscapeLabelTransform.localScale = new Vector3(3.5f, 3.5f, 1);
                cachedEscapeLabelTransform.localPosition = escapeCountLabelOffset;
                escapeCountLabel.SetNumberType(UIGraphicNumber.NumberType.Load, false);
                escapeCountLabel.SetNumber(escapeCount - numEscapes);
                escapeCountLabel.SetActive(false);
            }
        }

        protected override void OnTick(float dt)
        {
            // If the label loses its parent, it is re-attached to the face so it keeps following
            // the monster.
            if (cachedEscapeLabelTransform != null && cachedEscapeLabelTransform.parent == null)
            {
                cachedEscapeLabelTransform.parent = Monster.face.transform;
            }

            if (null == Monster.Shield && StageMonster.State.Idle == Monster.state)
            {
                Monster.CreateShield();
            }

            switch (state)
            {
                case State.Moving:
                    TickMoving(dt);
                    break;

                case State.RunAroundScared:
                    TickRunAroundScared(dt);
                    break;

                case State.Jump:
                    TickJump(dt);
                    break;

                case State.EscapeToEdge:
                    TickEscapeToEdge(dt);
                    break;

                case State.JumpOut:
                    TickJumpOut(dt);
                    break;

                case State.JumpIn:
                    TickJumpIn(dt);
                    break;
            }
        }

        private void TickMoving(float dt)
        {
            if (StageMonster.State.Idle != Monster.state)
            {
                return;
            }

            // Walk normally unless the player is dragging an element block whose id differs from
            // the block under the monster.
            if (null == Monster.ParentBlock || BlockId.NULL == Stage.Current.Board.dragGroup.Id || false == StageLogic.IsElementBlockId(Stage.Current.Board.dragGroup.Id) || Stage.Current.Board.dragGroup.Id == Monster.ParentBlock.Id)
            {
                if (false == Monster.faceAnimator.isPlaying)
                {
                    // Once the face animation ends, a monster left off its hex column (for example
                    // after a nervous hop) first jumps back to the hex centre.
                    if (Monster.Position.x != Monster.GetSnapToHexWorldPosition().x)
                    {
                        StartJump(MaxScaredJumpHeight, Monster.GetSnapToHexWorldPosition(), 0.2f, State.Moving);
                        return;
                    }
                }
                Monster.PlayIdleAnim(false);

                if (escapeCountLabel != null)
                {
                    escapeCountLabel.SetActive(true);
                }

                movement.Tick(dt);
                return;
            }

            // Another element block is being dragged, so the monster hops to a point HalfHeight *
            // 0.5 from its hex centre at a random angle and returns to Moving. The next idle tick
            // then hops again or snaps back.
            Vector3 newLandingPos = HexUtils.SnapToHexToWorld(Monster.Position) + Quaternion.Euler(0, 0, Stage.Current.Rand.RangeFloat(0f, 360f)) * Vector3.left * (HexUtils.HalfHeight * 0.5f);
            StartJump(MaxScaredJumpHeight, newLandingPos, 0.2f, State.Moving);
        }

        private void TickRunAroundScared(float dt)
        {
            // The countdown happens before the slot search, so frames spent without a free slot
            // still use up scared time.
            scaredTimer -= dt;

            Slot nextLandingSlot = FindAvailableEscapeSlot(Stage.Current.Board.dragGroup.Id);
            if (null == nextLandingSlot)
            {
                return;
            }
            // Reserve the target and free the current slot so other monster movements do not pick
            // the same landing.
            nextLandingSlot.IsOccupiedByMonsterMovement = true;
            Slot slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(Monster.Position));
            if (slot != null) {
                slot.IsOccupiedByMonsterMovement = false;
            }

            // No damage and no block attachment while airborne; TickJump turns both back on at
            // landing.
            Monster.TakeDamageEnabled = false;
            Monster.EnableAttachToBlocks(false);

            fromPos = Monster.Position;
            toPos = nextLandingSlot.Position;
            toPos.z = fromPos.z;

            // Chain another hop while time remains. Example with 0.02 s frames: the checks see
            // 0.98, 0.77, 0.56, 0.35, 0.14 and then -0.07, so the sixth hop here lands in Moving.
            StartJump(MaxScaredJumpHeight, toPos, ScaredJumpDuration, scaredTimer >= 0f ? State.RunAroundScared : State.Moving);
            scaredTimer -= ScaredJumpDuration;
        }

        private void TickJump(float dt)
        {
            jumpTimer.Update(dt);
            float normalized = jumpTimer.Normalized();

            // Parabolic arc: 4n(1-n) is 0 at both ends and 1 at n=0.5, so the peak equals
            // jumpHeight. With 60, the rise is 45 at n=0.25 and 60 at n=0.5.
            float yOffset = jumpHeight * 4f * (-normalized * normalized + normalized);
            Vector3 position = Vector3.Lerp(fromPos, toPos, normalized);
            // The shadow stays on the straight ground line while the body is lifted.
            Vector3 shadowPos = position;
            position.y += yOffset;
            Monster.Position = position;
            cachedShadowTransform.position = shadowPos;

            if (false == jumpTimer.IsFinished)
            {
                return;
            }

            Monster.animationEventHandler.TriggerMonsterLandingBlockAnimation();
            Monster.animationEventHandler.TriggerMonsterTouchdownBlockAnimation();

            Monster.TakeDamageEnabled = true;
            Monster.EnableAttachToBlocks(true);
            // Snap to the exact target and restore the shadow's offset before handing over to the
            // follow-up state.
            Monster.Position = toPos;
            cachedShadowTransform.localPosition = shadowLocalPos;
            state = stateAfterJump;
        }

        private void TickEscapeToEdge(float dt)
        {
            // Each escape tick feeds the play timer a fifth of its remaining time, so it drains
            // geometrically (10 s left, then 8, then 6.4) until 0.05 s or less is left.
            if (Stage.Current.PlayTimer.TimeLeft > 0.05f)
            {
                Stage.Current.PlayTimer.Update(0.2f * Stage.Current.PlayTimer.TimeLeft);
            }

            jumpTimer.Update(dt);

            if (false == jumpTimer.IsFinished)
            {
                float normalized = jumpTimer.Normalized();

                // On-board escape hops use the fixed MaxHeight rather than jumpHeight.
                float yOffset = MaxHeight * 4 * (-normalized * normalized + normalized);
                Vector3 position = Vector3.Lerp(fromPos, toPos, normalized);
                Vector3 shadowPos = position;
                position.y += yOffset;
                Monster.Position = position;
                cachedShadowTransform.position = shadowPos;
                return;
            }

            // A hop has landed, or this is the zero-length first step set by OnSwapBlocks. Aim at
            // the next unlocked slot along movement.direction with a 0.2 s hop.
            fromPos = toPos;
            Monster.Position = toPos;
            cachedShadowTransform.position = toPos;
            Slot slot = FindNextExitBoardSlot();
            if (null != slot)
            {
                jumpTimer.Set(0.2f);
                toPos = slot.Position;
                toPos.z = Monster.Position.z;
            }
            else
            {
                fromPos = Monster.Position;
                // No slot ahead: target a hex twice the column count away in the same direction,
                // off the grid, and leap there over one second with the shadow hidden.
                HexCoord hc = HexUtils.GetNeighbourRadius(HexUtils.WorldToHex(fromPos), movement.direction, HexUtils.Columns * 2);
                toPos = HexUtils.HexToWorld(ref hc);
                jumpTimer.Set(1);
                state = State.JumpOut;
                Monster.shadow.SetActive(false);
            }
        }

        private void TickJumpOut(float dt)
        {
            jumpTimer.Update(dt);
            if (jumpTimer.IsFinished)
            {
                // Off the board, use up the remaining play time, then swap the endpoints so JumpIn
                // flies back to the slot the monster left from.
                Monster.Position = toPos;
                cachedShadowTransform.localPosition = shadowLocalPos;
                Stage.Current.PlayTimer.Update(Stage.Current.PlayTimer.TimeLeft);
                jumpTimer.Set(1f);

                Vector3 temp = fromPos;
                fromPos = toPos;
                toPos = temp;
                state = State.JumpIn;
                return;
            }

            float normalized = jumpTimer.Normalized();

            // A much higher arc than on-board hops, peaking 1600 above the line at n=0.5.
            float leapHeight = 1600f;
            float yOffset = leapHeight * 4 * (-normalized * normalized + normalized);
            Vector3 position = Vector3.Lerp(fromPos, toPos, normalized);
            Vector3 shadowPos = position;
            position.y += yOffset;
            Monster.Position = position;
            cachedShadowTransform.position = shadowPos;
        }

        private void TickJumpIn(float dt)
        {
            // After JumpOut has drained the timer, the return waits until the stage is in Play and
            // its play timer is running again.
            if (Stage.Current.State != StageState.Play)
            {
                return;
            }
            if (Stage.Current.PlayTimer.IsFinished)
            {
                return;
            }

            jumpTimer.Update(dt);
            if (jumpTimer.IsFinished)
            {
                Monster.animationEventHandler.TriggerMonsterLandingBlockAnimation();
                Monster.animationEventHandler.TriggerMonsterTouchdownBlockAnimation();

                Monster.Position = toPos;
                Monster.shadow.SetActive(true);
                cachedShadowTransform.localPosition = shadowLocalPos;

                // The state is JumpIn here, so Reset passes its EscapeToEdge guard, returns to
                // Moving and re-enables damage. The escape allowance is then reloaded and the
                // counter shown full.
                Reset();
                List<SkillParam> skillParams = Props.LevelProps[Level].Params;
                escapeCount = skillParams[3].GetInt();
                numEscapes = 0;

                if (null != escapeCountLabel)
                {
                    escapeCountLabel.SetActive(true);
                    escapeCountLabel.SetNumber(escapeCount - numEscapes);
                }
                return;
            }

            float normalized = jumpTimer.Normalized();

            float leapHeight = 1600f;
            float yOffset = leapHeight * 4 * (-normalized * normalized + normalized);
            Vector3 position = Vector3.Lerp(fromPos, toPos, normalized);
            Vector3 shadowPos = position;
            position.y += yOffset;
            Monster.Position = position;
            cachedShadowTransform.position = shadowPos;
        }

        private void OnSwapBlocks(Slot swapSlot)
        {
            // The handler is bound to the stage that was current at construction; events from a
            // later stage are ignored.
            if (Stage.Current.Resource.Id != belongStageId)
            {
                return;
            }

            if (!IsActive)
            {
                return;
            }

            // Only a drag of an element block whose id differs from the monster's own block scares
            // it.
            if (null == Monster.ParentBlock || false == StageLogic.IsElementBlockId(Stage.Current.Board.dragGroup.Id) || Stage.Current.Board.dragGroup.Id == Monster.ParentBlock.Id)
            {
                return;
            }

            // With no free slot nearby there is no escape and nothing is counted.
            Slot nextLandingSlot = FindAvailableEscapeSlot(Stage.Current.Board.dragGroup.Id);
            if (null == nextLandingSlot)
            {
                return;
            }
            nextLandingSlot.IsOccupiedByMonsterMovement = true;
            Slot slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(Monster.Position));
            if (slot != null) {
                slot.IsOccupiedByMonsterMovement = false;
            }

            Monster.TakeDamageEnabled = false;
            Monster.EnableAttachToBlocks(false);

            // Example: with escapeCount 3 the counter reads 2 and then 1, and the third swap
            // starts the edge escape with the label hidden.
            numEscapes++;
            if (escapeCount != 0 && numEscapes >= escapeCount)
            {
                if (escapeCountLabel != null)
                {
                    escapeCountLabel.SetActive(false);
                }

                // A zero-length timer and equal endpoints make the first EscapeToEdge tick finish
                // at once and go straight to the exit search. The reserved landing slot is
                // released because it will not be used.
                jumpTimer.Set(0f);
                fromPos = Monster.Position;
                toPos = Monster.Position;

                nextLandingSlot.IsOccupiedByMonsterMovement = false;
                state = State.EscapeToEdge;
            }
            else
            {
                // Otherwise hop to the free slot, followed by a one-second scared run.
                scaredTimer = RunAroundScaredDuration;

                fromPos = Monster.Position;
                toPos = nextLandingSlot.Position;
                toPos.z = fromPos.z;

                StartJump(MaxScaredJumpHeight, toPos, MonsterMovement_SPP_MOVE_JUMP_AVOID_TAP_ELEMENT.ScaredJumpDuration, State.RunAroundScared);
            }
            if (escapeCountLabel != null)
            {
                escapeCountLabel.SetNumber(escapeCount - numEscapes);
            }
        }

        /// <summary>
        /// Searches outward for a slot to flee to, returning the first that passes and turning the
        /// walker toward it. For each radius below HexUtils.Columns, the six rays are tried
        /// starting from movement.direction (3 gives 3,4,5,0,1,2). Each ray walks radius-many hexes
        /// starting on the monster's own hex, so nearer hexes are rechecked at larger radii.
        /// </summary>
        private Slot FindAvailableEscapeSlot(BlockId excludeBlockId)
        {
            Board board = Stage.Current.Board;
            HexCoord monsterHc = HexUtils.WorldToHex(Monster.Position);
            for (int step = 1; step < HexUtils.Columns; ++step)
            {
                HexCoord start = HexUtils.GetNeighbourRadius(monsterHc, movement.direction, step);
                for (int i = 0; i < 6; ++i)
                {
                    start = monsterHc;
                    int newRotation = (movement.direction + i) % 6;
                    for (int j = 0; j < step; ++j)
                    {
                        Slot slot = board.GetSlot(start);
                        // A slot qualifies if it is unreserved and unlocked, its block is in
                        // place, its block id is not excludeBlockId and not a tap-slide or
                        // tap-magnet lock, and no monster is found on it.
                        if (null != slot &&
                            false == slot.IsOccupiedByMonsterMovement &&
                            false == slot.isLocked &&
                            null != slot.block &&
                            slot.block.Id != excludeBlockId &&
                            slot.block.IsInPlace &&
                            BlockType.BTY_LOCK_TAP_SLIDE != slot.block.Type &&
                            BlockType.BTY_LOCK_TAP_MAGNET != slot.block.Type &&
                            null == Stage.Current.Logic.FindMonsterByHexCoord(start))
                        {
                            // Resetting the walker drops any target it had in the old direction.
                            movement.direction = newRotation;
                            movement.Reset();
                            return slot;
                        }
                        start = HexUtils.GetNeighbour(start, newRotation);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the nearest unlocked slot straight ahead along movement.direction within Columns
        /// hexes; null means nothing unlocked lies ahead.
        /// </summary>
        private Slot FindNextExitBoardSlot()
        {
            Board board = Stage.Current.Board;
            HexCoord monsterHc = HexUtils.WorldToHex(Monster.Position);
            for (int step = 1; step <= HexUtils.Columns; ++step)
            {
                HexCoord start = HexUtils.GetNeighbourRadius(monsterHc, movement.direction, step);
                Slot slot = board.GetSlot(start);
                if (null != slot &&
                    false == slot.isLocked)
                {
                    return slot;
                }
            }

            return null;
        }

        /// <summary>
        /// Shared jump setup: clears animations, records the arc endpoints on the monster's current
        /// z, and lets TickJump run until the timer ends before entering nextState.
        /// </summary>
        private void StartJump(float height, Vector3 toPosition, float duration, State nextState)
        {
            jumpHeight = height;

            Monster.ClearAndStopAllAnimations();

            fromPos = Monster.Position;
            toPos = toPosition;
            toPos.z = fromPos.z;
            jumpTimer.Set(duration);
            state = State.Jump;
            stateAfterJump = nextState;
        }

        /// <summary>
        /// Straight-line walker for the Moving state that keeps one of six hex directions and turns
        /// around when blocked.
        /// </summary>
        public class Movement : MonsterMovement_BlockMovementBase
        {
            public int direction;

            public Movement(StageMonster monster, SkillProperties props, int level) : base(monster, props, level)
            {
                // Initial heading is index 3 of the six neighbour directions.
                direction = 3;
            }

            /// <summary>
            /// Leaves the walker idle at the current position, so after a jump it does not slide
            /// back toward a stale target.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                State = MoveState.Idle;
                Timer = 0f;
                FromPosition = Monster.Position;
                ToPosition = FromPosition;
            }

            protected override void UpdateMoveDirection()
            {
                HexCoord monsterHc = HexUtils.WorldToHex(Monster.Position);
                HexCoord nextHc = HexUtils.GetNeighbour(monsterHc, direction);
                if (HexUtils.IsOutsideGrid(ref nextHc) || !IsValidSlot(nextHc))
                {
                    // Turn around: 1 becomes 4, 4 becomes 1, 5 becomes 2.
                    direction = (direction + 3) % 6;
                }
            }

            /// <summary>
            /// Returns the next hex's slot position if valid, else the current hex centre, so a
            /// blocked walker stays put.
            /// </summary>
            protected override Vector3 GetNewPosition()
            {
                Vector3 newPos = HexUtils.SnapToHexToWorld(Monster.Position);
                HexCoord curHc = HexUtils.WorldToHex(newPos);
                HexCoord nextHc = HexUtils.GetNeighbour(curHc, direction);

                Slot nextSlot = null;
                if (IsValidSlot(nextHc, out nextSlot))
                {
                    newPos = nextSlot.Position;
                }
                return newPos;
            }

            /// <summary>
            /// Adds delta and wraps once into 0..5; for example, 5 + 2 gives 1 and 0 - 1 gives 5.
            /// </summary>
            private void UpdateDirection(int delta)
            {
                direction += delta;
                if (direction >= 6)
                {
                    direction -= 6;
                }
                else if (direction < 0)
                {
                    direction += 6;
                }
            }
        }
    }
}
