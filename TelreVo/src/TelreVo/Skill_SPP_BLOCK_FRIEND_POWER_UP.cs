/*
 * Picks the friend-type hero blocks on the current board for the inherited power-up, locking each
 * chosen slot and collecting its hero.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_BLOCK_FRIEND_POWER_UP : Skill_HeroBlockPowerUp
    {
        public Skill_SPP_BLOCK_FRIEND_POWER_UP(SkillProperties props, int level) : base(props, level) { }

        protected override void FindBlocks()
        {
            for (int i = 0; i < Stage.Current.Board.Slots.Length; i++)
            {
                Slot slot = Stage.Current.Board.Slots[i];
                if (slot == null || slot.isLocked) { continue; }

                Block b = slot.block;
                if (b == null || !b.CanDetonate || !b.IsInPlace || b.IsLocked) { continue; }

                // Check if block is of friend type
                if (b.Id != BlockId.BBS_FRIEND) { continue; }

                HeroBlock hb = b as HeroBlock;
                // A friend block that is not a HeroBlock has no hero to add, so it is skipped.
                if (hb == null) { continue; }

                // Locking the slot means any later FindBlocks pass skips it.
                slot.isLocked = true;
                heroBlocks.Add(hb.Hero);
            }
        }
    }
}
