/*
 * Update moves a text icon in a white hint bubble through the Show, Hide, Floating and Hidden
 * states, and Hold stays as it is until another call. Show pops the text in, Hide floats it up
 * while fading, and OneShot drifts it up for a set time before the object is deactivated. OneShot
 * does not activate the object itself.
 */
using UnityEngine;

public class UIFloatingTextIcon : MonoBehaviour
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
    public UITextIcon textObject;

    public float height;

    private float duration = 0.5f;
    private float t, timeToHide;
    private int num;
    private bool disableWhenDone;
    private bool putOnHold = false;

    public void SetText(int num)
    {
        SetText(num.ToString());
    }
    public void SetText(float num)
    {
        // N0 gives a rounded whole number with the culture's group separators.
        SetText(num.ToString("N0"));
    }
    public void SetText(string text, bool onHold = false)
    {
        // Only restarts the pop when not already showing; otherwise the text is swapped in place.
        if (state != State.Show)
        {
            Show(onHold);
        }

        textObject.SetText(text, UITextIcon.eHintBubble.WHITE_BUBBLE);
        // Reset in every case, so during an ongoing Show the scale jumps back to 2 and the pop is
        // stretched.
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

    public void OneShot(string text, Color c, float duration)
    {
        // The GameObject is not activated here, so the drift only plays if it is already active.
        textObject.transform.localPosition = -Vector3.forward * 25f;
        textObject.SetActive(true);
        textObject.SetText(text, UITextIcon.eHintBubble.WHITE_BUBBLE);
        // The colour is applied after the text has been set.
        textObject.SetColor(c);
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

    public void SetColor(Color color)
    {
        textObject.SetColor(color);
    }

    void ShowTick(float dt)
    {

        if (t > 0f)
        {
            t -= dt / duration;
            // At t = 1 the text is at half of height and it reaches height at t = 0, while alpha
            // goes from 0.5 to 1.
            textObject.transform.localPosition = Vector3.up * Mathf.Lerp(height, 0f, t * t * 0.5f) - Vector3.forward * 25f;
            textObject.SetAlpha(1f - t * 0.5f);
        }

        timeToHide -= dt / duration;
        // Scale shrinks from 2 to 1 as timeToHide runs out, after which the state moves to Hold or
        // Hide.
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
            // The rise per frame grows as the fade goes on.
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
        if (t < duration)
        {
            textObject.transform.localPosition += Vector3.up * 2f;
        }
        else
        {
            // Cleared so that Hidden does not deactivate the object a second time.
            disableWhenDone = false;
            gameObject.SetActive(false);
            state = State.Hidden;
        }
    }

    void Update()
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
