/*
 * Counts consecutive kills whose damage metadata carries the same Id, and unlocks when the run
 * reaches the configured length, which defaults to 2. A kill with a new or missing Id restarts the
 * run at 1.
 */
using UnityEngine;

namespace TelreVo
{
    // urt_kill_enemy_same_time_count,2,다이아몬드젯으로 2종류 적을 한 번에 처치했다
	// reCount 만틈 다른 한 방에 죽인 캐릭터 처치하면 완료된다. 서로 다른 2마리->5마리(현재)
    public class UnlockCondition_URT_KILL_ENEMY_SAME_TIME_COUNT : UnlockCondition
    {
        int characterCount = 0;                //클리어한 개수
        int characterReqCount = 2;
		
		/// <summary>
		/// Id from the previous kill's metadata; null when that kill had none.
		/// </summary>
		string lastAttacker;
        
		public UnlockCondition_URT_KILL_ENEMY_SAME_TIME_COUNT()
	    {    
	    }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                characterReqCount = int.Parse(var);         //조건 클리어수
			
			Stage.Current.Logic.MonsterKilledEvent += OnKilled;
        }

        public override void Clear()
        {
			Stage.Current.Logic.MonsterKilledEvent -= OnKilled;
        }

        void OnKilled(StageMonster monster, StageCharacter attacker, bool elementalAttack, DamageMetadata meta)
        {
			// Ids A, A, B, B, B give counts 1, 2, 1, 2, 3, so a requirement of 3 unlocks on the
			// fifth kill. A null Id always restarts the run.
			if (meta != null && meta.Id != null && meta.Id == lastAttacker)
			{
				characterCount++;
			}
			else
			{
				characterCount = 1;
				lastAttacker = meta != null ? meta.Id : null;
			}
			
			CheckCondition();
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
