/*
 * Holds the board's active BlockRemovers as one drag-group remover plus an ordered queue, and
 * ticks them each frame. Add decides placement: detonators go to the front and push the drag-group
 * remover to the back, removers touching the current drag group take the drag slot, and the rest
 * queue. Update ticks the drag remover first, then the queue from back to front, and drops
 * finished ones. It then releases every remover together once all are idle and feeds the progress
 * of the slowest remover to every remover's slot visuals. The override setters change timing and
 * options both on present removers and on ones added later.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
namespace TelreVo
{
    public class BlockRemoverList
    {
        // primary flag to avoid races with the main doBoardMatching pass
        public bool IsDisabled;
        // arbitrary tweaking to adjust the relative timing of group / sub-group removers. it runs faster with the drag group cleared early.
        public float GlobalRemoverExtraTimer = 0.4f;
        /// <summary>
        /// Remover for the group that includes the player's current drag; kept outside the queue,
        /// and counted as one extra in GetRemoverCount and the sync checks.
        /// </summary>
        public BlockRemover dragGroupRemover;
        public List<BlockRemover> removers = new List<BlockRemover>();
        /// <summary>
        /// A negative value means no override; Add only applies it when it is zero or more.
        /// </summary>
        private float timeBetweenBlocks = -1;
        /// <summary>
        /// Extra delay given to whichever remover takes the drag slot in Add, and to the current
        /// one in SetLastGroupClearedWaitTime.
        /// </summary>
        private float lastGroupClearedWaitTime = 0f;
        // override options
        private BlockRemover.Options globalOption = BlockRemover.Options.NONE;

        public BlockRemoverList()
        {
            TimeScale = 1.0f;
        }

        public bool IsEmpty
        {
            get { return (removers.Count == 0) && (null == dragGroupRemover); }
        }

        public int GetRemoverCount
        {
            get { return dragGroupRemover == null ? removers.Count : removers.Count + 1; }
        }

        public float TimeScale { get; set; }

        public void ForEach(Action<BlockRemover> action)
        {
            if (dragGroupRemover != null)
                action(dragGroupRemover);

            removers.ForEach(i => action(i));
        }

        /// <summary>
        /// Returns the drag remover's ActiveId only while it is idle; otherwise, or with no drag
        /// remover, BlockId.NULL.
        /// </summary>
        public BlockId GetActiveId()
        {
            if (null == dragGroupRemover)
                return BlockId.NULL;

            return dragGroupRemover.IsIdle ? dragGroupRemover.ActiveId : BlockId.NULL;
        }

        /// <summary>
        /// Checks only the queue and ignores the drag remover; an empty queue counts as all
        /// detonators.
        /// </summary>
        public bool ContainsOnlyDetonators()
        {
            var n = removers.Count;
            for (var i = 0; i < n; i++)
            {
                if (!removers[i].IsDetonator)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The drag remover gets the full duration as both extraTime and extraTimer and is woken,
        /// while queued removers have both zeroed. Queued removers are woken only when clearIdle is
        /// set.
        /// </summary>
        public void SetLastGroupClearedWaitTime(float duration, bool clearIdle = false)
        {
            lastGroupClearedWaitTime = duration;

            if (dragGroupRemover != null)
            {
                dragGroupRemover.extraTime = lastGroupClearedWaitTime;
                dragGroupRemover.extraTimer = dragGroupRemover.extraTime;
                dragGroupRemover.IsIdle = false;
            }

            if (removers.Count == 0)
                return;

            removers.ForEach(r => { r.extraTime = r.extraTimer = 0.0f; });

            if (clearIdle)
                removers.ForEach(r => { r.IsIdle = false; });
        }

        /// <summary>
        /// Disabling, or passing a negative time, stores -1 and leaves the times already set on
        /// existing removers unchanged.
        /// </summary>
        public void EnableOverrideTimeBetweenBlocks(bool enable, float timeBetweenBlocks = -1.0f)
        {
            this.timeBetweenBlocks = timeBetweenBlocks;

            if (!enable || timeBetweenBlocks < 0)
            {
                this.timeBetweenBlocks = -1.0f;
                return;
            }

            if (dragGroupRemover != null)
                dragGroupRemover.SetTimeBetweenBlocks(timeBetweenBlocks);

            if (removers.Count == 0)
                return;

            removers.ForEach(r => { r.SetTimeBetweenBlocks(timeBetweenBlocks); });
        }

        /// <summary>
        /// Queued removers get the override, while the drag remover only has its option restored.
        /// Removers added later receive the override in Add, including one that then becomes the
        /// drag remover.
        /// </summary>
        public void SetOptionOverride(BlockRemover.Options option)
        {
            globalOption = option;

            if (dragGroupRemover != null)
                dragGroupRemover.RestoreOption();

            removers.ForEach(r => { r.OptionOverride(option); });
        }

        public void ClearOptionOverride()
        {
            globalOption = BlockRemover.Options.NONE;
            if (dragGroupRemover != null)
                dragGroupRemover.RestoreOption();

            removers.ForEach(r => { r.RestoreOption(); });
        }

        /// <summary>
        /// Nothing ticks while disabled. The drag remover is ticked first and dropped once done;
        /// queued removers are ticked back to front and finished ones are removed only after all
        /// have ticked.
        /// </summary>
        public void Update(float dt)
        {
            if (IsEmpty || IsDisabled)
                return;

            if (dragGroupRemover != null)
            {
                UpdateRemover(dragGroupRemover, dt);
                if (dragGroupRemover.IsDone)
                    dragGroupRemover = null;
            }

            for (int i = removers.Count - 1; i >= 0; i--)
            {
                UpdateRemover(removers[i], dt);
            }

            removers.RemoveAll(r => r.IsDone);

            UpdateSyncRelease();
            UpdateTimeToClear();
        }

        /// <summary>
        /// Kept across frames; a candidate replaces it only if its progress is equal or lower, and
        /// it can still point to a remover that has since finished.
        /// </summary>
        private BlockRemover slowestBlockRemover = null;

        /// <summary>
        /// Every remover gets the slowest one's progress, so all slot visuals advance together. For
        /// example, if progresses are 0.8 and 0.3, both are set to 0.3.
        /// </summary>
        private void UpdateTimeToClear()
        {
            if (null != dragGroupRemover && dragGroupRemover != slowestBlockRemover)
            {
                var progress = dragGroupRemover.NormalizedProgressToClear();
                if (null == slowestBlockRemover || progress <= slowestBlockRemover.NormalizedProgressToClear())
                    slowestBlockRemover = dragGroupRemover;
            }

            for (int i = 0; i < removers.Count; i++)
            {
                var progress = removers[i].NormalizedProgressToClear();
                if (null == slowestBlockRemover || progress <= slowestBlockRemover.NormalizedProgressToClear())
                    slowestBlockRemover = removers[i];
            }

            if (null != slowestBlockRemover)
            {
                var progress = slowestBlockRemover.NormalizedProgressToClear();
                if (dragGroupRemover != null)
                    dragGroupRemover.SetSlotVisualProgress(progress);
                for (int i = 0; i < removers.Count; i++)
                {
                    removers[i].SetSlotVisualProgress(progress);
                }

            }
        }

        /// <summary>
        /// When every remover is idle, all are marked syncToClear and woken in the same frame. With
        /// no removers left, both counts are zero and the loop runs over nothing.
        /// </summary>
        private void UpdateSyncRelease()
        {
            // check for group remover idle first to avoid loops unless we're all sync'd to release
            var idleCount = 0;
            for (int i = 0; i < removers.Count; i++)
            {
                if (removers[i].IsIdle)
                    idleCount++;
            }
            if (null != dragGroupRemover && dragGroupRemover.IsIdle)
                idleCount++;

            var totalRemovers = removers.Count + (dragGroupRemover != null ? 1 : 0);
            if (idleCount == totalRemovers)
            {
                if (dragGroupRemover != null)
                {
                    dragGroupRemover.syncToClear = true;
                    dragGroupRemover.IsIdle = false;
                }

                removers.ForEach(r =>
                {
                    r.syncToClear = true;
                    r.IsIdle = false;
                });
            }
        }

        /// <summary>
        /// Each remover tries to append matching board blocks, and the result is true if any did.
        /// With a drag group, a queued remover whose active group holds a dragged block is promoted
        /// to the drag slot and the old drag remover moves to the queue's end. With queue A, B, C
        /// where A and B match, B is promoted first, then A, leaving the queue C, old drag remover,
        /// B.
        /// </summary>
        public bool TryAppendBlocksInBoard(Board board, DragGroup dragGroup = null)
        {
            bool appended = false;
            if (dragGroupRemover != null)
                appended = dragGroupRemover.AppendMatchingBlocks(board, dragGroup);

            // With an empty queue this also skips the promotion step below.
            if (removers.Count == 0)
                return appended;

            for (int i = 0; i < removers.Count; i++)
            {
                BlockRemover r = removers[i];
                if (r.AppendMatchingBlocks(board, dragGroup))
                    appended = true;
            }

            if (dragGroup == null)
                return appended;

            // Append again to this removal if it's in the removal list
            for (int i = removers.Count - 1; i >= 0; --i)
            {
                BlockRemover r = removers[i];
                if (r.activeGroup == null) continue;
                for (int infoIndex = 0; infoIndex < r.activeGroup.blocks.Count; infoIndex++)
                {
                    BlockInfo info = r.activeGroup.blocks[infoIndex];
                    if (dragGroup.ContainsBlock(info.block))
                    {
                        removers.Remove(r);
                        if (dragGroupRemover != null)
                            removers.Add(dragGroupRemover);

                        dragGroupRemover = r;
                        break;
                    }
                }
            }

            return appended;
        }

        /// <summary>
        /// Applies the timing and option overrides first, then sets extraTimer to 0 for NO_WAIT or
        /// to GlobalRemoverExtraTimer otherwise.
        /// </summary>
        public void Add(BlockRemover remover, DragGroup dragGroup)
        {
            // override timing
            if (timeBetweenBlocks >= 0)
                remover.SetTimeBetweenBlocks(timeBetweenBlocks);

            // mostly used for graphics effects
            if (globalOption != BlockRemover.Options.NONE)
                remover.OptionOverride(globalOption);

            if (remover.opt == BlockRemover.Options.NO_WAIT)
                remover.extraTimer = 0f;
            else
                remover.extraTimer = GlobalRemoverExtraTimer;

            // in this function we need to append removal process properly
            // we change the way 3 cases of removal order are in order to set special and gimmick approprivate ordering
            // 1. Detonator block remover come to the front of removal queue
            if (remover.IsDetonator)
            {
                // A detonator starts at once: its timer and extraTime are zeroed before it is
                // placed at index 0.
                remover.timer = 0f;
                remover.extraTime = 0;
                removers.Insert(0, remover);

                // when detonator removal is coming, put current drag group removal aside and process them after
                if (null != dragGroupRemover)
                {
                    dragGroupRemover.extraTime = 0;
                    dragGroupRemover.IsIdle = false;
                    removers.Add(dragGroupRemover);
                    dragGroupRemover = null;
                }
                return;
            }

            // False when no drag group is given or the remover has no active group.
            bool isDragGroupRemoval = ContainsDragGroup(remover, dragGroup);
            // 2. if there is no any existing drag group removal process - set it as drag group removal process.
            if (null == dragGroupRemover && isDragGroupRemoval)
            {
                dragGroupRemover = remover;
                dragGroupRemover.extraTime = lastGroupClearedWaitTime;
            }
            // 3. if new late remover is for drag group removal process - swap the new one for a current one
            else if (dragGroupRemover != null && isDragGroupRemoval)
            {
                dragGroupRemover.extraTime = 0;
                dragGroupRemover.IsIdle = false;
                removers.Add(dragGroupRemover);
                dragGroupRemover = remover;
                dragGroupRemover.extraTime = lastGroupClearedWaitTime;
            }
            // the last. just add a removal to queue
            else
            {
                removers.Add(remover);
            }
        }

        /// <summary>
        /// Wakes and restarts the timer only of the drag remover and the queue's front remover, and
        /// only if they are idle.
        /// </summary>
        public void ClearIdle()
        {
            if (null != dragGroupRemover && dragGroupRemover.IsIdle)
            {
                dragGroupRemover.IsIdle = false;
                dragGroupRemover.timer = 0f;
            }

            if (removers.Count == 0)
                return;

            var remover = removers[0];
            if (!remover.IsIdle)
                return;

            remover.IsIdle = false;
            remover.timer = 0f;
        }

        public void OnSwap()
        {
        }

        void UpdateRemover(BlockRemover remover, float dt)
        {
            if (remover == null)
                return;

            var board = Stage.Current.Board;
            // A remover whose ActiveId has no blocks left on the board, and which is not the id
            // being dragged, is reset before it ticks.
            if (board.GetBlockCount(remover.ActiveId)== 0 && board.DragId != remover.ActiveId)
                remover.Reset();

            // An idle remover that still has an active group is woken with its timer restarted.
            if (remover.IsIdle && remover.activeGroup != null)
            {
                remover.IsIdle = false;
                remover.timer = 0f;
            }

            remover.Tick(dt * TimeScale);
        }

        /// <summary>
        /// A remover whose groups are all done is passed over; otherwise true if any of its groups
        /// targets the character.
        /// </summary>
        public bool ContainsTarget(StageCharacter target)
        {
            if (dragGroupRemover != null)
            {
                var remover = dragGroupRemover;
                for (int i = 0; i < remover.groups.Count; i++)
                {
                    if (remover.AllGroupsDone())
                        continue;

                    if (remover.groups[i].Targets.Contains(target))
                        return true;
                }
            }

            for (int iRemover = 0; iRemover < removers.Count; iRemover++)
            {
                var remover = removers[iRemover];

                for (int i = 0; i < remover.groups.Count; i++)
                {
                    if (remover.AllGroupsDone())
                        continue;

                    if (remover.groups[i].Targets.Contains(target))
                        return true;
                }
            }
            return false;
        }

        bool ContainsDragGroup(BlockRemover remover, DragGroup dragGroup)
        {
            if (dragGroup == null) return false;
            if (remover.activeGroup == null) return false;
            for (int infoIndex = 0; infoIndex < remover.activeGroup.blocks.Count; infoIndex++)
            {
                BlockInfo info = remover.activeGroup.blocks[infoIndex];
                if (dragGroup.ContainsBlock(info.block))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts enabled groups whose id is not BlockId.NULL across the drag remover and the
        /// queue.
        /// </summary>
        public int TotalNewMultijetGroups()
        {
            var cnt = 0;

            if (dragGroupRemover != null)
            {
                var remover = dragGroupRemover;
                for (int i = 0; i < remover.groups.Count; i++)
                {
                    if (!remover.groups[i].isEnabled)
                        continue;

                    if (remover.groups[i].id != BlockId.NULL)
                        cnt++;
                }
            }

            for (int iRemover = 0; iRemover < removers.Count; iRemover++)
            {
                var remover = removers[iRemover];

                for (int i = 0; i < remover.groups.Count; i++)
                {
                    if (!remover.groups[i].isEnabled)
                        continue;

                    if (remover.groups[i].id != BlockId.NULL)
                        cnt++;
                }
            }

            return cnt;
        }

        public int GetActiveRemoverCount()
        {
            var count = 0;

            if (dragGroupRemover != null && !dragGroupRemover.IsDone)
                count++;

            for (int iRemover = 0; iRemover < removers.Count; iRemover++)
            {
                if (!removers[iRemover].IsDone)
                    count++;
            }

            return count;
        }

        // for overlapped monster death, skip extra delaies when exiting fever mode
        public void ReleaseAllWaits()
        {
            if (dragGroupRemover != null)
            {
                // gimmick global adjustment may mean this may not be suitable in some situations
                // however we don't want timers from removal causing visual confusion against a gimmick visual/timer
                dragGroupRemover.OptionOverride(BlockRemover.Options.NO_WAIT | BlockRemover.Options.NO_CLEAR_DELAY);
                dragGroupRemover.timer = 0f;
                dragGroupRemover.extraTimer = 0f;
                dragGroupRemover.extraAppendTimer = 0f;
                var remover = dragGroupRemover;
                for (int i = 0; i < remover.groups.Count; i++)
                {
                    remover.groups[i].IsCancelled = true;
                }
            }

            for (int iRemover = 0; iRemover < removers.Count; iRemover++)
            {
                var remover = removers[iRemover];
                remover.OptionOverride(BlockRemover.Options.NO_WAIT | BlockRemover.Options.NO_CLEAR_DELAY);
                remover.timer = 0f;
                remover.extraTimer = 0f;
                remover.extraAppendTimer = 0f;

                for (int i = 0; i < remover.groups.Count; i++)
                {
                    remover.groups[i].IsCancelled = true;
                }
            }
        }
    }
}
