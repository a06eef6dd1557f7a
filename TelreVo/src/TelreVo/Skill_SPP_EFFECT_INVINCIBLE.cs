/*
 * Flags each removed hero block for an invincible attack, counting down from the rank's first
 * parameter, then deactivates and unsubscribes.
 */
using System;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public class Skill_SPP_EFFECT_INVINCIBLE : Skill
	{
		int attackCount;

		public Skill_SPP_EFFECT_INVINCIBLE (SkillProperties props, int level)
			: base (props, level)
		{
		}

		public override void Activate (int rank, HexCoord lastBlockHc)
		{
			base.Activate (rank, lastBlockHc);

			attackCount = GetParam (rank, 0).GetInt ();

			Stage stage = Stage.Current;
			// Unsubscribing first keeps a single handler if Activate runs again.
			stage.Logic.BlockRemovedEvent -= this.OnBlockRemoved;
			stage.Logic.BlockRemovedEvent += this.OnBlockRemoved;
		}

		void OnBlockRemoved (Group group, Block block, DamageMetadata meta)
		{
			if (block != null && block.Type == BlockType.BTY_HERO)
			{
				HeroBlock hero = block as HeroBlock;
				if (hero != null)
				{
					hero.InvincibleAttackFlag = true;
					attackCount -= 1;

					// A starting count of zero or less still flags the first hero removal before
					// stopping.
					if (attackCount <= 0)
					{
						Deactivate ();
						Stage.Current.Logic.BlockRemovedEvent -= this.OnBlockRemoved;
					}
				}
			}
		}
	}
}
