/*
 * Skill that gives extra streak load to blocks sitting under heroes. FindSlot gathers each
 * unlocked, changeable hero block and randomly keeps up to blockCount of them in toAddLoad. For
 * each completed step, OnPlayVfx plays the visual and lifts the block toward the camera, and
 * OnAddLoad adds loadCount as a match-streak bonus and raises its connection layer. Deactivate
 * moves the blocks back and sets the layer to Below.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class Skill_SPP_BLOCK_LOAD : Skill_BlockLoadGroup
    {
        public Skill_SPP_BLOCK_LOAD(SkillProperties props, int level) : base(props, level)
        {
        }

        protected override void ActivateFunction()
        {
            // Params are indexed by Rank, and both counts are set before the base activation runs.
            blockCount = GetParam(Rank, 0).GetInt();
            loadCount = GetParam(Rank, 1).GetInt();

            base.ActivateFunction();
        }

        protected override void Deactivate()
        {
            int genIdx = 0;
            Block block = null;

            for (int i = 0; i < generated.Count; i++)
            {
                genIdx = generated[i];
                block = toAddLoad[genIdx];
                if (null == block) continue;
                // Undoes the forward offset that OnPlayVfx applied for the screen effect.
                block.transform.position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
                block.ConnectionLayer = (int)ConnectionLayer.Below;
            }

            base.Deactivate();
        }

        protected override void FindSlot()
        {
            List<Block> lockedBlock = new List<Block>();
            for (int i = 0; i < Stage.Current.Heroes.Count; i++)
            {
                StageHero hero = Stage.Current.Heroes[i];
                Slot itemSlot = hero.ParentBlock.Slot;

                if (null == itemSlot || itemSlot.isLocked)
                {
                    continue;
                }

                Block itemBlock = itemSlot.block;
                if (!CanChange(itemBlock))
                {
                    continue;
                }

                // Several heroes can share one block, so each block is listed only once.
                if (!lockedBlock.Contains(itemBlock))
                {
                    lockedBlock.Add(itemBlock);
                }
            }

            // Each pass removes one random candidate, so the order of picks is shuffled. For
            // example, with 5 candidates and blockCount 2, the loop stops after two picks.
            for (int i = lockedBlock.Count - 1; i >= 0; i--)
            {
                int randIdx = Random.Range(0, lockedBlock.Count);
                Block block = lockedBlock[randIdx];
                lockedBlock.RemoveAt(randIdx);

                if (!toAddLoad.Contains(block))
                {
                    toAddLoad.Add(block);
                }

                if (toAddLoad.Count >= blockCount)
                {
                    break;
                }
            }

            // The number of blocks actually chosen, which can be fewer than blockCount.
            count = toAddLoad.Count;

            lockedBlock.Clear();
        }

        protected override void OnAddLoad(int completeCount)
        {
            int genIdx = generated[completeCount];
            Block block = toAddLoad[genIdx];
            // The block may have been removed or have become unchangeable since it was selected.
            if (null == block || !CanChange(block))
            {
                return;
            }

            block.AddMatchStreakBonus(loadCount, true, true);
            block.ConnectionLayer = (int)ConnectionLayer.Above;
        }

        protected override void OnPlayVfx(int completeCount)
        {
            int genIdx = generated[completeCount];
            Block block = toAddLoad[genIdx];
            if (null == block || !CanChange(block))
            {
                return;
            }

            PlayBlockVisual(Rank, block);

            AudioUtils.FireCustomEvent("LockBlockSpawn2");
            AudioUtils.FireCustomEvent("MPSkillComboLevelUp");

            // The offset is applied only while the block is at depth 0.
            if (block.transform.position.z == 0)
            {
                block.transform.position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
            }
        }
    }
}
