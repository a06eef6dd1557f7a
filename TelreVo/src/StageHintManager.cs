/*
 * Caches one GuiStageHintData asset loaded from Resources and looks up hints by area, then by
 * stage. Init must run before GetStageHint, which returns null when nothing is loaded or nothing
 * matches. Destroy unloads and clears the cache, so a later Init reloads it.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class StageHintManager : MonoBehaviour
{
	private static GuiStageHintData stageHintData;

	public static void Init()
	{
		if (stageHintData == null)
		{
			stageHintData = Resources.Load<GuiStageHintData>("_GuiStageHintData");
		}
	}

	public static void Destroy()
	{
		if (stageHintData != null)
		{
			Resources.UnloadAsset(stageHintData);
			stageHintData = null;
		}
	}

	public static GuiStageHint GetStageHint(eAreaId areaId, eStageId stageId)
	{
		GuiStageHint hint = null;
		if (stageHintData != null)
		{
			int areaIndex = stageHintData.guiAreaData.FindIndex((GuiAreaData data) => data.id == areaId);
			if (areaIndex > -1)
			{
				int hintIndex = stageHintData.guiAreaData[areaIndex].stageHintList.FindIndex((GuiStageHint data) => data.stageId == stageId);
				if (hintIndex > -1)
				{
					hint = stageHintData.guiAreaData[areaIndex].stageHintList[hintIndex];
				}
			}
		}
		return hint;
	}
}
