/*
 * Counts monster kills reported by the current stage and unlocks once the count reaches a required
 * number, but only if the stage active at creation lies in the required area. OnCreate reads the
 * area and count from the values and hooks the kill event; each kill then calls CheckCondition,
 * which runs Unlock and, on success, fires the unlock event and calls Clear to unhook.
 */
using System;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo
{	
	public class UnlockCondition_URT_AREA_KILL_CHAR_COUNT:UnlockCondition
	{
		private int characterReqCount = 1;		
		private int characterCount;	
		private eAreaId reqAreaId;		
		private eAreaId curAreaId;
		
		public UnlockCondition_URT_AREA_KILL_CHAR_COUNT():base()
		{
		}
		
		public override void OnCreate ()
		{			
			string areaVal = GetValue(0);		
			if (!string.IsNullOrEmpty(areaVal))
			{
				// An unknown area name throws here; through the reflection Create this yields a
				// base condition that never unlocks.
				reqAreaId = (eAreaId)Enum.Parse(typeof(eAreaId), areaVal);						
			}	
			
			string countVal = GetValue(1);
			if (!string.IsNullOrEmpty(countVal))
			{
				// With no count given, a single kill is enough.
				characterReqCount = int.Parse(countVal);		
			}
			
			// Area is fixed when created, so the check uses the stage active at that time.
			curAreaId = PlayerHelper.GetAreaFromStage(Stage.Current.Resource.Id, GameData.Instance.ProgressionData);
			
			Stage.Current.Logic.MonsterCollectedEvent += OnKilled;
		}
		
		public override void Clear ()
		{
			Stage.Current.Logic.MonsterCollectedEvent -= OnKilled;
		}
		
		/// <summary>
		/// Every kill counts if the area matches, whatever monster was killed.
		/// </summary>
		void OnKilled(StageMonster monster, bool elementalAttack)
		{				
			if (curAreaId == reqAreaId)
			{
				characterCount ++;
			}
			
			CheckCondition();
		}
		
		public override void Unlock ()
		{			
			if (characterCount >= characterReqCount)
			{				
				isUnlocked = true;
			}
		}
		
		public override float GetCurrentProgress ()
		{
			// Returns the raw kill count, not a fraction of the requirement.
			return characterCount;
		}		
	}
}
