/*
 * Lets the player tap or drag across element blocks to mark up to Count of them, then clears all
 * the marked blocks together. ActivateFunction counts the distinct blocks that can detonate to
 * limit Count, stops blocks from falling and hooks the swap and begin-drag events. Unsubscribing
 * first keeps each handler registered once. Both handlers filter through CanSelect, add the block
 * and call CheckIsDone. Once enough are marked, CheckIsDone explodes them through one BlockRemover
 * and sets isDone, so the next TickFunction deactivates. ForceDeactivate explodes whatever is
 * already marked.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo
{
    public partial class Skill_SPP_JET_DRAG_BLOCK : Skill
    {
        private int blockCount;
        private bool isDone;
        private Block dragBlock;
        /// <summary>
        /// Used only to limit blockCount to the number of distinct blocks that can detonate.
        /// </summary>
        private List<Block> availableBlocks = new List<Block>(40);
        private List<Block> selectedBlocks = new List<Block>(30);

        private Group tmpGroup;

        public Skill_SPP_JET_DRAG_BLOCK(SkillProperties props, int level)
			: base(props, level)
		{
            this.blockCount = 0;
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();
            
            this.availableBlocks.Clear();
            this.selectedBlocks.Clear();
            this.isDone = false;

            this.blockCount = GetParam(Rank, (int)Skill_SPP_JET_DRAG_BLOCK.Param.Count).GetInt();

            Stage stage = Stage.Current;
            StageLogic stageLogic = stage.Logic;

            // Prepare available blocks
            for (int i = 0; i < stage.Board.Slots.Length; i++)
            {
                Slot slot = stage.Board.Slots[i];
                if (slot == null || slot.isLocked) {
                    continue;
                }

                Block block = slot.block;
                if (block == null || !block.CanDetonate) {
                    continue;
                }

                // Get only 1 instance of each blocks
                if (!this.availableBlocks.Contains(block))
                {
                    this.availableBlocks.Add(block);
                }
            }

            // Dont do anything if there is no normal blocks in the board
            if (this.availableBlocks.Count == 0)
            {
                // With nothing to select, isDone makes the next TickFunction deactivate at once.
                this.isDone = true;
                return;
            }

            this.tmpGroup = new Group();
            this.tmpGroup.blocks = new List<BlockInfo>();

            // For example, Count 5 with 3 candidate blocks drops the target to 3.
            if (this.blockCount > this.availableBlocks.Count)
            {
                this.blockCount = this.availableBlocks.Count;
            }

            stage.Board.InputEnabled = true;
            stage.Board.BlockFallingEnabled = false;
            BlockPool.Instance.blocksParentTransform.localPosition = new Vector3(0, 0, -51f);
            stageLogic.SwapBlocksEvent -= this.OnSwapBlocks;
            stageLogic.SwapBlocksEvent += this.OnSwapBlocks;
            stageLogic.BeginDragBlockEvent -= this.OnBeginDragBlock;
            stageLogic.BeginDragBlockEvent += this.OnBeginDragBlock;
        }

        protected override void Deactivate()
        {
            Stage stage = Stage.Current;

            stage.Logic.SwapBlocksEvent -= this.OnSwapBlocks;
            stage.Logic.BeginDragBlockEvent -= this.OnBeginDragBlock;

            BoardConfig.Instance.blocksAnchor.localPosition = Vector3.zero;
            stage.Board.BlockFallingEnabled = true;

            base.Deactivate();
        }

        public override void ForceDeactivate()
        {
            Stage stage = Stage.Current;
            stage.Board.EndDragInput();
            ExplodeSelectBlocks(); // So the target is not missed

            this.isDone = true;

            base.ForceDeactivate();
        }

        // Event will be fired whenever our touch/drag is begin. Regardless we touch a block or not
        private void OnBeginDragBlock(Slot slot) {
            if (!this.IsActive) {
                return;
            }

            // slot can be null, example : when we touch outside the board
            this.dragBlock = slot != null ? slot.block : null;

            if (!this.CanSelect(slot)) {
                return;
            }

            AudioUtils.FireCustomEvent("SkillKoalaTap");
            this.AddSelectedBlock(this.dragBlock);
            this.CheckIsDone();
        }

        // swap will be fired whenever there is 2 blocks swapped, even not due to touch
        private void OnSwapBlocks(Slot toSlot) {
            if (!this.IsActive) {
                return;
            }

            if (!this.CanSelect(toSlot)) {
                return;
            }

            AudioUtils.FireCustomEvent("SkillKoalaTap");
            this.AddSelectedBlock(toSlot.block);
            this.CheckIsDone();
        }

        /// <summary>
        /// Accepts only unlocked element blocks that can detonate and are not bombs of either kind.
        /// </summary>
        private bool CanSelect(Slot slot)
        {
            if (null == slot || null == slot.block) {
                return false;
            }

            Block block = slot.block;

            if (!block.CanDetonate || block.IsLocked) {
                return false;
            }

            if (!StageLogic.IsElementBlockId(block.Id)) {
                // Only allows PP, JET, FEV, MUSH, SUN
                return false;
            }

            if (BombHelper.IsBomb(block.Type) || BombHelper.IsNonDetonateableBomb(block.Type))
            {
                return false;
            }

            return true;
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            if (this.isDone) {
                this.Deactivate();
            }
        }

        private void AddSelectedBlock(Block block)
        {
            // Dragging back over a block already marked does not count it twice or replay its
            // visual.
            if (this.selectedBlocks.Contains(block)) {
                return;
            }

            this.selectedBlocks.Add(block);
            this.PlayBlockVisual(this.Rank, block);
        }

        private void ExplodeSelectBlocks()
        {
            for (int i = 0; i < this.selectedBlocks.Count; i++)
            {
                Block block = this.selectedBlocks[i];
                if (block.Slot == null) { // Slot can sometimes be null here
                    continue;
                }

                // Each marked block goes into tmpGroup through its current slot. tmpGroup is
                // created in ActivateFunction.
                this.tmpGroup.blocks.Add(new BlockInfo(block.Slot));

                // Set the visual
                Transform vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, block.Position).transform;
			    vfx.localScale = Vector3.one * 1f;
            }

            BlockRemover blockRemover = this.CreateRemover(this.tmpGroup);
            Stage.Current.Board.AddBlockRemover(blockRemover);

            this.selectedBlocks.Clear();
        }

        private void CheckIsDone()
        {
            Stage stage = Stage.Current;

            // find the maximum count available for our drag 
            int maxCountAvailable = 0;
            // Marked blocks still pass CanSelect, so they stay in this total. The target shrinks
            // only when selectable blocks leave the board.
            for (int i = 0; i < stage.Board.activeSlots.Count; i++)
            {
                Slot slot = stage.Board.activeSlots[i];
                if (this.CanSelect(slot))
                {
                    maxCountAvailable++;
                }
            }
            // With Count 4 and only 2 selectable blocks left, 2 marks are enough to finish.
            int maxCount = Mathf.Min(maxCountAvailable, this.blockCount);

            for (int i = this.selectedBlocks.Count - 1; i >= 0; i--)
            {
                // We delete exploded blocks
                if (this.selectedBlocks[i] == null)
                {
                    this.selectedBlocks.RemoveAt(i);
                }
            }

            if (this.selectedBlocks.Count >= maxCount)
            {
                // The drag is ended before exploding, so further swap events cannot add blocks.
                stage.Board.EndDragInput();
                this.ExplodeSelectBlocks();

                this.isDone = true;
            }
        }

		private BlockRemover CreateRemover(Group group)
		{
			List<Group> groups = new List<Group>();
			groups.Add(group);

			BlockRemover remover = new BlockRemover();
			// One group holding every marked block, cleared with no sorting, waiting or delay.
			remover.Initialize(groups, false, 0f, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT);
			return remover;
		}
    }
}
