using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// 엘릭서를 획득할 수 있는 폭탄 블록.( 코인 폭탄 동일 )
    /// </summary>
    public class CoinElixirBombBlock : BombBlock
    {
        public CoinElixirBombBlock() : base(BlockType.BTY_COIN_ELIXIR_BOMB)
        { }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);
            // 설치형 폭탄은 선택 드래그 블록이므로 매칭 불가능
            IsMatchingEnabled = false;


            // Spawn effect is only perceivable in Play state and when PauseMenu is not active
            if (Stage.Current.State == StageState.ShowPurchasedBombs || Hud.Instance.darkField.gameObject.activeSelf)
                return;

            AudioUtils.FireCustomEvent("SpawnElixirBomb");
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            // The refill is a percentage of the full timer duration; 10 percent of 60 s gives 6 s.
            float amount = GameDefinitions.DEF_BLOCK_COIN_ELIXIR_REFILL_PERCENT / 100f * Stage.Current.PlayTimer.Duration;
            for (int i = 1; i < group.blocks.Count; ++i)
            {
                var b = group.blocks[i].block;

                // Only BTY_NORMAL_A blocks in the group receive the time reward.
                if (b.Type == BlockType.BTY_HERO)
                {
                    // 추가 매치스트릭 보상 포함
                    b.elixirRewardOnRemoved = amount * (b.MatchStreakBonus + 1);
                }
            }
        }

    } // class CoinElixirBombBlock
} // namespace TelreVo
