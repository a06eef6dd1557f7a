/*
 * Moves a visual object along a spline or a damped ballistic flight, advanced frame by frame by a
 * caller through Tick. A Play overload sets the path, timing and completion callback and switches
 * the state. Tick then runs the physics or spline step until the state becomes done, then fires
 * the callback, spawns the optional end effect and returns true. A physics launch with an animate
 * duration hands over to an arc flight ending at the target.
 */
using UnityEngine;
using System.Collections;

public class WorldElement : MonoBehaviour {
    public GameObject elementVisual;

    public GameObject endFxPrefab;

    enum State {idle, animate, physics, done}
    State state;

    System.Action completeCallback;
    
    Spline.Path path;
    EasingType easing = EasingType.Cubic;
    bool easeIn = true;
    bool easeOut;

    Vector3 targetPos;

    float duration;
    float time;

    // for physics
    Vector3 velocity;

    /// <summary>
    /// Leaves the element idle and hidden, so Tick does nothing until a Play call.
    /// </summary>
    public virtual void Initialize()
    {
        state = State.idle;
        elementVisual.SetActive(false);
    }

    public virtual void Shutdown()
    {

    }

    public void Play(Vector3 from, Vector3 to, float duration, System.Action callback)
    {
        this.completeCallback = callback;
        transform.position = from;

        this.duration = duration;
        time = 0f;

        path = new Spline.Path();
        // Half the displacement raised 100 units gives the arc's control point: from (0,0,0) to
        // (200,0,0) yields (100,100,0).
        Vector3 mid = (to - from) * 0.5f;
        mid.y += 100f;
        path.path = new Vector3[] { from, from + mid, to };
        this.targetPos = to;
        elementVisual.SetActive(true);
        state = State.animate;
    }

    /// <summary>
    /// Points must hold at least one entry; the first is the start and the last is the target.
    /// </summary>
    public void Play(Vector3[] points, EasingType easing, bool easeIn, bool easeOut, float duration, System.Action callback)
    {
        this.completeCallback = callback;
        transform.position = points[0];

        this.duration = duration;
        time = 0f;

        path = new Spline.Path();
        path.path = points;

        this.easing = easing;
        this.easeIn = easeIn;
        this.easeOut = easeOut;
        this.targetPos = points[points.Length - 1];
        elementVisual.SetActive(true);

        state = State.animate;
    }

    public void Play(Vector3 launchVelocity, Vector3 targetPosition, float physicsDuration, float animateDuration, System.Action callback)
    {
        // Here time counts down the remaining physics seconds, while Animate uses it as progress
        // from 0 to 1.
        time = physicsDuration;
        duration = animateDuration;
        this.velocity = launchVelocity;
        this.targetPos = targetPosition;
        this.completeCallback = callback;
        elementVisual.SetActive(true);
        state = State.physics;
    }

    public void PlayAudio(string clipName, float delay = 0)
    {
        StartCoroutine(PlayAudioCR(clipName, delay));
    }

    IEnumerator PlayAudioCR(string clipName, float delay)
    {
        // Counts the delay down with frame deltas before firing the event.
        while (delay > 0)
        {
            delay -= Time.deltaTime;
            yield return null;
        }
        AudioUtils.FireCustomEvent(clipName);
    }

    public virtual bool Tick(float dt)
    {
        switch (state)
        {
            case State.idle:
                break;

            case State.physics:
                AnimatePhysics(dt);
                break;

            case State.animate:
                Animate(dt);
                break;

            case State.done:
                if (completeCallback != null)
                {
                    completeCallback();
                    // Cleared so the callback runs only once.
                    completeCallback = null;
                }
                if (endFxPrefab != null)
                {
                    // The effect is placed 50 units back along z from the target and moved to this
                    // object's layer.
                    GameObject fx = ObjectPool.Instance.SpawnObject(endFxPrefab, targetPos - Vector3.forward * 50f, null, null);
                    GameUtils.ChangeLayer(fx, this.gameObject.layer);
                }
                return true;

            default:
                return true;
        }

        return false;
    }

    void AnimatePhysics(float dt)
    {
        Vector3 newPosition = transform.position + velocity * dt;
        transform.position = newPosition;

        // Damping is 1% per step regardless of dt.
        velocity *= 0.99f;
        velocity += Physics.gravity * 4f * dt;

        time -= dt;
        if (time <= 0)
        {
            if (duration > 0f)
            {
                // The arc overload resets time to 0 and keeps the easing settings already stored.
                Play(transform.position, targetPos, duration, completeCallback);
            }
            else
            {
                state = State.done;
            }
        }
    }

    void Animate(float dt)
    {
        // The step's end progress is clamped, so the last frame lands exactly on the path end;
        // duration 2 with dt 0.5 adds 0.25 per frame and finishes after four frames.
        float t = Mathf.Clamp01(time + (dt / duration));
        transform.position = Spline.Interp(path, t, easing, easeIn, easeOut);
        time += (dt / duration);

        if (time >= 1f)
        {
            state = State.done;
        }
    }
}
