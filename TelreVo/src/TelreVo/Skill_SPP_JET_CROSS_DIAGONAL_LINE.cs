/*
 * Detonates two diagonal bands that cross, once every 2.5 seconds, until the Time parameter is
 * used up. Activate reads the rank parameters, marks the skill active and arms delayTimer. Each
 * time the timer runs out, Tick calls SearchDetonateCoords, which lowers the shared count and
 * rebuilds detonateCoordList, and then Detonate. Nothing activates when RandomRowIndex is nonzero.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public partial class Skill_SPP_JET_CROSS_DIAGONAL_LINE : Skill_DetonateGroup
	{
		private const float delayPerCount = 2.5f;

		private int width;
		private float delayTimer = 0;
        private float count;
        private HexCoord lastHc;

		public Skill_SPP_JET_CROSS_DIAGONAL_LINE(SkillProperties props, int level)
			: base(props, level)
		{
            width = 1;
		}

		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			int randomRowIndex = GetParam(rank, (int)Skill_SPP_JET_CROSS_DIAGONAL_LINE.Param.RandomRowIndex).GetInt();
			count = GetParam(rank, (int)Skill_SPP_JET_CROSS_DIAGONAL_LINE.Param.Time).GetInt();
			width = GetParam(rank, (int)Skill_SPP_JET_CROSS_DIAGONAL_LINE.Param.Width).GetInt();
			// A nonzero RandomRowIndex returns before base.Activate runs, so neither IsActive nor
			// the timer is ever set.
			if (randomRowIndex != 0) {
				return;
			}

            base.Activate(rank, lastBlockHc);

            if (count <= 0) {
				return;
			}

			IsActive = true;
			ShowHint(true);
            lastHc = lastBlockHc;

            // The first detonation waits a full period, not a single frame.
            delayTimer = delayPerCount;
            Stage.Current.Board.InputEnabled = true;
			Stage.Current.Board.BlockFallingEnabled = true;
			Stage.Current.Board.BlockDropVelocity = 5500f; // Slightly faster, a little bit danger
	    }
        
		public override void Tick(float dt)
        {
			base.Tick(dt);

			if (!IsActive) {
				return;
			}

			if (delayTimer > 0) {
				delayTimer -= dt;
				return;
			}

			delayTimer = delayPerCount;
			if (null != ActiveScreenVfx) {
                ActiveScreenVfx.SetActive(true);
                ActiveScreenVfx.particleSystem.Play();
            }

            SearchDetonateCoords(0);
            Detonate(lastHc);
			if (count <= 0) {
				Deactivate();
			}
		}

		protected override void SearchDetonateCoords(int rank)
		{
			count--;

			detonateCoordList.Clear();
			for (int i = 0; i < width; i++) {
				// width / 2 centres the band on row EvenRows - 1. Width 3 gives offsets -1, 0 and
				// 1, while width 2 gives -1 and 0.
				int offsetJ = i - (width / 2);
				int j = HexUtils.EvenRows - 1 + offsetJ;
				int startRow = j;
				// Walks from the right edge leftward. Cells whose row falls outside the column's
				// NumRows are skipped, but j still advances.
				for (int q = HexUtils.Columns - 1; q >= 0; q--) {
					int rows = HexUtils.NumRows(q);
					if (j >= 0 && j < rows) {
						detonateCoordList.Add(new HexCoord(q, j));
					}
					// The row drops by one only after an odd column, so the line climbs one row
					// for every two columns of the offset hex grid.
					j -= q & 1;
				}
				// The second pass restarts from the same row at the left edge, which gives the
				// mirrored diagonal and so forms the cross.
				j = startRow;
				for (int q = 0; q < HexUtils.Columns; q++) {
					int rows = HexUtils.NumRows(q);
					if (j >= 0 && j < rows) {
						detonateCoordList.Add(new HexCoord(q, j));
					}
					j -= q & 1;
				}
			}
		}
	}
}
