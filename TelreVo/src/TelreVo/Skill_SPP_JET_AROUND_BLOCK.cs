/*
 * Chooses detonation hexes around the skill owner's heroes: each hero whose parent hero block id
 * equals the owner block id adds its block's hex plus every neighbour within radius.
 */
using System.Collections.Generic;

using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_JET_AROUND_BLOCK : Skill_DetonateGroup
    {
        // 비블럭 내부 블럭 폭파범위.
        private int radius;

        public Skill_SPP_JET_AROUND_BLOCK(SkillProperties props, int level) : base(props, level)
        {
            radius = 1;
        }

        protected override void SearchDetonateCoords(int rank)
        {
            HexCoord hc;

            detonateCoordList.Clear();
            // Radius comes from rank parameter 1, and overlapping areas add the same hex more than
            // once.
            radius = GetParam(rank, 1).GetInt();
            
            Stage.Current.Heroes.ForEach((h) =>
            {
                if (h.ParentHeroBlock.Id == SkillOwnerBlockId)
                {
                    hc = h.ParentBlock.Slot.hc;
                    detonateCoordList.Add(new HexCoord(hc.q, hc.r));

                    var neighbours = HexUtils.GetNeighbours(hc, radius);
                    if( neighbours != null)
                    {
                        detonateCoordList.AddRange(neighbours);
                    }
                }
            });
        }
    }
}
