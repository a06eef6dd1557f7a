/*
 * Implements a placed coin bomb that does not match, carries an idle effect and pays coins to the
 * blocks it removes. Tick sets it off on its own after fever time ends, if it was spawned in
 * fever, the stage is playing and it is not in the drag group.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// 코인을 획득할 수 있는 폭탄 블록.
    /// </summary>
    public class CoinBombBlock : BombBlock
    {
        private GameObject fxIdle;

        public CoinBombBlock() : base(BlockType.BTY_COIN_BOMB)
        {}

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            // 설치형 폭탄은 매칭되지 않음.
            IsMatchingEnabled = false;

            var p = Position;
            // The idle effect spawns one unit further along z and is parented to the block.
            p.z++;
            fxIdle = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxFeverBombIdle, p, this.cachedTransform, null);
        }

        public override void Tick(float dt)
        {
            base.Tick(dt);

            var s = Stage.Current;
            if (!s.Logic.IsFeverTime && this.wasFeverSpawn && s.State == StageState.Play)
            {
                if (!s.Board.dragGroup.ContainsBlock(this))
                {
                    OnRelease();
                }
            }
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            if (null != fxIdle)
            {
                ObjectPool.Instance.ReleaseObject(fxIdle);
                fxIdle = null;
            }

            // From the second group entry on, each block gets the bomb amount times its streak
            // bonus plus one. For example, bonus 2 gives three times the amount.
            for (int i = 1; i < group.blocks.Count; ++i)
            {
                var b = group.blocks[i].block;

                b.coinRewardOnRemoved = (int)GameDefinitions.DEF_BLOCK_COIN_BOMB_AMOUNT;
                // 추가 매치스트릭 보상
                b.coinRewardOnRemoved += (int)GameDefinitions.DEF_BLOCK_COIN_BOMB_AMOUNT * b.MatchStreakBonus;
            }
        }

    } // class CoinBombBlock
} // namespace TelreVo
