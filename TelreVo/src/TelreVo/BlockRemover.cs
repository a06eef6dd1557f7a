/*
 * Removes matched groups of blocks from the shared Stage.Current.Board one group at a time, spread
 * over frames by repeated Tick(dt) calls. Initialize must run first: it orders the groups, starts
 * any detonators, and turns the matched slots into highlighted, block-less slots. Tick counts a
 * timer down and walks the active group's blocks by blockIndex. Each block adds its own delay,
 * then the removal hooks on Board and Block fire. When the group's list is exhausted, Tick waits
 * on drag-match chances, hero targets and extra timers before it hides, frees and reports the
 * group and moves to the next. AppendMatchingBlocks can grow enabled groups mid-removal by
 * flood-filling same-id neighbours, which rewinds blockIndex and wakes an idle remover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class BlockRemover
    {
        /// <summary>
        /// Bit flags that may be combined; each one is tested with a mask, so several can be active
        /// at once.
        /// </summary>
        [Flags]
        public enum Options
        {
            NONE = 0,
            /// <summary>
            /// Skips the descending-id group sort in Initialize; detonator removers sort by
            /// distance regardless.
            /// </summary>
            NO_SORT = 1 << 0,
            /// <summary>
            /// Stops Tick and TickTimeBeforeFree from holding a finished group while its LastHero
            /// or LastMainSub still has a target; OnPreWaitGroupRemoved sets it automatically for
            /// charged groups.
            /// </summary>
            NO_WAIT = 1 << 1,
            /// <summary>
            /// Suppresses both the extraAppendTimer wait and the one-shot delayBeforeFree pause in
            /// Tick.
            /// </summary>
            NO_CLEAR_DELAY = 1 << 2,
            WAIT_FOR_COLOR_COMPLETE = 1 << 3,
            /// <summary>
            /// When set, Tick never frees the group on its own; it only recycles timerBeforeFree
            /// against durationBeforeFree, so the group stays put until the option is overridden.
            /// </summary>
            WAIT_BEFORE_FREE = 1 << 4,
        }

        public Options opt;
        /// <summary>
        /// Copy of the options given to Initialize, so RestoreOption can undo both OptionOverride
        /// and the NO_WAIT bit that OnPreWaitGroupRemoved adds.
        /// </summary>
        Options oldOpt;

        public float activeTimer = 0;
        public List<Group> groups;
        public Group activeGroup;
        public float timer;
        public float extraTime = 0;
        /// <summary>
        /// One-shot wait applied only after the last group's blocks are done; Tick zeroes it once
        /// it has been copied into timer.
        /// </summary>
        public float extraTimer = 0;
        /// <summary>
        /// One-shot wait used after blocks were appended from a drag; UpdateAppendWait sets it to
        /// 0.3 s and Tick consumes it.
        /// </summary>
        public float extraAppendTimer = 0;

        /// <summary>
        /// Index of the next group to activate, not the active one: Initialize and Tick
        /// post-increment it, so it equals groups.Count while the last group is active.
        /// </summary>
        private int groupIndex;
        /// <summary>
        /// Position of the next block to process in activeGroup.blocks; reset to 0 when a group
        /// starts or when blocks are appended.
        /// </summary>
        public int blockIndex;
        private float timeBetweenGroups;
        private float timeBetweenMatchStreaks;
        /// <summary>
        /// A negative value means no override: AppendBlock then falls back to 0.2 s per block.
        /// </summary>
        private float timeBetweenBlocks;

        public DamageMetadata meta;
        /// <summary>
        /// One-shot pause taken after MarkAsFree and before FreeGroup; it is 1 s when the group was
        /// charged and did jet damage.
        /// </summary>
        private float delayBeforeFree = 0;

        /// <summary>
        /// When false, Tick goes idle on the last group instead of freeing it, so freeing is left
        /// to an outside call.
        /// </summary>
        public bool syncToClear = false;
        /// <summary>
        /// With a value of zero, every match-streak step of a block runs inside the same Tick loop
        /// without waiting for another frame.
        /// </summary>
        static float DefaultTimeBetweenMatchStreaks = 0;
        /// <summary>
        /// Stagger between successive detonations started in Initialize.
        /// </summary>
        static float DelayBetweenDetonators = 0.25f;

        /// <summary>
        /// ClearedBlockCount at the last report to OnPreWaitGroupRemoved, so each report carries
        /// only the blocks cleared since the previous one.
        /// </summary>
        private int processedBlockCount = 0;

        /// <summary>
        /// Set once the active group has finished its blocks and entered the pre-free wait; it
        /// gates TickTimeBeforeFree and the first capture of durationBeforeFree.
        /// </summary>
        private bool beginFreeWait = false;
        public float activeGroupDuration { get; private set; }
        /// <summary>
        /// durationBeforeFree and timerBeforeFree feed NormalizedProgressToClear; the timer only
        /// advances while beginFreeWait is set.
        /// </summary>
        public float durationBeforeFree { get; private set; }
        public float timerBeforeFree { get; private set; }

        /// <summary>
        /// Slight enlargement applied to slot visuals of matched slots so they read as one
        /// connected shape.
        /// </summary>
        static Vector3 ConnectedSlotScale = new Vector3(1.05f, 1.05f, 1);

        /// <summary>
        /// Sorts groups by descending id because r is compared against l.
        /// </summary>
        static Comparison<Group> compareGroupsById = delegate (Group l, Group r)
        {
            return r.id.CompareTo(l.id);
        };

        static Comparison<BlockInfo> compareByClearPriority = delegate (BlockInfo l, BlockInfo r)
        {
            return l.clearPriority.CompareTo(r.clearPriority);
        };

        /// <summary>
        /// Puts blocks whose GameObject is inactive, i.e. already removed, ahead of active ones,
        /// and orders active ones by clearPriority. After an append rewinds blockIndex to 0, Tick
        /// can then step past removed blocks before it reaches new ones. Pairs with a missing block
        /// or GameObject compare equal.
        /// </summary>
        static Comparison<BlockInfo> compareByActiveThenPriority = delegate (BlockInfo l, BlockInfo r)
        {
            if (null == l.block || null == l.block.gameObject || (null == r.block) || null == r.block.gameObject)
            {
                return 0;
            }
            if (!l.block.gameObject.activeSelf && !r.block.gameObject.activeSelf)
            {
                return 0;
            }
            if (!l.block.gameObject.activeSelf)
            {
                return -1;
            }
            if (!r.block.gameObject.activeSelf)
            {
                return 1;
            }
            return l.clearPriority.CompareTo(r.clearPriority);
        };

        public bool IsDetonator { get; private set; }

        /// <summary>
        /// Prepares a removal run. Empty or null input marks the remover done immediately.
        /// Otherwise the groups are ordered, each group's blocks are sorted by clearPriority,
        /// detonators in NULL-id groups are triggered and taken out of their group, and every other
        /// block's slot is emptied and recoloured. Timers for the first group are then set. Groups
        /// must keep at least one block each for the detonator distance sort.
        /// </summary>
        public void Initialize(List<Group> groupsToRemove, bool isDetonator, float timeBetweenGroups = 0.25F, Options opt = Options.NONE)
        {
            IsDetonator = isDetonator;

            oldOpt = this.opt = opt;
            if (groupsToRemove == null || groupsToRemove.Count == 0)
            {
                activeGroup = null;
                IsDone = true;
                return;
            }

            groups = groupsToRemove;
            timeBetweenMatchStreaks = DefaultTimeBetweenMatchStreaks;
            timeBetweenBlocks = -1;

            if (IsDetonator)
            {
                // For detonators, groups are ordered by squared distance from the first block of
                // the first group, so clearing spreads outward from that point.
                if (groups != null && groups.Count > 0 && groups[0].blocks != null && groups[0].blocks.Count > 0 && groups[0].blocks[0].block != null)
                {
                    Vector3 centerPos = groups[0].blocks[0].block.Position;
                    groups.Sort((Group l, Group r) =>
                        {
                            float distL = (l.blocks[0].block.Position - centerPos).sqrMagnitude;
                            float distR = (r.blocks[0].block.Position - centerPos).sqrMagnitude;
                            return distL.CompareTo(distR);
                        }
                    );
                }
                timeBetweenMatchStreaks = 0;
            }
            else
            {
                if ((opt & Options.NO_SORT) != Options.NO_SORT)
                {
                    // Sort the groups by block type so special stuff
                    // always get cleared first
                    groups.Sort(compareGroupsById);
                }
            }

            Board board = Stage.Current.Board;

            groupIndex = 0;
            blockIndex = 0;
            activeGroup = groups[groupIndex++];
            // Example: with timeBetweenGroups 0.25 the first detonator fires after 0.5 s, the next
            // after 0.75 s, then 1.0 s.
            float detonateDelay = timeBetweenGroups + DelayBetweenDetonators;
            for (int i = 0; i < groups.Count; i++)
            {
                Group group = groups[i];
                group.isEnabled = true;
                group.matchStreakBonus = 0;

                group.blocks.Sort(compareByClearPriority);

                UpdateBlockConnections(group);

                board.OnGroupMatched(group);

                if (group.blocks == null)
                {
                    continue;
                }
                // Iterates backwards because detonator entries are removed with RemoveAt during
                // the loop.
                for (int j = group.blocks.Count - 1; j >= 0; j--)
                {
                    BlockInfo blockInfo = group.blocks[j];
                    if (blockInfo != null && blockInfo.block != null && blockInfo.block.Detonator != null)
                    {
                        BlockDetonator detonatorComp = blockInfo.block.Detonator;

                        // Only detonators in a NULL-id group that have not yet fired are started
                        // here. The slot is unlocked and the entry removed, so Tick never
                        // processes it as a normal block.
                        if (detonatorComp != null && !detonatorComp.HasDetonated && group.id == BlockId.NULL)
                        {
                            blockInfo.slot.isLocked = false;
                            blockInfo.block.Detonator.Detonate(blockInfo.slot, detonateDelay);
                            blockInfo.block.EnableShake(true, 15, -1);
                            detonateDelay += DelayBetweenDetonators;

                            float clearDelay = group.blocks[j].clearDelaySeconds;
                            int clearPriority = group.blocks[j].clearPriority;

                            group.blocks.RemoveAt(j);

                            // The block that moves into index j inherits the removed entry's delay
                            // and priority, so the clearing cadence stays the same; at index 0 or
                            // past the end nothing is copied.
                            if (j > 0 && j < group.blocks.Count)
                            {
                                group.blocks[j].clearDelaySeconds = clearDelay;
                                group.blocks[j].clearPriority = clearPriority;
                            }

                            continue;
                        }
                    }

                    // Detaches the block from its board slot while it stays visible, and paints
                    // the slot visual in the block's opaque colour. Any exception here is
                    // swallowed and the loop continues with the next block.
                    try
                    {
                        Slot slot = board.Slots[blockInfo.slot.index];
                        Block block = slot.block;

                        if (block != null)
                        {
                            block.AdditiveFlash(Color.gray * 0.5f, 0.4f, false, 2);
                            block.SetPossibleConnections(0);

                            slot.block = null;

                            Color color = block.GetColor();
                            color.a = 1;
                            slot.visual.SetColor(color);
                            slot.visual.SetScale(ConnectedSlotScale);

                            slot.visual.Show(true, false);
                            block.ShowCrack(!isDetonator);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            timer = 0;
            this.timeBetweenGroups = timeBetweenGroups;
            extraTime = 0;
            extraTimer = 0;
            activeTimer = 0;
            extraAppendTimer = 0;

            // The charged-and-jet-damage test looks only at the first group; AppendBlocksToGroup
            // can also set this delay later.
            if (activeGroup.WasCharged && activeGroup.DidJetDamage)
            {
                delayBeforeFree = 1;
            }
            else
            {
                delayBeforeFree = 0;
            }

            // Auto-matched groups start after a 0.4 s lead-in; otherwise the first block is
            // processed on the first Tick.
            if (activeGroup.isAutoMatch)
            {
                timer = 0.4f;
            }
            else
            {
                timer = 0;
            }

            // Charged groups and detonator runs are freed by this remover itself; other runs may
            // go idle on their last group instead.
            syncToClear = activeGroup.WasCharged || isDetonator;
            IsDone = false;

            beginFreeWait = false;
        }

        public bool IsDone { get; private set; }

        public bool IsIdle { get; set; }

        public BlockId ActiveId
        {
            get { return activeGroup != null ? activeGroup.id : BlockId.NULL; }
        }

        /// <summary>
        /// Clears the inter-group gap and extraTime; the countdown is cleared only when the remover
        /// is idle, so a running block delay is kept.
        /// </summary>
        public void Reset()
        {
            timeBetweenGroups = 0;
            extraTime = 0;
            if (IsIdle)
            {
                timer = 0;
            }
        }

        /// <summary>
        /// Overrides every queued block's delay with one value, and stores it for blocks appended
        /// later. Detonator removers and negative values only reset the stored value to -1 and
        /// leave existing delays as they are.
        /// </summary>
        public void SetTimeBetweenBlocks(float timeBetweenBlocks)
        {
            // when dealing with detonators, we never want to override
            if (IsDetonator || timeBetweenBlocks < 0)
            {
                this.timeBetweenBlocks = -1;
                return;
            }
            else
            {
                this.timeBetweenBlocks = timeBetweenBlocks;
            }
            for (int i = 0; i < groups.Count; i++)
            {
                Group group = groups[i];
                for (int j = 0; j < group.blocks.Count; j++)
                {
                    BlockInfo blockInfo = group.blocks[j];
                    blockInfo.clearDelaySeconds = timeBetweenBlocks;
                }
            }
        }

        /// <summary>
        /// Re-sorts only enabled groups; disabled groups keep their order.
        /// </summary>
        public void Sort()
        {
            foreach (Group group in groups)
            {
                if (!group.isEnabled)
                {
                    continue;
                }
                // sort blocks by clear priority
                group.blocks.Sort(compareByActiveThenPriority);
            }
        }

        /// <summary>
        /// True only when the last group is active (groupIndex already past it) and its blocks have
        /// all been walked; before Initialize or after the final group is released (activeGroup
        /// null) it is false.
        /// </summary>
        public bool AllGroupsDone()
        {
            return groupIndex == groups.Count && (activeGroup != null && blockIndex == activeGroup.blocks.Count);
        }

        /// <summary>
        /// Advances removal by dt. A block's delay is added to timer and then zeroed, so a block
        /// that must wait is retried next frame without its delay being added twice. Once the
        /// group's blocks are exhausted, the later checks in this method decide whether to wait,
        /// idle, free the group or start the next one.
        /// </summary>
        public void Tick(float dt)
        {
            if (IsIdle)
            {
                return;
            }
            // The pre-free progress timer advances even on frames where the main countdown is
            // still running.
            TickTimeBeforeFree(dt);
            timer -= dt;

            if (timer > 0)
            {
                return;
            }

            if (activeGroup == null)
            {
                return;
            }

            Board board = Stage.Current.Board;

            BlockInfo blockInfo = null;

            int blockClearedNum = 0;
            int matchStreakCount = 0;

            activeTimer += dt;
            activeGroup.OnGroupMatched();
            // Several blocks can clear in one frame as long as their delays keep timer at or below
            // zero; for example, with timer -0.1 and delays 0, 0, 0.3, two blocks clear and the
            // third waits.
            while (timer <= 0 && blockIndex < activeGroup.blocks.Count)
            {
                blockInfo = activeGroup.blocks[blockIndex];
                timer += blockInfo.clearDelaySeconds;

                blockInfo.clearDelaySeconds = 0;

                Block block = blockInfo.block;
                if (block != null)
                {
                    block.ShowCrack(true);
                }

                // blockIndex is not advanced here, so the same block is picked up again once the
                // countdown expires.
                if (timer > 0)
                {
                    return; // wait until next tick
                }

                // if our block doesn't exist, skip it completely
                if (block == null || null == block.gameObject)
                {
                    blockIndex++;
                    continue;
                }

                // An active block is being removed for the first time. In detonator runs only hero
                // blocks add to the group's counts. If its streak bonus differs from the recorded
                // one, the index is held so the inactive branch below can play the streak steps.
                if (block.gameObject.activeSelf)
                {
                    blockClearedNum++;
                    if (!IsDetonator)
                    {
                        activeGroup.ClearedBlockCount++;
                        activeGroup.ClearedMainBlockCount++;
                    }
                    else
                    {
                        if (blockInfo.type == BlockType.BTY_HERO)
                        {
                            activeGroup.ClearedBlockCount++;
                            activeGroup.ClearedMainBlockCount++;
                        }
                    }

                    blockInfo.clearedIndex = activeGroup.ClearedMainBlockCount;

                    block.RemoveSequenceIndex = blockIndex + 1;
                    board.OnBlockRemoved(activeGroup, block, meta);
                    block.OnRemoved(activeGroup, blockIndex + 1, matchStreakCount);
                    // Blocks flagged DestroyOnFree are deactivated now; others stay visible until
                    // FreeGroup returns them to the pool.
                    block.gameObject.SetActive(!block.DestroyOnFree);
                    blockInfo.slot.visual.ShowBg(!block.DestroyOnFree);

                    // check if next block will require a delay since it
                    // can be a match streak unlocker
                    if (blockInfo.matchStreakBonus != block.MatchStreakBonus)
                    {
                        // apply delay
                        timer += timeBetweenMatchStreaks;
                    }
                    else
                    {
                        blockIndex++;
                    }
                }
                else
                {
                    // An already-removed block with pending streak bonus plays one streak step per
                    // pass, and the index moves on only once blockInfo.matchStreakBonus equals the
                    // block's value. Example: a gap of 2 gives two OnRemovedMatchStreak calls on
                    // the same block.
                    bool hasMatchStreak = blockInfo.matchStreakBonus != block.MatchStreakBonus;
                    if (hasMatchStreak)
                    {
                        matchStreakCount++;

                        // apply match streak delay
                        activeGroup.ClearedBlockCount++;
                        blockInfo.matchStreakBonus++;
                        activeGroup.matchStreakBonus++;
                        timer += DefaultTimeBetweenMatchStreaks;

                        block.OnRemovedMatchStreak(activeGroup, blockClearedNum, matchStreakCount);
                    }
                    else
                    {
                        blockIndex++;
                    }
                }

                UpdateBlockConnections(activeGroup);

                // Can fire more than once per group when appends rewind blockIndex. Example: 5
                // blocks cleared reports 5; after 3 appended blocks clear the count is 8, and 3 is
                // reported.
                if (blockIndex == activeGroup.blocks.Count)
                {
                    OnPreWaitGroupRemoved(activeGroup, IsDetonator, activeGroup.ClearedBlockCount - processedBlockCount);
                    processedBlockCount = activeGroup.ClearedBlockCount;
                }
            }

            // The steps below run only after every block of the active group has been walked.
            if (blockIndex < activeGroup.blocks.Count)
            {
                return;
            }

            // check if the current move has potential matches,
            // if so, then pause the last match's processing
            if (UpdateMatchChance(board))
            {
                return;
            }

            // Unless NO_WAIT is set, the group is held while its last hero or main sub block still
            // has a target; TickTimeBeforeFree keeps the progress timer at zero meanwhile.
            if ((opt & Options.NO_WAIT) != Options.NO_WAIT)
            {
                if (activeGroup.LastHero != null && activeGroup.LastHero.Target != null )
                {
                    if (activeGroup.SquadLeader == null)
                    {
                        SetLastBlockLabel(blockInfo);
                    }
                    return;
                }
                else if (activeGroup.LastMainSub != null && activeGroup.LastMainSub.Target != null)
                {
                    return;
                }
            }

            // durationBeforeFree is captured only on the first frame of the wait, so progress is
            // measured against the initial extra timers.
            if (!beginFreeWait)
            {
                durationBeforeFree = extraTimer + extraAppendTimer;
            }
            beginFreeWait = true;
            
            UpdateAppendWait(activeGroup, board);

            // Each of these waits is consumed once: the value moves into timer and is zeroed, and
            // the checks run again after it expires.
            if (extraTimer > 0 && groupIndex == groups.Count)
            {
                // we only want the extra wait if it is the last group
                timer = extraTimer;
                extraTimer = 0;
                return;
            }

            if (extraAppendTimer > 0 && (opt & Options.NO_CLEAR_DELAY) != Options.NO_CLEAR_DELAY)
            {
                // any case where the block is appended we do want to wait
                timer = extraAppendTimer;
                extraAppendTimer = 0;
                return;
            }
            else if( !activeGroup.isAutoMatch && extraTimer > 0 && groupIndex == groups.Count && ( opt & Options.WAIT_FOR_COLOR_COMPLETE) == Options.WAIT_FOR_COLOR_COMPLETE)
            {
                timer = extraTimer;
                extraTimer = 0;
                return;
            }

            // Last group with syncToClear false: the remover idles and leaves the group unfreed.
            if (!syncToClear && groupIndex == groups.Count)
            {
                // we can idle here instead of freeing since
                // we don't need to call anything else after
                // since sync clear is false, we will call
                // free blocks after the color anims done
                IsIdle = true;
                return;
            }

            if ((opt & Options.WAIT_BEFORE_FREE) == Options.WAIT_BEFORE_FREE)
            {
                if (timerBeforeFree >= durationBeforeFree)
                {
                    timerBeforeFree = 0;
                    durationBeforeFree = board.removerList.GlobalRemoverExtraTimer;
                }

                return;
            }

            if (activeGroup.isEnabled)
            {
                activeGroup.isEnabled = false;
            }

            // A non-NULL group whose list is empty stays active here and is never freed by this
            // path.
            if (activeGroup.blocks.Count == 0 && activeGroup.id != BlockId.NULL)
            {
                return;
            }

            // Slot visuals are hidden before the optional delay, so the delay runs with the
            // highlight already gone; when the pause is taken, this is repeated on the next pass.
            MarkAsFree(activeGroup);

            if (delayBeforeFree > 0 && (opt & Options.NO_CLEAR_DELAY) != Options.NO_CLEAR_DELAY)
            {
                timer = delayBeforeFree;
                delayBeforeFree = 0;
                return;
            }

            // After freeing, the next group starts after timeBetweenGroups, or the run ends and
            // both IsDone and IsIdle are set; the board is told about the finished group either
            // way.
            FreeGroup(activeGroup);

            Group previousGroup = activeGroup;

            if (groupIndex < groups.Count)
            {
                activeGroup = groups[groupIndex++];
                blockIndex = 0;
                timer = timeBetweenGroups;
                processedBlockCount = 0;
            }
            else
            {
                activeGroup = null;
                IsDone = true;
                IsIdle = true;
            }

            board.OnGroupRemoved(previousGroup, IsDetonator);
        }

        /// <summary>
        /// Accumulates time spent in the pre-free wait, but resets it to zero on any frame where a
        /// hero or main sub target is still pending and NO_WAIT is not set.
        /// </summary>
        private void TickTimeBeforeFree(float dt)
        {
            if (!beginFreeWait)
            {
                return;
            }

            if ((opt & Options.NO_WAIT) != Options.NO_WAIT)
            {
                if (activeGroup.LastHero != null && activeGroup.LastHero.Target != null)
                {
                    timerBeforeFree = 0;
                    return;
                }
                else if (activeGroup.LastMainSub != null && activeGroup.LastMainSub.Target != null)
                {
                    timerBeforeFree = 0;
                    return;
                }
            }

            timerBeforeFree += dt;
        }

        /// <summary>
        /// Fills durationBeforeFree from the two extra timers only when no duration has been
        /// recorded yet.
        /// </summary>
        private void ResolveTotalDurationBeforeFree()
        {
            if (durationBeforeFree > 0)
            {
                return;
            }
            durationBeforeFree = extraTimer;
            durationBeforeFree += extraAppendTimer;
        }

        /// <summary>
        /// Returns 0 when no wait duration is known; otherwise the fraction elapsed, clamped to
        /// 0..1. Example: 0.15 s into a 0.3 s wait gives 0.5.
        /// </summary>
        public float NormalizedProgressToClear()
        {
            if (durationBeforeFree == 0)
            {
                return 0;
            }

            return Mathf.Clamp01(timerBeforeFree / durationBeforeFree);
        }

        /// <summary>
        /// True when the player's current drag is of the same block id and touches a slot of the
        /// active group, so the group is kept open for a possible append.
        /// </summary>
        private bool UpdateMatchChance(Board board)
        {
            if (board.dragGroup.Id != activeGroup.id)
            {
                return false;
            }

            for (int i = 0; i < activeGroup.blocks.Count; ++i)
            {
                BlockInfo blockInfo = activeGroup.blocks[i];
                if (board.dragGroup.IsSlotNeighbour(blockInfo.slot))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to grow every group from the board; returns true if at least one block joined any
        /// group. Returns false with a warning before Initialize has supplied groups.
        /// </summary>
        public bool AppendMatchingBlocks(Board board, DragGroup dragGroup)
        {
            if (groups == null)
            {
                Debug.LogWarning("Should not be null here! Trying to catch this error");
                return false;
            }

            bool blockAppended = false;
            for (int i = 0; i < groups.Count; i++)
            {
                Group group = groups[i];
                int appendedCount = AppendBlocksToGroup(group, board, dragGroup);
                if (appendedCount > 0)
                {
                    blockAppended = true;
                }
            }
            return blockAppended;
        }


        /// <summary>
        /// Replaces all options until RestoreOption puts back the set given to Initialize.
        /// </summary>
        public void OptionOverride(Options option)
        {
            opt = option;
        }

        public void RestoreOption()
        {
            opt = oldOpt;
        }

        /// <summary>
        /// Only enabled groups are searched, and an entry whose block was already freed does not
        /// count.
        /// </summary>
        public bool ContainsBlock(HexCoord hc)
        {
            foreach (Group group in groups)
            {
                if (!group.isEnabled)
                {
                    continue;
                }

                var bi = group.GetBlockInfo(hc);
                if (bi != null && bi.block != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Forwards the count of newly cleared blocks to the board; charged groups then switch on
        /// NO_WAIT for the rest of the run unless RestoreOption resets it.
        /// </summary>
        private void OnPreWaitGroupRemoved(Group group, bool detonator, int blocksCleared)
        {
            Board board = Stage.Current.Board;
            board.OnGroupBlocksRemoved(group, detonator, blocksCleared);
            if (group.WasCharged)
            {
                opt |= Options.NO_WAIT;
            }
        }

        /// <summary>
        /// Charged or bomb groups cancel all extra waits and force syncToClear so they free
        /// immediately. Drag-appended groups that gained blocks since the last check get a 0.3 s
        /// wait. lastAppendedBlockCount is cleared so the wait is granted only once per append.
        /// </summary>
        private void UpdateAppendWait(Group group, Board board)
        {
            if (group.WasCharged || BombHelper.IsBomb(group.id))
            {
                extraAppendTimer = 0;
                extraTimer = 0;
                timer = 0;
                syncToClear = true;
            }
            else if (group.dragAppendedBlockCount > 0 && group.lastAppendedBlockCount > 0)
            {
                extraAppendTimer = 0.3f;
                durationBeforeFree = extraAppendTimer + extraTimer;
            }

            group.lastAppendedBlockCount = 0;
        }

        /// <summary>
        /// Flood-fills same-id, matchable, unlocked neighbours of every block in an enabled
        /// non-NULL group and adds them to the group. It wakes the remover, rewinds blockIndex to
        /// 0, and returns how many blocks were added.
        /// </summary>
        private int AppendBlocksToGroup(Group group, Board board, DragGroup dragGroup)
        {
            if (!group.isEnabled)
            {
                return 0;
            }

            if (group.id == BlockId.NULL)
            {
                return 0;
            }

            // groupSize ends equal to the number of appended entries, because each AppendBlock
            // call adds one entry and returns the count found beyond it.
            List<BlockInfo> appendedSlots = new List<BlockInfo>();
            appendedSlots.Clear();

            int groupSize = 0;
            bool foundDragInfo = false;

            BlockId id = group.id;
            for (int i = 0; i < group.blocks.Count; i++)
            {
                BlockInfo blockInfo = group.blocks[i];
                if (null == blockInfo.block)
                {
                    continue;
                }
                Slot slot = blockInfo.slot;

                HexCoord hc = slot.hc;

                // Slots taken by AppendBlock are locked and emptied, which is what stops later
                // neighbour checks from claiming them again.
                for (int j = 0; j < HexUtils.MaxNeighbours; j++)
                {
                    HexCoord n = HexUtils.GetNeighbour(hc.q, hc.r, j);
                    Slot nslot = board.GetSlot(n);

                    if (nslot == null || nslot.isLocked || nslot.block == null || nslot.block.Id != id || !nslot.block.IsMatchingEnabled)
                    {
                        continue;
                    }

                    groupSize++;
                    groupSize += AppendBlock(id, nslot, appendedSlots, board);
                }
            }

            if (appendedSlots.Count == 0)
            {
                return 0;
            }

            // Appending wakes an idle remover; if the group had already been walked to the end,
            // its countdown is cleared so the new blocks start at once.
            IsIdle = false;

            int remainingBlockCount = group.blocks.Count - blockIndex;
            if (remainingBlockCount <= 0)
            {
                timer = 0;
            }

            for (int i = 0; i < appendedSlots.Count; i++)
            {
                BlockInfo blockInfo = appendedSlots[i];
                // The configured break delay replaces the delay AppendBlock set, and clearPriority
                // follows the order in which blocks were found.
                blockInfo.clearDelaySeconds = GameConfig.Instance.NormalJetIceBreakDelay;
                blockInfo.wasAppended = group.BeginRemove; // appending while being removed
                blockInfo.clearPriority = i;

                if (group.DidJetDamage)
                {
                    blockInfo.barrageBonusIndex = ++Stage.Current.Logic.UnbrokenSnipeFollowOnBlockCount;
                }

                if (dragGroup == null || dragGroup.dragInfos == null || dragGroup.dragInfos.Count <= i)
                {
                    continue;
                }

                // The drag is considered matched if the drag info at the same index holds the same
                // block as an appended entry; only then does the group take over the drag's
                // charge.
                if (!foundDragInfo && dragGroup != null && dragGroup.dragInfos[i].block == blockInfo.block)
                {
                    foundDragInfo = true;
                }
            }
            
            if (foundDragInfo)
            {
                group.dragAppendedBlockCount += appendedSlots.Count;
                group.TransferCharge(dragGroup);
                if (dragGroup.IsCharged && group.DidJetDamage && group.SnipeOnFirstHit)
                {
                    delayBeforeFree = 1;
                }
            }

            group.lastAppendedBlockCount = groupSize;
            group.appendedBlockCount += appendedSlots.Count;
            if (!group.isEnabled)
            {
                Debug.Log("[BlockRemover] APPENDED to inactive group!");
            }
            // Appended entries go to the end, then Sort moves removed (inactive) blocks ahead of
            // active ones so the rewound walk passes them first.
            group.blocks.AddRange(appendedSlots);
            Sort();

            UpdateBlockConnections(group);

            for (int i = group.blocks.Count - 1; i >= 0; i--)
            {
                BlockInfo blockInfo = group.blocks[i];
                Block block = blockInfo.block;
                if (null == block || null == block.gameObject)
                {
                    continue;
                }
                block.AdditiveFlash(Color.grey, 0.35f, false, 1);
                SlotVisual slotVisual = blockInfo.slot.visual;
                slotVisual.SetScale(ConnectedSlotScale);
                Color color = block.GetColor();
                color.a = 1;
                slotVisual.SetColor(color);
                slotVisual.Show(true, false);
                block.ShowCrack(true);
            }

            // Restarting at 0 is safe because blocks already removed have zero delay and advance
            // immediately in Tick.
            blockIndex = 0;
            group.EnteredClearWarningPeriod = false;

            board.OnBlockAppendedToGroup(group);
            return appendedSlots.Count;
        }

        /// <summary>
        /// True if some matchable board block of the group's id has, in
        /// HasPotentialMatchDestination, a destination next to the group.
        /// </summary>
        bool HasPotentialMatches(Group group, Board board)
        {
            if (group.id == BlockId.NULL)
            {
                return false;
            }

            for (int i = 0; i < board.Slots.Length; ++i)
            {
                Slot slot = board.Slots[i];

                if (slot == null || slot.isLocked || slot.block == null || !slot.block.IsMatchingEnabled)
                {
                    continue;
                }

                if (slot.block.Id == group.id && HasPotentialMatchDestination(group, board, slot.block))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each group block other than source, looks at its neighbours in order; the first
        /// occupied unlocked neighbour found decides the result through its IsMatchingEnabled flag,
        /// and empty or locked slots are skipped.
        /// </summary>
        bool HasPotentialMatchDestination(Group group, Board board, Block source)
        {
            if (group.id == BlockId.NULL)
            {
                return false;
            }

            for (int i = 0; i < group.blocks.Count; ++i)
            {
                BlockInfo bi = group.blocks[i];

                if (source == bi.block)
                {
                    continue;
                }

                for (int j = 0; j < HexUtils.MaxNeighbours; ++j)
                {
                    HexCoord n = HexUtils.GetNeighbour(bi.hc, j);

                    Slot slot = board.GetSlot(n);

                    if (slot == null || slot.isLocked || slot.block == null)
                    {
                        // Empty space, continue checking.
                        continue;
                    }

                    return slot.block.IsMatchingEnabled;
                }
            }

            return false;
        }

        /// <summary>
        /// Recursive flood fill: records the slot with the block delay (stored override, else 0.2
        /// s), then empties and locks it before visiting same-id neighbours. Returns the number of
        /// further blocks claimed, not counting this one.
        /// </summary>
        int AppendBlock(BlockId id, Slot slot, List<BlockInfo> blockInfos, Board board)
        {
            if (timeBetweenBlocks >= 0)
            {
                blockInfos.Add(new BlockInfo(slot, timeBetweenBlocks));
            }
            else
            {
                blockInfos.Add(new BlockInfo(slot, 0.2f));
            }

            slot.block = null;
            slot.isLocked = true;

            int ret = 0;
            for (int i = 0; i < HexUtils.MaxNeighbours; i++)
            {
                HexCoord hc = HexUtils.GetNeighbour(slot.hc.q, slot.hc.r, i);
                Slot nslot = board.GetSlot(hc);

                if (nslot == null || nslot.isLocked || nslot.block == null || nslot.block.Id != id || !nslot.block.IsMatchingEnabled)
                {
                    continue;
                }

                ret++;
                ret += AppendBlock(id, nslot, blockInfos, board);
            }

            return ret;
        }

        /// <summary>
        /// Hides the slot visual of every block in the group, ahead of FreeGroup.
        /// </summary>
        private void MarkAsFree(Group group)
        {
            Board board = Stage.Current.Board;

            Color color = Color.black;
            color.a = 0;

            for (int i = 0; i < group.blocks.Count; i++)
            {
                BlockInfo blockInfo = group.blocks[i];

                Slot slot = board.Slots[blockInfo.slot.index];
                SlotVisual slotVisual = slot.visual;

                slotVisual.Show(false, false);
            }
        }

        /// <summary>
        /// Returns every block in the group to the pool and plays the burst effect and sound. A
        /// slot is unlocked when it is empty or holds a detonator, or once through unlockSlotOnFree
        /// when it holds a block.
        /// </summary>
        void FreeGroup(Group group)
        {
            Board board = Stage.Current.Board;
            AudioUtils.FireCustomEvent("SlotFree");

            for (int i = 0; i < group.blocks.Count; i++)
            {
                BlockInfo blockInfo = group.blocks[i];

                Slot slot = board.Slots[blockInfo.slot.index];
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstSimpleFx, slot.Position, null, null);
                
                bool hasDetonator = slot.block != null ? slot.block.Detonator != null : false;
                if (null == slot.block || hasDetonator)
                {
                    slot.isLocked = false;
                }

                if (blockInfo.unlockSlotOnFree)
                {
                    if (slot.block != null)
                    {
                        slot.isLocked = false;
                    }

                    blockInfo.unlockSlotOnFree = false;
                }

                BlockPool.Instance.Free(blockInfo.block);
                blockInfo.block = null;
            }
        }

        /// <summary>
        /// Gives each active block a bitmask of which neighbour directions hold another active
        /// block of the same group; inactive blocks get 0. Example: neighbours in directions 0 and
        /// 2 give 1 + 4 = 5. NULL groups and detonator runs are left untouched.
        /// </summary>
        void UpdateBlockConnections(Group group)
        {
            if (IsDetonator ||
                group.id == BlockId.NULL)
            {
                return;
            }

            for (int i = 0; i < group.blocks.Count; i++)
            {
                BlockInfo blockInfo = group.blocks[i];
                Block block = blockInfo.block;
                if (null == block || null == block.gameObject)
                {
                    continue;
                }
                if (!block.gameObject.activeSelf)
                {
                    block.SetConnections(0);
                    continue;
                }

                HexCoord hc = blockInfo.hc;
                int connections = 0;
                for (int j = 0; j < HexUtils.MaxNeighbours; j++)
                {
                    HexCoord n = HexUtils.GetNeighbour(hc, j);
                    BlockInfo neighbourInfo = group.blocks.Find((BlockInfo bi) => { return bi.hc == n; });
                    if (neighbourInfo == null || null == neighbourInfo.block || neighbourInfo.block.gameObject == null || null == neighbourInfo.block.gameObject || !neighbourInfo.block.gameObject.activeSelf)
                    {
                        continue;
                    }
                    connections += (1 << (j & 31));
                }

                block.SetConnections(connections);
            }
        }

        /// <summary>
        /// Pushes one radial progress value to every slot of every group, enabled or not.
        /// </summary>
        public void SetSlotVisualProgress(float normalized)
        {
            for (int i = 0; i < groups.Count; ++i)
            {
                Group g = groups[i];
                for (int j = 0; j < g.blocks.Count; ++j)
                {
                    BlockInfo blockInfo = g.blocks[j];
                    if (blockInfo.slot != null)
                    {
                        blockInfo.slot.visual.SetRadialProgress(normalized);
                    }
                }
            }
        }

        void SetLastBlockLabel(BlockInfo blockInfo)
        {
        }
    }

}
