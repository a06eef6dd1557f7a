/*
 * Moves the local position in a straight line from startPos to endPos by curValue, without
 * clamping.
 */
using UnityEngine;

public class UITransitionPosition : UITransition
{       
        
    public Vector3 startPos;
    public Vector3 endPos;
    
    public override void OnTransition()
    {
        base.transform.localPosition = startPos * (1 - curValue) + endPos * curValue;
    }
}
