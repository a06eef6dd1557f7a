/*
 * Shows a paged summary of one area's stages at a time. On focus, Initialize counts the live
 * areas, collects each area's non-bonus stage resources and the first reward sprite of each area,
 * and adds swipe control; Refresh then clears the line list and rebuilds it for currentArea.
 * Swipes step currentArea around the range 1 to totalArea and call Refresh again. displayArea
 * reads the lists that Initialize fills, so Initialize has to run first.
 */
using UnityEngine;
using System.Collections.Generic;
using Store.Model;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo;


public class UIStageSummary : UIPanel
{
	public UITextMeshShadow tabText;
	public ex3DSprite tabTextBg;
	public SpriteRenderer tabSprite;

	public UILineCollection lineCollection;

	public GameObject iconAllCleared;

	private int currentArea = 1;
	private int prevArea = 1;
	private int nextArea = 2;
	private int totalArea;
	private List<StageResource> stageList = null;
	private List<StageResource> myStageData = null;
	private List<AreaData> areaData = null;
	private List<Sprite> rewardSpriteList = null;

	void Initialize()
	{
		totalArea = 0;


		// Hack to get real total area count(only real area is displayed)
		ProgressionData progression = GameData.Instance.ProgressionData;
		areaData = progression.areas;
		for(int i=0; i<areaData.Count; i++)
		{
			// An area is counted only when its id contains ABS_AREA and it is live, so totalArea
			// can be smaller than areaData.Count.
			if(areaData[i].areaId.ToString().Contains("ABS_AREA") &&  GameDataCommon.IsLiveArea(areaData[i].areaId))
			{
				totalArea++;
			}
		}

		myStageData = GameData.Instance.StageData.Stages;
		stageList = new List<StageResource>();
		rewardSpriteList = new List<Sprite>();

		for(int i=0; i<GameData.Instance.ProgressionData.areas.Count; i++)
		{
			// Only the first Reward unlock of each area adds a sprite, so an area adds at most one
			// entry, in area order; displayArea reads it at index currentArea - 1.
			bool GraveHelperAdded = false;
			AreaData area = GameData.Instance.ProgressionData.areas[i];

			foreach(var item in area.unlocks)
			{
				// Stage ids containing BONUS_ are skipped. Ids are compared by their string form,
				// and only the first matching stage is added.
				if(item.eventType == eEventAreaTypeId.Stage && item.eventId.ToString().Contains("BONUS_") == false) // Get all stage resource in this area
				{
					foreach(var stage in myStageData)
					{
						if(item.eventId.ToString() == stage.Id.ToString())
						{
							stageList.Add(stage);
							break;
						}
					}
				}
				else if(item.eventType == eEventAreaTypeId.Reward && GraveHelperAdded == false) // get reward resource(Grave Helpler Img) in this area
				{
					GraveHelperAdded = true;
					rewardSpriteList.Add(Resources.Load<Sprite>("World/"+item.eventId.ToString()) as Sprite);
				}
			}
		}

		// adding swipe function
		GuiManager.Instance.AddSwipeControl( transform, OnLeftClicked, OnRightClicked);
	}

	bool isMidBossStage(eStageId stageId, ProgressionStageDto progression)
	{
		StageResource stage = GameData.Instance.StageData.FindStage(stageId);

		if(stage == null)
		{
			return false;
		}

		// The star-stick count selects the stage setup only when progression exists, the stage was
		// all-cleared at least once and its chest was taken; otherwise setup 0 is used.
		int allcleared = progression != null && progression.AllClearCount > 0 && progression.TreasureChest ? progression.StarStickCount : 0;
		List<StageMonsterWaveResource> monsterWaves = stage.GetSetup(allcleared).MonsterWaves;

		for(int i = monsterWaves.Count - 1; i >= 0; i--)
		{
			for(int j = monsterWaves[i].Monsters.Count - 1; j >= 0; j--)
			{
				StageCharacterResource monster = monsterWaves[i].Monsters[j];
				
				// A monster counts as a mid boss when it is not flagged as a boss but has a
				// positive Radius. The first one found ends the scan.
				if( !monster.IsBoss &&  monster.Radius > 0)
				{
					return true; // there is midboss monster
				}
			}
		}

		return false;
	}

