/*
 * Runs a list of child transitions one after another: in list order on entry and in reverse order
 * on exit. SetState starts only the first or last child. Each Update checks whether the current
 * child has reached done, then starts the next one, and fires the chain's own entry or exit
 * callback once the list is exhausted. The chain's own curValue and OnTransition go unused, since
 * the base SetState is not called.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITransitionChain : UITransition
{
	public List<UITransition> transitionList = new List<UITransition>();
    /// <summary>
    /// Index of the child currently running; it is -1 when done, which makes Update return early.
    /// </summary>
    private int curTransitionIndex;
    
    public override void RecomputeSpeed(float duration)
    {
        base.RecomputeSpeed(duration);
        // Passing the duration on gives every child the same length, so a chain of three lasts
        // about three durations.
        for (int i = 0; i < transitionList.Count; ++i)
        {
            transitionList[i].RecomputeSpeed(duration);
        }
    }
    
    public override void SetState(UITransition.State s)
    {
        curState = s;
        
        if (curState == UITransition.State.transitionIn)
        {
            curTransitionIndex = 0;
            // Assumes a non-empty list; an empty one makes this indexing throw.
            transitionList[curTransitionIndex].SetState(curState);
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }            
        }
        if (curState == UITransition.State.transitionOut)
        {
            curTransitionIndex = transitionList.Count - 1;
            transitionList[curTransitionIndex].SetState(curState);       
        }
        if (curState == UITransition.State.done)
        {
            curTransitionIndex = -1;
        }
    }
    
    //===============================================================================
    public override void Update()
    {
        if (curState == UITransition.State.done) return;
        if (curTransitionIndex < 0 || curTransitionIndex >= transitionList.Count) return;
        
        if (curState == UITransition.State.transitionIn)
        {
            // A child that finishes during a frame is only noticed on the chain's next Update, so
            // each hand-over can add up to a frame.
            if (transitionList[curTransitionIndex].curState == UITransition.State.done)
            {
                curTransitionIndex++;
                if (curTransitionIndex >= transitionList.Count)
                {
                    curState = UITransition.State.done;
                    if (evOnTransitionIn != null)
                        evOnTransitionIn();
                }
                else
                {
                    transitionList[curTransitionIndex].SetState(UITransition.State.transitionIn);
                }
            }
        }
        else if (curState == UITransition.State.transitionOut)
        {
            if (transitionList[curTransitionIndex].curState == UITransition.State.done)
            {
                curTransitionIndex--;
                if (curTransitionIndex < 0)
                {
                    curState = UITransition.State.done;
                    if (evOnTransitionOut != null)
                        evOnTransitionOut();    

                    // Unlike the base class, the chain never self-destroys; it always deactivates
                    // after an exit.
                    gameObject.SetActive(false);
                }
                else
                {
                    transitionList[curTransitionIndex].SetState(UITransition.State.transitionOut);
                }
            }
        }
    }
}
