/*
 * Gathers blocks of the same element toward fixed hex points on the board, one element at a time.
 * Activation picks up to six focus points from the rank's count and splits detonatable, unlocked
 * blocks into per-element lists, ordered from largest to smallest. It also locks every block in
 * the returned candidate list and disables board matching. For each element, the block nearest its
 * focus point becomes the focus block. Every 0.2 seconds the tick takes another block of that
 * element and swaps it with the nearest other-element candidate when that brings it closer to the
 * focus point, animating both moves. When an element runs out, the next follows after a 1.1 second
 * pause; after the last, the skill exits half a second later and restores depth, layer, lock state
 * and matching.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using System.Linq;

namespace TelreVo
{
    public class Skill_SPP_CONVERGE : Skill
    {
        private static readonly HexCoord hexFocusPtBottomLeft = new HexCoord(0, 0);
        private static readonly HexCoord hexFocusPtBottomCenter = new HexCoord(3, 0);
        private static readonly HexCoord hexFocusPtBottomRight = new HexCoord(6, 0);
        private static readonly HexCoord hexFocusPtTopLeft = new HexCoord(0, 4);
        private static readonly HexCoord hexFocusPtTopCenter = new HexCoord(3, 5);
        private static readonly HexCoord hexFocusPtTopRight = new HexCoord(6, 4);
        private const float DelayBetweenBlocks = 0.2f;
        private const float DelayBetweenElements = 1.1f;
        private Block focusBlock;
        /// <summary>
        /// Gap between individual swaps. It is reset after each tick step and raised to
        /// DelayBetweenElements when an element ends.
        /// </summary>
        private float delayTimer = DelayBetweenBlocks;
        /// <summary>
        /// One list per element id. After activation the array is reordered by list size, so the
        /// index means priority rather than element id, and it is paired with hexFocusPt by that
        /// same index.
        /// </summary>
        private List<Block>[] elementBlocks;
        /// <summary>
        /// Swap candidates, ordered nearest-first so index 0 is the partner SwapBlock tries. The
        /// current element's blocks are removed from it.
        /// </summary>
        private List<Block> allAvailableBlocks;
        /// <summary>
        /// Snapshot of the candidates taken on activation. Deactivate uses it to undo the lock,
        /// depth and layer changes, including on blocks that were swapped later.
        /// </summary>
        private List<Block> allLockedBlocks;
        /// <summary>
        /// Running swap animations. They advance every tick, also while the exit delay runs, and
        /// are dropped when done.
        /// </summary>
        private List<BlockSwapAnimation> swapAnim;
        private HexCoord[] hexFocusPt;
        /// <summary>
        /// Number of elements to gather, from rank param 0; completeCount is the index of the
        /// element currently being gathered.
        /// </summary>
        private int count;
        private int completeCount;
        private float delayToExit;

        public Skill_SPP_CONVERGE(SkillProperties props, int level)
           : base(props, level)
        {
            // Sized once; its lists are replaced by the out arguments on each activation.
            elementBlocks = new List<Block>[(int)eElementTypeId.COUNT];
            swapAnim = new List<BlockSwapAnimation>();
        }

        /// <summary>
        /// Animations advance first so they keep moving during delays. A pending exit or the
        /// inter-block delay then returns early. Otherwise one step runs: move on to the next
        /// element when the current list is empty, or swap one more block.
        /// </summary>
        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);
            for (int i = swapAnim.Count - 1; i >= 0; i--)
            {
                swapAnim[i].Update(dt);
                if (swapAnim[i].IsDone)
                {
                    swapAnim.RemoveAt(i);
                }
            }

            if (delayToExit > 0)
            {
                delayToExit -= dt;
                if (delayToExit <= 0)
                {
                    Deactivate();
                }

                return;
            }
            else if (delayTimer > 0)
            {
                delayTimer -= dt;
                return;
            }

            delayTimer = DelayBetweenBlocks;

            // jump to next element if cur element exhausted
            if (elementBlocks[completeCount].Count == 0)
            {
                completeCount++;
                // Stops at count elements or at the six focus points, whichever is smaller. For
                // example, count 3 ends once index 2 has been emptied.
                if (completeCount >= Mathf.Min(count, hexFocusPt.Length))
                {
                    SkillProgessEnding();
                    return;
                }

                SetupElement(completeCount);
                return;
            }

            Block block = GetNextUnconnectedBlock();
            if (block == null)
            {
                return;
            }

            SwapBlock(block, completeCount);
        }

        /// <summary>
        /// Returns true only for a non-null block that can detonate, isn't locked and is in place.
        /// </summary>
        private bool CanChange(Block block)
        {
            if (null == block)
            {
                return false;
            }

            if (!block.CanDetonate || block.IsLocked)
            {
                return false;
            }

            if (!block.IsInPlace)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Orders the element's blocks by descending distance from the focus point, so index 0 is
        /// the farthest and the last is the nearest. An empty element only sets the longer pause,
        /// letting the tick move on. The blocks are raised to the skill vfx depth and the upper
        /// connection layer before the nearest one becomes the focus block.
        /// </summary>
        private void SetupElement(int priorityId)
        {
            HexCoord hc = hexFocusPt[priorityId];
            List<Block> blocks = elementBlocks[priorityId];
            if (blocks.Count == 0)
            {
                delayTimer = DelayBetweenElements;
                return;
            }

            blocks.Sort((Block a, Block b) =>
            {
                Vector2 positionA = (Vector2)HexUtils.HexToWorld(ref a.Slot.hc);
                Vector2 positionB = (Vector2)HexUtils.HexToWorld(ref b.Slot.hc);
                Vector2 position = (Vector2)HexUtils.HexToWorld(ref hc);
                return ((position - positionB).sqrMagnitude).CompareTo((position - positionA).sqrMagnitude);
            });

            for (int i = 0; i < blocks.Count; i++)
            {
                Vector3 localPosition = blocks[i].transform.localPosition;
                localPosition.z = UIDepthDefinition.SkillScreenVfx;
                blocks[i].transform.localPosition = localPosition;
                blocks[i].ConnectionLayer = (int)ConnectionLayer.Above;
            }

            SetNewFocusBlock(priorityId);
        }

        /// <summary>
        /// Takes the nearest block out of its list as the focus block and drops all candidates with
        /// its id, so an element is never swapped with itself. If no candidate remains, the skill
        /// ends; otherwise a focus block not already on its focus point is swapped toward it.
        /// </summary>
        private void SetNewFocusBlock(int priorityId)
        {
            HexCoord hc = hexFocusPt[priorityId];

            int lastIdx = elementBlocks[priorityId].Count - 1;
            focusBlock = elementBlocks[priorityId][lastIdx];
            elementBlocks[priorityId].RemoveAt(lastIdx);
            RemoveElementFromAvailableBlocks(focusBlock.Id);

            SortAvailableBlocksAroundPickedBlock(hc);
            if (allAvailableBlocks.Count == 0)
            {
                SkillProgessEnding();
                return;
            }

            if (!focusBlock.Slot.hc.Equals(hc))
            {
                SwapBlock(focusBlock, priorityId);
            }
        }

        /// <summary>
        /// Swaps mainBlock with the first candidate only if the candidate sits strictly closer to
        /// the focus point; otherwise nothing moves and the candidate stays listed. On a swap, the
        /// slots are exchanged both ways, two animations are queued, and the displaced candidate is
        /// reinserted in distance order.
        /// </summary>
        private void SwapBlock(Block mainBlock, int priorityId)
        {
            Block changer = allAvailableBlocks[0];
            Vector3 position = mainBlock.Position;
            position.z = UIDepthDefinition.SkillScreenVfx;
            mainBlock.Position = position;
            mainBlock.ConnectionLayer = (int)ConnectionLayer.Above;
            Vector2 focusPos = (Vector2)HexUtils.HexToWorld(ref hexFocusPt[priorityId]);

            float oriDist = ((Vector2)mainBlock.Position - focusPos).sqrMagnitude;
            float swapDist = ((Vector2)changer.Position - focusPos).sqrMagnitude;

            if (oriDist <= swapDist)
            {
                return;
            }

            // remove block to prevent being picked again
            allAvailableBlocks.RemoveAt(0);

            // Both the blocks' Slot fields and the slots' block fields are updated, so board and
            // blocks agree before the animations start from the new slots.
            Slot hcTemp = mainBlock.Slot;
            mainBlock.Slot = changer.Slot;
            changer.Slot = hcTemp;
            mainBlock.Slot.block = mainBlock;
            changer.Slot.block = changer;
            mainBlock.ConnectionLayer = (int)ConnectionLayer.Above;
            changer.ConnectionLayer = (int)ConnectionLayer.Above;
            BlockSwapAnimation anim = new BlockSwapAnimation();
            anim.Initialize(mainBlock.Slot);
            // Only the animation of the block moving toward the focus point targets the skill vfx
            // depth.
            anim.swapToPos.z = UIDepthDefinition.SkillScreenVfx;
            swapAnim.Add(anim);
            anim = new BlockSwapAnimation();
            anim.Initialize(changer.Slot);
            swapAnim.Add(anim);
            InsertAvailableBlock(changer);

            AudioUtils.FireCustomEvent("CleanerBombVacuum");
            AudioUtils.FireCustomEvent("BlockSwap");
        }

        /// <summary>
        /// Removes every candidate with the given id; walking backwards keeps the indices valid.
        /// </summary>
        private void RemoveElementFromAvailableBlocks(BlockId id)
        {
            for (int i = allAvailableBlocks.Count - 1; i >= 0; i--)
            {
                if (allAvailableBlocks[i].Id == id)
                {
                    allAvailableBlocks.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Ascending sort by squared world distance from hc, so index 0 is the nearest candidate.
        /// </summary>
        private void SortAvailableBlocksAroundPickedBlock(HexCoord hc)
        {
            allAvailableBlocks.Sort((Block a, Block b) =>
            {
                Vector2 positionA = (Vector2)HexUtils.HexToWorld(ref a.Slot.hc);
                Vector2 positionB = (Vector2)HexUtils.HexToWorld(ref b.Slot.hc);
                Vector2 position = (Vector2)HexUtils.HexToWorld(ref hc); ;
                return ((position - positionA).sqrMagnitude).CompareTo((position - positionB).sqrMagnitude);
            });
        }

        /// <summary>
        /// Inserts before the first candidate that is farther from the focus block, else appends;
        /// ties go after existing entries. With distances 1, 4 and 9, a new block at 4 lands at
        /// index 2, before 9.
        /// </summary>
        private void InsertAvailableBlock(Block block)
        {
            Vector2 focusPos = (Vector2)HexUtils.HexToWorld(ref focusBlock.Slot.hc);
            Vector2 pos = (Vector2)HexUtils.HexToWorld(ref block.Slot.hc);
            float sqrDistMoving = (focusPos - pos).sqrMagnitude;

            for (int i = 0; i < allAvailableBlocks.Count; i++)
            {
                Block iterator = allAvailableBlocks[i];
                Vector2 iteratorPos = (Vector2)HexUtils.HexToWorld(ref iterator.Slot.hc);
                float iteratorDist = (focusPos - iteratorPos).sqrMagnitude;
                if (iteratorDist > sqrDistMoving)
                {
                    allAvailableBlocks.Insert(i, block);
                    return;
                }
            }

            allAvailableBlocks.Add(block);
        }

        /// <summary>
        /// Takes blocks from the far end of the current element's list, discarding any that already
        /// lie closer to the focus block than the nearest candidate, and returns the first that
        /// doesn't. If the nearest candidate is at 4, a block at 1 is dropped and one at 9 is
        /// returned. If the list empties first, it sets the longer pause and returns null.
        /// </summary>
        private Block GetNextUnconnectedBlock()
        {
            Vector2 targetPos = (Vector2)HexUtils.HexToWorld(ref allAvailableBlocks[0].Slot.hc);
            Vector2 lockedPos = (Vector2)HexUtils.HexToWorld(ref focusBlock.Slot.hc);
            float shortestSqrDist = (targetPos - lockedPos).sqrMagnitude;

            Block result = null;
            float testSqrDist = 0f;
            do
            {
                if (elementBlocks[completeCount].Count == 0)
                {
                    delayTimer = DelayBetweenElements;
                    return null;
                }

                result = elementBlocks[completeCount][0];
                elementBlocks[completeCount].RemoveAt(0);
                Vector2 testPos = (Vector2)HexUtils.HexToWorld(ref result.Slot.hc);
                testSqrDist = (testPos - lockedPos).sqrMagnitude;
            } while (testSqrDist < shortestSqrDist);

            return result;
        }


        /// <summary>
        /// Releases the screen vfx, clears the block delay and arms the half-second exit that the
        /// tick counts down.
        /// </summary>
        private void SkillProgessEnding()
        {
            ObjectPool.Instance.ReleaseObject(ActiveScreenVfx);
            ActiveScreenVfx = null;
            delayTimer = 0f;
            delayToExit = 0.5f;
        }

        /// <summary>
        /// Drops blocks that can't detonate or are already locked; with forceLock, the remaining
        /// blocks get locked.
        /// </summary>
        private void RemoveNonDetonateableBlock(ref List<Block> blocks, bool forceLock = false)
        {
            for (int i = blocks.Count - 1; i >= 0; i--)
            {
                if (!blocks[i].CanDetonate || blocks[i].IsLocked)
                {
                    blocks.RemoveAt(i);
                }
                else if (forceLock)
                {
                    blocks[i].IsLocked = true;
                }
            }
        }

        /// <summary>
        /// Clears old animations, maps count to focus points, fetches the element lists and
        /// candidates, filters them, and orders the elements by size. It then flags and locks the
        /// candidates, disables matching and sets up the first element.
        /// </summary>
        protected override void ActivateFunction()
        {
            swapAnim.Clear();
            base.ActivateFunction();

            count = GetParam(Rank, 0).GetInt();

            hexFocusPt = new HexCoord[6];
            // Counts 1 to 5 use the listed points. Any other value, including 0 or above 5, fills
            // all six. Unfilled entries are never reached, because the tick stops at count.
            switch (count)
            {
                case 1:
                    hexFocusPt[0] = hexFocusPtBottomCenter;
                    break;
                case 2:
                    hexFocusPt[0] = hexFocusPtBottomLeft;
                    hexFocusPt[1] = hexFocusPtTopRight;
                    break;
                case 3:
                    hexFocusPt[0] = hexFocusPtBottomLeft;
                    hexFocusPt[1] = hexFocusPtBottomRight;
                    hexFocusPt[2] = hexFocusPtTopCenter;
                    break;
                case 4:
                    hexFocusPt[0] = hexFocusPtBottomLeft;
                    hexFocusPt[1] = hexFocusPtTopRight;
                    hexFocusPt[2] = hexFocusPtTopLeft;
                    hexFocusPt[3] = hexFocusPtBottomRight;
                    break;
                case 5:
                    hexFocusPt[0] = hexFocusPtBottomLeft;
                    hexFocusPt[1] = hexFocusPtTopRight;
                    hexFocusPt[2] = hexFocusPtTopLeft;
                    hexFocusPt[3] = hexFocusPtBottomRight;
                    hexFocusPt[4] = hexFocusPtBottomCenter;
                    break;
                default:
                    hexFocusPt[0] = hexFocusPtBottomLeft;
                    hexFocusPt[1] = hexFocusPtBottomCenter;
                    hexFocusPt[2] = hexFocusPtBottomRight;
                    hexFocusPt[3] = hexFocusPtTopRight;
                    hexFocusPt[4] = hexFocusPtTopLeft;
                    hexFocusPt[5] = hexFocusPtTopCenter;
                    break;
            }

            // element ordering: dark, light, fire, earth, water, heart
            allAvailableBlocks = Stage.Current.Board.GetElementBlocks(
                    out elementBlocks[(int)eElementTypeId.ETY_LIGHT],
                    out elementBlocks[(int)eElementTypeId.ETY_TREE],
                    out elementBlocks[(int)eElementTypeId.ETY_FIRE],
                    out elementBlocks[(int)eElementTypeId.ETY_WATER],
                    out elementBlocks[(int)eElementTypeId.NULL],
                    out elementBlocks[(int)eElementTypeId.ETY_DARK]);

            // remove unselectable blocks
            for (int i = 0; i < elementBlocks.Length; i++)
            {
                RemoveNonDetonateableBlock(ref elementBlocks[i]);
            }
            // The remaining candidates are also locked, and they stay locked until Deactivate.
            RemoveNonDetonateableBlock(ref allAvailableBlocks, true);

            // Largest element first. For example, lists of 3, 7 and 5 blocks end up as 7, 5 and 3,
            // so the biggest group gets hexFocusPt[0].
            Array.Sort(elementBlocks, new BlockListComparer());

            // Set all selected blocks to modified state to prevent chaining behind of block selection
            allLockedBlocks = new List<Block>(allAvailableBlocks);
            for (int i = 0; i < allLockedBlocks.Count; i++)
            {
                allLockedBlocks[i].wasSkillModified = true;
            }

            // Board matching stays off while blocks move and is turned back on in Deactivate.
            Stage.Current.Board.MatchingEnabled = false;

            completeCount = 0;
            delayToExit = 0f;
            SetupElement(completeCount);
        }

        /// <summary>
        /// Turns matching back on and returns every snapshotted block to depth 0, the lower
        /// connection layer and unlocked, skipping destroyed ones.
        /// </summary>
        protected override void Deactivate()
        {
            Stage.Current.Board.MatchingEnabled = true;

            if (allLockedBlocks != null)
            {
                for (int i = 0; i < allLockedBlocks.Count; i++)
                {
                    if (allLockedBlocks[i] == null)
                    {
                        continue;
                    }

                    Vector3 localPosition = allLockedBlocks[i].transform.localPosition;
                    localPosition.z = 0f;
                    allLockedBlocks[i].transform.localPosition = localPosition;
                    allLockedBlocks[i].ConnectionLayer = (int)ConnectionLayer.Below;
                    allLockedBlocks[i].IsLocked = false;
                }

                allLockedBlocks.Clear();
            }

            base.Deactivate();
        }

        private class BlockListComparer : IComparer<List<Block>>
        {
            /// <summary>
            /// Reversed comparison, so lists sort by descending Count.
            /// </summary>
            public int Compare(List<Block> x, List<Block> y)
            {
                return y.Count.CompareTo(x.Count);
            }
        }
    }
}
