/*
 * Editor-set tuning for the big hero block: bombs needed to break it, hero power multiplier, and
 * an optional block spawned once it is removed.
 */
using System;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_BIG_BLOCK : BlockProperties
    {
        public class InternalBlock
        {
            public BlockType Type { get; set; }
            public BlockId Id { get; set; }
            public string PropsJson { get; set; }
        }

        [EditorIntAttribute("Bombs to Break", 1, int.MaxValue)]
        public int ReqBombCount { get; set; }

        [EditorFloatAttribute("Power Multiplier", 1F, float.MaxValue)]
        public float PowerMultiplier { get; set; }

        /// <summary>
        /// Null means SpawnInternalBlock spawns nothing.
        /// </summary>
        public BlockProps_BTY_BIG_BLOCK.InternalBlock Block { get; set; }

        /// <summary>
        /// 0 spawns on the block's own hex; 1 to 6 select neighbour direction SpawnDirection minus
        /// 1.
        /// </summary>
        [EditorIntAttribute("Spawn Block Direction", 0, 6)]
        public int SpawnDirection { get; set; }

    }
}
