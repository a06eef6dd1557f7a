/*
 * Detonates a vertical band of columns whose width comes from the rank's second parameter. When
 * the band spans the whole board it is centred on the middle column; otherwise it is centred on
 * the column of the highest-health monster that can be located on the board. A width set through
 * tutorialOverwriteWidth replaces the parameter for one search and is then reset. Activation plays
 * a sound before the base activation runs.
 */
using TelreVo.Game.Shared;
using Debug = UnityEngine.Debug;

namespace TelreVo
{
    public class Skill_SPP_JET_VERTICAL_LINE : Skill_DetonateGroup
    {
        /// <summary>
        /// Positive values override the width for the next search only; -1 means no override.
        /// </summary>
        public int tutorialOverwriteWidth
        {
            get;
            set;
        }

        int columnWidth;

        public Skill_SPP_JET_VERTICAL_LINE(SkillProperties props, int level) : base(props, level)
        {
            columnWidth = 1;
            tutorialOverwriteWidth = -1;
        }

        protected override void ActivateFunction()
        {
            AudioUtils.FireCustomEvent("SkillPikoSlash");
            base.ActivateFunction();
        }

        protected override void SearchDetonateCoords(int rank)
        {
            detonateCoordList.Clear();

            columnWidth = GetParam(rank, 1).GetInt();

            // Reset to -1 after use, so later searches read the rank parameter again.
            if (tutorialOverwriteWidth>0)
            {
                columnWidth = tutorialOverwriteWidth;
                tutorialOverwriteWidth = -1;
            }

            {
                float halfBlockCount = columnWidth / 2f;
                // The initial 3 is replaced in both branches below.
                int center = 3;

                if (columnWidth >= HexUtils.Columns)
                {
                    center = HexUtils.ColumnMidIndex;
                }
                else
                {
                    center = FindBestColumn();
                }

                // Same rounding as a centred band: width 1 at centre 2 gives start (int)2.0 = 2
                // and end (int)3.0 = 3, so only column 2.
                int xStart = (int)(center - halfBlockCount + 0.5f);
                int xEnd = (int)(center + halfBlockCount + 0.5f);

                for ( int x = xStart; x < xEnd; ++x)
                {
                    var numRows = HexUtils.NumRows( x );

                    for ( int y = 0; y < numRows; ++y )
                    {
                        detonateCoordList.Add( new HexCoord( x , y ) );
                    }
                }
            }
        }

        private int FindBestColumn()
        {
            Stage stage = Stage.Current;

            System.Collections.Generic.List<StageMonster> sortedMonsterList = new System.Collections.Generic.List<StageMonster>(stage.Monsters);
            // The comparer casts the health difference to int, so monsters whose health differs by
            // less than 1 compare as equal.
            sortedMonsterList.Sort((StageMonster m1, StageMonster m2) =>
                {
                    // Highest HP first
                    return (int)(m2.Health - m1.Health);
                });

            for (int i = 0; i < sortedMonsterList.Count; i++)
            {
                StageMonster monster = sortedMonsterList[i];

                // Monsters without a parent block are skipped. If the block has no slot, the slot
                // is looked up from the block's position.
                if (null == monster.ParentBlock)
                    continue;

                Slot slot = null;

                if (null == sortedMonsterList[i].ParentBlock.Slot)
                {
                    slot = stage.Board.FindSlot(sortedMonsterList[i].ParentBlock.Position);
                }
                else
                {
                    slot = stage.Board.GetSlot(sortedMonsterList[i].ParentBlock.Slot.hc);
                }

                // The first monster that resolves to a slot decides the column. If none does, the
                // column of a random active slot is used.
                if (null != slot)
                {
                    return slot.hc.q;
                }
            }

            return stage.Board.activeSlots[UnityEngine.Random.Range(0, stage.Board.activeSlots.Count)].hc.q;
        }
    }
}
