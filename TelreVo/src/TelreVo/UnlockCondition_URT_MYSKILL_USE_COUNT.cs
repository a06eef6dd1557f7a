/*
 * Counts skill-bar activations at or above a minimum rank, and unlocks when the count reaches the
 * first configured value. The second value sets the minimum rank, which defaults to 0.
 */
using UnityEngine;

namespace TelreVo
{
    //"URT_MYSKILL_USE_COUNT"
    public class UnlockCondition_URT_MYSKILL_USE_COUNT : UnlockCondition
    {
        private int reqCount;          //조건 카운트
        private int minRank = 0;
        private int currentCount;	   //만족한 스킬 카운트

        public UnlockCondition_URT_MYSKILL_USE_COUNT()
        {
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqCount = int.Parse(var);     //조건 카운트
                
			var = GetValue(1);
            if (string.IsNullOrEmpty(var) == false)
                minRank = int.Parse(var);     //최소 랭크
			
            Stage.Current.SkillBar.SkillActivateEvent += OnSkillActivated;
        }

        public override void Clear()
        {
            Stage.Current.SkillBar.SkillActivateEvent -= OnSkillActivated;
        }

        void OnSkillActivated(int rank)
        {
        	// Ranks below minRank are skipped, so with minRank 2 the ranks 1, 2 and 3 add two.
        	if(minRank > rank)
				return;
            ++currentCount;

            CheckCondition();

        }

        public override void Unlock()
        { 
            if (currentCount >= reqCount)
                isUnlocked = true;

        }

		public override float GetCurrentProgress()
		{
			return currentCount;
		}
    }
}
