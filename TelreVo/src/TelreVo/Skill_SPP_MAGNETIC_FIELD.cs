/*
 * Runs a board skill in rounds. When the player taps an element or friend block, blocks of that
 * element are moved one at a time toward the tapped spot by swapping them with the nearest blocks
 * of other ids, and each round ends by boosting the score and attack of hero blocks matching the
 * focus block. OnTouchSlot starts a round by disabling input and matching, CollectBlocks gathers
 * and locks the candidates, and SetupElement picks the focus block. TickFunction then runs
 * GetNextUnconnectedBlock and SwapBlock every DelayBetweenBlocks seconds until that element list
 * runs out, after which SkillProgessEnding restores the blocks and counts the round. Once count
 * rounds are done, the skill deactivates after its swap animations finish.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class Skill_SPP_MAGNETIC_FIELD : Skill
    {
        /// <summary>
        /// Pause between swap steps; TickFunction resets delayTimer to this after every step that
        /// gets past the waiting checks.
        /// </summary>
        const float DelayBetweenBlocks = 0.1f;
        /// <summary>
        /// Longer pause set when the element list runs out. The round ends in the same tick, so
        /// this pause delays the board-idle check that gives input back.
        /// </summary>
        const float DelayBetweenElements = 1.1f;

        /// <summary>
        /// The chosen element's block nearest the touched hex, which is the touched block itself at
        /// distance zero. Swaps gather around its slot, and null between rounds stops the swap
        /// steps in TickFunction.
        /// </summary>
        Block focusBlock;
        float delayTimer = DelayBetweenBlocks;

        /// <summary>
        /// One list per element id, indexed by eElementTypeId, with friend blocks in the NULL
        /// entry. After SetupElement the chosen list is ordered farthest-first from the touched
        /// hex.
        /// </summary>
        List<Block>[] elementBlocks = new List<Block>[(int)eElementTypeId.COUNT];

        /// <summary>
        /// Lockable blocks with ids other than the focus block's, kept in ascending order of
        /// distance from the focus, so index 0 is always the nearest slot an element block could
        /// take.
        /// </summary>
        List<Block> allAvailableBlocks;
        /// <summary>
        /// Separate copy of every block locked by CollectBlocks, so blocks taken out of
        /// allAvailableBlocks during swaps are still unlocked and lowered when a round or the skill
        /// ends.
        /// </summary>
        List<Block> allLockedBlocks;

        List<BlockSwapAnimation> swapAnim = new List<BlockSwapAnimation>();
        HexCoord touchHex;

        /// <summary>
        /// Read from the skill params in ActivateFunction; this value is only passed on to
        /// UpdateHint.
        /// </summary>
        int mode;
        /// <summary>
        /// Added to each matching hero's score and attack multipliers at round end, and shown as
        /// multiplier*100 percent.
        /// </summary>
        int multiplier;
        /// <summary>
        /// count is the number of rounds allowed per activation, and completeCount is the number
        /// finished so far.
        /// </summary>
        int count;
        int completeCount;

        /// <summary>
        /// Non-zero only after the last round; TickFunction then waits for the animations and
        /// counts this down to Deactivate.
        /// </summary>
        float delayToExit;
        /// <summary>
        /// Set when a round ends or the skill activates; the first idle-board tick after the delay
        /// clears it and re-enables input for the next touch.
        /// </summary>
        bool waitForBoardIdle;
        GameObject floatingText;

        public Skill_SPP_MAGNETIC_FIELD(SkillProperties props, int level) : base(props, level)
        {
            floatingText = Resources.Load<GameObject>("UI/Stage/FloatingTextIconSmall");
            // Sets the character size on the loaded prefab, so every text spawned from it by
            // SkillProgessEnding uses that size.
            floatingText.GetComponent<UIFloatingTextIcon>().textObject._characterSize = 100;
        }

        static readonly Color tint = new Color(1f, 0.08235f, 0.8235f);

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            // Runs backwards so RemoveAt does not skip entries. Animations whose block or slot
            // went null are dropped along with finished ones.
            for (int i = swapAnim.Count - 1; i >= 0; i--)
            {
                swapAnim[i].Update(dt);
                if (swapAnim[i].IsDone || swapAnim[i].swapBlock == null || swapAnim[i].swapSlot == null)
                {
                    swapAnim.RemoveAt(i);
                }
            }


            // While the dark field is hidden, drops destroyed blocks from the locked list and puts
            // any block still left at negative z back on the board plane.
            if (!Hud.Instance.darkField.isActiveAndEnabled && allLockedBlocks != null)
            {
                for (int i = allLockedBlocks.Count - 1; i >= 0; i--)
                {
                    if (allLockedBlocks[i] == null)
                    {
                        allLockedBlocks.RemoveAt(i);
                        continue;
                    }

                    Vector3 pos = allLockedBlocks[i].transform.localPosition;
                    if (pos.z < 0)
                    {
                        pos.z = 0;
                        allLockedBlocks[i].transform.localPosition = pos;
                        allLockedBlocks[i].ConnectionLayer = (int)ConnectionLayer.Below;
                    }
                }
            }

            if (delayToExit > 0)
            {
                // Exit waits for every swap animation to end, so blocks settle before Deactivate
                // unlocks them.
                if (swapAnim.Count > 0)
                {
                    return;
                }

                delayToExit -= dt;
                if (delayToExit <= 0)
                {
                    Deactivate();
                }
                return;
            }

            if (delayTimer > 0)
            {
                delayTimer -= dt;
                return;
            }
            
            // The order of the checks matters: input comes back only after the delay has run out
            // and the board has settled.
            if (waitForBoardIdle && Stage.Current.Board.IsIdle)
            {
                waitForBoardIdle = false;
                Stage.Current.Board.InputEnabled = true;
                return;
            }


            delayTimer = DelayBetweenBlocks;

            // No round is active: either no touch has happened yet, or SkillProgessEnding has
            // cleared focusBlock.
            if (allAvailableBlocks == null || focusBlock == null)
            {
                return;
            }

            // A null result means no element block is left that is at least as far away as the
            // nearest free slot, so the round ends.
            Block mainBlock = GetNextUnconnectedBlock();
            if (mainBlock == null)
            {
                SkillProgessEnding();
            }
            else
            {
                SwapBlock(mainBlock);
            }
        }
        /// <summary>
        /// True only for a non-null block that can detonate and sits in its slot.
        /// </summary>
        bool CanChange(Block block)
        {
            if (null == block)
            {
                return false;
            }
            if (null != block && false == block.CanDetonate)
            {
                return false;
            }
            if (false == block.IsInPlace)
            {
                return false;
            }
            return true;
        }

        void CollectBlocks()
        {
            // Fills each per-element list through out parameters and returns every element block
            // on the board.
            allAvailableBlocks = Stage.Current.Board.GetElementBlocks(out elementBlocks[(int)eElementTypeId.ETY_FIRE], out elementBlocks[(int)eElementTypeId.ETY_WATER], out elementBlocks[(int)eElementTypeId.ETY_TREE], out elementBlocks[(int)eElementTypeId.ETY_DARK], out elementBlocks[(int)eElementTypeId.ETY_LIGHT], out elementBlocks[(int)eElementTypeId.NULL]);
            
            // The element lists are filtered before the forceLock pass, because filtering drops
            // locked blocks and would otherwise empty them.
            for (int i = 0; i < elementBlocks.Length; i++)
            {
                RemoveNonDetonateableBlock(ref elementBlocks[i], false);
            }
            RemoveNonDetonateableBlock(ref allAvailableBlocks, true);
            // Taken after locking, so it holds exactly the blocks this round locked.
            allLockedBlocks = new List<Block>(allAvailableBlocks);
        }
        void SetupElement(int elementId)
        {
            HexCoord hc = touchHex;
            List<Block> targetElementBlocks = elementBlocks[elementId];
            // With no blocks of that element the focus block stays unset, and TickFunction does
            // nothing beyond its waiting checks.
            if (targetElementBlocks.Count == 0)   //empty target element type
            {
                delayTimer = DelayBetweenElements;
            }
            else
            {
                //sort descending by distance of start block
                targetElementBlocks.Sort((a, b) =>
                {
                    Vector2 aPos = HexUtils.HexToWorld(ref a.Slot.hc);
                    Vector2 bPos = HexUtils.HexToWorld(ref b.Slot.hc);
                    Vector2 zero = HexUtils.HexToWorld(ref hc);
                    // The comparator measures b against a, which reverses the order: with squared
                    // distances 9 and 1, the block at 9 sorts first and the one at 1 (nearest)
                    // sorts last.
                    float aDiff = (zero - bPos).sqrMagnitude;
                    return aDiff.CompareTo((zero - aPos).sqrMagnitude);
                });

                // Every block of the chosen element is raised above the dark field and drawn on
                // the upper connection layer.
                for (int i = 0; i < targetElementBlocks.Count; i++)
                {
                    Vector3 pos = targetElementBlocks[i].transform.localPosition;
                    pos.z += UIDepthDefinition.SkillScreenVfx;
                    targetElementBlocks[i].transform.localPosition = pos;
                    targetElementBlocks[i].ConnectionLayer = (int)ConnectionLayer.Above;
                }

                SetNewFocusBlock(elementId);
            }
        }
        void SetNewFocusBlock(int elementId)
        {
            HexCoord hc = touchHex;

                //setup new element
            int idx = elementBlocks[elementId].Count - 1;

            // The list is farthest-first, so the last entry is the block nearest the touched hex.
            focusBlock = elementBlocks[elementId][idx];
            elementBlocks[elementId].RemoveAt(idx);

            // Removes every block sharing the focus block's Id, so only blocks of other ids remain
            // as swap targets.
            RemoveElementFromAvailableBlocks(focusBlock.Id);
            SortAvailableBlocksAroundPickedBlock(hc);

            // An empty list means there is nothing to swap with, so the round ends straight away.
            if (allAvailableBlocks == null || allAvailableBlocks.Count == 0)
            {
                SkillProgessEnding();
                return;
            }
        }
        void SwapBlock(Block mainBlock)
        {
            // Nearest slot to the focus block that is held by a block of another id.
            Block pickedBlock = allAvailableBlocks[0];

            //set mainBlock pos right
            Vector3 pos = mainBlock.Position;
            pos.z = UIDepthDefinition.SkillScreenVfx;
            mainBlock.Position = pos;
            mainBlock.ConnectionLayer = (int)ConnectionLayer.Above;

            Vector2 isoTarget = HexUtils.HexToWorld(ref focusBlock.Slot.hc);
            float dist1 = (((Vector2)mainBlock.Position) - isoTarget).sqrMagnitude;
            float dist2 = (((Vector2)pickedBlock.Position) - isoTarget).sqrMagnitude;

            // A block already no farther from the focus than the nearest free slot stays where it
            // is. It has already been popped from its element list, so it is not tried again.
            if (dist1 <= dist2)
            {
                return;
            }

            // The picked block is removed before the swap and reinserted afterwards at its new
            // distance, which keeps allAvailableBlocks sorted.
            allAvailableBlocks.RemoveAt(0);

            // Swaps the two blocks' slots and updates each slot's back-reference so board lookups
            // match the new places.
            Slot mainBlockSlot = mainBlock.Slot;
            mainBlock.Slot = pickedBlock.Slot;
            pickedBlock.Slot = mainBlockSlot;
            mainBlock.Slot.block = mainBlock;
            pickedBlock.Slot.block = pickedBlock;

            BlockSwapAnimation anim = new BlockSwapAnimation();
            anim.Initialize(mainBlock.Slot);
            // Only the incoming element block's animation target is raised to the skill depth.
            anim.swapToPos.z = UIDepthDefinition.SkillScreenVfx;
            swapAnim.Add(anim);

            anim = new BlockSwapAnimation();
            anim.Initialize(pickedBlock.Slot);
            swapAnim.Add(anim);

            // The displaced block now sits in the element block's old, farther slot. For example,
            // swapping a distance-25 element block with a distance-4 target puts the target at 25,
            // further down the list.
            InsertAvailableBlock(pickedBlock);
            AudioUtils.FireCustomEvent("CleanerBombVacuum");
        }
        void RemoveElementFromAvailableBlocks(BlockId id)
        {
            if (allAvailableBlocks == null)
            {
                return;
            }
            for (int i = allAvailableBlocks.Count - 1; i >= 0; i--)
            {
                if (id == allAvailableBlocks[i].Id)
                {
                    allAvailableBlocks.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Orders ascending by squared world distance from the touched hex, so index 0 is nearest.
        /// </summary>
        void SortAvailableBlocksAroundPickedBlock(HexCoord hc)
        {
            if (allAvailableBlocks == null) return;
            allAvailableBlocks.Sort((a, b) =>
            {
                Vector2 aLoc = HexUtils.HexToWorld(ref a.Slot.hc);
                Vector2 bLoc = HexUtils.HexToWorld(ref b.Slot.hc);
                Vector2 zero = HexUtils.HexToWorld(ref hc);
                float aDiff = (zero - aLoc).sqrMagnitude;
                float bDiff = (zero - bLoc).sqrMagnitude;
                return aDiff.CompareTo(bDiff);
            });
        }
        /// <summary>
        /// Linear insert that keeps allAvailableBlocks ascending by distance from the focus. It
        /// goes before the first farther entry, or at the end if none is farther.
        /// </summary>
        void InsertAvailableBlock(Block block)
        {
            if (allAvailableBlocks == null) return;

            Vector2 isoZero = HexUtils.HexToWorld(ref focusBlock.Slot.hc);
            Vector2 pos = HexUtils.HexToWorld(ref block.Slot.hc);

            float targetPosDist = (isoZero - pos).sqrMagnitude;
            for (int i = 0; i < allAvailableBlocks.Count; i++)
            {
                Block b = allAvailableBlocks[i];
                Vector2 candidatePos = HexUtils.HexToWorld(ref b.Slot.hc);
                float dist = (isoZero - candidatePos).sqrMagnitude;
                if (dist > targetPosDist)
                {
                    allAvailableBlocks.Insert(i, block);
                    return;
                }
            }

            allAvailableBlocks.Add(block);
        }
        Block GetNextUnconnectedBlock()
        {
            // Friend blocks map to the NULL list, the same mapping OnTouchSlot uses.
            eElementTypeId elementType = focusBlock.Id == BlockId.BBS_FRIEND ? eElementTypeId.NULL : focusBlock.ElementType();
            int elementTypeId = (int)elementType;
            Vector2 targetPos = HexUtils.HexToWorld(ref allAvailableBlocks[0].Slot.hc);
            Vector2 lockedPos = HexUtils.HexToWorld(ref focusBlock.Slot.hc);
            // Squared distance from the focus to the nearest free slot, which is the bar a block
            // must meet to be worth swapping.
            float blockDiff = (targetPos - lockedPos).sqrMagnitude;
            Block result;
            float diff;
            // Pops from the front, which is the farthest remaining block, and skips blocks already
            // closer than the bar. For example, with a bar of 4, blocks at 1 and 3 are discarded
            // and one at 9 is returned.
            do
            {
                if (elementBlocks[elementTypeId].Count == 0)
                {
                    delayTimer = DelayBetweenElements;
                    return null;
                }

                result = elementBlocks[elementTypeId][0];
                elementBlocks[elementTypeId].RemoveAt(0);

                Vector2 pos = HexUtils.HexToWorld(ref result.Slot.hc);
                diff = (pos - lockedPos).sqrMagnitude;

            } while (diff < blockDiff);
            return result;
        }

        void SkillProgessEnding()
        {
            if (allLockedBlocks != null)
            {
                Vector3 effectPos = Vector3.zero;
                int heroCount = 0;
                for (int i = 0; i < allLockedBlocks.Count; i++)
                {
                    Vector3 pos = allLockedBlocks[i].transform.localPosition;
                    pos.z = 0;
                    allLockedBlocks[i].transform.localPosition = pos;
                    allLockedBlocks[i].ConnectionLayer = (int)ConnectionLayer.Below;
                    allLockedBlocks[i].IsLocked = false;
                    // Only hero blocks with the focus block's Id get the boost and the charged
                    // effect.
                    if (allLockedBlocks[i].Id == focusBlock.Id && allLockedBlocks[i].Type == BlockType.BTY_HERO)
                    {
                        HeroBlock heroBlock = (allLockedBlocks[i] as HeroBlock);
                        heroBlock.wasSkillModified = true;
                        heroBlock.Hero.BaseScoreMultiplier += multiplier;
                        heroBlock.Hero.BaseAttackMultiplier += multiplier;

                        GameObject fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxChargedLite, heroBlock.Position + Vector3.forward * UIDepthDefinition.SkillScreenVfx);
                        fx.particleSystem.Play();

                        effectPos += heroBlock.Position;
                        heroCount++;
                    }
                }

                // The text appears at the average position of the boosted heroes, or at the origin
                // if there were none.
                effectPos = heroCount == 0 ? effectPos : effectPos / (float)heroCount;
                Localization loc = GameData.Instance.Localization;

                effectPos.z = UIDepthDefinition.SkillScreenVfx;
                GameObject attackText = ObjectPool.Instance.SpawnObject(floatingText, effectPos);
                // With multiplier 2, for example, both texts read 200 percent.
                attackText.GetComponent<UIFloatingTextIcon>().OneShot(loc.Get(eLocalizationId.MODE_ATTACK) + "^FONTPIC_ICON_WHITE_ARROW^" + (multiplier* 100) + "%", Color.white, 2);

                // The score text sits 100 units below the attack text.
                effectPos.y -= 100f;
                GameObject scoreText = ObjectPool.Instance.SpawnObject(floatingText, effectPos);
                scoreText.GetComponent<UIFloatingTextIcon>().OneShot(loc.Get(eLocalizationId.SCORE) + "^FONTPIC_ICON_WHITE_ARROW^" + (multiplier* 100)  + "%", Color.white, 2);

                AudioUtils.FireCustomEvent("GachaCollectedChar02");
            }
            // Clearing the focus stops swap steps until the next touch starts a new round.
            focusBlock = null;
            Stage.Current.Logic.IsBlockMatchingEnabled = true;
            Hud.Instance.darkField.gameObject.SetActive(false);
            waitForBoardIdle = true;
            completeCount++;
            // The hint shows how many rounds remain, count minus completeCount.
            UpdateHint(Rank, mode, count - completeCount);
            // On the last round, touch is unsubscribed and the exit countdown starts, with
            // delayTimer zeroed so the countdown is not held back.
            if (count <= completeCount)
            {
                delayTimer = 0;
                delayToExit = 0.5f;
                Stage.Current.Board.TouchSlotEvent -= OnTouchSlot;

            }

        }
        /// <summary>
        /// Walks backwards so removal is safe. With forceLock, every block it keeps is locked to
        /// this skill.
        /// </summary>
        void RemoveNonDetonateableBlock(ref List<Block> blocks, bool forceLock = false)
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
        protected override void ActivateFunction()
        {
            // Clears leftover state from an earlier activation before the params are read.
            swapAnim.Clear();
            allAvailableBlocks = null;
            focusBlock = null;

            base.ActivateFunction();
            // Params by index: 0 is the hint mode, 1 is the number of rounds and 2 is the
            // multiplier.
            mode = GetParam(Rank, 0).GetInt();
            count = GetParam(Rank, 1).GetInt();
            multiplier = GetParam(Rank, 2).GetInt();


            completeCount = 0;
            delayToExit = 0;
            // Lets the first idle-board tick enable input so the player can make the first touch.
            waitForBoardIdle = true;
            Hud.Instance.darkField.gameObject.SetActive(false);


            TintBackground(tint);
            Stage.Current.Board.TouchSlotEvent += OnTouchSlot;
        }

        protected override void Deactivate()
        {
            // Restores matching and every locked block even if the skill ends in the middle of a
            // round.
            Stage.Current.Logic.IsBlockMatchingEnabled = true;

            if (allLockedBlocks != null)
            {
                for (int i = 0; i < allLockedBlocks.Count; i++)
                {
                    if (allLockedBlocks[i] == null) continue;
                    Vector3 pos = allLockedBlocks[i].transform.localPosition;
                    pos.z = 0;
                    allLockedBlocks[i].transform.localPosition = pos;
                    allLockedBlocks[i].ConnectionLayer = (int)ConnectionLayer.Below;
                    allLockedBlocks[i].IsLocked = false;
                }
            }

            // Removing the handler again is harmless when SkillProgessEnding already removed it.
            Stage.Current.Board.TouchSlotEvent -= OnTouchSlot;


            TintBackground(Color.white);
            base.Deactivate();
        }

        void OnTouchSlot(Slot slot)
        {
            // Touches count only on an idle board, so a round cannot start while blocks are still
            // moving.
            if (!Stage.Current.Board.IsIdle)
            {
                return;
            }

            if (slot == null || slot.isLocked || slot.block == null || !slot.block.CanDetonate || slot.block.IsLocked)
            {
                return;
            }

            // Only the five element block ids and the friend block can start a round.
            if (slot.block.Id != BlockId.BBS_FIRE && slot.block.Id != BlockId.BBS_TREE && slot.block.Id != BlockId.BBS_WATER && slot.block.Id != BlockId.BBS_LIGHT && slot.block.Id != BlockId.BBS_DARK && slot.block.Id != BlockId.BBS_FRIEND)
            {
                return;
            }

            // Input and matching stay off until the round ends and the board is idle again.
            Stage.Current.Board.InputEnabled = false;
            Stage.Current.Logic.IsBlockMatchingEnabled = false;
            Hud.Instance.darkField.gameObject.SetActive(true);
            // Stored for SetupElement, whose sorts measure distances from this hex.
            touchHex = slot.hc;
            eElementTypeId elementType = slot.block.Id == BlockId.BBS_FRIEND ? eElementTypeId.NULL : slot.block.ElementType();
            CollectBlocks();
            SetupElement((int)elementType);

        }
    }

}
