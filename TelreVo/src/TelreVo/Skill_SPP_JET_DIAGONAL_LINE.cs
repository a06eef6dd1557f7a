/*
 * Fires a diagonal band of `width` lines every 2.5 seconds until the Time parameter is used up.
 * The direction alternates with each firing. The timer and activation flow in Activate and Tick
 * work the same way as in the cross variant. SearchDetonateCoords lowers count first and then uses
 * the new value's parity to choose which edge the line starts from.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public partial class Skill_SPP_JET_DIAGONAL_LINE : Skill_DetonateGroup
	{
		private const float delayPerCount = 2.5f;

		private int width;
		private float delayTimer = 0;
        private float count;
        private HexCoord lastHc;

		public Skill_SPP_JET_DIAGONAL_LINE(SkillProperties props, int level)
			: base(props, level)
		{
            width = 1;
		}

		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			count = GetParam(rank, (int)Skill_SPP_JET_DIAGONAL_LINE.Param.Time).GetInt();
			width = GetParam(rank, (int)Skill_SPP_JET_DIAGONAL_LINE.Param.Width).GetInt();

            base.Activate(rank, lastBlockHc);

            // base.Activate has already run. With no detonations configured, the skill simply
            // stays inactive.
            if (count <= 0) {
				return;
			}

			IsActive = true;
			ShowHint(true);
            lastHc = lastBlockHc;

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
            // ActiveScreenVfx is optional and only played when configured.
            if (ActiveScreenVfx != null) {
                ActiveScreenVfx.SetActive(true);
                ActiveScreenVfx.particleSystem.Play();
            }
            // The rank argument is ignored by this SearchDetonateCoords, which relies on the width
            // read in Activate.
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
            // Parity is checked after the decrement. With Time 3, count becomes 2 (even:
            // right-to-left pass), then 1 (odd: left-to-right), then 0 (even again).
            bool even = (count % 2f==0f);
			for (int i = 0; i < width; i++) {
				int offsetJ = i - (width / 2);
				// Both directions start from row EvenRows - 1 plus the band offset, so the two
				// orientations mirror each other around the same row.
				int j = HexUtils.EvenRows - 1 + offsetJ;
                if (even)
                {
                    for (int q = HexUtils.Columns - 1; q >= 0; q--)
                    {
                        int rows = HexUtils.NumRows(q);
                        if (j >= 0 && j < rows)
                        {
                            detonateCoordList.Add(new HexCoord(q, j));
                        }
                        // The row drops only after odd columns, which keeps the line diagonal on
                        // the offset hex grid.
                        j -= q & 1;
                    }
                }
                else
                {
                    for (int q = 0; q < HexUtils.Columns; q++)
                    {
                        int rows = HexUtils.NumRows(q);
                        if (j >= 0 && j < rows)
                        {
                            detonateCoordList.Add(new HexCoord(q, j));
                        }
                        j -= q & 1;
                    }
                }
			}
		}
	}
}
