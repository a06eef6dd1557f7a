/*
 * Gathers the heroes of dark blocks for the hero block power-up base class by scanning every board
 * slot of the current stage once. It keeps only blocks that are unlocked, in place, able to
 * detonate and dark.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class Skill_SPP_ELEMENT_DARK_POWER_UP : Skill_HeroBlockPowerUp
    {
        public Skill_SPP_ELEMENT_DARK_POWER_UP(SkillProperties props, int level) : base(props, level) { }

        protected override void FindBlocks()
        {
            Stage stage = Stage.Current;
            for (int i = 0; i < stage.Board.Slots.Length; i++)
            {
                var slot = stage.Board.Slots[i];
                if (slot == null || slot.isLocked)
                    continue;

                Block block = slot.block;
                if (block == null)
                    continue;

                if (block.CanDetonate == false || block.IsInPlace == false || block.IsLocked)
                    continue;

				// A block that passes this check but is not a HeroBlock is still skipped by the
				// cast below.
				if (block.Id != BlockId.BBS_DARK)
					continue;

                var heroBlock = block as HeroBlock;
                if (heroBlock == null)
                    continue;

                // The slot is locked as it is claimed, so any scan that skips locked slots passes
                // over it afterwards.
                slot.isLocked = true;
                heroBlocks.Add(heroBlock.Hero);
            }
        }
    }
}
