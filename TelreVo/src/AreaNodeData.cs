/*
 * Serializable layout records for the area maps. A StageNodeData holds one event area's icon, node
 * and friend-anchor positions and an optional icon sprite. An AreaNodeData groups these stage
 * nodes with the sealed hero nodes of one area. Both getters return the entry with the matching
 * id, and add a new default entry when there is none, so they never return null and can grow the
 * lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

[Serializable]
public class StageNodeData
{	
	public string name;		
	public eEventAreaId id;	
	public Vector3 iconPosition;
	public Vector3 nodePosition;
	public Vector3 friendAnchorPosition;
	public Sprite iconSprite;
	
	public StageNodeData  (eEventAreaId _id)
	{
		// The name is the enum member's name, for example as shown in inspector lists.
		this.name = _id.ToString ();
		this.id = _id;
	}
}

[Serializable]
public class AreaNodeData
{	
	public string name;		
	public eAreaId id;	
	
	public List<StageNodeData> StageNodeList;
	public List<SealedHeroNodeData> SealedHeroNodeList;

	public AreaNodeData (eAreaId _id)
	{
		this.name = _id.ToString ();
		this.id = _id;
		StageNodeList = new List<StageNodeData> ();
		SealedHeroNodeList = new List<SealedHeroNodeData> ();
	}

	public StageNodeData GetStageNodeData (eEventAreaId eventAreaId)
	{
		// The first entry with this id wins, and a missing one is created with zeroed positions
		// and no sprite.
		var node = StageNodeList.Find (_data => _data.id == eventAreaId);
		if (node == null)
		{
			node = new StageNodeData (eventAreaId);
			StageNodeList.Add (node);
		}

		return node;
	}

	public SealedHeroNodeData GetSealedHeroNodeData (string charId)
	{
		var node = SealedHeroNodeList.Find (_data => _data.id == charId);
		if (node == null)
		{
			node = new SealedHeroNodeData (charId);
			SealedHeroNodeList.Add (node);
		}
		
		return node;
	}
}
