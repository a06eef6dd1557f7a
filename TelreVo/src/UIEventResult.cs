/*
 * Plays the post-stage candy tally. Initialize receives the new total and each source of earned
 * candy, derives the earned sum and the pre-stage total, and resets the state machine. Each
 * OnUpdate drives Tick, which walks the State values in order, counting the earned display up
 * through sniped candy, stage reward, multiplier bonus and ticket bonus. It then drains the earned
 * counter into the total counter and finally reveals the OK button. The OK handler closes the
 * panel, queues the event main panel and loads the Main stage. The shared time, duration and
 * timeWait fields pace every phase.
 */
using System;
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

public class UIEventResult : UIPanel
{
    /// <summary>
    /// Phases run in declared order, and each counting phase skips itself when its amount is zero
    /// or less.
    /// </summary>
    private enum State
    {
        START = 0,
        COUNT_FROM_SNIPE,
        COUNT_FROM_STAGE_REWARD,
        COUNT_BONUS_MULTIPLIER,
        COUNT_BONUS_TICKET,
        WAIT,
        COUNT_CURRENT_CANDY,
        DONE
    }

    public UIButton btnOk;
    public ex3DSprite ribbonSprite;
    public UITextMeshShadow ribbonTextTitle;
    public UITextMeshShadow textTotalTitle;
    public UITextMeshShadow textCandyBonus;
    public UIGraphicNumber graphicCandyEarned;
    public UIGraphicNumber graphicTotalCandy;    
    public UIGraphicNumber graphicBonus;
    public ex3DSprite extraBubble;
    public ex3DSprite candyTicket;
    public Animation bonusAnim;
    public GameObject starParticle;
    /// <summary>
    /// Countdown consumed by IsFinishWaiting and by DONE. The 1 s start value delays the first
    /// START, and Initialize does not reset it.
    /// </summary>
    private float timeWait = 1.0f;
    /// <summary>
    /// Length in seconds of the current count, set by SetDuration before each counting phase.
    /// </summary>
    private float duration = 1.5f;

    /// <summary>
    /// Total shown before counting. Initialize sets it to the final total minus the earned sum, and
    /// AnimateCounting adds to it as the earned counter drains.
    /// </summary>
    private int prevCurrentCandy = 0;
    private int finalCurrentCandy = 0;
    private int candyFromSnipe = 0;
    private int candyFromMultiplier = 0;
    private int candyFromTicket = 0;
    private int candyFromStageReward = 0;
    private int candyEarned = 0;
    private int candyMultiplierPercentage = 0;
    private State currentState = State.START;
    /// <summary>
    /// Elapsed seconds in the current counting phase, reset to 0 when each phase ends.
    /// </summary>
    private float time = 0.0f;
    private Vector3 earnedOriginScale;
    private Vector3 totalOriginScale;
    /// <summary>
    /// Toggles on each frame of the final drain: true after the earned counter moved, false after
    /// the total counter followed it.
    /// </summary>
    private bool isTotal = false;
    /// <summary>
    /// Amount removed from the earned counter in the last drain frame, added to the total on the
    /// next frame.
    /// </summary>
    private int increment = 0;

    public void Initialize(int totalCandy, 
                            int multiplier, 
                            int oldCandyTicket, 
                            int snipedCandy, 
                            int multiplierPercentage,
                            int stageCandyReward)
    {
        TelreVo.Hud.Instance.victoryJumpAnimation.Hide();

        finalCurrentCandy = totalCandy;
        candyFromMultiplier = multiplier;
        candyFromTicket = oldCandyTicket;
        candyFromSnipe = snipedCandy;

        candyFromStageReward = stageCandyReward;

        // Example: snipe 5, stage reward 3, multiplier 2 and ticket 0 give candyEarned 10, and a
        // total of 50 starts the display at prevCurrentCandy 40.
        candyEarned = snipedCandy + multiplier + oldCandyTicket + stageCandyReward;
        candyMultiplierPercentage = multiplierPercentage;

        prevCurrentCandy = totalCandy - candyEarned;

        ribbonSprite.color = ElementColor.GetHSLColor(eElementTypeId.ETY_FIRE);

        currentState = State.START;

        btnOk.SetActive(false);

        // These rest scales are what the pulse animations multiply and then restore when a phase
        // ends.
        earnedOriginScale = graphicCandyEarned.transform.localScale;
        totalOriginScale = graphicTotalCandy.transform.localScale;

        starParticle.SetActive(false);

        isTotal = false;
    }

