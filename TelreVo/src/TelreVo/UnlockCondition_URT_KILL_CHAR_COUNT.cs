/*
 * Counts every MonsterCollectedEvent, whatever the monster or attack, and unlocks once the count
 * reaches the first configured value, which is 1 when left blank.
 */
using UnityEngine;

namespace TelreVo
{
	//"URT_KILL_CHAR_COUNT",
    public class UnlockCondition_URT_KILL_CHAR_COUNT : UnlockCondition
    {
        int characterCount = 0;                //클리어한 개수
        int characterReqCount = 1;
        
		public UnlockCondition_URT_KILL_CHAR_COUNT()
	    {    
	    }
		
        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                characterReqCount = int.Parse(var);         //조건 클리어수
                        
            Stage.Current.Logic.MonsterCollectedEvent += OnKilled;
        }

        public override void Clear()
        {
            Stage.Current.Logic.MonsterCollectedEvent -= OnKilled;
        }

        void OnKilled(StageMonster monster, bool elementalAttack)
        {
            // CheckCondition and the partial-progress event both fire after each count, so
            // listeners see every increment.
            ++characterCount;
            CheckCondition();
            TriggerPartialConditionMetEvent();
        }

        public override void Unlock()
        {
            if (characterCount >= characterReqCount)
                isUnlocked = true;
        }

		public override float GetCurrentProgress()
		{
			return characterCount;
		}
    }
}
