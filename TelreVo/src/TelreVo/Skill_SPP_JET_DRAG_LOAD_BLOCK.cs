/*
 * Lets the player tap or drag across hero element blocks, marking up to Count of them, and then
 * gives each one a match-streak bonus of Load. Marked blocks are locked so CanSelect rejects them,
 * and CheckIsDone adds them back into its total. When enough are marked, PlayVfxToSelectedBlock
 * plays a falling-character visual on each block and starts two timers. TickFunction runs
 * outroTimer first and applies the bonus when it expires, then runs delayTimer, then deactivates.
 * Deactivate unhooks the events and puts the block layer back at its usual depth.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo
{
    public partial class Skill_SPP_JET_DRAG_LOAD_BLOCK : Skill
    {
        private int blockCount;
        private int loadCount;
        private bool isDone;
        private Block dragBlock;
        private float delayTimer;
        private float outroTimer;
        private List<HeroBlock> availableBlocks = new List<HeroBlock>(40);
        private List<Block> selectedBlocks = new List<Block>(30);

        private Group tmpGroup;

        public Skill_SPP_JET_DRAG_LOAD_BLOCK(SkillProperties props, int level)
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

            this.blockCount = GetParam(Rank, (int)Skill_SPP_JET_DRAG_LOAD_BLOCK.Param.Count).GetInt();
            this.loadCount = GetParam(Rank, (int)Skill_SPP_JET_DRAG_LOAD_BLOCK.Param.Load).GetInt();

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

                HeroBlock heroBlock = block as HeroBlock;
                if (heroBlock == null)
                {
                    continue;
                }

                // Get only 1 instance of each blocks
                if (!this.availableBlocks.Contains(heroBlock))
                {
                    // A block reachable from more than one slot is counted once.
                    this.availableBlocks.Add(heroBlock);
                }
            }

            // Dont do anything if there is no normal blocks in the board
            if (this.availableBlocks.Count == 0)
            {
                this.isDone = true;
                return;
            }

            this.tmpGroup = new Group();
            this.tmpGroup.blocks = new List<BlockInfo>();

            // For example, Count 4 with 2 hero blocks drops the target to 2.
            if (this.blockCount > this.availableBlocks.Count)
            {
                this.blockCount = this.availableBlocks.Count;
            }

            stage.Board.InputEnabled = true;
            // Lifts the blocks to the skill-effect depth. ResetBoardPositionPos undoes this.
            BoardConfig.Instance.blocksAnchor.localPosition = Vector3.forward * UIDepthDefinition.SkillScreenVfx;
            stageLogic.SwapBlocksEvent -= this.OnSwapBlocks;
            stageLogic.SwapBlocksEvent += this.OnSwapBlocks;
            stageLogic.BeginDragBlockEvent -= this.OnBeginDragBlock;
            stageLogic.BeginDragBlockEvent += this.OnBeginDragBlock;

            this.delayTimer = 0f;
            this.outroTimer = 0f;
        }

        protected override void Deactivate()
        {
            Stage stage = Stage.Current;

            stage.Logic.SwapBlocksEvent -= this.OnSwapBlocks;
            stage.Logic.BeginDragBlockEvent -= this.OnBeginDragBlock;

            this.ResetBoardPositionPos();

            base.Deactivate();
        }

        public override void ForceDeactivate()
        {
            Stage stage = Stage.Current;
            stage.Board.EndDragInput();
            // On a forced exit the bonus is applied at once, with no visual or delay.
            this.AddLoadToSelectedBlock(); // So the target is not missed
            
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

            // Only HeroBlock instances can take the match-streak bonus.
            HeroBlock heroBlock = block as HeroBlock;
            if (heroBlock == null)
            {
                return false;
            }

            return true;
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            // delayTimer is not counted down while the outro runs. With the values set in
            // PlayVfxToSelectedBlock, the bonus lands after 0.5 s and deactivation comes about 1 s
            // later.
            if (this.outroTimer > 0)
            {
                this.outroTimer -= dt;
                if (this.outroTimer <= 0)
                {
                    this.AddLoadToSelectedBlock();
                }
                return;
            }

            if (this.delayTimer > 0) {
                this.delayTimer -= dt;
                return;
            }

            if (this.isDone) {
                this.Deactivate();
            }
        }

        private void AddSelectedBlock(Block block)
        {
            if (this.selectedBlocks.Contains(block)) {
                return;
            }

            this.selectedBlocks.Add(block);
            this.PlayBlockVisual(this.Rank, block);
            // Locking makes CanSelect reject the block, so it cannot be marked again.
            // AddLoadToSelectedBlock unlocks it.
            block.IsLocked = true;
        }

        private void PlayVfxToSelectedBlock()
        {
            this.delayTimer = 1f;
            this.outroTimer = 0.5f;
            // The board goes back to normal depth before the character visuals play.
            this.ResetBoardPositionPos();
            Hud.Instance.darkField.gameObject.SetActive(false);
            for (int i = 0; i < this.selectedBlocks.Count; i++)
            {
                Block block = this.selectedBlocks[i];
                if (block.Slot == null)
                { // Slot can sometimes be null here
                    continue;
                }

                HeroBlock heroBlock = block as HeroBlock;
                if (heroBlock == null)
                {
                    continue;
                }

                // The Sub-role template of the block's hero supplies both the visual and its rank.
                StageHero nextTemplate = CharacterPool.Instance.GetHeroTemplate(heroBlock.Id, CharacterRole.Sub);
                PlayCharFallVisual(nextTemplate, heroBlock.Position, nextTemplate.SkillLevelProps.VisualRank);
            }
        }

        private void AddLoadToSelectedBlock()
        {
            for (int i = 0; i < this.selectedBlocks.Count; i++)
            {
                Block block = this.selectedBlocks[i];
                if (block.Slot == null)
                { // Slot can sometimes be null here
                    continue;
                }

                HeroBlock heroBlock = block as HeroBlock;
                if (heroBlock == null)
                {
                    continue;
                }

                // Each marked hero gets loadCount of match-streak bonus and is unlocked. The list
                // is then cleared, so a later call adds nothing.
                heroBlock.AddMatchStreakBonus(this.loadCount, true, true);
                block.IsLocked = false;
            }

            this.selectedBlocks.Clear();
        }

        private void CheckIsDone()
        {
            Stage stage = Stage.Current;

            // find the maximum count available for our drag 
            int maxCountAvailable = 0;
            for (int i = 0; i < stage.Board.activeSlots.Count; i++)
            {
                Slot slot = stage.Board.activeSlots[i];
                // Marked blocks are locked and fail CanSelect, so they are counted here directly.
                // With Count 3 and 3 heroes, after 2 marks the total is 1 selectable + 2 marked =
                // 3. Without this term it would be 1, and the skill would finish early.
                if (this.CanSelect(slot) || (slot.block != null && this.selectedBlocks.Contains(slot.block)))
                {
                    maxCountAvailable++;
                }
            }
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
                stage.Board.EndDragInput();
                this.PlayVfxToSelectedBlock();

                this.isDone = true;
            }
        }

        private void ResetBoardPositionPos()
        {
            Stage stage = Stage.Current;

            BoardConfig.Instance.blocksAnchor.localPosition = Vector3.zero;

            for (int i = 0; i < stage.Board.activeSlots.Count; i++)
            {
                Slot slot = stage.Board.activeSlots[i];
                Block block = slot.block;
                if (block == null) {
                    continue;
                }

                // Blocks may have been left with a nonzero z while lifted. This resets each one to
                // z 0.
                Vector3 localPos = block.transform.localPosition;
                localPos.z = 0;
                block.transform.localPosition = localPos;
            }
        }
    }
}
