/*
 * Counts board clears on one stage and unlocks after the required number. OnCreate parses the
 * stage from value 0 and the count from value 1, then subscribes to the board-cleared event. Each
 * clear on that stage raises the count, rechecks the condition and fires the partial event.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo
{	
	// Unlock rule on clear board count
	public class UnlockCondition_URT_ALL_CLEAR_COUNT:UnlockCondition
	{
		private int reqCount;
		private int currentCount;		
		private eStageId stage;
		
		public UnlockCondition_URT_ALL_CLEAR_COUNT():base()
		{	
		}
	
		public override void OnCreate()
		{			
			string stageVal = GetValue(0);			
			if (!string.IsNullOrEmpty(stageVal))
			{
				stage = (eStageId)Enum.Parse(typeof(eStageId), stageVal);					
			}
			
			string countVal = GetValue(1);
			if (!string.IsNullOrEmpty(countVal))
			{
				reqCount = int.Parse(countVal);		
			}
			
			Stage.Current.Logic.BoardClearedEvent += OnBoardCleared;
		}
		
		public override void Clear ()
		{
			Stage.Current.Logic.BoardClearedEvent -= OnBoardCleared;			
		}
		
		void OnBoardCleared()
		{
			if (stage != Stage.Current.Resource.Id)
			{
				return;	
			}			
			currentCount ++;
			CheckCondition();			
			TriggerPartialConditionMetEvent();
		}
		
		public override void Unlock ()
		{			
			if (currentCount >= reqCount)
			{
				isUnlocked = true;				
			}
		}
		
		/// <summary>
		/// Reports the raw clear count, not a fraction of reqCount.
		/// </summary>
		public override float GetCurrentProgress ()
		{
			return currentCount;
		}
	}
}
