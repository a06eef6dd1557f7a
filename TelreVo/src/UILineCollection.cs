/*
 * Fills and queries rows of a scrolling list of stage results. UILineCollection is a grid whose
 * Start refreshes its scroll view and which hands out its rows by index. Each
 * UILineCollection_Item shows one stage's icon, score, treasure, flag and stars, either from a
 * progression record through Set or all on or off through toggleAllIcon; both share InitStageIcon
 * for the icon.
 */
using UnityEngine;

using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

using System.Text.RegularExpressions;


public class UILineCollection : UIGrid
{
	public UILineCollection()	{}

	override public void Start() 
	{
		gameObject.GetComponent<UIScrollView>().RefreshView(false);
	}
	public int GetLineCount() { return _list.Count; }
	public UILineCollection_Item GetLineByIndex( int idx )
	{
		// Returns null for an index out of range or a row that is not a UILineCollection_Item.
		if( idx<0 || idx>=_list.Count ) return null;
		return _list[idx] as UILineCollection_Item;
	}
}

public class UILineCollection_Item : UIEntity
{
	public SpriteRenderer stageIcon;
	public UITextMeshShadow textScore;
	public ex3DSprite 	treasure;
	public ex3DSprite	flag;
	public ex3DSprite 	questionMark;

	public ex3DSprite[]	starList;
	public ex3DSprite[]	starBgList;

	public ex3DSprite line_bg;

	public UILineCollection_Item()
	{
	}

	/// <summary>
	/// Inserts commas right to left every three characters: "1234567" gets one at 4 and then at 1,
	/// giving "1,234,567"; three or fewer characters come back unchanged.
	/// </summary>
	private string getScoreWithComma(string score)
	{
		int endIdx = score.Length;
		if(endIdx >3)
		{
			for(int i = endIdx - 3; i > 0; i -= 3)
			{
				score = score.Insert(i, ",");
			}
		}
		
		return score;
	}

	public void Set( eStageId stageId, ProgressionStageDto stage, int modulus)
	{
		//Set Icon
		InitStageIcon(stageId, stage.Score, stage.AllMonsterDefeated);

		//Set Score 
		string score = getScoreWithComma(stage.Score.ToString());
		textScore.SetText(score);

		//Set Treasure Visual
		bool isTreasureOn = (stage.TreasureChest)?true:false;
		treasure.gameObject.SetActive(isTreasureOn);

		//Set Flag Visual
		bool isFlagOn = stage.AllMonsterDefeated;
		flag.gameObject.SetActive(isFlagOn);

		//Set Star Visual
		for(int index = 0 ; index < stage.StarStickCount ; index++)
		{
			starList[index].gameObject.SetActive(true);
		}

		//Set StarBG Effect Visual
		if(isTreasureOn && isFlagOn && stage.StarStickCount > 0)
		{
			int starStickCount = stage.StarStickCount;
			if(starStickCount < starBgList.Length)
				starBgList[starStickCount].gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Unlike Set, the score is shown without commas and the icon is always set up as not all
	/// monsters defeated.
	/// </summary>
	public void toggleAllIcon(eStageId stageId, bool isAllOn, int score, int modulus)
	{
		//Set Icon
		InitStageIcon(stageId, score, false);

		//Set Score 
		textScore.SetText(score.ToString());

		//Set Treasure Visual
		treasure.gameObject.SetActive(isAllOn);

		//Set Flag Visual
		flag.gameObject.SetActive(isAllOn);

		//Set Star Visual
		for(int index = 0 ; index < starList.Length ; index++)
		{
			starList[index].gameObject.SetActive(isAllOn);
		}
		// Only star backgrounds 1 and 2 are toggled.
		starBgList[1].gameObject.SetActive(isAllOn);
		starBgList[2].gameObject.SetActive(isAllOn);
	}

	private void InitStageIcon(eStageId stageId, int score, bool isAllMonsterDefeated)
	{
		var stageResource = GameData.Instance.StageData.FindStage(stageId);
		// An unknown stage leaves the icon untouched.
		if(stageResource == null)
			return;

		//Set Question Mark On / Off
		if(!isAllMonsterDefeated)
		{
			stageIcon.color = new Color(0.0f, 0.0f, 0.0f);
			questionMark.gameObject.SetActive(true);
		}

		eEventAreaId eventAreaId = PlayerHelper.GetEventAreaFromInner(stageResource.Id, GameData.Instance.ProgressionData);
		
		string strReg = @"AREA\d+";
		var regexStageId = new Regex(strReg);
		string regResult = regexStageId.Match(eventAreaId.ToString()).ToString();
		
		// The icon is hidden when the event area name holds no "AREA" followed by digits.
		if( string.IsNullOrEmpty(regResult)){
			stageIcon.gameObject.SetActive(false);
			return;
		}
		
		regResult = "ABS_" + regResult + "_00";
		
		
		Sprite imageSprite = World.Instance.areaManager.GetStageIconSprite(eventAreaId);
		if(imageSprite != null)
		{
			stageIcon.sprite = imageSprite;
			float h = stageIcon.sprite.textureRect.height;
			float w = stageIcon.sprite.textureRect.width;
			float max = h > w ? h : w;
			
			// Scales the sprite so its longer side spans 130 units: a 200 by 100 pixel sprite at
			// 100 pixels per unit gets scale 65, and 2 units times 65 is 130.
			float scale = 2.0f*65.0f*stageIcon.sprite.pixelsPerUnit/max;
			stageIcon.transform.localScale = new Vector3(scale, scale, 1.0f);
		}
		
		// Mid-boss stages move the icon to a fixed local spot.
		if(stageResource.Id.ToString().Contains("_MIDBOSS"))
		{
			stageIcon.transform.localPosition = new Vector3(-360.0f, -5.0f, -1.0f); 
		}
	}
	
	
}
