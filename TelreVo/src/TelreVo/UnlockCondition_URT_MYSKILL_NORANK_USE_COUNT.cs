/*
 * Counts every skill activation from the stage skill bar regardless of rank, and unlocks when the
 * count reaches the configured value.
 */
namespace TelreVo
{
    //"URT_MYSKILL_NORANK_USE_COUNT"
    public class UnlockCondition_URT_MYSKILL_NORANK_USE_COUNT : UnlockCondition
    {
        private int reqCount;          //조건 카운트
        private int currentCount;      //만족한 스킬 카운트



        public UnlockCondition_URT_MYSKILL_NORANK_USE_COUNT()
        {
       
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqCount = int.Parse(var);     //조건 카운트


            Stage.Current.SkillBar.SkillActivateEvent += OnSkillActivated;
        }

        public override void Clear()
        {
            Stage.Current.SkillBar.SkillActivateEvent -= OnSkillActivated;
        }

        void OnSkillActivated(int rank)
        {
            // The rank argument is ignored, and each activation adds one.
            ++currentCount;

            CheckCondition();

        }

        public override void Unlock()
        { 
            // With no configured value reqCount stays 0, so the first check unlocks.
            if (currentCount >= reqCount)
                isUnlocked = true;

        }

		public override float GetCurrentProgress()
		{
			return currentCount;
		}
    }
}
