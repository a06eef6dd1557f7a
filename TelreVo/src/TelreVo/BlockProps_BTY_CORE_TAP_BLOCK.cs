/*
 * Props type for core tap blocks that adds no fields of its own.
 */
using TelreVo.Game.Shared;
using UnityEngine;


namespace TelreVo
{
    public class BlockProps_BTY_CORE_TAP_BLOCK : BlockProperties
    {
        public BlockProps_BTY_CORE_TAP_BLOCK() { }

    } // class BlockProps_BTY_CORE_TAP_BLOCK
} // namespace TelreVo
