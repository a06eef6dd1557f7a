/*
 * Picks random hero blocks on the current board for a power-up: activation reads the pick count
 * and a percentage score bonus from the rank's parameters, and FindBlocks records each chosen
 * block's hero and locks its slot.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_RANDOM_BLOCK_POWER_UP : Skill_HeroBlockPowerUp
    {
        private int blockCount;

        public Skill_SPP_RANDOM_BLOCK_POWER_UP(SkillProperties props, int level) : base(props, level)
        {
        }

        public override void Activate(int rank, HexCoord lastBlockHc)
        {
            // 아래 활성화
            base.Activate(rank, lastBlockHc);

            // 값 설정
            blockCount = GetParam(Rank, 0).GetInt();
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            // Parameter 1 is a percentage, so 150 gives a multiplier of 1.5.
            scoreBonusMultiplier = GetParam(Rank, 1).GetInt() / 100.0f;
            DestroyBlock = true;
        }

        protected override void FindBlocks()
        {
            List<HeroBlock> blocks = new List<HeroBlock>();

            // 블럭 찾기
            foreach (var slot in Stage.Current.Board.Slots)
            {
                // 사용할 수 있는 슬롯 or 유효한 블럭이 없는 슬롯
                if (slot == null || slot.isLocked)
                    continue;

                Block block = slot.block;

                if (block == null || !block.CanDetonate || !block.IsInPlace || block.IsLocked)
                    continue;

                HeroBlock heroBlock = block as HeroBlock;
                if (heroBlock == null)
                    continue;

                blocks.Add(heroBlock);
            }

            // 무작위로 블럭을 선정
            for (int i = blocks.Count - 1; i >= 0; --i)
            {
                // 전에 선정되지앉은 블럭
                int index = Random.Range(0, blocks.Count);

                HeroBlock block = blocks[index];
                blocks.RemoveAt(index);

                // 선정됨
                heroBlocks.Add(block.Hero);
                // A locked slot fails the check above, so later searches skip it.
                block.Slot.isLocked = true;     // 블럭이 존재하는 )슬롯이 파괴될 때까지 유지

                // 최대 갯수가 다 되었으므로 순환 종료
                if (heroBlocks.Count >= blockCount)
                    break;
            }
        }
    }
}
