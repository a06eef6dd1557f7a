/*
 * Builds a scrolling list of event stage groups, five stages per group, from the stages the player
 * has unlocked in one area. Init runs once until Clear and fills three parallel tables indexed
 * from the highest group down: rank number, top candy reward and representative monsters. It then
 * appends one list entry per group, and OnCreateEntity hands each entry its slice of those tables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIEventSelectStage_Panel : UIListDynamic 
{
	public class MonsterStage
	{
		public eStageId StageId { get; set; }
		public StageCharacterResource MonsterResource { get; set; }
		public bool IsCleared { get; set; }
	}

	//============================= Member variables =============================//
	public bool isEventEnded { get; set; }
	public bool canStartGame { get; set; }
	public eStageId stageId { get; set; }

	//========================= Private member variables =========================//
	private bool init;
	private eAreaId eventAreaId;
	private int[] maxCandyArray;
	private int[] stageRankArray;

	private List<ProgressionStageDto> unlockStages;
	private Dictionary<int, List<MonsterStage>> monsterDictionary;

	//============================ Public member methods =========================//
	public void Init(eAreaId areaId)
	{
		if(!init)
		{
			init = true;
			eventAreaId = areaId;

			unlockStages = PlayerHelper.GetUnlockedEventStage(eventAreaId, Player.Instance.UserState.Progression);

			// e.g. 12 unlocked stages give 3 groups; with none there is still one group.
			int unlockAreaCount = Mathf.CeilToInt(unlockStages.Count / 5f);
			if(unlockAreaCount < 1) unlockAreaCount = 1;

			var stageData = GameData.Instance.StageData;
			stageRankArray = new int[unlockAreaCount];
			maxCandyArray = new int[unlockAreaCount];

			// Ranks are stored highest first, e.g. 3 groups give [3, 2, 1], matching the order of
			// the other tables.
			int listIndex = unlockAreaCount;
			for (int i = 0; i < unlockAreaCount; i++)
			{
				stageRankArray[i] = listIndex;

				listIndex--;
			}

			int stageIndex = 0;
			maxCandyArray[0] = 0;
			// Walks the unlocked stages from the last one back, keeping the highest MaxCandy per
			// group. The slot advances after each index that is a multiple of five, so 12 stages
			// put indices 11-10 in slot 0, 9-5 in slot 1 and 4-0 in slot 2.
			for (int i = unlockStages.Count - 1; i >= 0; i--)
			{
				eStageId stageId = unlockStages[i].Id;

				var stageResource = stageData.FindStage(stageId);

				if(maxCandyArray[stageIndex] < stageResource.MaxCandy)
				{
					maxCandyArray[stageIndex] = stageResource.MaxCandy;
				}

				if (i % 5 == 0)
					stageIndex++;
			}

			SetMonsterDictionary(stageData, unlockAreaCount);

			for(int i=0; i<unlockAreaCount; i++) {
				Append();
			}
		} 
	}

	private List<MonsterStage> GetMonsterInRank(StageData stageData, int rank)
	{
		// Rank r covers stage numbers 5r-4 to 5r, e.g. rank 2 covers 6 to 10.
		int lastNum	  = rank * 5;
		int firstNum = lastNum - 5 + 1;
		List<MonsterStage> monsters = new List<MonsterStage>();
		
		for (int j = 0; j < stageData.Stages.Count; j++)
		{
			if(stageData.Stages[j].Type == eStageTypeId.STY_CANDY_EVENT)
			{
				eStageId _stageId	= stageData.Stages[j].Id;

				int stageNum = PlayerHelper.GetStageIndex(_stageId.ToString());
				if(stageNum < firstNum || stageNum > lastNum)
					continue;

				StageResource	_stage = stageData.FindStage(_stageId);

				// The last monster of the last wave in setup 0 represents the stage; stages not in
				// the unlocked list count as not cleared.
				StageSetupResource _stageSetup = _stage.GetSetup (0);
				
				List<StageMonsterWaveResource> _stageMonsterWaves = _stageSetup.MonsterWaves;

				StageMonsterWaveResource _monsterWave = _stageMonsterWaves[_stageMonsterWaves.Count-1];

				var unlockLastStage = unlockStages.Find((ProgressionStageDto p)=>{return p.Id==_stageId;});
				bool isCleared = false;
				if(unlockLastStage!=null)
				{
					isCleared = unlockLastStage.AllMonsterDefeated;
				}

				MonsterStage monsterStage = new MonsterStage()
				{
					StageId = _stageId,
					MonsterResource = _monsterWave.Monsters[_monsterWave.Monsters.Count-1],
					IsCleared = isCleared
				};

				monsters.Add(monsterStage);
			}
		}

		return monsters;
	}

	private void SetMonsterDictionary(StageData stageData, int totalRankUnlock)
	{
		monsterDictionary = new Dictionary<int, List<MonsterStage>>();
		
		int newIndex=0;
		// Key 0 gets the highest rank, so dictionary keys line up with stageRankArray and
		// maxCandyArray.
		for (int j = totalRankUnlock-1; j >= 0; j--)
		{
			List<MonsterStage> monsters = GetMonsterInRank(stageData, j+1);
			monsterDictionary.Add(newIndex, monsters);
			newIndex++;
		}
	}

	public override void OnCreateEntity(UIEntity entity, int idx)
	{
		var item = entity as UIEventSelectStage_Item;
		if (item == null)
			return;

		item.Initialize(this, eventAreaId, stageRankArray[idx], maxCandyArray[idx], monsterDictionary[idx]);
	}

	public override void OnRemoveEntity(UIEntity entity)
	{
		var e = entity as UIEventSelectStage_Item;
		if (null == e)
			return;
        
		e.OnRemove();
	}

	public void Refresh()
	{
		scrollView.RefreshView(false);
	}

	public override bool Remove(UIEntity e)
	{
		return base.Remove(e);
	}

	public void RefreshView()
	{
		scrollView.RefreshView(true);
	}

	public override void Clear()
	{
		// Resetting the flag lets the next Init rebuild every table from current progression.
		init = false;
		base.Clear ();
	}
}
