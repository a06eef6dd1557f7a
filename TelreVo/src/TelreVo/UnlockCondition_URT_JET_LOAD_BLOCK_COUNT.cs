/*
 * Counts removed hero blocks whose match streak bonus is at least a threshold, and unlocks when
 * that count reaches a target. OnCreate reads the threshold first and the target second, then
 * subscribes to block removal.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
    //"URT_JET_LOAD_BLOCK_COUNT"
    public class UnlockCondition_URT_JET_LOAD_BLOCK_COUNT : UnlockCondition
    {
        private int curCount;           // 현재 조건 젯수
        private int reqCount;           // 필요 조건 젯수
        private int matchStreakCount;   // 기준 로드 횟수

        public UnlockCondition_URT_JET_LOAD_BLOCK_COUNT()
        {
       
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                matchStreakCount = int.Parse(var);

            var = GetValue(1);
            if (string.IsNullOrEmpty(var) == false)
                reqCount = int.Parse(var);

            Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
        }

        public override void Clear()
        {
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }

        void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
        {
            // All four tests must pass: the block is not null, its type is BTY_HERO, its game
            // object is still active, and MatchStreakBonus is at least matchStreakCount. With a
            // threshold of 3, a bonus of 3 counts and a bonus of 2 does not.
            if (block != null && block.Type == BlockType.BTY_HERO && block.gameObject.activeSelf == true && block.MatchStreakBonus >= matchStreakCount)
            {
                ++curCount;
                CheckCondition();
            }
        }

        public override void Unlock()
        {
            isUnlocked = curCount >= reqCount;
        }
    }
}
