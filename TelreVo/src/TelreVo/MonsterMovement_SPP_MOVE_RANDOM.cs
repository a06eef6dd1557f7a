/*
 * Moves a monster one hex at a time toward a neighbour chosen through the stage's random
 * generator, keeping it on its hex when that neighbour is not a valid slot.
 */
namespace TelreVo
{
    using UnityEngine;

    public class MonsterMovement_SPP_MOVE_RANDOM : MonsterMovement_BlockMovementBase
    {
        private int direction;

        /// <summary>
        /// Speed-only constructor: one hex per move, no idle pause, and starting idle.
        /// </summary>
        public MonsterMovement_SPP_MOVE_RANDOM(StageMonster monster, float speed) : base(monster, null, 1)
        {
            BlockMoveDist = 1;
            Speed = speed;
            IdleDuration = 0f;

            movesLeft = BlockMoveDist;
            State = MoveState.Idle;
            UpdateMoveDirection();
        }

        public MonsterMovement_SPP_MOVE_RANDOM(StageMonster monster, TelreVo.Game.Shared.SkillProperties props, int level) : base(monster, props, level)
        {
            // Gives direction a random value from the start rather than its default of 0.
            UpdateMoveDirection();
        }

        protected override void UpdateMoveDirection()
        {
            // Draws a fresh direction from the stage generator each time one is requested.
            direction = Stage.Current.Rand.RangeInt(0, 6);
        }

        protected override Vector3 GetNewPosition()
        {
            Vector3 newPos = HexUtils.SnapToHexToWorld(Monster.Position);
            HexCoord curHc = HexUtils.WorldToHex(newPos);
            HexCoord nextHc = HexUtils.GetNeighbour(curHc, direction);
            Slot nextSlot = null;
            // If the chosen neighbour is invalid, the monster stays on its current hex centre.
            if (IsValidSlot(nextHc, out nextSlot))
            {
                newPos = nextSlot.Position;
            }
            return newPos;
        }
    }
}
