/*
 * Shows how many regular stages of an area remain, counted from the farthest unlocked stage to the
 * end, and places the number at that stage's node. Init tints the background by area number and
 * builds the list of non-bonus stage unlocks. Refresh recounts and moves the counter, and
 * UIStageButton calls it again after a coin reward is collected.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UIStageRemainCounter : MonoBehaviour
{
    public ex3DSprite background;
    public UITextMeshShadow areaText;
    public UIGraphicNumber stageNum;
    public ex3DSprite rewardIcon;

    UIAreaMap areaMap;
    List<EventArea> stageList;  // stage list of the area.

    public void Init(UIAreaMap areaMap)
    {
        if (GameData.Instance == null)
            return;

        this.areaMap = areaMap;
        // Takes the first run of digits in the area id name; a name containing 03 gives index 2,
        // and a name with no digits makes int.Parse throw.
        string areaStr = Regex.Match(areaMap.areaId.ToString(), @"\d+").ToString();
        
        areaText.SetActive(false);
        int areaIndex = int.Parse(areaStr) - 1;
        background.color = GameConfig.Instance.GetAreaColor(areaIndex);

        // An area with no progression entry hides the counter entirely.
        if (!UpdateStageList())
        {
            gameObject.SetActive(false);
            return;
        }
    
        Refresh();
    }

    public void Refresh()
    {
        if (Player.Instance == null || Player.Instance.UserState.Progression == null)
            return;

        eStageId farthestUnlockedStageId = PlayerHelper.GetNewFarthestStage(Player.Instance.UserState.Progression, GameData.Instance.StageData, false);
        eEventAreaId farthestUnlockedEventAreaId = PlayerHelper.GetEventAreaFromInner(farthestUnlockedStageId, GameData.Instance.ProgressionData);

        // find stage index in stageList.
        int index = 0;
        bool found = false;
        for (int i = 0; i < stageList.Count; ++i)
        {
            if (stageList[i].eventType != eEventAreaTypeId.Stage)
                continue;

            if (stageList[i].eventId == farthestUnlockedStageId.ToString())
            {
                found = true;
                break;
            }
            ++index;
        }

        // Hides the counter when the farthest stage belongs to another area; Refresh never
        // reactivates it.
        if (!found)
        {
            gameObject.SetActive(false);
            return;
        }

        stageNum.SetNumber(stageList.Count - index);

        // move accroding to node eventAreaId
        for (int i = 0; i < areaMap.stageNodes.Length; ++i)
        {
            if (areaMap.stageNodes[i].eventAreaId == farthestUnlockedEventAreaId)
            {
                // With no matching node, the counter keeps its previous position.
                transform.position = areaMap.stageNodes[i].stageRemainCounterAnchor.position;
                break;
            }
        }
    }

    /// <summary>
    /// Reuses the list and returns false when no area entry matches this map's areaId.
    /// </summary>
    bool UpdateStageList()
    {
        if (stageList == null)
            stageList = new List<EventArea>();

        stageList.Clear();

        AreaData targetAreaData = null;
        for (int i = 0; i < GameData.Instance.ProgressionData.areas.Count; ++i)
        {
            if (this.areaMap.areaId == GameData.Instance.ProgressionData.areas[i].areaId)
            {
                targetAreaData = GameData.Instance.ProgressionData.areas[i];
                break;
            }
        }

        if (targetAreaData == null)
            return false;

        // collect non-bonus stages from unlocks.
        for (int i = 0; i < targetAreaData.unlocks.Count; ++i)
        {
            if (targetAreaData.unlocks[i].eventType != eEventAreaTypeId.Stage)
                continue;

            // Bonus stages are excluded by the "BONUS" text in their id.
            if (targetAreaData.unlocks[i].eventId.ToString().Contains("BONUS"))
                continue;

            stageList.Add(targetAreaData.unlocks[i]);
        }

        return true;
    }
}
