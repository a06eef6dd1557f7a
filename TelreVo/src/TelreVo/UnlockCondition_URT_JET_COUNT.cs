/*
 * Counts every group-removed event from the stage logic, checks after each one, and unlocks once
 * the count reaches the first configured value.
 */
using UnityEngine;

namespace TelreVo
{
    // "URT_JET_COUNT"
    public class UnlockCondition_URT_JET_COUNT : UnlockCondition
    {
        private int reqCount;    //필요 조건 젯수
        private int currentCount;    //현재 조건 젯수

        public UnlockCondition_URT_JET_COUNT()
        {
       
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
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
            // Any removed group counts as one, whatever its size or contents, because the group
            // argument is not inspected.
            ++currentCount;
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
