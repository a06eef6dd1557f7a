/*
 * Counts match-streak applications whose streak reaches a minimum, and unlocks when that count
 * reaches a target. The first configured value is the minimum streak and the second is the
 * required count.
 */
using UnityEngine;



namespace TelreVo
{
    //"URT_LOAD_BLOCK_COUNT"
    public class UnlockCondition_URT_LOAD_BLOCK_COUNT : UnlockCondition
    {    
        private int reqBlockCount;     //필요 조건 블럭 개수
        private int minLoadCount;   
        private int currentCount;      //달성 횟수

        public UnlockCondition_URT_LOAD_BLOCK_COUNT()
        {
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                minLoadCount = int.Parse(var);

            var = GetValue(1);
            if (string.IsNullOrEmpty(var) == false)
                reqBlockCount = int.Parse(var);

            Stage.Current.Logic.MatchStreakAppliedEvent += OnMatchStreakApplied;

        }

        public override void Clear()
        {
            Stage.Current.Logic.MatchStreakAppliedEvent -= OnMatchStreakApplied;

        }

        void OnMatchStreakApplied(int streakCount, Block block)
        {
            // Streaks below minLoadCount are ignored, so with a minimum of 3 the streaks 2, 3 and
            // 5 add two. The block argument is not used.
            if (streakCount < minLoadCount)
                return;

            ++currentCount;

            CheckCondition();

        }

        public override void Unlock()
        {
            if (currentCount >= reqBlockCount)
                isUnlocked = true;
        }

		public override float GetCurrentProgress()
		{
			return currentCount;
		}
    }
}
