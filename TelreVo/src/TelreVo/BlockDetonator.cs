/*
 * Base class for block detonators. Detonate runs at most once per instance: it lets the subclass
 * fill removal groups in OnDetonate, then hands them to a new BlockRemover on the stage board.
 * Subclasses build their groups with ClearCross, ClearRadius and ClearVertical, which pass each
 * visited slot through DetonateSlot. DetonateSlot locks every slot it queues, and that lock is how
 * overlapping walks avoid taking a block twice.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelreVo
{
    public abstract class BlockDetonator
    {
        public enum Pattern
        {
            Cross,
            Circle,
            Vertical,
        }

        /// <summary>
        /// Number of rings or columns a subclass walks; every subclass here sets it to 1.
        /// </summary>
        public int radius;

        public bool HasDetonated { get; private set; }

        public bool IgnoreCenterSlot { get; set; }

        public Pattern pattern { get; set; }

        public HexCoord CenterHc { get; set; }

        protected BlockDetonator()
        {

        }

        public List<Group> Detonate(Slot slot, float initialDelaySeconds = 0)
        {
            // A second call returns null and queues nothing, even for a different slot.
            if (HasDetonated) return null;
            HasDetonated = true;
            CenterHc = HexUtils.WorldToHex(slot.Position);
  
            List<Group> groupsToRemove = new List<Group>();
            Board board = Stage.Current.Board;
            OnDetonate(slot, groupsToRemove, initialDelaySeconds);
      
            BlockRemover blockRemover = new BlockRemover();
            blockRemover.Initialize(groupsToRemove, true,  initialDelaySeconds, BlockRemover.Options.NONE);
            board.AddBlockRemover(blockRemover);
            return groupsToRemove;
        }

        protected virtual void OnDetonate(Slot slot, List<Group> groupsToRemove, float initialDelaySeconds)
        {
            
        }

        private void DetonateSlot(Slot slot, List<BlockInfo> blockInfos)
        {
            // The filters run in order: a missing or locked slot, an empty slot, a block that
            // cannot detonate, or a block not in place is left untouched.
            if (null == slot || slot.isLocked) return;
            Block block = slot.block;
            if (null == block) return;
            if (null != block && !block.CanDetonate) return;
            if (!block.IsInPlace) return;
            SlotVisual sv = slot.visual;
            sv.Show(false, true);

            // A block whose GameObject is inactive goes straight back to the pool and its slot is
            // reset, with no entry added to the group.
            if (!block.gameObject.activeSelf)
            {
                BlockPool.Instance.Free(block);
                slot.block = null;
                slot.MatchStreakBonus = 0;
                slot.isLocked = false;
            }
            else
            {
                // Random priorities start at 2, leaving 0 and 1 free for the centre block and the
                // first ring block that the bomb detonators set.
                slot.block.ClearPriority = Stage.Current.Rand.RangeInt(2, 100000);
                blockInfos.Add(new BlockInfo(slot, 0f));
                slot.isLocked = true;
            }
        }

        public void ClearCross(ref HexCoord centerHc, int radius, Board board, Group group)
        {
            for (int index = 0; index < 4; index++)
            {
                // Each call visits only the slot at distance radius on each of the four cross
                // arms; called once per ring, it fills the arms one slot at a time.
                HexCoord hc = HexUtils.GetNeighbourRadius(centerHc, HexUtils.CrossPatternDir[index], radius);
                Slot slot = board.GetSlot(hc);
                // Slots are recorded in DetonatedSlots even when DetonateSlot then skips them.
                group.DetonatedSlots.Add(slot);
                DetonateSlot(slot, group.blocks);
            }
        }

        public void ClearRadius(ref HexCoord centerHc, int radius, Board board, Group group)
        {
            // Walks the ring at distance radius. It starts radius steps out in direction 4, then
            // takes radius steps along each neighbour direction in turn, visiting MaxNeighbours
            // times radius slots.
            HexCoord hc = HexUtils.GetNeighbourRadius(centerHc, 4, radius);
            for (int j = 0; j < HexUtils.MaxNeighbours; ++j)
            {
                for (int i = 0; i < radius; ++i)
                {
                    Slot slot = board.GetSlot(hc);
                    group.DetonatedSlots.Add(slot);
                    DetonateSlot(slot, group.blocks);
                    hc = HexUtils.GetNeighbour(hc, j);
                }
            }
        }

        public void ClearVertical(ref HexCoord centerHc, int radius, Board board, Group group)
        {
            Slot slot = null;
            // Centres the band of columns on q, using integer division: radius 3 gives (3 - 1) / 2
            // = 1, so columns q-1 to q+1; radius 4 also starts at q-1 and runs to q+2.
            int startPos = centerHc.q - Mathf.FloorToInt((radius - 1) / 2);

            if (startPos < 0)
            {
                // A negative start wraps to the far side; the modulo below wraps columns past the
                // last one.
                startPos += HexUtils.Columns;
            }

            for (int i = 0; i < radius; i++)
            {
                int q = startPos + i;
                q = q % HexUtils.Columns;
                // Each step reads row r+j and row r-j. At j = 0 both reads hit the centre row, and
                // the lock set by DetonateSlot stops that block being added twice.
                for (int j = 0; j < HexUtils.NumRows(q); ++j)
                {
                    slot = board.GetSlot(q, centerHc.r + j);
                    group.DetonatedSlots.Add(slot);
                    DetonateSlot(slot, group.blocks);
                    slot = board.GetSlot(q, centerHc.r - j);
                    group.DetonatedSlots.Add(slot);
                    DetonateSlot(slot, group.blocks);
                }
            }
        }

    }
}
