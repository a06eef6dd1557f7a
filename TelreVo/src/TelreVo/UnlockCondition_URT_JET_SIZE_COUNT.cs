/*
 * Counts removed groups whose block count reaches a size threshold and unlocks once enough such
 * groups have been removed. OnCreate reads the size and the required count, then subscribes to
 * group removals; Clear unsubscribes. Each removal re-runs CheckCondition.
 */
using TelreVo.Game.Shared;   //eElementTypeId

namespace TelreVo
{
    //"URT_JET_SIZE_COUNT"
    public class UnlockCondition_URT_JET_SIZE_COUNT : UnlockCondition
    {
        private int reqCount;       //요구조건 횟수
        private int reqSize;        //요구조건 젯수
        private int currentCount;  // 조건 달성 횟수
        /// <summary>
        /// Only the latest group's size; it is overwritten on each removal.
        /// </summary>
        private int currentSize;    //블럭젯 클리어 갯수

        public UnlockCondition_URT_JET_SIZE_COUNT()
        {
       
        }

        public override void OnCreate()
        {
            // An empty value leaves reqSize at 0, so every removed group counts.
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqSize = int.Parse(var);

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
			// Only a removed group of at least reqSize blocks adds a success.
			currentSize = group.blocks.Count;
			if(currentSize >= reqSize)
			{
				++currentCount;
			}
			
            CheckCondition();

            return true;
        }

        public override void Unlock()
        {
            // With reqCount 3, the third qualifying group makes this true.
            if (currentCount >= reqCount)
                isUnlocked = true;
        }
		public override float GetCurrentProgress()
		{
			// Raw success count, not a fraction of reqCount.
			return currentCount;
		}
    }
}
