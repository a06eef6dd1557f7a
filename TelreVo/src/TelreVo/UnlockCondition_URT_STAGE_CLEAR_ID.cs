/*
 * Unlocks when the final enemy wave is killed in a stage whose resource id matches the configured
 * one. DrUtils.GetEnum parses that id from the first value. curValue becomes 1 on unlock, and
 * progress reports it.
 */
using UnityEngine;
using TelreVo.Game.Shared;  //eStageId

namespace TelreVo
{
    //"URT_STAGE_CLEAR_ID", "M1", 1
    public class UnlockCondition_URT_STAGE_CLEAR_ID : UnlockCondition
    {
		private eStageId stageId;    //스테이지 ID
        private int curValue;

        public UnlockCondition_URT_STAGE_CLEAR_ID()
        {   
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
				DrUtils.GetEnum<eStageId>(out stageId, var, false);
            
			//승리가 확정된 순간에 발생한다.
            Stage.Current.Logic.EnemyWaveKilledEvent += OnEnemyWaveKilled;
        }

        public override void Clear()
        {
            Stage.Current.Logic.EnemyWaveKilledEvent -= OnEnemyWaveKilled;
        }

        void OnEnemyWaveKilled(bool is_final_wave)
        {
            // Non-final waves do nothing, so the id is compared only at the moment of victory.
            if (is_final_wave == true)
                CheckCondition();
        }
		
        public override void Unlock()
        {
            if (Stage.Current.Resource.Id == stageId)
            {
                isUnlocked = true;
				curValue = 1;
            }
        }
		
        public override float GetCurrentProgress()
        {
            return curValue;
        }
    }
}
