/*
 * Moves one block in a straight line at a fixed velocity each tick until it leaves the hex grid,
 * and explodes it when the element shuts down. Initialize(block, dir) takes over the block: it
 * shifts the block in z, clears its connections, releases it and derives the velocity from dir and
 * the speed field. Tick finishes when there is no block or when the block's position maps outside
 * the grid. Shutdown runs ExplodeBlock, which reports the removal through an empty scratch group,
 * frees the block from the board and spawns an explosion.
 */
namespace TelreVo
{
    using Game.Shared;
    using System.Collections.Generic;
    using UnityEngine;

    public class StageJetSlideElement : StageElement
    {
        public float speed;
        private Block slidingBlock;
        private Vector3 velocity;
        private HexCoord currHc;

        /// <summary>
        /// Scratch group with an empty block list, passed to the block's removal callbacks.
        /// </summary>
        private Group tmpGroup = new Group();
        
        public void Initialize(Block block, Vector3 dir)
        {
            this.slidingBlock = block;
            // The velocity is dir times speed, so the length of dir scales the slide. A
            // unit-length dir moves the block speed world units per second.
            this.velocity = dir * this.speed;

            Vector3 pos = slidingBlock.Position;
            pos.z = pos.z - 30; // To Check Hit above input blocker below DropParticle system
            block.Position = pos;

            this.slidingBlock.SetConnections((int)eHexDirection.NONE);
            this.slidingBlock.SetPossibleConnections((int)eHexDirection.NONE);
            this.slidingBlock.OnRelease();

            this.currHc = new HexCoord(-1, -1);

            this.tmpGroup.blocks = new List<BlockInfo>();
        }

        public override void Initialize(params object[] args)
        {
            base.Initialize(new object[0]);
            // A hex of (-1, -1) marks an element tied to no hex.
            this.Hc = new HexCoord(-1, -1);
            gameObject.SetActive(true);
        }
		
        public override void Shutdown()
        {
            this.ExplodeBlock(this.slidingBlock);
            this.slidingBlock = null;
        }

        public override bool Tick(float dt)
        {
            if (null == this.slidingBlock)
            {
                return true;
            }

            this.slidingBlock.Position += (this.velocity * dt);

            HexCoord hc = HexUtils.WorldToHex(this.slidingBlock.Position);
            // Finishing here leaves the block where it is. The explosion happens in Shutdown.
            if (HexUtils.IsOutsideGrid(ref hc))
            {
                return true;
            }

            this.currHc = hc;
            Slot slot = Stage.Current.Board.GetSlot(hc);
            if (null == slot)
            {
                return false;
            }

            return false;
        }

        private void ExplodeBlock(Block block)
        {
            if (null == block || !block.CanDetonate)
            {
                return;
            }
            
            // Removal is reported once, then once more for each match-streak bonus with index 0
            // upward. For example, a bonus of 2 gives extra calls with 0 and 1.
            block.OnRemoved(this.tmpGroup, 1, 0);
            for (int i = 0; i < block.MatchStreakBonus; ++i)
            {
                block.OnRemovedMatchStreak(this.tmpGroup, 1, i);
            }

            Stage.Current.Board.FreeBlock(block);

            // The effect is placed at the block's last position and shown at double scale.
            Transform t = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, block.Position).transform;
            t.localScale = Vector3.one * 2f;
        }
    }
}
