/*
 * Moves one block from its position to a target slot's position, following BoardConfig's
 * swapMotionT curve with a downward arc, and flags IsDone when it arrives. Initialize snaps any
 * unfinished previous block into place before starting a new one. Update advances the motion, and
 * Reset snaps the block and stops.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockSwapAnimation
    {
        public bool IsDone { get; private set; }
        public float Speed { get; set; }

        public Slot		swapSlot;
        public Block	swapBlock;
        /// <summary>
        /// Linear progress from 0 to 1 advanced by Speed times dt; at the default Speed of 3.6 a
        /// swap takes about 0.28 seconds.
        /// </summary>
        private float	swapT;
        public Vector3	swapFromPos;
        public Vector3	swapToPos;
        private Vector3	originalScale;

        /// <summary>
        /// A previous block still being animated is placed at its slot position, keeping the target
        /// y if it is not in place. For a new block that is not in place, the target keeps its
        /// current y, so it only moves horizontally.
        /// </summary>
        public void Initialize(Slot toSlot)
        {
            IsDone = false;
            Speed = 3.6f;
            if (swapSlot != null && swapSlot.block != null && swapBlock != null)
            {
                var pos = swapSlot.Position;
                if (!swapBlock.IsInPlace)
                    pos.y = swapToPos.y;
                swapBlock.Position = pos;
            }

            swapSlot = toSlot;
            swapBlock = toSlot.block;
            if (swapBlock != null)
                swapFromPos = swapBlock.Position;

            var targetPosition = toSlot.Position;
            if ((swapBlock != null) && !swapBlock.IsInPlace)
            {
                targetPosition.y = swapBlock.Position.y;
            }

            swapToPos = targetPosition;
            swapT = 0f;
        }

        /// <summary>
        /// Snaps the block to its slot and clears the slot and block without setting IsDone.
        /// </summary>
        public void Reset()
        {
            if (null == swapSlot)
                return;

            if (swapBlock != null)
            {
                swapBlock.Position = swapSlot.Position;
                swapBlock = null;
            }
            swapSlot = null;
        }

        public void Update(float dt)
        {
            if ((null == swapSlot) || (null == swapBlock))
                return;

            swapT += Speed * dt;

            if (swapT >= 1f)
            {
                swapBlock.Position = swapToPos;
                swapT = 0f;
                swapBlock = null;
                swapSlot = null;
                IsDone = true;
            }
            else
            {
                var t = BoardConfig.Instance.swapMotionT.Evaluate(swapT);
                // The arc is sin of pi times the eased t: 0 at both ends and 1 at t 0.5, where the
                // block sits 120 units below the straight path.
                var arcY = Mathf.Sin(Mathf.PI * t);
                swapBlock.Position = Vector3.Lerp(swapFromPos, swapToPos, t) - Vector3.up * arcY * 120;
            }
        }
    }
}
