/*
 * Streams a horizontal strip of world areas, each 6400 units wide, and keeps at most four of them
 * loaded around the area in view, with a cover object placed over each area while it waits to
 * load. LoadAreaSet builds a queue of area ids around a center id, and one LoadingProcess
 * coroutine drains that queue, running LoadAreaAsync for one id at a time. LoadedList runs from
 * least to most recently requested, so once more than four areas are loaded the oldest are
 * unloaded first. CheckAreaToLoad starts a new set whenever the x position crosses into a
 * different area strip. Init must run first because it creates the lists and loads the shared
 * scene data and cover prefab. The rest of the code looks up buttons in the loaded area maps, or
 * reads positions and icons from the shared AreaSceneData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class AreaManager : MonoBehaviour
{
	/// <summary>
	/// The area id is formatted with two digits, so area 3 becomes "World/Area/AREA03".
	/// </summary>
	private const string path = "World/Area/AREA{0}";
	/// <summary>
	/// Area n starts at x = (n-1) * 6400, and both the cover and the area map are placed at that x.
	/// </summary>
	private const float areaWidth = 6400f;
	private const float areaHeight = 3200f;	
	/// <summary>
	/// Caps both the pending queue and LoadedList, and sets how many loadSeq offsets one
	/// LoadAreaSet call reads.
	/// </summary>
	private const int maxLoadableCount = 4;
	private const float checkInterval = 0.5f;
	
	public int maxAreaCount = 10;
	/// <summary>
	/// Static, so every AreaManager shares these two assets and Init loads each of them only once.
	/// </summary>
	private static AreaSceneData areaSceneData;
	private static AreaStreamCover areaStreamCover;

	public Vector3 MinBound { get; private set; }
	public Vector3 MaxBound { get; private set; }

	private Vector3 lastPosition;
	private float lastCheckTime = 0f;

	private List<int> queueList;
	private List<Cover> coverList;
	/// <summary>
	/// Index 0 holds the least recently requested area, which is evicted first when the limit is
	/// exceeded.
	/// </summary>
	private List<AreaData> LoadedList;
	/// <summary>
	/// Non-null while LoadingProcess is running, which stops a second drain of the queue from
	/// starting.
	/// </summary>
	private Coroutine loadingProcessRoutine;

	/// <summary>
	/// Test steps through these ids: a positive id loads that area, and a negative id unloads the
	/// area with the matching positive id.
	/// </summary>
	private int[] loadAreaId = { 1, 2, 3, -3, -2, -1 };
	private int loadAreaIdIdx = 0;

	/// <summary>
	/// Offsets from the center area in priority order: the center, then one to the right, one to
	/// the left, and two to the right. For center 5 that gives 5, 6, 4, 7.
	/// </summary>
	private static readonly int[] loadSeq = new int[] { 0, 1, -1, 2 };

	public bool isReady
	{
		// An id leaves the queue and gets its LoadedList entry before its asset has finished
		// loading, so this can turn true while the last area is still streaming in.
		get { return queueList.Count == 0 && LoadedList.Count > 0; }
	}

	public void Init()
	{
		if (areaSceneData == null)
			areaSceneData = ResourcesManager.Load<AreaSceneData> ("World/Areas/_AreaSceneData.asset");
		if (areaStreamCover == null)
			areaStreamCover = ResourcesManager.Load<AreaStreamCover>("World/Areas/areaStreamCover.prefab");

		// The vertical range is ±1600, half of areaHeight. The horizontal range spans every area,
		// for example 10 * 6400 = 64000.
		MinBound = new Vector3 (0f, -1600f);
		MaxBound = new Vector3 (this.maxAreaCount * areaWidth, 1600f);

		queueList = new List<int>();
		coverList = new List<Cover>();
		LoadedList = new List<AreaData> ();
	}

	public void LoadAreaSet (string stageIdStr)
	{
		// Reads the number after "AREA" in the stage id string. When there is no match this passes
		// -1, and every offset from -1 falls outside the valid range.
		int areaIdx = GetAreaIndex (stageIdStr);
		LoadAreaSet (areaIdx);
	}

	public void LoadAreaSet (eEventAreaId eventAreaId)
	{
		int areaIdx = GetAreaIndex (eventAreaId.ToString());
		LoadAreaSet (areaIdx);
	}

	public void LoadAreaSet (int areaIdx)
	{
		// Ids outside 1..maxAreaCount are skipped, so near either end of the strip fewer than four
		// areas are requested.
		for (int i = 0; i < maxLoadableCount; i++) {
			int areaID = areaIdx + loadSeq[i];
			if (areaID < 1 || areaID > maxAreaCount)
				continue;

			// Removing a queued id and adding it again later moves it to the back of the queue, so
			// trimming drops it last.
			if (queueList.Contains(areaID))						
				queueList.Remove (areaID);
			
			AreaData _ad = null;
			if (Exist (LoadedList, areaID, ref _ad))
			{
				// Removing a loaded area and adding it again moves it to the newest end of
				// LoadedList, so it survives eviction.
				LoadedList.Remove (_ad);
				LoadedList.Add (_ad);
			}
			else
            {
				queueList.Add (areaID);
				AddCover (areaID);
			}
        }
		
		// One call adds at most four ids, so any excess comes from earlier requests that are still
		// pending. The oldest of those are dropped along with their covers.
		if (queueList.Count > maxLoadableCount) 
		{
			for (int i = 0; i < queueList.Count - maxLoadableCount; i++)
				RemoveCover (queueList [i]);
			queueList.RemoveRange (0, queueList.Count - maxLoadableCount);
		}

		// A drain that is already running reads queueList again on every pass, so it also picks up
		// the ids added here.
		if (loadingProcessRoutine == null)
			loadingProcessRoutine = StartCoroutine (LoadingProcess());
	}

	private IEnumerator LoadingProcess ()
	{
		while (queueList.Count > 0) 
		{
			int areaIdx = queueList [0];
			queueList.RemoveAt (0);

			// Waits for each area to finish loading before it takes the next id, so at most one
			// area loads at a time through this path.
			yield return StartCoroutine(LoadAreaAsync (areaIdx));
		}

		loadingProcessRoutine = null;
	}

	public void CheckAreaToLoad (Vector3 position)
	{
		// Truncation gives a zero-based zone, and adding 1 gives the area id. For example, x =
		// 13000 gives zone 2, which is area 3. Because lastPosition starts at zero, the first call
		// only triggers a load when the position lies outside zone 0.
		int prevZone = (int)(lastPosition.x / areaWidth);
		int currZone = (int)(position.x / areaWidth);
		lastPosition = position;

		// Add queue to load area	
		if (prevZone != currZone)
			LoadAreaSet(currZone+1);
	}

//
//  cached Loaded
//
	private bool Exist (List<AreaData> dataList, int areaIdx, ref AreaData areaData)
	{
		// A linear search by id. On a match it sets areaData and returns true; otherwise areaData
		// is left unchanged.
		for (int i = 0; i < dataList.Count; i++)
			if (dataList [i].id == areaIdx) {
				areaData = dataList [i];
				return true;
			}
		return false;
	}

//
//  Unload Areas
//
	private void AddCover (int areaIdx)
	{
		// Returns early if this id already has a cover, so queueing the same area more than once
		// never stacks covers.
		Cover cover = coverList.Find (_c => _c.id == areaIdx);
		if (cover != null)
			return;

		cover = new Cover ();
		cover.id = areaIdx;

		cover.cover = Instantiate (areaStreamCover) as AreaStreamCover;
		// The cover goes at the same x as the area map will have, with z set to -90.
		cover.cover.transform.position = new Vector3 ((cover.id-1) * areaWidth, 0f, -90f);

		coverList.Add (cover);
	}

	private void RemoveCover (int areaIdx)
	{
		// Used when an id is dropped from the queue or evicted. It calls Remove on the cover,
		// whereas an area that finished loading goes through DisperseCover.
		Cover cover = coverList.Find (_c => _c.id == areaIdx);
		if (cover == null)
			return;

		coverList.Remove (cover);
		cover.cover.Remove ();
		cover = null;
	}

	private void DisperseCover (int areaIdx)
	{
		// Called once the area map is in place. It calls Disperse rather than Remove on the cover.
		Cover cover = coverList.Find (_c => _c.id == areaIdx);
		if (cover == null)
			return;

		coverList.Remove (cover);
		cover.cover.Disperse ();
		cover = null;
	}

//
//  Load and Unload Areas
//
	[Serializable]
	private class AreaData
	{
		/// <summary>
		/// An id of 7 becomes "ABS_AREA07_00", which is then parsed as an eAreaId.
		/// </summary>
		public const string eAreaIdFormat = "ABS_AREA{0}_00";
		public eAreaId areaId;

		public int id;
		public UIAreaMap areaMap;
		public UnityEngine.Object resource;

		public void SetId (int id)
		{
			this.id = id;
			try
			{
				areaId = (eAreaId)Enum.Parse (typeof(eAreaId), string.Format(eAreaIdFormat, id.ToString ("D2")));
			}
			catch
			{
				// Any failure in the parse, such as a name that eAreaId does not define, leaves
				// areaId set to NULL.
				areaId = eAreaId.NULL;
			}
		}
	}

	private class Cover
	{
		public int id;
		public AreaStreamCover cover;
	}

	private IEnumerator LoadAreaAsync (int areaIdx)
	{
		AreaData _ad = null;
		// Returns at once for an area that is already loaded; Test starts this coroutine directly,
		// without going through the queue.
		if (Exist (LoadedList, areaIdx, ref _ad))
			yield break;

		_ad = new AreaData ();
		_ad.SetId (areaIdx);
		// The entry is added before the asset loads, so a repeated request for the same id in the
		// meantime already counts as loaded.
		LoadedList.Add (_ad);

		string requestPath = string.Format (path, areaIdx.ToString ("D2"));
		ResourceRequest request = Resources.LoadAsync (requestPath);
		// Polls once per frame until the asynchronous load completes.
		while (!request.isDone) 
		{
			yield return new WaitForEndOfFrame ();
		}		
		_ad.resource = request.asset;

		GameObject go = Instantiate (_ad.resource) as GameObject;
		go.transform.parent = transform;
		// Parents the map to this manager and places it at the area's left edge, for example x =
		// 12800 for area 3.
		go.transform.localPosition = new Vector3 ((areaIdx-1) * areaWidth, 0f, 0f);

		_ad.areaMap = go.GetComponent<UIAreaMap> ();
		_ad.areaMap.Initialize (areaIdx);

		DisperseCover (areaIdx);

		// Each pass depends on UnLoadArea removing LoadedList[0]. The area just loaded sits at the
		// newest end, so the oldest entries go first.
		while (LoadedList.Count > maxLoadableCount) 
		{
			RemoveCover (LoadedList [0].id);
			UnLoadArea (LoadedList [0].id);
		}

		yield return new WaitForEndOfFrame ();

		// Runs one frame after any unloading, to release assets that are no longer referenced,
		// such as those of evicted areas.
		Resources.UnloadUnusedAssets ();
	}
	private void UnLoadArea (int areaIdx)
	{
		// Ids outside the valid range, and areas that are not loaded, are ignored.
		if (areaIdx < 1 || areaIdx > maxAreaCount)
			return;
		AreaData _ad = null;
		if (Exist (LoadedList, areaIdx, ref _ad) == false)
			return;

		LoadedList.Remove (_ad);

		// The area map's Unload runs before its GameObject is destroyed, and then both references
		// are cleared.
		_ad.areaMap.Unload ();
		DestroyImmediate (_ad.areaMap.gameObject);
		_ad.areaMap = null;
		_ad.resource = null;
	}

	public static int GetAreaIndex (string str)
	{
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"AREA\d+");
		// Takes the first case-sensitive match. For example, "ABS_AREA07_00" gives "AREA07", which
		// parses to 7.
		string idx = regex.Match (str).ToString ();

		if (string.IsNullOrEmpty (idx))
			return -1;

		return int.Parse (idx.Remove(0, "AREA".Length));		
	}

	public bool GetStagePosition (string stageIdStr, ref Vector3 pos)
	{
		if (areaSceneData == null)
			return false;

		// Enum.Parse throws for a name that eStageId does not define, while the NULL member
		// returns false.
		eStageId stageId = (eStageId) Enum.Parse (typeof(eStageId), stageIdStr);
		if (stageId == eStageId.NULL)
			return false;

		// Maps the stage to its event area through the progression data, and then reads that event
		// area's icon position.
		eEventAreaId eventAreaId = PlayerHelper.GetEventAreaFromInner<eStageId>(stageId, GameData.Instance.ProgressionData);

		return areaSceneData.GetStagePosition (eventAreaId, ref pos);
	}

	public bool GetNodePosition (string stageIdStr, ref Vector3 pos)
	{
		if (areaSceneData == null)
			return false;

		eStageId stageId = (eStageId) Enum.Parse (typeof(eStageId), stageIdStr);
		if (stageId == eStageId.NULL) 
			return false;
		
		eEventAreaId eventAreaId = PlayerHelper.GetEventAreaFromInner<eStageId>(stageId, GameData.Instance.ProgressionData);

		return areaSceneData.GetNodePosition (eventAreaId, ref pos);
	}

	public bool GetNodePosition (eEventAreaId eventAreaId, ref Vector3 pos)
	{
		if (areaSceneData == null)
			return false;

		return areaSceneData.GetNodePosition (eventAreaId, ref pos);
	}

	public bool GetFriendAnchorPosition (eEventAreaId eventAreaId, ref Vector3 pos)
	{
		if (areaSceneData == null)
			return false;

		return areaSceneData.GetFriendAnchorPosition(eventAreaId, ref pos);
	}

	public Sprite GetStageIconSprite (eEventAreaId eventAreaId)
	{
		if (areaSceneData == null)
			return null;

		Sprite sprite = areaSceneData.GetStageIconSprite(eventAreaId);
		if (sprite != null)
			return sprite;

		// Otherwise use the face image of the last non-boss monster of the stage
		eStageId stageId = PlayerHelper.GetInnerFromEventArea<eStageId>(eventAreaId, GameData.Instance.ProgressionData);		

		StageResource stage = GameData.Instance.StageData.FindStage (stageId);
		ProgressionStageDto dto = PlayerHelper.GetStageDto (stage.Id, Player.Instance.UserState.Progression);		
		// Uses star stick setup 0 unless the stage has been cleared at least once and
		// TreasureChest is set. For example, with 2 clears, TreasureChest true and 3 star sticks,
		// setup 3 is used.
		int starStickCount = (dto == null || dto.AllClearCount <= 0 || dto.TreasureChest == false) ? 0 : dto.StarStickCount;
		List<StageMonsterWaveResource> waveList = stage.GetSetup (starStickCount).MonsterWaves;
		
		// Walks the waves and their monsters from last to first, and returns the face sprite of
		// the first non-boss monster whose radius is positive.
		for(int i=waveList.Count-1 ; i >=0; --i)
		{
			for(int j=waveList[i].Monsters.Count-1 ; j >= 0; --j)
			{
				StageCharacterResource monster = waveList[i].Monsters[j];
				if(monster.IsBoss == false && monster.Radius > 0)
				{
					CharacterData charData = GameData.Instance.CharacterData;
					
					int faceIdx = GameData.Instance.SkillData.GetFaceIndex(charData.GetProperties(monster.Id).skillId, monster.SkillLevel);
					string charImagePath = "Characters/{0}/Images/Face_{1}.png";
					string fullPath = string.Format(charImagePath, monster.Id, faceIdx); //if error check path of image
					
					return ResourcesManager.Load<Sprite>(fullPath);
				}
			}
		}		
		return null;
	}

	/// <summary>
	/// Returns the area map.
	/// </summary>
	/// <param name="areaIdx">Area index.</param>
	public UIAreaMap GetAreaMap (int areaIdx)
	{
		for(int i = 0; i < this.LoadedList.Count; i++)
		{
			// Only areas in LoadedList are searched, so an area that is not loaded gives null.
			if (LoadedList [i].id == areaIdx)
				return LoadedList [i].areaMap;
		}
		return null;
	}

	/// <summary>
	/// Returns the area map.
	/// </summary>
	/// <param name="areaId">Area identifier name.</param>
	public UIAreaMap GetAreaMap (string areaId)
	{
		for(int i = 0; i < this.LoadedList.Count; i++)
		{
			// Compares against the eAreaId name, such as "ABS_AREA07_00", not against a numeric
			// id.
			if (LoadedList [i].areaId.ToString() == areaId)
				return LoadedList [i].areaMap;
		}
		return null;
	}

	/// <summary>
	/// Returns the stage button.
	/// </summary>
	/// <param name="stageId">Stage identifier.</param>
	public UIStageButton GetStageButton (eStageId stageId)
	{
		int areaIdx = GetAreaIndex (stageId.ToString ());
		// The button is only found if the stage's area is currently loaded.
		var areaMap = GetAreaMap (areaIdx);

		if (areaMap != null) 
		{
			for(int i = 0; i < areaMap.stageNodes.Length; i++)
			{
				UIStageButton node = areaMap.stageNodes [i];
				if (node.stageId == stageId)
					return node;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the stage button.
	/// </summary>
	/// <param name="eventAreaId">Event area identifier.</param>
	public UIStageButton GetStageButton (eEventAreaId eventAreaId)
	{
		int areaIdx = GetAreaIndex (eventAreaId.ToString ());
		var areaMap = GetAreaMap (areaIdx);
		
		if (areaMap != null) 
		{
			for(int i = 0; i < areaMap.stageNodes.Length; i++)
			{
				UIStageButton node = areaMap.stageNodes [i];
				if (node.eventAreaId == eventAreaId)
					return node;
			}
		}
		return null;
	}

	public UIStageButton GetStageButton (string stageIdStr)
	{
		int areaIdx = GetAreaIndex (stageIdStr);
		UIAreaMap areaMap = GetAreaMap (areaIdx);
		if (areaMap == null)
			return null;

		// Searches from the last node and matches on the string node id.
		for (int i = areaMap.stageNodes.Length-1; i >= 0 ; --i)
		{
			if (areaMap.stageNodes[i].GetNodeId () == stageIdStr)
				return areaMap.stageNodes[i];
		}
		return null;
	}

	public UISealedHeroButton GetSealedHeroButton (string characterIdStr)
	{
		// Scans the loaded areas from newest to oldest and returns the first sealed hero node
		// whose preassigned character id matches.
		for (int i = LoadedList.Count-1; i >= 0; --i)
		{
			var areaData = LoadedList[i];
			if(areaData == null)
				continue;
			
			if(areaData.areaMap == null)
				continue;
			
			for (int j = LoadedList[i].areaMap.sealedHeroNodes.Length-1; j >= 0; --j)
			{
				var node = LoadedList[i].areaMap.sealedHeroNodes[j];
				if (node.preAssignedCharIdStr == characterIdStr)
				{
					return LoadedList[i].areaMap.sealedHeroNodes[j];
				}			
			}		
		}

		return null;
	}

	public UIMultiplayerRocketButton GetMultiplayerRocketButton (string stageIdStr)
	{		
		int areaIdx = GetAreaIndex (stageIdStr);
		UIAreaMap areaMap = GetAreaMap (areaIdx);
		if (areaMap == null)
			return null;

		for (int i = areaMap.stageNodes.Length - 1; i >= 0; --i)
		{
			// Returns the area's single rocket button, but only if the stage's node belongs to
			// that area.
			if (areaMap.stageNodes[i].GetNodeId() == stageIdStr)
				return areaMap.rocketShip;
		}
		return null;
	}

	public void Test ()
	{
		// Wraps around after the last entry, so repeated calls load areas 1, 2 and 3 and then
		// unload 3, 2 and 1. This bypasses both the queue and the covers.
		if (loadAreaIdIdx >= loadAreaId.Length)
			loadAreaIdIdx = 0;

		int areaId = loadAreaId [loadAreaIdIdx];
		bool unload = areaId < 0;
		areaId = Mathf.Abs (areaId);
		if (unload) {
			UnLoadArea (areaId);
		} else {
			StartCoroutine (LoadAreaAsync(areaId));
		}
		loadAreaIdIdx++;
	}
}
