/*
 * Update moves a sprite through a state machine each frame: Show pops it in with a rise and a
 * shrinking scale, Hide floats it up and fades it, Floating drifts it up for a set time, and
 * Hidden can deactivate the object. Show may end in Hold, which has no case in Update, so the
 * sprite stays as it is.
 */
using UnityEngine;

public class UIFloatingImage : MonoBehaviour {
    
    public enum State
    {
        Show,
        Hide,
        Hidden,
        Floating,
        Hold        // shows image until changed, does not hide
    }

    public State state = State.Hide;
    public ex3DSprite spriteObject;

    public float height;

    private float duration = 0.5f;
    private float t, timeToHide;
    private int num;
    private bool disableWhenDone;
    private bool putOnHold = false;

    public void SetImage(exTextureInfo texInfo, bool onHold = false)
    {
        // Outside Hide the pop restarts; during Hide only the texture changes, and resetting
        // timeToHide below restarts the fade at full alpha.
        if (state != State.Hide)
        {
            Show(onHold);
        }

        spriteObject.textureInfo = texInfo;
        timeToHide = 1f;
    }

    public void Show(bool onHold = false)
    {
        state = State.Show;
        spriteObject.transform.localPosition = -Vector3.forward * 25f;
        gameObject.SetActive(true);
        spriteObject.gameObject.SetActive(true);
        duration = 0.5f;
        // t and timeToHide both fall from 1 at 1/duration per second; Show leaves timeToHide
        // unset, so SetImage sets it afterwards.
        t = 1.0f;
        putOnHold = onHold;
    }

    public void OneShot(exTextureInfo texInfo, Color c, float duration)
    {
        // A null texInfo keeps the current texture. The component's own GameObject is not
        // activated here, so the drift only runs if it is already active.
        if( texInfo != null ) {
            spriteObject.textureInfo = texInfo;
        }
        spriteObject.transform.localPosition = -Vector3.forward * 25f;
        spriteObject.gameObject.SetActive(true);
        spriteObject.color = c;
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
        spriteObject.color = color;
    }

    public void SetAlpha(float alpha)
    {
        Color c = spriteObject.color;
        c.a = alpha;
        spriteObject.color = c;
    }

    void ShowTick(float dt)
    {

        if (t > 0f)
        {
            t -= dt / duration;
            // At t = 1 the sprite sits at half of height and it reaches full height at t = 0,
            // while alpha goes from 0.5 to 1.
            spriteObject.transform.localPosition = Vector3.up * Mathf.Lerp(height, 0f, t * t * 0.5f) - Vector3.forward * 25f;
            SetAlpha(1f - t * 0.5f);
        }

        timeToHide -= dt / duration;
        // Scale shrinks from 2 to 1 over the pop.
        spriteObject.transform.localScale = Vector3.one * (1 + timeToHide);

        if (timeToHide < 0f)
        {
            state = putOnHold ? State.Hold : State.Hide;
            timeToHide = 1f;
        }
    }

    void HideTick(float dt)
    {
        // A zero duration ends the hide at once instead of dividing by zero.
        if (duration == 0) timeToHide = 0f;
        if (timeToHide > 0f)
        {
            timeToHide -= dt / duration;
            // The added rise grows each frame, so the sprite speeds up as it fades; Hide(0.25f) at
            // 60 frames per second lasts about 15 frames.
            spriteObject.transform.localPosition += Vector3.up * (1.0f - timeToHide) * (1.0f - timeToHide) * 10.0f;
            SetAlpha(timeToHide);
        }
        else
        {
            spriteObject.gameObject.SetActive(false);
            state = State.Hidden;
        }
    }

    void FloatingTick(float dt)
    {
        t = t + dt;
        if (t < duration)
        {
            // Moves 2 units per frame, so the distance depends on frame rate.
            spriteObject.transform.localPosition += Vector3.up * 2f;
        }
        else
        {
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
