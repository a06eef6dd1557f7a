/*
 * Counts lock-type blocks as they are unlocked and unlocks once that count reaches the first
 * configured value. OnCreate reads the target and subscribes to the unlock and group-removed
 * events of the stage logic, and Clear unsubscribes both. An unlock only marks a pending check;
 * the next group removal runs CheckCondition and raises the partial-progress event. A BBS_LOCK
 * block instead runs that check at once.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

namespace TelreVo
{
    //"URT_JET_CLEAR_LOCK"
    public class UnlockCondition_URT_JET_CLEAR_LOCK : UnlockCondition
    {
        private int curCount;    //블럭 클리어된 횟수
        private int reqCount;    //요구조건 클리어 횟수
        private bool checkLockedBlock;

        public UnlockCondition_URT_JET_CLEAR_LOCK()
        {
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqCount = int.Parse(var);

            Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
            Stage.Current.Logic.BlockUnlockedEvent += OnBlockUnlocked;
        }

        public override void Clear()
        {
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
            Stage.Current.Logic.BlockUnlockedEvent -= OnBlockUnlocked;
        }

        void OnBlockUnlocked(Group group, Block block)
        {
            if (null == block)
                return;

            // Counting stops only after curCount exceeds reqCount, so with reqCount 3 unlocks are
            // still counted up to 4.
            if (curCount > reqCount)
                return;
            
			//잠금된 구간 삭제가 마지막에 발생하므로(마지막 구간 한 번 더 지우는 문제)
			if (block.Id == BlockId.BBS_LOCK && block.Type == BlockType.BTY_LOCK)
			{
                curCount++;
                checkLockedBlock = true;
                // Calls the removal handler directly with no group, since that handler ignores its
                // argument and only needs checkLockedBlock set.
                OnGroupRemoved(null);
            }
            else if (block.Type == BlockType.BTY_LOCK)
            {
                curCount++;
                checkLockedBlock = true;
            }
        }

        /// <summary>
        /// Does nothing unless an unlock was counted since the last check, so ordinary removals
        /// cost nothing.
        /// </summary>
        bool OnGroupRemoved(Group group)
        {
            if (checkLockedBlock)
            {
                checkLockedBlock = false;
                CheckCondition();
                TriggerPartialConditionMetEvent();
            }
            return true;
        }

        public override void Unlock()
        {
            isUnlocked = curCount >= reqCount;
        }
    }
}
