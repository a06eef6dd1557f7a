/*
 * Moves a monster one hex at a time by adding a HexCoord step, turning when the next hex leaves
 * the grid and reversing when it is not a valid slot. GetNextHc serves both the direction update
 * and the position step, so both see the same target, including the r mirroring from row 4 up.
 */
namespace TelreVo
{
    using UnityEngine;

    public class MonsterMovement_SPP_MOVE_OUTER_CLOCKWISE_CIRCLE : MonsterMovement_BlockMovementBase
    {
        /// <summary>
        /// Step added to the current hex on each move, starting at (1,0).
        /// </summary>
        private HexCoord direction;
        /// <summary>
        /// Sign of the turn at grid edges; a reversal negates it so later turns go the other way.
        /// </summary>
        private int flip;

        public MonsterMovement_SPP_MOVE_OUTER_CLOCKWISE_CIRCLE(StageMonster monster, float speed) : base(monster, null, 1)
        {
            // Speed-only constructor: one hex per move and no idle pause.
            BlockMoveDist = 1;
            Speed = speed;
            IdleDuration = 0f;

            movesLeft = BlockMoveDist;
            direction = new HexCoord(1, 0);
            flip = 1;
        }

        public MonsterMovement_SPP_MOVE_OUTER_CLOCKWISE_CIRCLE(StageMonster monster, TelreVo.Game.Shared.SkillProperties props, int level) : base(monster, props, level)
        {
            direction = new HexCoord(1, 0);
            flip = 1;
        }

        protected override void UpdateMoveDirection()
        {
            HexCoord nextHc = GetNextHc();
            if (HexUtils.IsOutsideGrid(ref nextHc))
            {
                // Turns the step (q, r) into (r*flip, -q*flip); with flip 1, (1,0) becomes (0,-1),
                // then (-1,0).
                int temp = direction.q;
                direction.q = direction.r * flip;
                direction.r = -temp * flip;
            }
            else if (!IsValidSlot(nextHc))
            {
                // The next hex is in the grid but not a valid slot, so the step reverses and the
                // turn sign flips.
                direction.r = -direction.r;
                direction.q = -direction.q;
                flip = -flip;
            }
        }

        protected override Vector3 GetNewPosition()
        {
            Vector3 newPos = HexUtils.SnapToHexToWorld(Monster.Position);
            HexCoord nextHc = GetNextHc();
            Slot nextSlot = null;
            if (IsValidSlot(nextHc, out nextSlot))
            {
                newPos = nextSlot.Position;
            }
            return newPos;
        }

        private HexCoord GetNextHc()
        {
            HexCoord curHc = HexUtils.WorldToHex(HexUtils.SnapToHexToWorld(Monster.Position));
            HexCoord nextHc = curHc + direction;
            // For steps with a q part from row 4 upward, the target's r is replaced by 9 minus it;
            // from r 4 with step (1,0) the target r becomes 5.
            if (direction.q != 0 && curHc.r >= 4)
            {
                nextHc.r = 9 - nextHc.r;
            }
            return nextHc;
        }
    }
}
