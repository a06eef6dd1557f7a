/*
 * Lets the player pick a number of blocks, then breaks them in waves in which each broken block
 * can pass the break to one random neighbour. Activation reads a mode and a pick count, and only
 * mode 1 clears state and subscribes to slot touches. OnTouchSlot collects picks into breakingList
 * and marks them. Once the count reaches zero, TickFunction alternates every 0.2 seconds between
 * building a group from the list, locking its slots and queuing neighbours, and handing that group
 * to a BlockRemover. The skill deactivates when a removal leaves the list empty.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_JET_NEIGHBOR_TRACE_RANDOM : Skill
    {
        /// <summary>
        /// Seconds between the build step and the removal step of each wave.
        /// </summary>
        private const float delayPerBlock = 0.2f;

        /// <summary>
        /// Only mode 1 sets up touch handling; other values return right after the params are read.
        /// </summary>
        private int mode;
        private int blockCount;
        private float delayTimer;
        /// <summary>
        /// Blocks to break in the next wave; filled by touches at first, then by the neighbours
        /// picked in each wave.
        /// </summary>
        private List<Block> breakingList = new List<Block>();
        private GameObject blockMarkVfx;

        /// <summary>
        /// Set when the last pick is made; until then TickFunction does nothing past the base tick.
        /// </summary>
        private bool enableBreaking;
        /// <summary>
        /// Waves built so far; while it is under 5, the neighbour search tries another neighbour
        /// after a rejected one.
        /// </summary>
        private int smartSearchCount;

        /// <summary>
        /// Group built in one step and destroyed in the next; null between waves.
        /// </summary>
        private Group destroyGroup;

        public Skill_SPP_JET_NEIGHBOR_TRACE_RANDOM(SkillProperties props, int level)
            : base(props, level)
        {
            blockMarkVfx = Resources.Load<GameObject>("Skills/Visual/SBS_SKILL00_CHAR_FOOD_HERO_052_BLOCK_RANK1");
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            mode = GetParam(Rank, 0).GetInt();
            blockCount = GetParam(Rank, 1).GetInt();

            if (1 != mode)
                return;

            breakingList.Clear();
            destroyGroup = null;
            enableBreaking = false;
            smartSearchCount = 0;

            Stage.Current.Board.InputEnabled = true;

            Hud.Instance.darkField.gameObject.SetActive( false );

            Stage.Current.Logic.TouchSlotEvent += OnTouchSlot;
        }

        protected override void Deactivate()
        {
            // Slots of a group that was built but not yet destroyed are still locked; this
            // releases them.
            if (null!=destroyGroup)
            {                
                for (int i = 0; i < destroyGroup.blocks.Count; i++)
                {
                    BlockInfo info = destroyGroup.blocks[i];

                    if (info!=null && info.slot!=null)
                        info.slot.isLocked = false;
                }
            }

            Stage.Current.Logic.TouchSlotEvent -= OnTouchSlot;

            base.Deactivate();
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            if (!enableBreaking)
                return;

            // Each tick that finds the timer run out performs one step and rearms the timer.
            if (delayTimer>0)
            {
                delayTimer -= dt;
                return;
            }

            delayTimer = delayPerBlock;

            // First step of a wave. Walking from the end lets each entry be removed in place, and
            // neighbours appended during the loop sit past the current index, so they wait for the
            // next wave.
            if (null==destroyGroup)
            {
                destroyGroup = new Group();
                destroyGroup.id = BlockId.NULL;
                destroyGroup.blocks = new List<BlockInfo>();

                for (int i = breakingList.Count-1; i >= 0; i--)
                {
                    Block block = breakingList[i];
                    breakingList.RemoveAt(i);

                    if (null==block || null==block.Slot)
                        continue;

                    List<HexCoord> neighbors = HexUtils.GetNeighbours(block.Slot.hc, 1, true);

                    Block neighborBlock = null;

                    // Draws neighbours at random without repeats, one removed per pass. In the
                    // first five waves an unusable slot is skipped and another is tried. After
                    // that, the first unusable draw ends the search, so the block may pass on
                    // nothing.
                    for (int j = neighbors.Count-1; j >= 0; j--)
                    {
                        int randIndex = UnityEngine.Random.Range(0,neighbors.Count);
                        Slot slot = Stage.Current.Board.GetSlot(neighbors[randIndex]);
                        neighbors.RemoveAt(randIndex);

                        if (null==slot || slot.isLocked || null==slot.block || !slot.block.CanDetonate || slot.block.IsLocked)
                        {
                            if (smartSearchCount<5)
                                continue;

                            break;
                        }

                        neighborBlock = slot.block;
                        break;
                    }

                    if (null!=neighborBlock)
                        breakingList.Add(neighborBlock);

                    // Gives the block a random clear priority from the stage's generator, starting
                    // at 2.
                    block.ClearPriority = Stage.Current.Rand.RangeInt(2,100000);
                    destroyGroup.blocks.Add(new BlockInfo( block.Slot, 0.0f ));
                    // Locking the slot keeps touches and later neighbour searches from choosing
                    // this block again.
                    block.Slot.isLocked = true;

                    GameObject blockVisual = SpawnBlockVisual (Rank);
                    blockVisual.transform.position = block.Position;

                    AudioUtils.FireCustomEvent("BlockCrack");
                    AudioUtils.FireCustomEvent("BlockTapDark");
                    AudioUtils.FireCustomEvent("CriticalAttackDark");
                }

                // Counted once per built wave, not per block.
                smartSearchCount ++;                
            }
            else
            {
                // Second step: queues the wave for removal; if no neighbours were queued, the
                // chain ends here.
                Destroy(destroyGroup);
                destroyGroup = null;

                if (breakingList.Count<=0)
                {
                    enableBreaking = false;
                    Deactivate();
                }
            }            
        }

        private void OnTouchSlot( Slot slot )
        {
            if (blockCount<=0)
                return;

            Board board = Stage.Current.Board;
            // The touch is ended as a drag before any check, so it ends even when the slot is
            // rejected below.
            board.InputState = BoardInputState.Drag;
            board.EndDragInput();

            if (null==slot || slot.isLocked || null==slot.block)
                return;

            Block block = slot.block;

            // Blocks that cannot detonate, locked blocks and blocks already picked are ignored and
            // do not use up a pick.
            if (!block.CanDetonate || block.IsLocked || breakingList.Contains(block))
                return;

            SelectBlock( block );
            breakingList.Add(block);            
            blockCount --;

            // Last pick: arms the timer so the first wave is built 0.2 s later, and hides the
            // hint.
            if (blockCount<=0)
            {
                delayTimer = delayPerBlock;
                enableBreaking = true;
                ShowHint(false);
            }
            else
            {
                UpdateHint(Rank, mode, blockCount);
            }
        }

        private void SelectBlock( Block block )
        {
            // Spawn visual
            GameObject visual = ObjectPool.Instance.SpawnObject( blockMarkVfx, block.Position );
            visual.particleSystem.Play();
            // Parenting the mark to the block makes the mark follow the block.
            visual.transform.parent = block.transform;            
        }

        private void Destroy(Group group)
        {
            List<Group> groups = new List<Group>();
            groups.Add(group);

            BlockRemover remover = new BlockRemover();
            // Removes the single group with the NO_SORT option and a factor of 1.0.
            remover.Initialize(groups, false, 1.0f, BlockRemover.Options.NO_SORT);
            
            Stage.Current.Board.AddBlockRemover(remover);
        }
    }
}
