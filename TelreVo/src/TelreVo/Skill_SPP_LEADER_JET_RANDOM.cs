/*
 * Detonates randomly chosen hero blocks. It walks every board slot index in shuffled order and
 * collects unlocked slots holding a hero block. It stops once the configured count is reached or
 * the slots run out.
 */
namespace TelreVo
{
	using TelreVo.Game.Shared;
	using System;
	using UnityEngine;

	public class Skill_SPP_LEADER_JET_RANDOM : Skill_DetonateGroup
	{
		public Skill_SPP_LEADER_JET_RANDOM(SkillProperties props, int level)
			: base(props, level)
		{
		}
		
		public override void ActivateAbility(HexCoord lastBlockHc)
		{
			detonateCoordList.Clear();

			// Get Num. Blocks
			int numRandomBlocks = Props.LevelProps[Level].Params[1].GetInt();
			
			// Shuffle
			int[] shuffleIndex = new int[HexUtils.Columns * HexUtils.MaxRows];
			StageUtils.GetShuffledIndices(Stage.Current, 0, ref shuffleIndex);
			
			for(int i=0; i<shuffleIndex.Length; ++i)
			{
				Slot s = Stage.Current.Board.Slots[shuffleIndex[i]];
				if(null == s || s.isLocked || null == s.block || s.block.Type != BlockType.BTY_HERO)
				{
					continue; // skip
				}

				this.detonateCoordList.Add( s.hc );
				
				// The count is checked after each add, so if fewer eligible slots exist, all of
				// them are taken.
				if(this.detonateCoordList.Count >= numRandomBlocks)
				{
					break;
				}
			}
			
			Detonate(lastBlockHc);
			Deactivate();
		}
	}
}
