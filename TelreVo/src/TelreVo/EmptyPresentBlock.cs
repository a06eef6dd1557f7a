/*
 * A present-box gimmick that matches like a normal block and spawns a present when it is removed
 * by a group with a non-NULL id.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class BlockProps_BTY_EMPTY_PRESENT_BLOCK : PresentBoxBlockPropertiesBase
    { }

    public class EmptyPresentBlock : PresentBoxBase
    {
        public EmptyPresentBlock() : base(BlockType.BTY_EMPTY_PRESENT_BLOCK, eGimmickId.BTY_GMK_EMPTY_PRESENT_BLOCK)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            IsMatchingEnabled = true;
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            // A group whose id is BlockId.NULL removes the block without spawning a present.
            if (group.id != BlockId.NULL)
            {
                SpawnPresent();
            }
        }
    }
}
