/*
 * Detonates every row of a band of whole columns centred on the triggering block's column, with
 * the band width taken from the level parameter.
 */
namespace TelreVo
{
	using TelreVo.Game.Shared;
	using UnityEngine;

	public class Skill_SPP_LEADER_JET_VERTICAL_LINE : Skill_DetonateGroup
	{
		public Skill_SPP_LEADER_JET_VERTICAL_LINE(SkillProperties props, int level)
			: base(props, level)
		{
		}
		
		public override void ActivateAbility(HexCoord lastBlockHc)
		{
			detonateCoordList.Clear();

			// Get Num. Blocks
			int numCols = Props.LevelProps[Level].Params[1].GetInt();
			
			// Get start column
			float radius = (float)numCols / 2f;
			int leftCol = lastBlockHc.q;
			// Adding 0.5 before the cast rounds the bounds. For column 5 with 3 columns, this
			// gives 4 to 7 exclusive, which is columns 4, 5 and 6. With 2 columns, it gives 4 to 6
			// exclusive.
			int startCol = (int)(leftCol - radius + 0.5f);
			int endCol = (int)(leftCol + radius + 0.5f);
			
			
			for(int i=startCol; i<endCol; ++i)
			{
				int numRows = HexUtils.NumRows(i);
				for(int j=0; j<numRows; ++j)
				{
					this.detonateCoordList.Add( new HexCoord(i, j) );
				}
			}
			
			Detonate(lastBlockHc);
			Deactivate();
		}
	}
}
