using UnityEngine;
using System.Collections;

/// <summary>
/// Flashes flashNode across the screen from path[0] to path[1] in duration seconds: it rushes in,
/// slows down in the middle so it can be read, rushes out, and hides again (OnDone).
/// </summary>
public class UIGenericObjectFlasher : MonoBehaviour
{
    public GameObject flashNode;
    public Transform[] path = new Transform[2];
    public float duration = 1.5f;

    private Coroutine flashRoutine;

    protected virtual void Awake()
    {
        if (flashNode != null)
        {
            flashNode.SetActive(false);
        }
    }

    /// <summary>
    /// Starts the flash after delay seconds.
    /// </summary>
    public void Play(float delay = 0f)
    {
        if (flashRoutine != null)
        {
            StopCoroutine(flashRoutine);
        }
        flashNode.SetActive(true);
        flashNode.transform.position = path[0].position;
        flashRoutine = StartCoroutine(Flash(delay));
    }

    public void Stop()
    {
        if (flashRoutine != null)
        {
            StopCoroutine(flashRoutine);
            flashRoutine = null;
        }
        flashNode.SetActive(false);
    }

    IEnumerator Flash(float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        float t = 0f;
        while (t < duration)
        {
            // Cubic around the middle: fast at both ends, almost still halfway.
            float x = t / duration - 0.5f;
            float p = 0.5f + 4f * x * x * x;
            flashNode.transform.position = Vector3.Lerp(path[0].position, path[1].position, p);
            t += Time.deltaTime;
            yield return null;
        }

        flashNode.transform.position = path[1].position;
        flashNode.SetActive(false);
        flashRoutine = null;
        OnDone();
    }

    protected virtual void OnDone()
    {
    }
}
