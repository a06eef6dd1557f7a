/*
 * A ScriptableObject asset that holds one AreaNodeData per area; AreaManager reads stage positions
 * and icons from it. An event area id is mapped to its area by taking its "AREA" digits, so a name
 * containing "AREA07" maps to "ABS_AREA07_00". Lookup by eAreaId creates a missing area entry, and
 * creates AreaList itself if needed. Stage lookups, by contrast, use Find and return null when
 * nothing matches, so each position getter then returns false and leaves pos unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Store.Model;
using TelreVo.Game.Shared;

public class AreaSceneData : ScriptableObject
{
	public List<AreaNodeData> AreaList;

	public AreaSceneData()
	{

	}

	public AreaNodeData GetAreaNodeData( eEventAreaId eventAreaId )
	{
		Regex eventNameregex = new Regex(@"AREA\d+");
		// Takes the first "AREA" followed by digits in the enum name, and returns null when there
		// is none.
		string eventNameStr = eventNameregex.Match(eventAreaId.ToString()).ToString();
		if (string.IsNullOrEmpty(eventNameStr))
		{
			return null;
		}
		eventNameStr = "ABS_" + eventNameStr + "_00";
		return GetAreaNodeData(eventNameStr);
	}

	public AreaNodeData GetAreaNodeData( string areaIdStr )
	{
		// Enum.Parse throws for a name that eAreaId does not define, while the default member is
		// treated as no area.
		eAreaId areaId = (eAreaId)System.Enum.Parse(typeof(eAreaId), areaIdStr);
		if (areaId == default(eAreaId))
			return null;
		return GetAreaNodeData(areaId);
	}
	
	public AreaNodeData GetAreaNodeData( eAreaId areaId)
	{
		AreaNodeData areaNodeData = null;

		if( AreaList == null )
			AreaList = new List<AreaNodeData>();

		// Returns the first entry with this id, and appends a new empty one when there is none.
		areaNodeData = AreaList.Find( (data) => data.id == areaId );

		if( areaNodeData == null )
		{
			areaNodeData = new AreaNodeData(areaId);
			AreaList.Add(areaNodeData);
		}

		return areaNodeData;
	}

	public StageNodeData GetStageNodeData( eEventAreaId eventAreaId )
	{
		AreaNodeData areaNodeData = GetAreaNodeData(eventAreaId);
		
		if( areaNodeData == null)
			return null;

		// Unlike AreaNodeData.GetStageNodeData, this does not create a missing stage node.
		return areaNodeData.StageNodeList.Find( (data) => data.id == eventAreaId );
	}

	public SealedHeroNodeData GetSealedHeroNodeData( string charId )
	{
		SealedHeroNodeData sealedHeroData = null;
		// Checks the areas in list order and returns the first sealed hero node with this
		// character id.
		for (int i = 0; i < AreaList.Count; ++i)
		{
			sealedHeroData = AreaList[i].SealedHeroNodeList.Find( (data) => data.id == charId );
			if (sealedHeroData != null)
				return sealedHeroData;
		}

		return null;
	}

	public bool GetStagePosition( eEventAreaId eventAreaId, ref Vector3 pos )
	{
		StageNodeData sndata = GetStageNodeData(eventAreaId);
		if( sndata == null)
			return false;

		pos = sndata.iconPosition;

		return true;
	}

	public bool GetNodePosition( eEventAreaId eventAreaId, ref Vector3 pos )
	{
		StageNodeData sndata = GetStageNodeData(eventAreaId);
		if( sndata == null)
			return false;
		
		pos = sndata.nodePosition;
		
		return true;
	}

	public bool GetFriendAnchorPosition( eEventAreaId eventAreaId, ref Vector3 pos )
	{
		StageNodeData sndata = GetStageNodeData(eventAreaId);
		if( sndata == null)
			return false;

		pos = sndata.friendAnchorPosition;
		
		return true;
	}

	public Sprite GetStageIconSprite( eEventAreaId eventAreaId )
	{
		StageNodeData sndata = GetStageNodeData(eventAreaId);
		if( sndata == null)
			return null;
		
		return sndata.iconSprite;
	}

	public bool GetSealedHeroPosition( string charId, ref Vector3 pos )
	{
		SealedHeroNodeData shdata = GetSealedHeroNodeData(charId);
		if( shdata == null)
			return false;

		pos = shdata.position;
		
		return true;
	}
}
