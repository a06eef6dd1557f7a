/*
 * Hides a secret door or key under one board hex and reveals it when a block on that hex is
 * removed. Initialize subscribes to the stage logic's block-removed event. Set chooses key or
 * door, whether the new block drops in through its column, and the door's target stage. The first
 * removal that qualifies allocates the reveal block, unsubscribes and marks the element done,
 * which Tick then reports. Explode ends the element the same way but shows a vanish effect
 * instead.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class StageHiddenDoor : StageElement
	{
        public SpriteRenderer doorVisual;
        public SpriteRenderer keyVisual;
        private bool IsKey;
        private bool DropBlock;
        private TelreVo.Game.Shared.eStageId ToStageId;

        /// <summary>
        /// This becomes true once the block is revealed or the element explodes, and Tick returns
        /// it so the element finishes then.
        /// </summary>
        private bool IsDone { get; set; }

        public override void Initialize(params object[] args)
        {
            base.Initialize();

            this.IsDone = false;

            base.gameObject.SetActive(true);

            this.PersistOnStageDone = true;
            this.AutoRemoveByTick = false;

            Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
        }

        public void Set(bool is_key, bool drop_block, eStageId to_stage_id)
        {
            this.IsKey = is_key;
            this.DropBlock = drop_block;

            this.doorVisual.gameObject.SetActive(!this.IsKey);
            this.keyVisual.gameObject.SetActive(this.IsKey);

            ToStageId = to_stage_id;
        }

        public override void Shutdown()
        {
            // Removing a handler that is not subscribed does nothing, so this call is harmless
            // after OnBlockRemoved or Explode has already unsubscribed.
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }

        public override bool Tick(float dt)
        {
            return this.IsDone;
        }

        public void Explode()
        {
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;

            this.IsDone = true;

            var pos = transform.position;
            pos.z = UIDepthDefinition.IceBreakParticle;
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.secretDoorDisappear, pos);
        }

        private void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
		{
			var hitHc = HexUtils.WorldToHex(block.Position);
			// Only removals on this element's own hex count.
			if (hitHc != Hc || null == block)
			{
				return;
			}

			// A locked block does not trigger the reveal and leaves the subscription in place.
			if (block.IsLocked)
			{
				return;
			}

			var slot = Stage.Current.Board.GetSlot(Hc);

			if (slot != null)
			{
				if (!IsKey)
				{
                    BlockType blockType = BlockType.BTY_SECRET_DOOR;
                    var blockProps = BlockProperties.Create(blockType) as BlockProps_BTY_SECRET_DOOR;
                    // The door block carries the target stage given to Set.
                    blockProps.StageId = ToStageId;

                    var door = BlockPool.Instance.Allocate(blockType, 0, slot.Position, blockProps);

                    // Without dropping, the reveal block goes straight into the slot; with
                    // dropping it is queued on column Hc.q.
                    if (!DropBlock)
                    {
                        slot.block = door;
                        slot.block.Slot = slot;
                    }
                    else
                    {
                        Stage.Current.Logic.AddPendingBlockToColumn(Hc.q, door);
                    }
				}
				else
				{
                    BlockType blockType = BlockType.BTY_KEY;
                    var blockProps = BlockProperties.Create(blockType);

                    var key = BlockPool.Instance.Allocate(blockType, 0, slot.Position, blockProps);

                    if (!DropBlock)
                    {
                        slot.block = key;
                        slot.block.Slot = slot;
                    }
                    else
                    {
                        Stage.Current.Logic.AddPendingBlockToColumn(Hc.q, key);
                    }
				}

                if (!DropBlock)
                {
                    // Sets unlockSlotOnFree on the first group entry at this hex. This is done
                    // only when the new block was placed directly in the slot.
                    foreach (var blockInfo in group.blocks)
                    {
                        if (blockInfo.hc == hitHc)
                        {
                            blockInfo.unlockSlotOnFree = true;
                            break;
                        }
                    }
                }
            }

            // This is reached even when the slot is missing, so the element reacts to at most one
            // removal.
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
            IsDone = true;
		}
	}
}
