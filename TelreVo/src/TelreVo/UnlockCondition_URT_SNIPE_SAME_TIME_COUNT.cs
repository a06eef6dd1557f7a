/*
 * Counts board jet events in which groups flagged SnipeOnFirstHit together hold enough targets,
 * and unlocks after a required number of such events. The props class lists the editor fields. The
 * condition reads the required event count first and the minimum target total second, and both
 * default to 2.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class UnlockProps_URT_SNIPE_SAME_TIME_COUNT : UnlockProperties
    {
        [EditorInt("Snipe Count", 0, int.MaxValue)]
        public int snipeCount { get; set; }
        [EditorInt("Min Enemy Count", 1, int.MaxValue)]
        public int minEnemyCount { get; set; }
    }

    //"URT_SNIPE_SAME_TIME_COUNT"  스나이퍼러 캐치 캐치 명장! 
    public class UnlockCondition_URT_SNIPE_SAME_TIME_COUNT : UnlockCondition
    {
        private int successCount = 0                                       /*성공한 횟수*/;         
		private int numEnemyReqCount = 2;                 //한 번 히트로 캐치된 적군 명수
		private int totalHitReqCount = 2;                 //한 번 히트로 캐치된 적군 횟수

        public UnlockCondition_URT_SNIPE_SAME_TIME_COUNT()
        {
		}

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                totalHitReqCount = int.Parse(var);
            var = GetValue(1);
            if (string.IsNullOrEmpty(var) == false)
                numEnemyReqCount = int.Parse(var);

            // Reset before subscribing so counting starts at zero.
            successCount = 0;
            Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
        }

        public override void Clear()
        {
            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
        }

        void OnMatchGroupsJet(List<Group> groups)
        {
			// Targets are summed across all flagged groups of one event. Groups with 1 and 2
			// targets give 3, which meets a minimum of 2 and counts once.
			int targetCount = 0;
			for(int i = 0; i < groups.Count; ++i)
			{
				if(groups[i].SnipeOnFirstHit)
				{
					targetCount += groups[i].Targets.Count;
				}
			}
			if(targetCount >= numEnemyReqCount)
			{
				++successCount;
            	CheckCondition();
			}
        }

        public override void Unlock()
        {
            if (successCount >= totalHitReqCount)
                isUnlocked = true;
        }
		public override float GetCurrentProgress()
		{
			return 0;
		}
    }
}
