/*
 * Runs a fixed queue of tutorial steps, showing one of three overlays per step and moving the
 * interactive overlay's text and minimap out of the way while the player touches the board.
 * Initialise fills the queue, hooks the board's drag and idle events and the blocker clicks, then
 * starts the first step. GetNextStep ends the old step, dequeues and begins the next, and shuts
 * down when the queue is empty. Board input stays off until the overlay reports that its fly-in is
 * done. Update feeds finger 0 touches into a Hide/Show/Hover state machine driven by
 * overlayHideTime, overlayBufferTime and bounceTime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;

public class UITutorialController : Singleton<UITutorialController>
{
    // how long it takes for the tutorial text and minimap to complete its hiding/showing animation
    const float overlayHideDuration = 0.2f;
    // how long to wait after a touch before tutorial text/minimap starts moving
    const float overlayBufferDuration = 0.3f;
    /// <summary>
    /// hoverDuration is the length in seconds of one full loop of the hover spline; bounceDuration
    /// is the length of the bounce phase that follows each hide or show.
    /// </summary>
    const float hoverDuration = 4f;
    const float bounceDuration = 0.2f;

    public UITutorialOverlay infoOverlay;
    public UITutorialOverlay interactiveOverlay;
    public UITutorialOverlay failureOverlay;

    /// <summary>
    /// Steps run in enqueue order; a step stays current, and is retried on failure, until
    /// GetNextStep dequeues the next one.
    /// </summary>
    Queue<UITutorialStep> tutorialSteps;
    UITutorialOverlay currentOverlay;
    public UITutorialStep currentStep { get; private set; }
    /// <summary>
    /// Must be set before any overlay is activated, since UITutorialOverlay.FlyIn reads it to
    /// choose between the failed page and the step's own fly-in.
    /// </summary>
    public eMode currentMode;

    public AnimationCurve moveOutCurve;
    public AnimationCurve bounceCurve;
    // show anchors mark where the tutorial text is not hidden (default state)
    // hide anchors mark where the tutorial text is hidden
    public Transform anchorTextHide;
    public Transform anchorTextShow;
    public Transform anchorMiniscreenHide;
    public Transform anchorMiniscreenShow;

    /// <summary>
    /// Gates touch handling in Update: it is set once the overlay finishes flying in and cleared as
    /// soon as the step completes.
    /// </summary>
    bool enableHideOverlay;
    // tells the current state of the overlay between different UI states
    enum eOverlayHideState
    {
        None,
        Hide,
        Show,
        Hover,
    }
    /// <summary>
    /// None stops all ticking in Update; Hide and Show move between the anchors, and Hover loops
    /// around the hide anchors.
    /// </summary>
    eOverlayHideState overlayHideState;
    // tells the state of the hiding transition
    // when =0, overlay is at its default state
    // when =overlayHideDuration, overlay is hidden
    float overlayHideTime;
    // how long to wait until tutorial text UI switches to "showing" state
    float overlayBufferTime = 1f;
    // used to keep track of tutorial text UI's value while its hovering
    Spline.Path hoverMovement;
    /// <summary>
    /// Position within the current hover loop, kept in the range [0, hoverDuration).
    /// </summary>
    float hoverTime;
    // stores normalized sample value from bounceCurve
    float bounceTime;

    // a pointer (finger/plate) for each tutorial step
    // stored as a position-scale-alpha trio
    [System.Serializable]
    public struct PointerCurve
    {
        public AnimationCurve pos;
        public AnimationCurve scale;
        public AnimationCurve alpha;
    }
    public PointerCurve stepConnectPointerCurve;
    public PointerCurve stepSnipPointerCurve;
    public PointerCurve stepChargePointerCurve;

    public enum eMode
    {
        Info,
        Interactive,
        Failure,
    }

    protected override void Initialise()
    {
        base.Initialise();
        tutorialSteps = new Queue<UITutorialStep>();
        // info 1
        tutorialSteps.Enqueue(new UITutorialStepInfo1());
        // info 2
        tutorialSteps.Enqueue(new UITutorialStepInfo2());
        // connect
        tutorialSteps.Enqueue(new UITutorialStepConnect());

        // now add snipping tutorial, charge tutorial, and heroes tutorial
        tutorialSteps.Enqueue(new UITutorialStepSnipe());
        tutorialSteps.Enqueue(new UITutorialStepAppend());
        tutorialSteps.Enqueue(new UITutorialStepBomb());
        tutorialSteps.Enqueue(new UITutorialStepSkill());
        
        tutorialSteps.Enqueue(new UITutorialStepEpilogue());
        tutorialSteps.Enqueue(new UITutorialStepInfo3());

        // Removing each handler before adding it keeps it subscribed only once, even if Initialise
        // runs again.
        failureOverlay.blocker.evClick -= OnFailClick;
        failureOverlay.blocker.evClick += OnFailClick;
        infoOverlay.blocker.evClick -= OnStepComplete;
        infoOverlay.blocker.evClick += OnStepComplete;

        TelreVo.Stage.Current.Board.BeginDragBlockEvent -= OnBeginDrag;
        TelreVo.Stage.Current.Board.BeginDragBlockEvent += OnBeginDrag;
        TelreVo.Stage.Current.Board.EndDragBlockEvent -= OnEndDrag;
        TelreVo.Stage.Current.Board.EndDragBlockEvent += OnEndDrag;
        TelreVo.Stage.Current.Board.BoardIdleEvent -= OnBoardIdle;
        TelreVo.Stage.Current.Board.BoardIdleEvent += OnBoardIdle;

        hoverMovement = new Spline.Path();
        hoverMovement.path = new Vector3[8];
        // 0th is start, 1...6 are midpoints, and 7th is end
        // start=end=(0,0,0), mid=random coordinates
        // this path is used to define randomly generated spline movement
        for (int i = 1; i < hoverMovement.path.Length-1; i++) hoverMovement.path[i] = GetRandomUnitVector();
        hoverMovement.path[hoverMovement.path.Length-1] = hoverMovement.path[0] = Vector3.zero;
        
        StartTutorial();
    }

    /// <summary>
    /// Runs when the queue is empty: it removes every handler added in Initialise, then moves the
    /// stage to WaitForStageFinished.
    /// </summary>
    private void Shutdown()
    {
        failureOverlay.blocker.evClick -= OnFailClick;
        infoOverlay.blocker.evClick -= OnStepComplete;
        TelreVo.Stage.Current.Board.BeginDragBlockEvent -= OnBeginDrag;
        TelreVo.Stage.Current.Board.EndDragBlockEvent -= OnEndDrag;
        TelreVo.Stage.Current.Board.BoardIdleEvent -= OnBoardIdle;

        TelreVo.Stage.Current.State = TelreVo.StageState.WaitForStageFinished;
        tutorialSteps.Clear();
    }

    void OnBoardIdle()
    {
        if (currentStep != null)
            currentStep.OnBoardIdle();
    }

    void OnBeginDrag(TelreVo.Slot slot)
    {
        if(currentStep != null)
            currentStep.OnBeginDrag(slot);
    }

    void OnEndDrag(TelreVo.Slot slot, bool didMatch, bool didDragMatch)
    {
        if(currentStep != null)
            currentStep.OnEndDrag(slot, didMatch, didDragMatch);
    }

    public void OnUpdate(float dt)
    {
        if(currentStep != null)
            currentStep.OnUpdate(dt);
    }

    public void StartTutorial()
    {
        GetNextStep();
    }

    void OnStepComplete(UIButton btn) 
    {
        // The info blocker is switched off before the step's fly-out starts; SetActive also turns
        // it off, and OnDoneFlyIn turns it back on.
        btn.isEnabled = false; // this has to go before OnStepComplete()
        OnStepComplete();
    }

    /// <summary>
    /// Callbacks are registered only here, once per dequeued step, so a retry through OnFailClick
    /// keeps the same registrations.
    /// </summary>
    public void GetNextStep()
    {
        if (currentStep != null)
            currentStep.OnEnd();
        if (tutorialSteps.Count == 0)
        {
            Shutdown();
            return;
        }
        currentStep = tutorialSteps.Dequeue();
        if (currentStep != null)
        {
            currentStep.RegisterCallbacks();
            BeginStep();
        }
    }

    /*
     * Per-step stuff
     * */
    public void OnStepComplete()
    {
        // Starts the current overlay flying out and drops the step's callbacks; nothing in this
        // method dequeues the next step.
        currentOverlay.FlyOut();
        currentStep.DeregisterCallbacks();
        enableHideOverlay = false;

        // to allow tutorial overlay to hide itself
        if (currentMode == eMode.Interactive)
        {
            overlayBufferTime = 0f;
            overlayHideState = eOverlayHideState.None;
            bounceTime = bounceDuration;
            overlayHideTime = -1f; // overlayHideTime == 0, but -1 forces showing
            // With overlayHideTime at -1 and bounceTime already at bounceDuration, one tick gives
            // hide = (-1 - 0.2) / 0.2 = -6 and skips the bounce, so text and minimap snap to their
            // show anchors and the state returns to None.
            TickOverlayShow(bounceDuration);
        }
    }

    public void BeginStep()
    {
        // OnBegin decides the mode, where true means interactive; board input is switched off here
        // and only OnDoneFlyIn turns it back on, and only in interactive mode.
        bool interactive = currentStep.OnBegin();
        SetMode(interactive ? eMode.Interactive : eMode.Info);

        TelreVo.Stage.Current.Board.InputEnabled = false;
    }

    void OnFailClick(UIButton btn)
    {
        // Retries the same step without dequeuing, so OnBegin reruns its setup while its callbacks
        // stay registered.
        BeginStep();
    }

    public void OnStepFail()
    {
        TelreVo.Stage.Current.Board.InputEnabled = false;
        SetMode(eMode.Failure);
    }

    public void SetMode(eMode mode)
    {
        // currentMode is set before the overlays are toggled because activating an overlay calls
        // its FlyIn, which reads currentMode.
        currentMode = mode;

        infoOverlay.SetActive(mode == eMode.Info);
        interactiveOverlay.SetActive(mode == eMode.Interactive);
        failureOverlay.SetActive(mode == eMode.Failure);
        // Any mode other than Info or Interactive selects the failure overlay.
        currentOverlay = mode == eMode.Info ? infoOverlay : 
                            mode == eMode.Interactive ? interactiveOverlay : failureOverlay;
    }

    public void ShowMiniScreenBorder(bool show)
    {
        // Only direct children of miniScreen are checked, and children without a Renderer are
        // skipped.
        for(int i=0; i<interactiveOverlay.miniScreen.childCount; i++)
        {
            Renderer r = interactiveOverlay.miniScreen.GetChild(i).renderer;
            if(r != null)
                r.enabled = show;
        }   
    }

    // after UI "flies in"
    public void OnDoneFlyIn()
    {
        enableHideOverlay = true;
        // Only interactive steps let the player touch the board; info and failure pages move on
        // through their blocker buttons (OnStepComplete and OnFailClick).
        if (currentMode == eMode.Interactive)
        {
            TelreVo.Stage.Current.Board.InputEnabled = true;
        }
    }

    /// <summary>
    /// A null action starts no coroutine. With no delay, StartCoroutine runs the routine up to its
    /// first yield at once, so the action fires inside this call.
    /// </summary>
    public void PerformAction(System.Action action, float delay = 0f)
    {
        if (action == null) return;
        StartCoroutine(PerformActionRoutine(action, delay));
    }
    IEnumerator PerformActionRoutine(System.Action action, float delay)
    {
        if(delay > 0f)
            yield return new WaitForSeconds(delay);
        action();
    }

    Vector3 GetRandomUnitVector()
    {
        // Random.Range with ints excludes its upper bound, so each component is an integer in
        // [-100, 100] that fully overwrites Vector3.one; if all three come out 0, normalized gives
        // the zero vector.
        Vector3 randVector = Vector3.one;
        for (int i = 0; i < 3; i++)
            randVector[i] = (float)Random.Range(-100, 100+1);
        return randVector.normalized;
    }

    public void Update()
    {
        if (enableHideOverlay && currentMode == eMode.Interactive)
        {
            foreach (TelreVo.DrTouch touch in TelreVo.InputManager.Instance.Touches)
            {
                // Only the first finger drives hiding; other fingers are ignored.
                if (touch.fingerId != 0) continue;

                if (touch.phase == TouchPhase.Began)
                {
                    // disable showing of tutorial overlay for a set amount of time
                    overlayBufferTime = overlayBufferDuration;
                    overlayHideState = eOverlayHideState.Hide;
                    // Resetting bounceTime to 0 lets the bounce play once the overlay reaches the
                    // hide anchors.
                    bounceTime = 0f;
                }
                else if(touch.phase == TouchPhase.Ended)
                {
                    overlayBufferTime = overlayBufferDuration;
                    overlayHideState = eOverlayHideState.Show;
                    // If the overlay had started moving, the bounce plays on the way back; if it
                    // never left (overlayHideTime 0), the bounce is skipped. Example: a tap
                    // shorter than 0.3s ends before any movement, so Show only waits out its
                    // buffer and then snaps back.
                    bounceTime = overlayHideTime > 0f ? 0f : bounceDuration;
                }
            }
        }
        // Ticking goes on even after enableHideOverlay is cleared, so a move in progress still
        // finishes.
        switch (overlayHideState)
        {
            case eOverlayHideState.Hide:
                TickOverlayHide(Time.deltaTime);
                break;
            case eOverlayHideState.Show:
                TickOverlayShow(Time.deltaTime);
                break;
            case eOverlayHideState.Hover:
                TickOverlayHover(Time.deltaTime);
                break;
        }
    }

    void TickOverlayHide(float dt)
    {
        // Once the overlay has moved, the buffer is dropped so reversing direction starts at once;
        // the buffer only delays a move from rest.
        if (overlayHideTime > 0f)
            overlayBufferTime = 0f;

        if (overlayBufferTime > 0f)
        {
            overlayBufferTime -= dt;
            return;
        }
        else
        {
            // Example with 0.05s frames: after the 0.3s buffer, four frames take hide to 1 along
            // moveOutCurve, then four more play bounceCurve before the switch to Hover.
            overlayHideTime += dt;
            float hide = overlayHideTime / overlayHideDuration;
            if (hide < 1f)
            {
                hide = moveOutCurve.Evaluate(hide);
            }
            else
            {
                if (bounceTime < bounceDuration)
                {
                    bounceTime += dt;
                    hide = bounceTime / bounceDuration;
                    hide = bounceCurve.Evaluate(hide);
                }
                else
                {
                    // Clamping to overlayHideDuration lets TickOverlayShow count down from a fully
                    // hidden value, and because that value is above 0, TickOverlayShow also skips
                    // its buffer.
                    overlayHideTime = overlayHideDuration;
                    interactiveOverlay.textAnimation.transform.position = anchorTextHide.position;
                    interactiveOverlay.miniScreen.position = anchorMiniscreenHide.position;
                    overlayHideState = eOverlayHideState.Hover;
                    hoverTime = 0f;
                    return;
                }
            }
            interactiveOverlay.textAnimation.transform.position 
                = Vector3.Lerp(anchorTextShow.position, anchorTextHide.position, hide);
            interactiveOverlay.miniScreen.position
                = Vector3.Lerp(anchorMiniscreenShow.position, anchorMiniscreenHide.position, hide);
        }
    }

    void TickOverlayShow(float dt)
    {
        if (overlayHideTime > 0f)
            overlayBufferTime = 0f;

        if (overlayBufferTime > 0f)
        {
            overlayBufferTime -= dt;
            return;
        }
        else
        {
            // Counts overlayHideTime down toward 0 with the same curve and Lerp direction as
            // hiding, so the overlay retraces its path.
            overlayHideTime -= dt;
            float hide = overlayHideTime / overlayHideDuration;
            if (hide > 0f)
            {
                hide = moveOutCurve.Evaluate(hide);

                interactiveOverlay.textAnimation.transform.position
                    = Vector3.Lerp(anchorTextShow.position, anchorTextHide.position, hide);
                interactiveOverlay.miniScreen.position
                    = Vector3.Lerp(anchorMiniscreenShow.position, anchorMiniscreenHide.position, hide);
            }
            else
            {
                if (bounceTime < bounceDuration)
                {
                    bounceTime += dt;
                    hide = bounceTime / bounceDuration;
                    hide = bounceCurve.Evaluate(hide);

                    // This bounce lerps from the hide anchors to the show anchors, the reverse of
                    // the bounce in TickOverlayHide.
                    interactiveOverlay.textAnimation.transform.position
                        = Vector3.Lerp(anchorTextHide.position, anchorTextShow.position, hide);
                    interactiveOverlay.miniScreen.position
                        = Vector3.Lerp(anchorMiniscreenHide.position, anchorMiniscreenShow.position, hide);
                }
                else
                {
                    // Returning to 0 puts the overlay back at rest, so the next touch gets the
                    // full buffer.
                    overlayHideTime = 0f;
                    interactiveOverlay.textAnimation.transform.position = anchorTextShow.position;
                    interactiveOverlay.miniScreen.position = anchorMiniscreenShow.position;
                    overlayHideState = eOverlayHideState.None;
                }
            }
        }
    }


    void TickOverlayHover(float dt)
    {
        // The path starts and ends at zero, so wrapping hoverTime gives a seamless loop; the
        // offset is scaled by 50 and added to both hide anchors, so text and minimap drift
        // together.
        Vector3 hover = 50f * Spline.Interp(hoverMovement, hoverTime/hoverDuration,
             EasingType.Linear, true, true);

        interactiveOverlay.textAnimation.transform.position 
            = anchorTextHide.position + hover;
        interactiveOverlay.miniScreen.position
            = anchorMiniscreenHide.position + hover;

        hoverTime += dt;
        // Subtracting instead of zeroing keeps the overflow, so the loop does not stall on the
        // wrap frame.
        if (hoverTime >= hoverDuration) hoverTime -= hoverDuration;
    }
}
