/*
 * Builds a hint table in the GuiStageHintData constructor. For each area enum value except NULL,
 * it collects every stage enum value whose name contains a slice of the area name. Each match gets
 * a GuiStageHint whose localization id is looked up by name, falling back to NULL.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;

[System.Serializable]
public class GuiAreaData
{
	public string name;
	public eAreaId id;
    [SerializeField]
    public List<GuiStageHint> stageHintList; 

	public GuiAreaData(eAreaId areaId) 
	{
		name = areaId.ToString();
		id = areaId;
		stageHintList = new List<GuiStageHint>();
	}
}

[System.Serializable]
public class GuiStageHint
{
	public string name;
	public eStageId stageId;
	public eLocalizationId hintLocId;
	public exTextureInfo imgTexture; 
	public Sprite imgSprite;
	public GameObject imgPrefab;
	public Vector2 scaleImg;

    public GuiStageHint(eStageId id)
    {
		name = id.ToString();
		stageId = id;

		//
		// Need to construct name of Hint,
		// It should be "MSG_HINT_XXX_XX_XXX", replace eStage.XX_XX_XXX
		//
		string hintText = "MSG_HINT_" + name;
		// Enum.Parse throws when no eLocalizationId member has this exact name; the catch turns
		// that into NULL, so every stage still gets an entry.
		try
		{
			hintLocId = (eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), hintText);
		}
		catch(System.Exception) 
		{
			hintLocId = eLocalizationId.NULL;
		}

		scaleImg = Vector2.one;
    }
}

public class GuiStageHintData : ScriptableObject
{
    public List<GuiAreaData> guiAreaData;

    public GuiStageHintData()
    {
        guiAreaData = new List<GuiAreaData>();

		for(int i=0; i<13; ++i)
		{
			eAreaId areaId = (eAreaId)i;
			if (areaId == eAreaId.NULL) continue;
			GuiAreaData areaStageData = new GuiAreaData(areaId);

			// Takes six characters from index 4 of the area name; a stage belongs to this area
			// when its own name contains that slice.
			string area = areaId.ToString().Substring(4,6);
			//
			// Add 542 stage for one by one area
			//
			for(int j=0; j<542; ++j)
			{
				eStageId id = (eStageId)j;
				string stage = id.ToString();
				if (stage.Contains(area)) 
				{
					GuiStageHint stageHint = new GuiStageHint(id);
					areaStageData.stageHintList.Add(stageHint);
				}
			}

			guiAreaData.Add(areaStageData);
		}
    }
}
