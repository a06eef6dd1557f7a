/*
 * Defines a colorless present box that cannot be matched, swapped, dragged or selected but keeps
 * CanDrop on. Initialize saves the scales of its inner block and monster and then shrinks them to
 * 80 percent. OnRemoved puts the saved scales back before calling SpawnPresent.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_COLORLESS_PRESENT_BLOCK : PresentBoxBlockPropertiesBase
    {

    } // class BlockProps_BTY_COLORLESS_PRESENT_BLOCK


    /// <summary>
    /// 모든 틸트를 제거해주는 상자( 색깔이 없는 )
    /// </summary>
    public class ColorlessPresentBlock : PresentBoxBase
    {
        /// <summary>
        /// Scales saved at initialize and restored on removal.
        /// </summary>
        private Vector3 blockScale;
        private Vector3 monsterScale;

        public ColorlessPresentBlock()
            : base(BlockType.BTY_COLORLESS_PRESENT_BLOCK, eGimmickId.BTY_GMK_COLORLESS_PRESENT_BLOCK)
        {

        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            IsMatchingEnabled = false;

            if (this.block != null)
            {
                this.blockScale = this.block.cachedTransform.localScale;
                this.block.cachedTransform.localScale = this.blockScale * 0.8f;
            }

            if (this.monster != null)
            {
                this.monsterScale = this.monster.CachedTransform.localScale;
                this.monster.CachedTransform.localScale = this.monsterScale * 0.8f;
            }

            CanSwap = false;
            CanDrag = false;
            CanDrop = true;

            CanSelect = false;
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            // Restoring before SpawnPresent means the inner objects leave at their saved size
            // rather than at 80 percent.
            if (this.block != null)
            {
                this.block.cachedTransform.localScale = this.blockScale;
            }

            if (this.monster != null)
            {
                this.monster.CachedTransform.localScale = this.monsterScale;
            }

            SpawnPresent();
        }

    } // class ColorlessPresentBlock
} // namespace TelreVo
