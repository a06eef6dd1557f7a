/*
 * Two parameterless methods, each firing one fixed custom audio event through AudioUtils.
 */
using UnityEngine;

public class UIRankResultOvertakeAudioEvents : MonoBehaviour
{
    public void PlayBounce()
    {
        AudioUtils.FireCustomEvent("RankResultOvertake0");
    }

    public void PlayLanding()
    {
        AudioUtils.FireCustomEvent("RankResultOvertake1");
    }
}
