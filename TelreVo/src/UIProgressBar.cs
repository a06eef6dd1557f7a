using UnityEngine;
using System.Collections;

/// <summary>
/// Horizontal bar: value runs from 0 to 100 and the fill sprite takes that share of the background
/// width, growing from the left edge.
/// </summary>
public class UIProgressBar : UIEntity
{
    public ex3DSprite sp_bg;
    public ex3DSprite sp_bar;
    public UITextMeshShadow text;

    /// <summary>
    /// Custom audio event fired when AnimateBarToValue starts filling.
    /// </summary>
    public string customFillAudio;

    [SerializeField]
    private float _value = 0f;
    private Coroutine animRoutine;

    public float value
    {
        get { return _value; }
        set
        {
            _value = Mathf.Clamp(value, 0f, 100f);
            OnUpdateValue();
        }
    }

    public override string debugName()
    {
        return "UIProgressBar";
    }

    public override void Awake()
    {
        base.Awake();
        OnUpdateValue();
    }

    public void OnUpdateValue()
    {
        if (sp_bar == null || sp_bg == null) return;

        float w = sp_bg.width * _value / 100f;
        sp_bar.width = w;
        sp_bar.gameObject.SetActive(w > 0f);
    }

    /// <summary>
    /// Moves the bar to target over duration seconds.
    /// </summary>
    public void AnimateBarToValue(float target, float duration)
    {
        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }

        if (duration <= 0f || !gameObject.activeInHierarchy)
        {
            value = target;
            return;
        }

        if (!string.IsNullOrEmpty(customFillAudio) && target > _value)
        {
            AudioUtils.FireCustomEvent(customFillAudio);
        }
        animRoutine = StartCoroutine(AnimateBar(_value, target, duration));
    }

    IEnumerator AnimateBar(float from, float target, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            value = Mathf.Lerp(from, target, t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        value = target;
        animRoutine = null;
    }
}
