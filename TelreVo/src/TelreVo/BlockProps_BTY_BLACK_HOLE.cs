/*
 * Editor-set stage time taken away per item the black hole swallows.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_BLACK_HOLE : BlockProperties
    {
        [EditorFloatAttribute("Time Reduction", 0f, float.MaxValue)]
        public float TimeReduction { get; set; }
    }
}
