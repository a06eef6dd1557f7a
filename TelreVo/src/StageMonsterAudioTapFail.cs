/*
 * Fires the "EnemyRapidTapFail1" audio event whenever PlayAudioTapFail1 is called.
 */
using UnityEngine;

public class StageMonsterAudioTapFail : MonoBehaviour
{
    public void PlayAudioTapFail1()
    {
        AudioUtils.FireCustomEvent("EnemyRapidTapFail1");
    }
}
