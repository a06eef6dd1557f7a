/*
 * Unlocks once enough distinct non-hero damage sources have each hit the required number of times
 * in a row. Value 0 sets how many sources are needed and value 1 sets the streak length; both
 * default to 2.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo
{	
	public class UnlockCondition_URT_ATTACK_ENEMY_SAME_TIME_COUNT:UnlockCondition
	{
		private int numEnemyReqCount = 2;
		private int totalHitReqCount = 2;
		private string lastAttacker = string.Empty;
		private int characterCount = 1;
		private List<string> successHistory = new List<string>();
		
		public UnlockCondition_URT_ATTACK_ENEMY_SAME_TIME_COUNT():base()
		{	
		}
		
		public override void OnCreate ()
		{		
			string val = GetValue(0);			
			if (!string.IsNullOrEmpty(val))
			{
				totalHitReqCount = int.Parse(val);		
			}	
			
			val = GetValue(1);			
			if (!string.IsNullOrEmpty(val))
			{
				numEnemyReqCount = int.Parse(val);		
			}	

			Stage.Current.Logic.MonsterDamagedEvent += OnDamaged;
		}
		
		public override void Clear ()
		{
			Stage.Current.Logic.MonsterDamagedEvent -= OnDamaged;
		}
		
		/// <summary>
		/// Consecutive events with the same meta.Id grow the streak, and a different Id restarts it
		/// at 1. Each Id is recorded once, when its streak reaches numEnemyReqCount. E.g. with the
		/// defaults, A, A, B, B records A and then B, and unlocks.
		/// </summary>
		void OnDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
		{
			if (meta == null || meta.Source == DamageSource.HERO)
			{	// Meta null == skip
				return;
			}

			if (meta != null && meta.Id != null && meta.Id == lastAttacker)
			{
				characterCount ++;
			}
			else
			{				
				characterCount = 1;
				lastAttacker = meta.Id;
			}
			
			if (characterCount >= numEnemyReqCount && !successHistory.Contains(meta.Id))
			{
				successHistory.Add(meta.Id);
				CheckCondition();
			}						
		}		
		public override void Unlock ()
		{			
			if (successHistory.Count >= totalHitReqCount)
			{			
				isUnlocked = true;
			}
		}
		
		public override float GetCurrentProgress ()
		{
			return 0;
		}
	}

}
