/*
 * Runs the Show, Hide, Floating and Hidden state machine for a graphic number, advanced by Update
 * each frame. Floating differs here: the height comes from popCurve sampled over the lifetime, and
 * the object can follow a parent transform. Shutdown ends a float and drops the parent reference.
 */
using UnityEngine;

public class UIFloatingNumber : MonoBehaviour
{

    public enum State
    {
        Show,
        Hide,
        Hidden,
        Floating,
        Hold        // shows image until changed, does not hide
    }

    public State state = State.Hide;
    public UIGraphicNumber textObject;

    public float height;

    private float duration = 0.5f;
    private float t, timeToHide;
    private int num;
    private bool disableWhenDone;
    private bool putOnHold = false;
    /// <summary>
    /// Sampled from 0 to 1 over a one-shot's life; its value times 50 is the number's height.
    /// </summary>
    public AnimationCurve popCurve;

    /// <summary>
    /// Transform followed during a one-shot; when it is null the number stays where it is.
    /// </summary>
    private Transform followParent;
    private Vector3 setter;

    public void SetNum(int num, bool onHold = false)
    {
        // Outside Hide the pop restarts; while hiding only the number changes, and the fade
        // restarts at full alpha.
        if (state != State.Hide)
        {
            Show(onHold);
        }

        textObject.SetNumber(num);
        timeToHide = 1f;
    }

    public void Show(bool onHold = false)
    {
        state = State.Show;
        textObject.transform.localPosition = -Vector3.forward * 25f;
        gameObject.SetActive(true);
        textObject.SetActive(true);
        duration = 0.5f;
        t = 1.0f;
        putOnHold = onHold;
    }

    /// <summary>
    /// The component's GameObject is not activated here, so Update only runs if it is already
    /// active.
    /// </summary>
    public void OneShot(int num, float duration, Transform parent)
    {
        followParent = parent;
        textObject.transform.localPosition = -Vector3.forward * 25f;
        textObject.SetActive(true);
        textObject.SetNumber(num);
        this.duration = duration;
        t = 0;
        state = State.Floating;
        putOnHold = false;
    }

    //same as hide, but can specify length of hide
    //pass in small number to have quicker retraction
    public void Hide(float t, bool disable = false)
    {
        state = State.Hide;
        timeToHide = 1f;
        duration = t;
        disableWhenDone = disable;
    }

    //specify whether or not to disable gameobject when done hiding
    public void Hide(bool disable = false)
    {
        Hide(1f, disable);
    }

    void ShowTick(float dt)
    {

        if (t > 0f)
        {
            t -= dt / duration;
            // Rises from half of height to full height while alpha goes from 0.5 to 1 and the
            // scale below goes from 2 to 1.
            textObject.transform.localPosition = Vector3.up * Mathf.Lerp(height, 0f, t * t * 0.5f) - Vector3.forward * 25f;
            textObject.SetAlpha(1f - t * 0.5f);
        }

        timeToHide -= dt / duration;
        textObject.transform.localScale = Vector3.one * (1 + timeToHide);

        if (timeToHide < 0f)
        {
            state = putOnHold ? State.Hold : State.Hide;
            timeToHide = 1f;
        }
    }

    void HideTick(float dt)
    {
        // A zero duration finishes hiding at once.
        if (duration == 0) timeToHide = 0f;
        if (timeToHide > 0f)
        {
            timeToHide -= dt / duration;
            textObject.transform.localPosition += Vector3.up * (1.0f - timeToHide) * (1.0f - timeToHide) * 10.0f;
            textObject.SetAlpha(timeToHide);
        }
        else
        {
            textObject.SetActive(false);
            state = State.Hidden;
        }
    }

    void FloatingTick(float dt)
    {
        t = t + dt;

        float mid = Mathf.Clamp01(t / duration);
        float pop = popCurve.Evaluate(mid);
        if (followParent != null)
        {
            setter = followParent.position;
            // Keeps the parent's x and y but uses the fixed floating-text depth for z.
            setter.z = UIDepthDefinition.FloatingText;
            transform.position = setter;
        }
        // The height is set, not added, so it tracks the curve exactly; with duration 1 and t 0.5
        // the curve is read at 0.5, and a value of 1 there puts the number 50 units up.
        textObject.transform.localPosition = Vector3.up * pop * 50f;

        if( t >= duration )
        {
            Shutdown();
        }
    }

    void Shutdown()
    {
        disableWhenDone = false;
        followParent = null;
        gameObject.SetActive(false);
        textObject.SetActive(false);
        state = State.Hidden;
    }

    /// <summary>
    /// Virtual so subclasses can extend it; an override that does not call base.Update stops all
    /// animation.
    /// </summary>
    protected virtual void Update()
    {
        switch (state)
        {
            case State.Hidden:
                if (disableWhenDone)
                {
                    disableWhenDone = false;
                    gameObject.SetActive(false);
                }
                return;
            case State.Hide:
                HideTick(Time.deltaTime);
                break;
            case State.Show:
                ShowTick(Time.deltaTime);
                break;
            case State.Floating:
                FloatingTick(Time.deltaTime);
                break;
        }
    }
}
