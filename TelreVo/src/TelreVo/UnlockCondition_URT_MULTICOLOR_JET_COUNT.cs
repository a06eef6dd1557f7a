/*
 * Counts board jet matches whose first group's MultijetCount meets a minimum, and unlocks when
 * that count reaches the required number. The props class lists two editor fields in the same
 * order the condition reads its values: the required count, then the minimum.
 */
using System.Collections.Generic;

namespace TelreVo
{
    public class UnlockProps_URT_MULTICOLOR_JET_COUNT : UnlockProperties
    {
        [EditorInt("Required Jet Count", 0, int.MaxValue)]
        public int ReqJetCount { get; set; }
        [EditorInt("Number of Elements", 0, int.MaxValue)]
        public int ElementCount { get; set; }
    }

    //"URT_MULTICOLOR_JET_COUNT"
    public class UnlockCondition_URT_MULTICOLOR_JET_COUNT : UnlockCondition
    {
        private int reqCount;       //필요 조건메이커스 횟수
        private int jetCount;

        private int minCount;

        public UnlockCondition_URT_MULTICOLOR_JET_COUNT()
        {
       
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqCount = int.Parse(var);

            var = GetValue(1);
            if (string.IsNullOrEmpty(var) == false)
                minCount = int.Parse(var);

            Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
        }

        public override void Clear()
        {
            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
        }

        void OnMatchGroupsJet(List<Group> groups)
        {
            // Only groups[0] is inspected, so the list must hold at least one group. With a
            // minimum of 3, a first group with MultijetCount 2 is skipped.
            if (groups[0].MultijetCount < minCount)
                return;

            ++jetCount;
            CheckCondition();

            TriggerPartialConditionMetEvent();
        }

        public override void Unlock()
        { 
            if (jetCount >= reqCount)
                isUnlocked = true;
        }
		public override float GetCurrentProgress()
		{
			// Progress is always reported as 0.
			return 0;
		}
    }
}
