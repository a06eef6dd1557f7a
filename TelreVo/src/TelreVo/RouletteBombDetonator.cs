/*
 * Detonates a roulette bomb. Only the bomb itself is queued for removal, while every other
 * unlocked block that has the bomb's chosen block id is locked and made to glow and shake. Those
 * matching blocks are not put into any removal group here.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelreVo
{
    public class RouletteBombDetonator : BlockDetonator
    {
        public RouletteBombDetonator()
        {
            this.radius = 1;
        }

        protected override void OnDetonate(Slot slot, List<Group> groupsToRemove, float initialDelaySeconds)
        {
            Board board = Stage.Current.Board;
            HexCoord hc = HexUtils.WorldToHex(slot.Position);
            Slot centerSlot = board.GetSlot(hc);
            // An already locked centre queues nothing, and Detonate then hands an empty list to
            // the remover.
            if (centerSlot.isLocked)
            {
                return;
            }
            centerSlot.isLocked = true;
            
            // The cast throws if the centre holds any other block type.
            RouletteBombBlock bomb = (RouletteBombBlock)centerSlot.block;
            // Priority 0 matches what the other detonators give their centre block.
            bomb.ClearPriority = 0;
            Group group = new Group();
            group.id = Game.Shared.BlockId.NULL;
            group.blocks = new List<BlockInfo>(64);
            group.DetonatedSlots = new List<Slot>();
            group.blocks.Add(new BlockInfo(centerSlot, 0.2f));
            groupsToRemove.Add(group);
            GlowBombBlock(bomb.DetonationBlockId);
        }

        private void GlowBombBlock(Game.Shared.BlockId detonationId)
        {
            Board board = Stage.Current.Board;

            foreach (Slot slot in board.Slots)
            {
                // The bomb's own slot was locked above, so it is skipped here.
                if (slot == null || slot.isLocked || null == slot.block)
                {
                    continue;
                }

                if (slot.block.Id != detonationId || slot.block.IsLocked)
                {
                    continue;
                }
                // Locking the slot makes DetonateSlot and later passes skip this block.
                slot.isLocked = true;
                Block bomb = slot.block;
                bomb.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, bomb.Position + Vector3.forward * UIDepthDefinition.BombGlow);
                bomb.BombGlow.transform.parent = bomb.sprite.transform;
                bomb.EnableShake(true, 5f, -1);
            }
        }
    }
}
