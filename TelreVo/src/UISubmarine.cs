/*
 * Plays a submarine rise or dive transition on a sprite and its reflection while both are clipped,
 * and keeps a UTC clock as a start tick value plus stopwatch time. The clock starts from local UTC
 * time and can be resynced to server time, which restarts the stopwatch.
 */
using Store;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class UISubmarine : MonoBehaviour
{
    public GameObject mainSprite;
    public GameObject reflectionSprite;

    public exClipping mainClipping;
    public exClipping reflectionClipping;

    public bool isDone { get; private set; }

    /// <summary>
    /// Stops the object's animation, clips both sprites, starts their transitions, then waits a
    /// frame at a time until the main sprite's transition is done. Only the main transition is
    /// polled before both are unclipped and isDone is set.
    /// </summary>
    public IEnumerator TickAnimate(bool is_rising)
    {
        gameObject.animation.Stop();

        mainClipping.Add(mainSprite);
        reflectionClipping.Add(reflectionSprite);

        UITransition main_trans = mainSprite.GetComponent<UITransition>();
        UITransition reflection_trans = reflectionSprite.GetComponent<UITransition>();

        if (is_rising)
        {
            main_trans.TransitIn();
            reflection_trans.TransitIn();
        }
        else
        {
            main_trans.TransitOut();
            reflection_trans.TransitOut();
        }

        while (main_trans.curState != UITransition.State.done)
        {
            yield return null;
        }

        mainClipping.Remove(mainSprite, false);
        reflectionClipping.Remove(reflectionSprite, false);

        isDone = true;
    }

    public void Rise()
    {
        StartCoroutine(TickAnimate(true));
    }

    public void Dive()
    {
        StartCoroutine(TickAnimate(false));
    }
}

public class WorldClock : MonoBehaviour
{
    public static WorldClock Instance { get; private set; }

    public long Ticks { get; private set; }
    private long ServerStartTicks { get; set; }

    private Stopwatch Timer { get; set; }

    void Awake()
    {
        if (null == Instance)
        {
            Timer = new Stopwatch();
            Ticks = 0;
            Instance = this;
            ServerStartTicks = DateTime.UtcNow.Ticks;
            Timer.Start();
        }
    }

    public DateTime Now
    {
        get { return new DateTime(Ticks, DateTimeKind.Utc); }
    }

    public void SetServerTime(long serverTicks, long latencyTicks)
    {
        // Latency is added to the server reading: server 1000 plus latency 50 gives a start of
        // 1050, and Ticks is 1050 until the stopwatch advances.
        ServerStartTicks = (serverTicks + latencyTicks);
        Ticks = ServerStartTicks;

        Timer.Reset();
        Timer.Start();
    }

    public void Add(long ticks)
    {
        // Only the base moves, so Now shows the shift after the next Update.
        ServerStartTicks += ticks;
    }

    void Update()
    {
        // Ticks changes only here, so it holds one value for the rest of a frame.
        Ticks = ServerStartTicks + Timer.Elapsed.Ticks;
    }
}
