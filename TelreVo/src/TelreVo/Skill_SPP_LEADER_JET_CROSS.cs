/*
 * Detonates a cross pattern. It takes a strip of rows in the triggering block's column, centred on
 * that block, and extends each of them along four cross directions out to the grid edge. The
 * collected coordinates go to the base detonation, and then the skill deactivates.
 */
namespace TelreVo
{
	using TelreVo.Game.Shared;
	using UnityEngine;

	public class Skill_SPP_LEADER_JET_CROSS : Skill_DetonateGroup
	{
		public Skill_SPP_LEADER_JET_CROSS(SkillProperties props, int level)
			: base(props, level)
		{
		}
		
		public override void ActivateAbility(HexCoord lastBlockHc)
		{
			detonateCoordList.Clear();
			
			int col = lastBlockHc.q;
			int numRows = HexUtils.NumRows(col);
			
			// Get rows
			int numHex = Props.LevelProps[Level].Params[1].GetInt();
			HexCoord tempHexCoords = HexCoord.Zero;
			
			tempHexCoords.q = col;
			
			// The larger grid dimension bounds the jump distance, so each arm can reach the edge
			// from any starting cell.
			int maxDim = Mathf.Max(HexUtils.MaxRows, HexUtils.Columns);
			
			for(int i=0; i<numHex; ++i)
			{
				// Integer halving centres the strip: 3 rows give offsets -1, 0 and 1, while 4 give
				// -2 to 1.
				int offsetIndex = i - numHex / 2;
				int rowIndex = lastBlockHc.r + offsetIndex;
				
				if(rowIndex < 0 || rowIndex >= numRows)
				{
					continue; // skip
				}
				
				tempHexCoords.r = rowIndex;
				this.detonateCoordList.Add( tempHexCoords );
				
				for(int jump = 1; jump <= maxDim; ++jump)
				{
					for(int dir=0; dir<4; ++dir)
					{
						HexCoord hc = HexUtils.GetNeighbourRadius(tempHexCoords, HexUtils.CrossPatternDir[dir], jump);
						if( HexUtils.IsOutsideGrid(hc.q, hc.r) )
						{
							continue;
						}
						
						// Only arm cells are checked for duplicates, because arms from nearby
						// strip rows cross the same cells.
						if( this.detonateCoordList.FindIndex(c => c == hc) == -1 )
						{
							this.detonateCoordList.Add( hc );
						}
					}
				}
			}
			
			Detonate(lastBlockHc);
			Deactivate();
		}
	}
}
