/*
 * Unlocks when a stage starts whose resource id equals the configured stage id. The props class
 * exposes that id for editing. The condition parses the id from its first value and checks it on
 * each StageStartEvent.
 */
using UnityEngine;
using TelreVo.Game.Shared;  //eStageId

namespace TelreVo
{
    public class UnlockProps_URT_STAGE_ENTER_ID : UnlockProperties
    {
        public eStageId Stage  { get; set; }   // 스테이지 ID
    }

    //"URT_STAGE_ENTER_ID","H1","IN_COMICS_HALL"
	//"URT_STAGE_ENTER_ID","H1","CS_DEFENSE"
	//"URT_STAGE_ENTER_ID","H1","MUSIC_STUDIO"
	//"URT_STAGE_ENTER_ID","H1","CS_DEFENSE"
    public class UnlockCondition_URT_STAGE_ENTER_ID : UnlockCondition
    {
		private eStageId stageId;    //스테이지 ID
        public UnlockCondition_URT_STAGE_ENTER_ID()
        {
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
				DrUtils.GetEnum<eStageId>(out stageId, var, false);
                        
            Stage.Current.Logic.StageStartEvent += OnStageStart;
        }

        public override void Clear()
        {
            Stage.Current.Logic.StageStartEvent -= OnStageStart;
        }

        void OnStageStart()
        {            
            CheckCondition();
        }
		
        public override void Unlock()
        {
            // Only the stage id is compared; any further configured values are not read here.
            if (Stage.Current.Resource.Id == stageId)
                isUnlocked = true;
        }
    }
}
