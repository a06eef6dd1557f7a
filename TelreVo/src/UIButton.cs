/*
 * Button entity: a press scales it with a curve-driven coroutine, a release scales it back, plays
 * the sound chosen by playSFX and raises evClick unless the release was cancelled. While isEnabled
 * is false, press, release and tap input is refused. Label text is set through label or, when that
 * is unassigned, labelIcon, from either a string or a localization id.
 */
using UnityEngine;
using System.Collections;
using TelreVo.Game.Shared;

/// <summary>
/// Button
///</summary>

public class UIButton : UIEntity
{
    public delegate void ButtonEventHandler(UIButton src);
    /// <summary>
    /// While any handler is attached, OnDown and OnUp claim the event instead of passing it to the
    /// base.
    /// </summary>
    public event ButtonEventHandler evClick;

    public UITextMeshShadow label;
    public UITextIcon labelIcon;
    public ex3DSprite buttonSprite;

    // Localization
    [UIEnumSearchBox]
    public string locId;

    public bool isAnimate = true;
    protected Transform groupTransform;
    Vector3 startScale;

	public exAtlas atlas;

    [HideInInspector]
    public bool isEnabled = true;

    public enum SFXType
    {
        None,
        Cancel,
        Confirm,
        Play,
        Close,
    }

    public SFXType playSFX;

    public override string debugName()
    {
        return "Button";
    }

    public void AddUniqueEventHandler(ButtonEventHandler ev_func)
    {
        if (evClick == null)
        {
            evClick += ev_func;
        }
        else
        {
            // Removing before adding keeps one copy of a handler that is added repeatedly through
            // this method.
            evClick -= ev_func;
            evClick += ev_func;
        }
    }

    public void RemoveEventHandler(ButtonEventHandler ev_func)
    {
        evClick -= ev_func;
    }

    public void ClearEventHandler()
    {
        evClick = null;
    }

    private float animationAdjustment = 1.0f;
    public override void Awake()
    {
        base.Awake();

        groupTransform = transform;
        startScale = groupTransform.localScale;

        var collider = GetComponent<BoxCollider2D>();
        if (collider != null)
        {
            var size = collider.size;
            if (size.x > 450 || size.y > 450)
            {
                animationAdjustment = 0.5f;
            }
        }
    }

    public void SetLabelFromLocId()
    {
        // Does nothing without a label, a locId or loaded GameData.
        if (label == null && labelIcon == null) return;
        if (string.IsNullOrEmpty(locId)) return;
        if (GameData.Instance == null) return;

        var loc = GameData.Instance.Localization;
        this.SetText(loc.Get(locId));
    }

    public void SetText(eLocalizationId textId)
    {
        // The id string is stored on the button and on label, or else labelIcon, before the
        // resolved text is applied.
        this.locId = textId.ToString();

        if (label != null)
        {
            label.locId = textId.ToString();
        }
        else if (labelIcon != null)
        {
            labelIcon.locId = textId.ToString();
        }

        var loc = GameData.Instance.Localization;
        this.SetText(loc.Get(textId));
    }

    public void SetText(string str, float width)
    {
        // labelIcon is only used when label is unassigned, and always with the white bubble.
        if (label == null)
        {
            if (labelIcon != null)
            {
                labelIcon.SetText(str, width, UITextIcon.eHintBubble.WHITE_BUBBLE);               
            }
            return;
        }

        label.SetText(str, width);
    }

    public void SetText(string str)
    {
        if (label == null)
        {
            if (labelIcon != null)
            {
                labelIcon.SetText(str, UITextIcon.eHintBubble.WHITE_BUBBLE);
            }
            return;
        }

        label.SetText(str);
    }

    protected float animationSpeed = 1f;
    
    protected void StartDownAnimation(float start_time = 0f)
    {
        if (isAnimate)
        {
            if (animRoutine != null)
            {
                StopCoroutine(animRoutine);
            }

            // Coroutines cannot start on an inactive object, so the scale is reset directly
            // instead.
            if (gameObject.activeInHierarchy)
            {
                // start_time lets the press animation begin partway into its curve.
                animRoutine = StartCoroutine(Animate(CurveHelper.Instance.UIButtonDown, animationAdjustment, animationAdjustment, start_time));
            }
            else
            {
                groupTransform.localScale = startScale;
            }
        }
    }

    protected void StartUpAnimation()
    {
        if (isAnimate)
        {
            if (animRoutine != null)
            {
                StopCoroutine(animRoutine);
            }

            if (gameObject.activeInHierarchy)
            {
                animRoutine = StartCoroutine(Animate(CurveHelper.Instance.UIButtonUp, animationAdjustment, 1f));
            }
            else
            {
                groupTransform.localScale = startScale;
            }
        }
    }

    Coroutine animRoutine;

    public override bool OnDown(Vector2 pos)
    {
        if (!isEnabled) return false;

        StartDownAnimation();

        // Claims the press when a click handler exists; otherwise the base decides.
        if (evClick != null) return true;

        return base.OnDown(pos);
    }

    public override bool OnUp(Vector2 pos, bool cancel, Vector2 delta)
    {
        if (!isEnabled) return false;

        StartUpAnimation();

        // Only Play and Close fire audio events; Cancel and Confirm play nothing.
        switch (playSFX)
        {
            case SFXType.Cancel:
                break;

            case SFXType.Confirm:
                break;

            case SFXType.Play:
                AudioUtils.FireCustomEvent("PlayBtn");
                break;

            case SFXType.Close:
                AudioUtils.FireCustomEvent("BtnCancel");
                break;

            default:
                break;
        }

        // A cancelled release, such as one UIContainer sends after a drag past its threshold,
        // animates and plays its sound but raises no click.
        if (evClick != null && cancel == false)
        {
            evClick(this);
            return true;
        }

        return base.OnUp(pos, cancel, delta);
    }

    void OnDisable()
    {
        if (isAnimate && groupTransform != null)
        {
            // Disabling stops the coroutine mid-animation, so the start scale is restored here.
            StopAllCoroutines();

            groupTransform.localScale = startScale;
        }
    }

    public override bool OnTap(Vector2 pos)
    {
        // Any tap on an enabled button is claimed.
        if (!isEnabled) return false;

        return true;
    }

    IEnumerator Animate(AnimationCurve curve, float animScale, float animEndScale, float t = 0f)
    {
        var lengthSec = CurveHelper.Instance.GetDuration(curve);
        var scaler = Vector3.one;
        while (t < lengthSec)
        {
            var tval = curve.Evaluate(t);
            // Scale is the start scale times the curve value, with z forced to 1; t advances by
            // frame time times animationSpeed.
            scaler = startScale * tval;
            scaler.z = 1f;
            groupTransform.localScale = scaler;

            t += Time.deltaTime * animationSpeed;

            yield return new WaitForEndOfFrame();
        }

        // After the loop the curve's last value is applied, so the scale ends exactly on it.
        var eval = CurveHelper.Instance.GetLastValue(curve);
        scaler = startScale * eval;
        scaler.z = 1f;
        groupTransform.localScale = scaler;

        yield return null;
    }

	public void SetSprite(string texName)
	{
		// Changes this object's own ex3DSprite, looked up by name in atlas, not buttonSprite.
		ex3DSprite sprite = GetComponent<ex3DSprite>();
		if(sprite == null)
			return;
		exTextureInfo tex_info = atlas.GetTextureInfoByName(texName);
		sprite.textureInfo = tex_info;
	}

	public void SetSpriteColor(Color c) {
		if(buttonSprite != null){
			buttonSprite.color = c;
		}
	}
}
