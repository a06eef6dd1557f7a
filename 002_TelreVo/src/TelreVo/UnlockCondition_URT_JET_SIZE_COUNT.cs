using TelreVo.Game.Shared;   //eElementTypeId

namespace TelreVo
{
    //"URT_JET_SIZE_COUNT"
    public class UnlockCondition_URT_JET_SIZE_COUNT : UnlockCondition
    {
        private int reqCount;       //요구조건 횟수
        private int reqSize;        //요구조건 젯수
        private int currentCount;  // 조건 달성 횟수
        private int currentSize;    //블럭젯 클리어 갯수

        public UnlockCondition_URT_JET_SIZE_COUNT()
        {
       
        }

        public override void OnCreate()
        {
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
			var stage = Stage.Current;
			// The total is recomputed from stage counters on every removal, so once it reaches
			// reqSize every later removal adds another success.
			currentSize = 0;
			for(int i = 1; i < 6; i++)
			{
				currentSize += stage.ElementHeroAttackCount[i, 0] + stage.ElementHeroAttackCount[i, 1];
			}
			if(currentSize >= reqSize)
			{
				++currentCount;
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
