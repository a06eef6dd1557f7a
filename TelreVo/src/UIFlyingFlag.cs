/*
 * Stage element that only holds references to a leader flag case object and a particle object.
 */
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UIFlyingFlag : UIStageElement
{
    public GameObject leaderFlagCase;
    public GameObject particles;
}
