/*
 * Tracks the largest matched group that shares a block with the board's active drag group, and
 * unlocks when that size reaches the configured requirement. Each match event scans the group for
 * a block inside the drag group. Only a new maximum triggers CheckCondition, and
 * GetCurrentProgress reports that maximum.
 */
using UnityEngine;

namespace TelreVo
{
    // "URT_JET_CONNECT_COUNT"
    public class UnlockCondition_URT_JET_CONNECT_COUNT : UnlockCondition
    {
        private int reqSize;      //필요 조건 연결수
        private int currentSize;  //현재 조건 연결수

        public UnlockCondition_URT_JET_CONNECT_COUNT()
        {
       
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqSize = int.Parse(var);

            Stage.Current.Logic.GroupMatchedEvent += OnGroupMatched;
        }

        public override void Clear()
        {
            Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
        }

        bool OnGroupMatched(Group group)
        {
            var dragGroup = Stage.Current.Board.dragGroup;

            if (dragGroup != null && dragGroup.IsActive)
            {
                foreach (BlockInfo blk in group.blocks)
                {
                    if (dragGroup.ContainsBlock(blk.block))
                    {
                        // Keeps a running maximum rather than a sum, so groups of 4 then 3 leave
                        // currentSize at 4.
                        if (group.blocks.Count > currentSize)
                        {
                            currentSize = group.blocks.Count;

                            CheckCondition();
                        }
                        // One shared block is enough, so the scan stops at the first one.
                        break;
                    }
                }
            }
            return true;
        }

        public override void Unlock()
        { 
            if (currentSize >= reqSize)
                isUnlocked = true;    
        }

		public override float GetCurrentProgress()
		{
			return currentSize;
		}
    }
}