    public override void OnPushed()
    {
        base.OnPushed();
        // Paired with the removal in OnPopped, so the handler exists only while the panel is
        // pushed.
        btnOk.AddUniqueEventHandler(OnBtnOkClicked);
    }

    public override void OnPopped()
    {
        base.OnPopped();
        btnOk.RemoveEventHandler(OnBtnOkClicked);
    }

    public override void OnPreShow()
    {
        base.OnPreShow();
        ribbonTextTitle.SetText(eLocalizationId.TEXT_VICTORY);
        textTotalTitle.SetText(eLocalizationId.TEXT_EVENT01_STAGE_VIEW_04);
        graphicCandyEarned.SetNumber(0);
        // The earned counter starts at 0 and the total at the pre-stage value, matching the
        // starting values of the counting phases.
        graphicTotalCandy.SetNumber(prevCurrentCandy);
        // The bonus badge stays hidden until the multiplier or ticket phase turns it on.
        graphicBonus.transform.parent.gameObject.SetActive(false);
        candyTicket.gameObject.SetActive(false);
    }

    public override void OnUpdate(float dt)
    {
        base.OnUpdate(dt);
        Tick(dt);
    }

    /// <summary>
    /// Subtracts dt from the shared timeWait and returns true once it drops below zero; callers
    /// reset timeWait when they change phase.
    /// </summary>
    private bool IsFinishWaiting(float dt)
    {
        timeWait -= dt;
        if (timeWait < 0.0f)
        {
            return true;
        }
        return false;
    }

    void SetDuration(int totalCandy)
    {
        // Maps a candy amount onto a count length, 1 candy to 0.25 s and 20 to 1.5 s, so small
        // amounts tick by quickly.
        duration = TelreVo.Math.Utils.Remap(totalCandy, 1.0f, 20.0f, 0.25f, 1.5f, true);
    }

