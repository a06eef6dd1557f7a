/*
 * Unlocks when the stage's final enemy wave is killed, provided the configured count is at most 1.
 * A final-wave kill sets curCount to 1 rather than adding to it.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    // "URT_STAGE_CLEAR_COUNT"
    public class UnlockCondition_URT_STAGE_CLEAR_COUNT : UnlockCondition
    {
        private int curCount;       //스테이지 클리어한 카운트
        private int reqCount;       //필요 스테이지 클리어 카운트

        public UnlockCondition_URT_STAGE_CLEAR_COUNT()
        {
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
            {
                reqCount = int.Parse(var);
            }
            
            //승리가 확정된 순간에 발생한다.
            Stage.Current.Logic.EnemyWaveKilledEvent += OnEnemyWaveKilled;
        }

        public override void Clear()
        {
            Stage.Current.Logic.EnemyWaveKilledEvent -= OnEnemyWaveKilled;
        }

        void OnEnemyWaveKilled(bool is_final_wave)
        {
            if (is_final_wave == true)
            {
                // Set, not incremented, so a repeated final-wave event leaves curCount at 1.
                curCount = 1;
                CheckCondition();
            }
        }

        public override void Unlock()
        {
            if (curCount >= reqCount)
                isUnlocked = true;
        }

		public override float GetCurrentProgress()
		{
			// Progress is 0 before the final wave and 1 after it.
			return curCount;
		}
    }
}
