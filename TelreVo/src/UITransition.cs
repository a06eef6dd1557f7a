/*
 * Base class for UI transitions that drive a progress value, curValue, from 0 toward the curve's
 * end on entry and back to 0 on exit. SetState starts a direction and fires OnTransition once with
 * the start value. Update then advances curTime by frame time, turns it into curValue either
 * linearly or through the shared panel curve, and calls OnTransition every frame. When time runs
 * out, the state becomes done, the entry or exit callback fires, and the object is destroyed or,
 * after an exit, deactivated. Subclasses override OnTransition to apply curValue to a transform,
 * colour or similar.
 */
using UnityEngine;

public class UITransition : MonoBehaviour
{
    public enum State { 
		done = 0, 
		transitionIn, 
		transitionOut };
	
	public enum TransitionCurveType { 
		NULL = 0, 
		PANEL_TRANSITION }; 
	
    public State curState { get; set; }
    public TransitionCurveType curveType = TransitionCurveType.PANEL_TRANSITION;
    
    public delegate void TransitionEventHandler();
	public delegate void TransitionUpdateEventHandler(float v);
    public TransitionEventHandler evOnTransitionIn;	
	public TransitionEventHandler evOnTransitionOut;
	public TransitionUpdateEventHandler evOnTransition = null;
	
    /// <summary>
    /// Multiplier applied to curTime before sampling the panel curve, so the curve's full length
    /// plays within transitionDuration.
    /// </summary>
    protected float speed = 1;
    public float transitionDuration = 0.25f;
    protected float curValue;
    protected float curTime;
	
	public bool SelfDestory;
	public bool SelfDestoryOnTransitIn;
	
	//===============================================================================
	public virtual void Awake()
	{
        RecomputeSpeed(transitionDuration);
	}
    public virtual void RecomputeSpeed(float duration)
    {
        transitionDuration = duration;
        // Example: a curve lasting 0.5 seconds with a duration of 0.25 gives a speed of 2, so at
        // curTime 0.125 the curve is sampled at 0.25. Without a CurveHelper, speed keeps its
        // previous value.
        if (curveType == TransitionCurveType.PANEL_TRANSITION && CurveHelper.Instance != null)
        {
            AnimationCurve curve = CurveHelper.Instance.UIPanelTransitionIn;
            float oldDuration = CurveHelper.Instance.GetDuration(curve);
            speed = oldDuration / transitionDuration;
        }
    }
    /// <summary>
    /// Empty hook for subclasses; nothing in this class calls it.
    /// </summary>
    public virtual void OnCreated()
    {
    }
    public void TransitIn()
    {
        SetState(State.transitionIn);
    }
    public void TransitOut()
    {
        SetState(State.transitionOut);
    }
    public virtual void OnTransitionIn()
    {
        if (evOnTransitionIn != null)
            evOnTransitionIn();
    }
    public virtual void OnTransitionOut()
    {
        if (evOnTransitionOut != null)
            evOnTransitionOut();    
    }
    public virtual void SetState(State s)
    {
        curState = s;
        
        if (curState == State.transitionIn)
        {
            curValue = 0;
            curTime = 0;
            // Reactivation is needed because a finished exit may have deactivated the object.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            OnTransition();
        }
        if (curState == State.transitionOut)
        {
            curValue = 1;
            // Exit starts from the curve's final value rather than 1, so it picks up where a
            // curve-driven entry ended.
            if (curveType == TransitionCurveType.PANEL_TRANSITION && CurveHelper.Instance != null)
            {
                AnimationCurve curve = CurveHelper.Instance.UIPanelTransitionIn;
                curValue = CurveHelper.Instance.GetLastValue(curve);
            }
            // Exit counts curTime down from the full duration to 0.
            curTime = transitionDuration;
            OnTransition();
        }
    }
    public virtual void OnTransition()
    {
		if (evOnTransition != null)
			evOnTransition(curValue);
    }
	public void SetCurrentValue(float v)
	{
		curValue = v;
		this.OnTransition();
	}
	//===============================================================================
    public virtual void Update()
    {
        if (curState == State.transitionIn)
        {
            if (curTime < transitionDuration)
            {
                curTime += Time.deltaTime;
                // Falls back to a linear ramp when there is no curve helper: halfway through a
                // 0.25-second entry, curValue is 0.5.
                if (curveType == TransitionCurveType.NULL ||
                    CurveHelper.Instance == null)
                {
                    curValue = Mathf.Clamp01(curTime / transitionDuration);
                }
				else if(curveType == TransitionCurveType.PANEL_TRANSITION)
				{
	                AnimationCurve curve = CurveHelper.Instance.UIPanelTransitionIn;
	                // The value is computed from the time before it is clamped, so the last frame
	                // may sample past the curve's duration.
	                curValue = curve.Evaluate(curTime * speed);
				}
                OnTransition();
                // curTime is clamped to the duration, then the entry callback runs before any
                // self-destroy.
                if (curTime >= transitionDuration)
                {
                    curTime = transitionDuration;
                    curState = State.done;
                    OnTransitionIn();
					
					if (SelfDestoryOnTransitIn)
					{
						Destroy(gameObject);
					}
                }
            }
        }
        else if (curState == State.transitionOut)
        {
            if (curTime > 0)
            {
                curTime -= Time.deltaTime;
                if (curveType == TransitionCurveType.NULL ||
                    CurveHelper.Instance == null)
                {
                    curValue = Mathf.Clamp01(curTime / transitionDuration);
                }
				else if(curveType == TransitionCurveType.PANEL_TRANSITION)
				{
	                AnimationCurve curve = CurveHelper.Instance.UIPanelTransitionIn;
	                // Exit samples the same entry curve backwards, so it mirrors the entry's
	                // shape.
	                curValue = curve.Evaluate(curTime * speed);
				}

                OnTransition();
                if (curTime <= 0)
                {
                    curTime = 0;
                    curState = State.done;
                    OnTransitionOut();
                    // SelfDestory destroys the object after an exit; otherwise the object is only
                    // deactivated and can be re-entered through TransitIn.
                    if (SelfDestory)
                    {
                        Destroy(gameObject);
                    }
                    else
					    gameObject.SetActive(false);
                }
            }
        }
    }
	
	public static void HideAllTransitions(Transform trans)
	{
		// Includes inactive children and the given transform itself. Objects are deactivated
		// directly, so no state change or callback runs.
		UITransition[] transList = trans.GetComponentsInChildren<UITransition>(true);
		for(int i = 0; i < transList.Length; ++i)
		{
			if (transList[i].gameObject.activeSelf) {
                transList[i].gameObject.SetActive(false);
            }
		}
	}
}
