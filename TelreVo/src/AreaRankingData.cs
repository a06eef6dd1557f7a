/*
 * Keeps per-area stage ranking records in a static cache and stores each area as JSON in player
 * preferences, under a key named after the area id. A stage id is mapped to its area through the
 * AREA-plus-digits part of its name. Get(eAreaId) then returns the cached area, or loads it once
 * and falls back to an empty area. Records are read with GetStageRankingData and written back with
 * SetStageRankingData, which replaces or appends the record and saves the whole area.
 */
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JsonFx.Json;

public class AreaRankingData
{
	public AreaRankingData()
	{
	}

	/// <summary>
	/// Excluded from JSON so that saving one area writes only its own id and stages, not the whole
	/// cache.
	/// </summary>
	[JsonIgnore]
	public static List<AreaRankingData> AreasRankingData { get; set; }
	public eAreaId AreaId { get; set; }
	public List<StageRankingData> StagesRankingData { get; set; }

	/// <summary>
	/// Returns null when the stage cannot be mapped to an area. When the area has no record for the
	/// stage, it returns a fresh empty record that is not added to the area, so changes to it
	/// persist only after SetStageRankingData.
	/// </summary>
	public static StageRankingData GetStageRankingData(eStageId stageId)
	{
		AreaRankingData areaRankingData = AreaRankingData.Get(stageId);
		if (areaRankingData == null)
		{
			return null;
		}

		for (int i = 0; i < areaRankingData.StagesRankingData.Count; ++i)
		{
			if (areaRankingData.StagesRankingData[i].StageId == stageId)
			{
				return areaRankingData.StagesRankingData[i];
			}
		}
		return CreateStageRankingData(stageId);
	}

	private static StageRankingData CreateStageRankingData(eStageId stageId)
	{
		return new StageRankingData()
		{
			StageId = stageId,
			PlayerIds = new List<string>()
		};
	}

	/// <summary>
	/// Replaces the first record with a matching StageId, or appends the record if none matches,
	/// then saves the whole area. Returns false for null data, an unmappable stage or a failed
	/// save.
	/// </summary>
	public static bool SetStageRankingData(StageRankingData data)
	{
		if (data == null)
		{
			return false;
		}

		AreaRankingData areaRankingData = AreaRankingData.Get(data.StageId);
		if (areaRankingData == null)
		{
			return false;
		}

		bool found = false;
		for (int i = 0; i < areaRankingData.StagesRankingData.Count; ++i)
		{
			if (areaRankingData.StagesRankingData[i].StageId == data.StageId)
			{
				areaRankingData.StagesRankingData[i] = data;
				found = true;
				break;
			}
		}

		if (!found)
		{
			areaRankingData.StagesRankingData.Add(data);
		}

		return AreaRankingData.Save(areaRankingData);
	}

	public static AreaRankingData Get(eStageId stageId)
	{
		string pattern = @"AREA\d+";
		Regex areaRegex = new Regex(pattern);
		// Example: a stage id whose name contains AREA12 is looked up as area ABS_AREA12_00. Only
		// the first match is used, and a name with no match, or with no such area member, gives
		// null.
		string areaIdSearchString = areaRegex.Match(stageId.ToString()).ToString();
		if (string.IsNullOrEmpty(areaIdSearchString))
		{
			return null;
		}

		areaIdSearchString = "ABS_" + areaIdSearchString + "_00";

		try
		{
			eAreaId areaId = (eAreaId)Enum.Parse(typeof(eAreaId), areaIdSearchString);

			return AreaRankingData.Get(areaId);
		}
		catch (SystemException)
		{
			// Failed to parse ... just ignore area.
			return null;
		}
	}

	public static AreaRankingData Get(eAreaId areaId)
	{
		// The cache list is created on first use, and each area is loaded from preferences at most
		// once, because Load adds its result even when it falls back to an empty area.
		if (AreasRankingData == null)
		{
			AreasRankingData = new List<AreaRankingData>();
		}

		for (int i = 0; i < AreasRankingData.Count; ++i)
		{
			if (AreasRankingData[i].AreaId == areaId)
            {
				return AreasRankingData[i];
            }
		}

		return Load(areaId);
    }

	public static bool IsTreasureHintRevealed(eStageId stageId)
	{
		StageRankingData stageData = AreaRankingData.GetStageRankingData(stageId);
		if (stageData == null)
        {
			return false;
        }

		return stageData.TreasureHintRevealed;
    }

	public static void SetTreasureHintRevealed(eStageId stageId, bool revealed)
	{
		StageRankingData stageData = AreaRankingData.GetStageRankingData(stageId);
		if (stageData == null)
        {
			return;
        }

		stageData.TreasureHintRevealed = revealed;
		// Needed because GetStageRankingData may have just created this record outside the area's
		// list; SetStageRankingData appends it and saves the area.
		AreaRankingData.SetStageRankingData(stageData);
    }

	private static AreaRankingData Load(eAreaId areaId)
	{
		AreaRankingData data = null;

		try
		{
			// The key is the ePreferences member with the same name as the area id; if none
			// exists, Enum.Parse throws and the empty-area fallback is used.
			PlayerPreference.ePreferences preferences = (PlayerPreference.ePreferences)Enum.Parse(typeof(PlayerPreference.ePreferences), areaId.ToString());

			string rawData = PlayerPreference.Get(preferences);
			if (!string.IsNullOrEmpty(rawData))
			{
				data = JSONWrapper.Deserialize<AreaRankingData>(rawData);
			}

			if (data == null)
			{
				data = AreaRankingData.Create(areaId);
			}
		}
		catch (SystemException)
		{
			// Failed to parse
			data = AreaRankingData.Create(areaId);
		}

		AreasRankingData.Add(data);
		return data;
	}

	private static AreaRankingData Create(eAreaId areaId)
	{
		return new AreaRankingData
		{
			AreaId = areaId,
			StagesRankingData = new List<StageRankingData>()
		};
	}

	public static bool Save(eAreaId areaId)
	{
		return AreaRankingData.Save(AreaRankingData.Get(areaId));
	}

	public static bool Save(AreaRankingData data)
	{
		if (data == null)
		{
			return false;
		}

		try
		{
			PlayerPreference.ePreferences preferences = (PlayerPreference.ePreferences)Enum.Parse(typeof(PlayerPreference.ePreferences), data.AreaId.ToString());
			PlayerPreference.Set(preferences, JSONWrapper.Serialize<AreaRankingData>(data));

			return true;
		}
		catch (SystemException)
		{
			return false;
		}
	}
}