	private void displayArea()
	{
		Localization l = GameData.Instance.Localization;
		tabText.SetText(string.Format(l.Get(eLocalizationId.C_MAP_ABYSS_AREA), currentArea));
		tabText.SetAlpha(0.7f);

		// Area colors are zero-based, while currentArea starts at 1.
		tabTextBg.color = GameConfig.Instance.GetAreaColor(currentArea - 1);


		tabSprite.sprite = rewardSpriteList[currentArea -1];

		float h = tabSprite.sprite.textureRect.height;
		float w = tabSprite.sprite.textureRect.width;
		
		float size = h > w ? h : w;
		
		// Scales the longer side to 110 units. For example, a 220-pixel side at 100 pixels per
		// unit is 2.2 units, and the scale (110*100)/220 = 50 gives 110.
		float scale = (110 * tabSprite.sprite.pixelsPerUnit) / size;
		
		tabSprite.transform.localScale = new Vector3(scale,scale,1);

		string areaStr = string.Empty; 
		// Pads the number to two digits to match area ids: 7 becomes "07", 12 stays "12".
		if(currentArea < 10)
		{
			areaStr = "0" + currentArea;
		}
		else
		{
			areaStr = currentArea.ToString();
		}

		List<StageResource> data = new List<StageResource>();
		// If no area id matches, data stays empty and the all-cleared icon is shown, because 0 >=
		// 0.
		for(int i=0; i<areaData.Count; i++)
		{
			if(areaData[i].areaId.ToString().Contains("ABS_AREA"+areaStr))
			{
				data = PlayerHelper.GetStageByArea(areaStr,stageList);
				break;
			}
		}

		ProgressionStageDto stageDto;
		int lineCount = 0;
		int clearedStageCount = 0;
		bool hasMidBoss = false;
		for(int i=0; i<data.Count; i++)
		{
			var stageData = data[i];

			stageDto = PlayerHelper.GetStageDto(stageData.Id , Player.Instance.UserState.Progression);

			bool isMidBoss = false;

			// Only the first mid-boss stage in the area is detected. Later stages keep isMidBoss
			// false.
			if(hasMidBoss == false)
			{
				isMidBoss = isMidBossStage(stageData.Id, stageDto);

				if(isMidBoss == true)
				{
					hasMidBoss = true;
				}
			}

			if(stageDto != null)
			{
				// A mid-boss stage is listed only after its coin reward is collected. A stage with
				// no progress is listed with its icons off, unless it is the mid boss.
				if( isMidBoss == false || (isMidBoss == true && stageDto.CollectedCoinReward) )
				{
					var item = lineCollection.Append();
					var comp = item.GetComponent<UILineCollection_Item>();
					// lineCount grows for every stage, including hidden ones, so the 0/1 row
					// shading follows the stage index.
					comp.Set(stageData.Id, stageDto, lineCount%2);

					// A stage is fully cleared when all monsters are defeated, the chest is taken
					// and it has at least 3 star sticks.
					if(stageDto.AllMonsterDefeated && stageDto.TreasureChest && stageDto.StarStickCount >=3 )
					{
						clearedStageCount ++;
					}
				}
			}
			else 
			{
				if(isMidBoss == false)
				{
					var item = lineCollection.Append();
					var comp = item.GetComponent<UILineCollection_Item>();
					comp.toggleAllIcon(stageData.Id, false, 0, lineCount%2);
				}
			}

			lineCount++;
		}

		// data.Count includes stages that were not listed, and those are never counted as cleared.
		if(clearedStageCount >= ( data.Count ) )
		{
			iconAllCleared.SetActive(true);
		}
		else
		{
			iconAllCleared.SetActive(false);
		}

	}

	public override void OnFocus ()
	{
		base.OnFocus ();

		this.Initialize ();

		this.Refresh();
	}
	
	public override void Refresh ()
	{
		base.Refresh ();

		this.lineCollection.Clear();

		this.displayArea ();
	}
	
	public override void OnPushed ()
	{
		base.OnPushed ();
	}

	public override void OnPopped ()
	{
		base.OnPopped ();
	}
	
	private void OnLeftClicked(UIButton src)
	{
		// Wraps around: with totalArea 5, going left from area 1 moves to area 5.
		currentArea--;
		
		if(currentArea < 1)
		{
			currentArea = totalArea;
		}
		
		nextArea = currentArea + 1;
		if(nextArea > totalArea)
		{
			nextArea = 1;
		}
		
		prevArea = currentArea - 1;
		if(prevArea < 1)
		{
			prevArea = totalArea;
		}
		Refresh();
	}
	
	private void OnRightClicked(UIButton src)
	{
		currentArea++;
		
		if(currentArea > totalArea)
		{
			currentArea = 1;
		}
		
		nextArea = currentArea + 1;
		if(nextArea > totalArea)
		{
			nextArea = 1;
		}
		
		prevArea = currentArea - 1;
		if(prevArea < 1)
		{
			prevArea = totalArea;
		}
		Refresh();
	}

	private void OnStampClicked(UIButton src)
	{
		// Opens the stamp panel while keeping this one active. It skips the intro animation and
		// passes the player's total star-stick count.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_STAMP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, (p) => {
			UIStamp panel = p as UIStamp;
			if(panel != null)
			{
				panel.skipAnimation = true;
				panel.newlyAcquiredCount = PlayerHelper.GetAllStarStickCount(Player.Instance.UserState.Progression);
			}
		});		
	}
}
