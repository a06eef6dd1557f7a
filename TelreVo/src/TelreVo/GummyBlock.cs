/*
 * A matchable gimmick block that survives removal by any group whose id is an element block id,
 * putting itself back into its slot. Any other group destroys it and adds gimmick score.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class GummyBlock : Block
    {
        public GummyBlock()
            : base(BlockType.BTY_GUMMY_BLOCK)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            props.isGimmick = true;
            base.Initialize(id, props);

            IsMatchingEnabled = true;
            CanBeTakenByMonster = false;
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            // DestroyOnFree is true only when the removing group's id is not an element id.
            DestroyOnFree = !StageLogic.IsElementBlockId(group.id);
            if (DestroyOnFree == false)
                this.Slot.block = this;
            else
                Stage.Current.AddGimmickScore(eGimmickId.BTY_GMK_GUMMY_BLOCK);
        }
    }
}
