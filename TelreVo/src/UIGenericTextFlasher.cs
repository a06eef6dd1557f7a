/*
 * Plays a text flash along a two-point path and queues any requests that arrive while one is still
 * showing. When flashNode is inactive, Play moves both path points to the requested height and
 * starts at once. Otherwise it pushes the text, second-line string, height and pause onto four
 * queues in step. OnDone pops one entry from each queue together, so the four queues must always
 * be pushed and popped as a set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIGenericTextFlasher : UIGenericObjectFlasher
{
    public UITextMeshShadow text;
    public UITextMeshShadow unicode;

    Queue<string> queue;
    Queue<string> unicodeQueue;
    Queue<float> height;
    Queue<float> pause;
    float defaultHeight;

    protected override void Awake()
    {
        base.Awake();
        queue = new Queue<string>();
        height = new Queue<float>();
        pause = new Queue<float>();
        unicodeQueue = new Queue<string>();
        // The object's starting height is the fallback height for Play(text).
        defaultHeight = transform.position.y;
    }

    public void Play(string text)
    {
        Play(text, defaultHeight);
    }

    public void Play(string text, float customY)
    {
        if (flashNode.activeSelf)
        {
            queue.Enqueue(text);
            // An empty second line and a zero pause keep all four queues the same length.
            unicodeQueue.Enqueue(string.Empty);
            height.Enqueue(customY);
            pause.Enqueue(0);
        }
        else
        {
            SetHeight(customY);
            InternalPlay(text);
            if (unicode != null)
            {
                unicode.SetText(string.Empty);
            }
        }
    }

    public void Play(string text, string unicode, float customY, float pause)
    {
        if (flashNode.activeSelf)
        {
            queue.Enqueue(text);
            unicodeQueue.Enqueue(unicode);
            height.Enqueue(customY);
            this.pause.Enqueue(pause);
        }
        else
        {
            SetHeight(customY);
            InternalPlay(text, pause);
            this.unicode.SetText(unicode);
        }
    }

    public void ClearAll()
    {
        queue.Clear();
        height.Clear();
        pause.Clear();
        unicodeQueue.Clear();
        Stop();
    }

    void SetHeight(float y)
    {
        Vector3 pos = path[0].position;
        pos.y = y;
        path[0].position = pos;
        pos = path[1].position;
        pos.y = y;
        path[1].position = pos;
    }

    void InternalPlay(string text, float pause = 0)
    {
        flashNode.SetActive(true);
        this.text.SetText(text);
        // Points the node's x axis along the path, from the first point toward the second.
        flashNode.transform.right = (path[1].position - path[0].position).normalized;
        AudioUtils.FireCustomEvent("TutorialTextZoom");
        // Delay SFX by 85% of the duration
        AudioUtils.FireCustomEvent("TutorialTextZoom", pause + (0.85f * duration));
        Play(pause);
    }

    protected override void OnDone()
    {
        base.OnDone();
        if (queue.Count > 0)
        {
            SetHeight(height.Dequeue());
            InternalPlay(queue.Dequeue(), pause.Dequeue());
            if (unicode != null)
            {
                unicode.SetText(unicodeQueue.Dequeue());
            }
            else
            {
                // Popped even without a second text field, so this queue stays aligned with the
                // others.
                unicodeQueue.Dequeue();
            }
        }
    }
}
