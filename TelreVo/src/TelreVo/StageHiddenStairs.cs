/*
 * Places a stairs marker on a hex. When a block on that hex is removed, the marker turns into a
 * secret-stairs block that carries a destination stage. Create positions it at the hex's world
 * position and depth, then Initialize picks the up or down sprite and subscribes to block
 * removals. With an unlock condition the marker starts inactive, and the condition's unlock event
 * arms a one-shot board-idle handler that shows it. OnBlockRemoved ignores removals while the
 * marker is inactive, so the stairs cannot trigger before they are revealed.
 */
using UnityEngine;

namespace TelreVo
{
    using Game.Shared;

    public class StageHiddenStairs : StageElement
    {
        public SpriteRenderer up;
        public SpriteRenderer down;

        private eStageId toStageId;
        private bool isDropBlock;
        private UnlockCondition unlockCon;

        private bool isHidden = false;
        private bool isDone = false;

        public static StageHiddenStairs Create(int q, int r, eStageId toStageId, bool isDropBlock, UnlockCondition unlockCon)
        {
            Vector3 pos = HexUtils.HexToWorld(q, r);
            pos.z = UIDepthDefinition.HiddenStairs;
            StageHiddenStairs se = (StageHiddenStairs)Stage.Current.AddElement(BlockPool.Instance.hiddenStairsTemplate, pos);
            se.Initialize(toStageId, isDropBlock, unlockCon);

            return se;
        }

        public void Initialize(eStageId toStageId, bool isDropBlock, UnlockCondition unlockCon)
        {
            isDone = false;

            isHidden = false;
            
            gameObject.SetActive(true);

            this.PersistOnStageDone = true;
            this.AutoRemoveByTick = false;

            this.toStageId = toStageId;
            this.isDropBlock = isDropBlock;
            this.unlockCon = unlockCon;

            // The sprite comes from the enum name. A destination whose name contains SECRET shows
            // the down sprite; any other shows the up sprite.
            bool isSecret = toStageId.ToString().Contains("SECRET");
            up.gameObject.SetActive(!isSecret);
            down.gameObject.SetActive(isSecret);

            if (null != unlockCon)
            {
                // Stays hidden until unlocked. isHidden lets Tick undo any reactivation before
                // then.
                gameObject.SetActive(false);
                isHidden = true;
                unlockCon.UnlockEvent += OnUnlocked;
            }

            Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
        }

        public override void Shutdown()
        {
            if (null != this.unlockCon)
            {
                this.unlockCon.UnlockEvent -= OnUnlocked;
            }
            // Detaches both handlers. Removing one that already detached itself does nothing.
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }

        public override bool Tick(float dt)
        {
            base.Tick(dt);

            // Keeps the marker inactive while it is hidden, even if something else activates the
            // object.
            if (isHidden && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }

            return isDone;
        }

        private void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
        {
            // While the marker is inactive, removals on its hex are ignored.
            if (!gameObject.activeSelf)
            {
                return;
            }

            HexCoord hc = HexUtils.WorldToHex(block.Position);

            if (hc != this.Hc)
            {
                return;
            }

            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;

            // isDone is set before the slot check, so the element finishes even when the hex has
            // no slot and no stairs block is made.
            this.isDone = true;

            Slot slot = Stage.Current.Board.GetSlot(Hc);

            if (null == slot)
            {
                return;
            }

            BlockType type = BlockType.BTY_SECRET_STAIRS;
            BlockId id = BlockId.BBS_SECRET_STAIRS_UP;

            // The props mark the block as a gimmick and carry the destination stage. The cast
            // depends on BlockProperties.Create returning the stairs props type for this block
            // type.
            BlockProps_BTY_SECRET_STAIRS props = (BlockProps_BTY_SECRET_STAIRS)BlockProperties.Create(type);

            props.isGimmick = true;
            props.StageId = toStageId;

            Block b = BlockPool.Instance.Allocate(type, id, slot.Position, props);

            // Without dropping, the block goes straight into the slot, and the matching entry in
            // the removal group is marked unlockSlotOnFree. With dropping, the block is queued for
            // this hex's column instead.
            if (!isDropBlock)
            {
                slot.block = b;
                for (int r = 0; r < group.blocks.Count; ++r)
                {
                    BlockInfo binfo = group.blocks[r];
                    if (binfo.hc == hc)
                    {
                        binfo.unlockSlotOnFree = true;
                        break;
                    }
                }
            }
            else
            {
                Stage.Current.Logic.AddPendingBlockToColumn(this.Hc.q, b);
            }
        }

        /// <summary>
        /// Showing the marker waits for the next board idle. The idle handler removes itself, so it
        /// runs only once.
        /// </summary>
        private void OnUnlocked()
        {
            Stage.Current.Logic.BoardIdleEvent += OnBoardIdle;
        }

        private void OnBoardIdle()
        {
            Stage.Current.Logic.BoardIdleEvent -= OnBoardIdle;

            gameObject.SetActive(true);
            isHidden = false;
        }
    }
}
