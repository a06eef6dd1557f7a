/*
 * Shows the monster's level plus its pending level-up delta on a number display whenever
 * SetNewLevel runs.
 */
using UnityEngine;
using TelreVo;

public class UILevelUpAnimationEventHandler : MonoBehaviour
{
    public UIGraphicNumber toLevel;
    public StageMonster monster;

    private void SetNewLevel()
    {
        toLevel.SetNumber(monster.level + monster.RequestedLevelUpDelta, 0.8f);
    }
}
