/*
 * Lets the player move a limited number of blocks while automatic matching is off, then turns
 * matching back on and multiplies the score of the groups that match right afterwards. Activation
 * reads the move count and multiplier for the current rank, enables input, hides the dark field,
 * and subscribes to the end-of-drag and pre-match events. Each finished drag spends one move.
 * After the last move, matching resumes and TickFunction counts down a short delay before
 * deactivating. While moves remain, every tick sets the crack display on each block of the board's
 * groups.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_JET_LOCK : Skill
    {            
        /// <summary>
        /// Drags the player may still make; counted down in OnEndDragBlocks.
        /// </summary>
        private int blocksLeft;
        /// <summary>
        /// Factor applied to each group's character score once the moves are spent.
        /// </summary>
        private int multiplier;
        private bool isDone;
        /// <summary>
        /// Seconds left after the last move before Deactivate; counted down in TickFunction.
        /// </summary>
        private float doneDelay;

        public Skill_SPP_JET_LOCK(SkillProperties props, int level)
            : base(props, level)
        {
            blocksLeft = 0;
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            this.isDone = false;
            // Param 0 is the move count and param 1 the multiplier, both looked up by the current
            // rank.
            this.blocksLeft = GetParam(Rank, 0).GetInt();
            this.multiplier = GetParam(Rank, 1).GetInt();

            Stage stage = Stage.Current;
            StageLogic logic = stage.Logic;

            stage.Board.InputEnabled = true;

            logic.IsBlockMatchingEnabled = false;

            Hud.Instance.darkField.gameObject.SetActive( false );

            // Removing before adding keeps a repeated activation from registering the handler
            // twice.
            logic.EndDragBlockEvent -= OnEndDragBlocks;
            logic.EndDragBlockEvent += OnEndDragBlocks;

            stage.Board.GroupPreMatchedEvent -= OnGroupPreMatchedEvent;
            stage.Board.GroupPreMatchedEvent += OnGroupPreMatchedEvent;
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            if (!IsActive)
                return;

            // After the last move, ticks only count down the delay; for example, 0.5 s at 60 fps
            // takes about 30 ticks.
            if (isDone)
            {
                if (doneDelay > 0)
                {
                    doneDelay -= dt;

                    if (doneDelay <= 0)
                        Deactivate();
                }

                return;
            }
                
            List<Group> groups = Stage.Current.Board.BoardGroups;
            // Passes true for each block in a group of four or more blocks and false for smaller
            // groups.
            for (int i = 0; i < groups.Count; i++)
                for (int j = 0; j < groups[i].blocks.Count; j++)
                    groups[i].blocks[j].block.ShowCrack( groups[i].blocks.Count > 3 );
        }

        protected override void Deactivate()
        {
            Stage stage = Stage.Current;            

            RemoveScreenBorderVisual();

            stage.Logic.IsBlockMatchingEnabled = true;

            stage.Logic.SwapBlocksEvent -= OnEndDragBlocks;

            base.Deactivate();
        }

        private void OnEndDragBlocks(Slot toSlot)
        {
            if (!IsActive)
                return;

            Stage stage = Stage.Current;

            // A drag that ends off the board, on an empty slot, or after the moves are used costs
            // nothing.
            if (null==toSlot || null==toSlot.block || blocksLeft<=0)
                return;
            
            blocksLeft--;
            UpdateHint(Rank, blocksLeft);

            // Marks the currently touched block as modified by the skill.
            if (stage.Board.touchBlock!=null)
                stage.Board.touchBlock.wasSkillModified = true;

            // Matching is turned back on here, and the half-second delay keeps the skill active
            // while the resulting groups match before Deactivate.
            if (blocksLeft<=0)
            {
                doneDelay = 0.5f;
                isDone = true;
                stage.Logic.IsBlockMatchingEnabled = true;
            }
        }

        private void OnGroupPreMatchedEvent(List<Group> groups)
        {
            if (!IsActive)
                return;

            // The multiplier applies only to groups that match after the last move, during the
            // done delay; with multiplier 2, a group multiplier of 1.5 becomes 3.
            if (!isDone)
                return;

            for (int i = 0; i < groups.Count; i++)
                groups[i].CharBaseScoreMultipler *= multiplier;
        }
    }
}
