/*
 * Builds one diagonal band of `width` lines running from the left edge for the Skill_DetonateGroup
 * base to detonate. The width is read again from the rank parameters on every search.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public partial class Skill_SPP_JET_DIAGONAL_RIGHT_LINE : Skill_DetonateGroup
	{
		private int width;

        public Skill_SPP_JET_DIAGONAL_RIGHT_LINE(SkillProperties props, int level)
			: base(props, level)
		{
            width = 1;
		}

		protected override void SearchDetonateCoords(int rank)
		{
            width = GetParam(rank, (int)Skill_SPP_JET_DIAGONAL_RIGHT_LINE.Param.Width).GetInt();

			detonateCoordList.Clear();
			for (int i = 0; i < width; i++) {
				int offsetJ = i - (width / 2);
				// Width 3 puts the lines on rows EvenRows - 2, EvenRows - 1 and EvenRows at column
				// 0.
				int j = HexUtils.EvenRows - 1 + offsetJ;
                for (int q = 0; q < HexUtils.Columns; q++)
                {
                    int rows = HexUtils.NumRows(q);
                    if (j >= 0 && j < rows)
                    {
                        detonateCoordList.Add(new HexCoord(q, j));
                    }
                    // Cells outside a column's row range are skipped, but j still falls by one
                    // after each odd column.
                    j -= q & 1;
                }
			}
		}
	}
}