    void Tick(float dt)
    {    
        switch (currentState)
        {
            case State.START:
                if (IsFinishWaiting(dt))
                {
                    // With nothing earned the tally is skipped, and DONE waits 0.5 s before
                    // showing OK.
                    currentState = candyEarned > 0 ? State.COUNT_FROM_SNIPE : State.DONE;
                    timeWait = 0.5f;
                }
                break;
            case State.COUNT_FROM_SNIPE:
                // Zero sniped candy moves on at once, leaving timeWait at 0.5 for the stage-reward
                // wait.
                if (candyFromSnipe <= 0)
                {
                    currentState = State.COUNT_FROM_STAGE_REWARD;
                    return;
                }

                float from = 0.0f;
                float to = (float)candyFromSnipe;

                if (!starParticle.activeSelf)
                {
                    starParticle.SetActive(true);
                }

                SetDuration(candyFromSnipe);
                if (time < duration)
                {
                    // The count is taken before time advances, so the sound fires only when the
                    // shown integer goes up, not every frame. time advances by Time.deltaTime,
                    // while the waits use dt.
                    int previousCount = (int)Mathf.Lerp(from, to, time / duration);

                    time += Time.deltaTime;

                    float progress = (time / duration);
                    int shownCount = (int)Mathf.Lerp(from, to, progress);
                    if (shownCount > previousCount)
                    {
                        AudioUtils.FireCustomEvent("MPTolalScoreCount");
                    }                    
                    graphicCandyEarned.SetNumber(shownCount);
                    // The pulse factor is about 1.5666 at progress 0 and holds the 0.5 boost until
                    // 3cos(πp/2) falls below 1, near p 0.78. It ends near 0.9334 at p 1, and the
                    // else branch restores the rest scale.
                    graphicCandyEarned.transform.localScale = Vector3.one * (1 + Mathf.Clamp01(3f * Mathf.Cos(Mathf.PI * 0.5f * progress)) * 0.5f + 0.0666f * Mathf.Cos(5.0f * Mathf.PI * progress));
                }
                else
                {
                    // Sets the exact end value, because the truncated interpolation can stop short
                    // of it on the last frame.
                    graphicCandyEarned.SetNumber((int)to);
                    graphicCandyEarned.transform.localScale = earnedOriginScale;
                    time = 0.0f;
                    currentState = State.COUNT_FROM_STAGE_REWARD;
                    timeWait = 0.2f;
                }
                break;
            case State.COUNT_FROM_STAGE_REWARD:
                if (candyFromStageReward <= 0)
                {
                    currentState = State.COUNT_BONUS_MULTIPLIER;
                    return;
                }

                // Waits out the timeWait left by the previous phase: 0.2 s after sniped candy, or
                // 0.5 s when that phase was skipped.
                if (!IsFinishWaiting(dt))
                {
                    return;
                }

                // Continues from where the sniped count ended; for snipe 5 and stage 3 it counts 5
                // to 8.
                from = (float)candyFromSnipe;
                to = (float)(candyFromSnipe + candyFromStageReward);

                if (!starParticle.activeSelf)
                {
                    starParticle.SetActive(true);
                }

                SetDuration(candyFromStageReward);
                if (time < duration)
                {
                    int previousCount = (int)Mathf.Lerp(from, to, time / duration);

                    time += Time.deltaTime;

                    float progress = (time / duration);
                    int shownCount = (int)Mathf.Lerp(from, to, progress);
                    if (shownCount > previousCount)
                    {
                        AudioUtils.FireCustomEvent("MPTolalScoreCount");
                    }                    
                    graphicCandyEarned.SetNumber(shownCount);
                    graphicCandyEarned.transform.localScale = Vector3.one * (1 + Mathf.Clamp01(3f * Mathf.Cos(Mathf.PI * 0.5f * progress)) * 0.5f + 0.0666f * Mathf.Cos(5.0f * Mathf.PI * progress));
                }
                else
                {
                    graphicCandyEarned.SetNumber((int)to);
                    graphicCandyEarned.transform.localScale = earnedOriginScale;
                    time = 0.0f;
                    currentState = State.COUNT_BONUS_MULTIPLIER;
                    timeWait = 0.2f;
                }
                break;
            case State.COUNT_BONUS_MULTIPLIER:
                if (candyFromMultiplier <= 0)
                {
                    currentState = State.COUNT_BONUS_TICKET;
                    return;
                }

                // Parent visibility doubles as a one-time setup guard, so the badge is sized and
                // filled only on the first frame of this phase.
                if (!graphicBonus.transform.parent.gameObject.activeSelf)
                {
                    graphicBonus.transform.parent.gameObject.SetActive(true);
                    
                    // The badge shrinks as the percentage gains digits: 150 uses 0.35, 25 uses 0.4
                    // and 5 uses 0.5.
                    if (candyMultiplierPercentage > 99)
                    {
                        graphicBonus.transform.localScale = Vector3.one * 0.35f;
                    }
                    else if (candyMultiplierPercentage > 9)
                    {                           
                        graphicBonus.transform.localScale = Vector3.one * 0.4f;
                    }
                    else
                    {
                        graphicBonus.transform.localScale = Vector3.one * 0.5f;
                    }

                    graphicBonus.SetNumber(candyMultiplierPercentage + "%");
                    textCandyBonus.SetText("+" + candyFromMultiplier);
                }

                if (!IsFinishWaiting(dt))
                {
                    return;
                }
                
                // Checked each frame, so the bonus animation is started once and keeps playing
                // until the phase ends.
                if (!bonusAnim.isPlaying)
                {
                    bonusAnim.Play();
                }
                
                SetDuration(candyFromMultiplier);

                // Counting continues past sniped and stage candy; with 5, 3 and 2 it goes 8 to 10.
                from = (float)(candyFromSnipe + candyFromStageReward);
                to = (float)(candyFromSnipe + candyFromStageReward + candyFromMultiplier);

                if (time < duration)
                {
                    int previousCount = (int)Mathf.Lerp(from, to, time / duration);

                    time += Time.deltaTime;

                    float progress = (time / duration);
                    int shownCount = (int)Mathf.Lerp(from, to, progress);
                    if (shownCount > previousCount)
                    {
                        AudioUtils.FireCustomEvent("MPTolalScoreCount");
                    }                    
                    graphicCandyEarned.SetNumber(shownCount);
                    Vector3 scale = earnedOriginScale * (1 + Mathf.Clamp01(3f * Mathf.Cos(Mathf.PI * 0.5f * progress)) * 0.5f + 0.0666f * Mathf.Cos(5.0f * Mathf.PI * progress));
                    graphicCandyEarned.transform.localScale = scale;
                }
                else
                {
                    this.bonusAnim.Stop();
                    graphicCandyEarned.SetNumber((int)to);
                    graphicCandyEarned.transform.localScale = earnedOriginScale;
                    textCandyBonus.transform.localScale = Vector3.one;
                    textCandyBonus.SetActive(false);
                    time = 0.0f;
                    currentState = State.COUNT_BONUS_TICKET;
                    graphicBonus.transform.parent.gameObject.SetActive(false);
                    // A longer 1 s wait comes before the ticket or final phase.
                    timeWait = 1.0f;
                }
                break;
            case State.COUNT_BONUS_TICKET:
                if (candyFromTicket <= 0)
                {
                    currentState = State.COUNT_CURRENT_CANDY;
                    return;                   
                }

                // The parent was hidden at the end of the multiplier phase, so it is reopened
                // here; candyTicket's visibility guards the one-time setup instead.
                if (!graphicBonus.transform.parent.gameObject.activeSelf)
                {
                    graphicBonus.transform.parent.gameObject.SetActive(true);
                }

                if (!candyTicket.gameObject.activeSelf)
                {
                    // Uses the same digit-based sizing as the multiplier badge, keyed on the
                    // ticket amount.
                    if (candyFromTicket > 99)
                    {
                        graphicBonus.transform.localScale = Vector3.one * 0.35f;
                    }
                    else if (candyFromTicket > 9)
                    {                           
                        graphicBonus.transform.localScale = Vector3.one * 0.4f;
                    }
                    else
                    {
                        graphicBonus.transform.localScale = Vector3.one * 0.5f;
                    }

                    candyTicket.gameObject.SetActive(true);
                    graphicBonus.SetNumber("+" + candyFromTicket);
                }
                
                if (!IsFinishWaiting(dt))
                {
                    return;
                }
                
                if (!bonusAnim.isPlaying)
                {
                    bonusAnim.Play();
                }
                
                SetDuration(candyFromTicket);

                from = (float)(candyFromSnipe + candyFromStageReward + candyFromMultiplier);
                to = (float)(candyFromSnipe + candyFromStageReward + candyFromMultiplier + candyFromTicket);

                if (time < duration)
                {
                    int previousCount = (int)Mathf.Lerp(from, to, time / duration);

                    time += Time.deltaTime;

                    float progress = (time / duration);
                    int shownCount = (int)Mathf.Lerp(from, to, progress);
                    if (shownCount > previousCount)
                    {
                        AudioUtils.FireCustomEvent("MPTolalScoreCount");
                    }                       
                    graphicCandyEarned.SetNumber(shownCount);
                    Vector3 scale = earnedOriginScale * (1 + Mathf.Clamp01(3f * Mathf.Cos(Mathf.PI * 0.5f * progress)) * 0.5f + 0.0666f * Mathf.Cos(5.0f * Mathf.PI * progress));
                    graphicCandyEarned.transform.localScale = scale;
                }
                else
                {
                    this.bonusAnim.Stop();
                    graphicCandyEarned.SetNumber((int)to);
                    graphicCandyEarned.transform.localScale = earnedOriginScale;
                    time = 0.0f;
                    currentState = State.COUNT_CURRENT_CANDY;
                    graphicBonus.transform.parent.gameObject.SetActive(false);
                    timeWait = 1.0f;
                }
                break;
            case State.COUNT_CURRENT_CANDY:
                // Waits out whatever timeWait the last phase left before draining.
                if (!IsFinishWaiting(dt))
                {
                    return;
                }
                // The drain length depends on the whole earned sum.
                SetDuration(candyEarned);
                AnimateCounting(dt);
                break;
            //completed victory sequence
            case State.DONE:
                // Once timeWait is below zero, the OK button is set active on every later frame.
                timeWait -= dt;
                if (timeWait < 0.0f)
                {
                    btnOk.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// Drains the earned counter to 0 over duration while moving the same amount onto the total,
    /// alternating frames. One frame lowers the earned number and stores the step in increment; the
    /// next adds that step to the total and pulses it. time advances only on the earned frames, so
    /// the drain takes roughly twice duration in real time.
    /// </summary>
    private void AnimateCounting(float dt)
    {        
        float from = (float)candyEarned;
        float to = 0.0f;
        if (time < duration)
        {
            if (!isTotal)        //promote candyEarned to totalCandy
            {          
                int previousCount = (int)Mathf.Lerp(from, to, time / duration);

                time += Time.deltaTime;

                float progress = (time / duration);
                int shownCount = (int)Mathf.Lerp(from, to, progress);  // - count backwards
                if (shownCount < previousCount)
                {
                    AudioUtils.FireCustomEvent("GachaCollectedChar02");
                }

                // The step is the drop since the last shown value; going from 10 to 8 gives
                // increment 2.
                increment = this.graphicCandyEarned.value - shownCount;

                graphicCandyEarned.SetNumber(shownCount);
                graphicCandyEarned.transform.localScale = earnedOriginScale * (1 + Mathf.Clamp01(3f * Mathf.Cos(Mathf.PI * 0.5f * progress)) * 0.5f + 0.0666f * Mathf.Cos(5.0f * Mathf.PI * progress));
                
                isTotal = true;

                // shownCount counts down from candyEarned, so this condition is never true.
                if (shownCount > from)
                {
                    AudioUtils.FireCustomEvent("MPTolalScoreCount");
                }
            }
            else                 //update totalCandy
            {
                float progress = (time / duration);
                prevCurrentCandy += increment;
                graphicTotalCandy.SetNumber(prevCurrentCandy);

                // The total uses its rest scale as the base while earned candy remains, and unit
                // scale once the earned counter reads 0.
                Vector3 scale = this.graphicCandyEarned.value > 0 ? totalOriginScale : Vector3.one;
                graphicTotalCandy.transform.localScale = scale * (1 + Mathf.Clamp01(3f * Mathf.Cos(Mathf.PI * 0.5f * progress)) * 0.5f + 0.0666f * Mathf.Cos(5.0f * Mathf.PI * progress));
                isTotal = false;
            }
        }
        else
        {
            starParticle.SetActive(false);
            // Final values are set exactly, so rounding in the stepped transfer cannot leave the
            // total off finalCurrentCandy.
            graphicCandyEarned.SetNumber((int)to);
            graphicCandyEarned.transform.localScale = earnedOriginScale;
            graphicTotalCandy.SetNumber(finalCurrentCandy);
            graphicTotalCandy.transform.localScale = totalOriginScale;
            time = 0.0f;
            // duration goes back to 1 s, and DONE waits 0.5 s before showing OK.
            duration = 1.0f;
            currentState = State.DONE;
            timeWait = 0.5f;            
        }
    }

    private void OnBtnOkClicked(UIButton src)
    {
        // The handler detaches itself at once, so further clicks before the close are not handled.
        src.evClick -= OnBtnOkClicked;
        // gui screen
        GuiManager.Instance.CloseUIPanel(
            eGUI_Id.GUI_EVENT_RESULT,
            eGUI_Control.GUI_NORMAL,
            true);
        
        // push back to the event main in advance        
        var seq = new GUIOpenSequence(eGUI_Id.GUI_NULL);
        seq.gui_id = eGUI_Id.GUI_EVENT_MAIN;
        // Opening the panel is deferred to the sequence's StartAction, which also initializes the
        // event main panel with the current event area.
        seq.StartAction = () =>
        {
            var eventMain = (UIEventMain)GuiManager.Instance.OpenUIPanel(
                eGUI_Id.GUI_EVENT_MAIN,
                eGUI_Control.GUI_NORMAL);
            eventMain.Initialize(CandyEventManager.Instance.areaId);
        };
        SequenceManager.Instance.InsertSequence(seq);

        // world block
        WorldGameState state = new WorldGameState();
        // The Main stage is loaded with a fresh WorldGameState after the sequence is queued.
        GameStateManager.Instance.LoadStage("Main", state);
    }
}
