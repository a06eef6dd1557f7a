/*
 * Unlocks when the stage's per-element hero attack tally reaches a required count. OnCreate parses
 * an element name from the first value and the count from the second. Each group removal
 * recomputes currentCount from Stage.ElementHeroAttackCount rather than adding to it.
 */
using UnityEngine;
using TelreVo.Game.Shared;   //eElementTypeId

namespace TelreVo
{
    // urt_jet_element_block_count
	// urt_jet_element_block_count,FIRE,6	
    public class UnlockCondition_URT_JET_ELEMENT_BLOCK_COUNT : UnlockCondition
    {
        private eElementTypeId eleType; //타입
        private int reqCount;    //젯블럭 갯수
        private int currentCount;    //현재조건 젯블럭 갯수

        public UnlockCondition_URT_JET_ELEMENT_BLOCK_COUNT()
        {
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
			if (string.IsNullOrEmpty(var) == false)
			{
				// Enum.Parse throws if the configured name is not a member of eElementTypeId.
				eleType = (eElementTypeId)System.Enum.Parse(typeof(eElementTypeId), var);
			}
			
			var = GetValue(1);
            if (string.IsNullOrEmpty(var) == false)
                reqCount = int.Parse(var);

            Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
        }

        public override void Clear()
        {
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
        }

        bool OnGroupRemoved(Group group)
        {
			var stage = Stage.Current;
			int type = (int)eleType;
			// A positive element value sums both columns of that element's row. A non-positive
			// value, such as the default when none is configured, sums rows 1 through 5, so rows
			// holding 2+1 and 3+0 give 6.
			if(type > 0)
			{
				currentCount = stage.ElementHeroAttackCount[type, 0] + stage.ElementHeroAttackCount[type, 1];
			}
			else
			{
				currentCount = 0;
				for(int i = 1; i < 6; i++)
				{
					currentCount += stage.ElementHeroAttackCount[i, 0] + stage.ElementHeroAttackCount[i, 1];
				}
			}

            CheckCondition();
            return true;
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
