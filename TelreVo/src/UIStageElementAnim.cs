/*
 * Wraps an Animation as a stage element that reports completion. Play starts the clip immediately,
 * using the default clip when the name is empty, and stores a delay and a callback. Tick waits out
 * the delay, then fires the callback once the clip has stopped. Terminate stops the clip and fires
 * the callback at once.
 */
using UnityEngine;

/// <summary>
/// Generic animation view element
/// </summary>
public class UIStageElementAnim : TelreVo.StageElement
{
    public Animation anim;
    public UITextMeshShadow text;
    System.Action completeCallback;
    float delay;
    float postDelay;

    /// <summary>True while playing.</summary>
    public bool isPlaying { get; private set; }

    public override void Initialize(params object[] args)
    {
        base.Initialize();
        Hc = new TelreVo.HexCoord(-1, -1);
        PersistOnStageDone = true;
        AutoRemoveByTick = true;
    }

    public bool Play(string animName, float _delay, System.Action callback)
    {
        isPlaying = true;
        delay = _delay;
        completeCallback = callback;

        if (string.IsNullOrEmpty(animName))
        {
            // The return value is the Animation's own result for starting the clip.
            return anim.Play();
        }
        return anim.Play(animName);
    }

    public void Terminate()
    {
        anim.Stop();
        isPlaying = false;
        if (completeCallback != null)
        {
            completeCallback();
            completeCallback = null;
        }
    }

    public override bool Tick(float dt)
    {
        if (isPlaying)
        {
            // A delay of exactly -1 means Tick never completes the element; only Terminate ends
            // it.
            if (delay == -1f)
                return false;

            // The delay only postpones the completion check, because the clip already started in
            // Play.
            if (delay > 0)
            {
                delay -= dt;
                return false;
            }

            if (!anim.isPlaying)
            {
                // isPlaying is cleared only when a callback was set; without one, the element
                // keeps returning true from this branch.
                if (completeCallback != null)
                {
                    completeCallback();
                    completeCallback = null;
                    isPlaying = false;
                }
                return true;
            }
            return false;
        }
        return base.Tick(dt);
    }
}
