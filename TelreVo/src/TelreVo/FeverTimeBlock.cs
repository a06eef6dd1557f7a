/*
 * A radius-1 bomb that starts fever time when it goes off. It cannot match, and it cannot detonate
 * until released: OnRelease enables detonation before handing off to BombBlock. OnRemoved swaps
 * the idle effect for a detonation effect, enables fever for the logic's FeverDuration and returns
 * the block to the pool.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{

    public class FeverTimeBlock : BombBlock // 농약 폭발 해변 #2 요구사항에 의해 BombBlock으로 변경
    {
        GameObject fxIdle;

        public FeverTimeBlock() : base(BlockType.BTY_FEVER_TIME)
        { }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            // The passed id is ignored; the block always initializes as BBS_FEVER_TIME.
            base.Initialize(BlockId.BBS_FEVER_TIME, props);

            Detonator.radius = 1;

            Vector3 effectPos = Position;
            effectPos.z = effectPos.z + 1;

            fxIdle = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxFeverBombIdle, effectPos, cachedTransform, null);

            IsMatchingEnabled = false;
            CanDetonate = false;
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            Vector3 fxPosition = Position;
            // The detonation effect is placed at stage-elements depth and is not parented to the
            // block.
            fxPosition.z = UIDepthDefinition.StageElements;
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxDetonateFeverBomb, fxPosition, null, null);
            ObjectPool.Instance.ReleaseObject(fxIdle);
            Stage.Current.Logic.EnableFeverTime(Stage.Current.Logic.FeverDuration);
            BlockPool.Instance.Free(this);
        }
       
        public override void OnRelease()
        {
            CanDetonate = true;
            base.OnRelease();
        }

    }
}
