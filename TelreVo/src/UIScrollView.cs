using UnityEngine;

/// <summary>
/// Scrolls the items of the UIBoxCommon on the same object: the box lays its items out at the scroll
/// offset (SetViewRect), the view is the exClipping rect (or the box's own rect), and the offset runs
/// from 0 to the part of the content that does not fit. Dragging moves it; on release it keeps
/// gliding and slows down, and FocusToIndex glides to an item.
/// </summary>

public class UIScrollView : MonoBehaviour
{
    public bool vScroll = true;
    public bool hScroll = false;
    public bool canScroll = true;

    // Share of the glide speed kept after one second.
    private const float deceleration = 0.05f;

    private UIBoxCommon box;
    private exClipping clipping;

    private Vector2 curPos = Vector2.zero;
    private Rect laidOutView;
    private Vector2 velocity = Vector2.zero;
    private bool isDragging = false;

    private Vector2 focusFrom;
    private Vector2 focusTo;
    private float focusTime;
    private float focusDuration;

    public Vector2 ContentSize { get; set; }

    public bool IsAutoScrolling { get; private set; }

    /// <summary>
    /// Size of the visible part, in world units.
    /// </summary>
    public Vector2 ViewSize
    {
        get { return GetClippingRect().size; }
    }

    void Awake()
    {
        box = GetComponent<UIBoxCommon>();
        clipping = GetComponent<exClipping>();
    }

    public Rect GetClippingRect()
    {
        if (clipping != null)
        {
            Vector3 scale = transform.lossyScale;
            float w = clipping.width * scale.x;
            float h = clipping.height * scale.y;
            Vector3 c = transform.position + new Vector3(clipping.offset.x * scale.x, clipping.offset.y * scale.y, 0f);
            return new Rect(c.x - w * 0.5f, c.y - h * 0.5f, w, h);
        }
        if (box != null)
        {
            return box.GetRect();
        }
        return new Rect(transform.position.x, transform.position.y, 0f, 0f);
    }

    /// <summary>
    /// Lays the items out again at the current offset; force makes dynamic boxes fill their items anew.
    /// </summary>
    public void RefreshView(bool force = false)
    {
        if (box == null) return;

        Rect view = GetClippingRect();
        box.SetViewRect(curPos, view, force);
        // The layout has set the content size; an offset past the new end is pulled back.
        Vector2 clamped = Clamp(curPos);
        if (clamped != curPos)
        {
            curPos = clamped;
            box.SetViewRect(curPos, view, force);
        }
        RefreshClipping();
    }

    public void RefreshClipping()
    {
        if (clipping == null) return;

        foreach (Transform t in transform)
        {
            clipping.Add(t.gameObject);
        }
    }

    public void Clear()
    {
        curPos = Vector2.zero;
        StopScroll();
    }

    public void StopScroll()
    {
        velocity = Vector2.zero;
        IsAutoScrolling = false;
    }

    /// <summary>
    /// Most the offset can go along each axis; vertical content moves up (positive y), horizontal
    /// content moves left (negative x).
    /// </summary>
    private Vector2 GetScrollRange()
    {
        Vector2 view = ViewSize;
        Vector2 content = ContentSize;
        return new Vector2(Mathf.Max(0f, content.x - view.x), Mathf.Max(0f, content.y - view.y));
    }

    private Vector2 Clamp(Vector2 pos)
    {
        Vector2 range = GetScrollRange();
        if (hScroll)
            pos.x = Mathf.Clamp(pos.x, -range.x, 0f);
        if (vScroll)
            pos.y = Mathf.Clamp(pos.y, 0f, range.y);
        return pos;
    }

    private void SetPos(Vector2 pos)
    {
        curPos = pos;
        if (box == null) return;

        box.OnChildrenMove(curPos);
        box.SetViewRect(curPos, GetClippingRect());
    }

    /// <summary>
    /// Moves the content along the scrolled axes, no further than its ends.
    /// </summary>
    public void MoveChildren(Vector2 delta)
    {
        if (!hScroll) delta.x = 0f;
        if (!vScroll) delta.y = 0f;
        // A box that lays out none of its items (UIBoxCommon's SetViewRect, as the result's lineup) has the
        // entities below it moved instead, as far as it asks: it bounds the scroll itself.
        if (box != null && box.GetType().GetMethod("SetViewRect").DeclaringType == typeof(UIBoxCommon))
        {
            foreach (Transform child in transform)
                if (child.GetComponent<UIEntity>() != null)
                    child.localPosition += (Vector3)delta;
            curPos += delta;
            box.OnChildrenMove(curPos);
            return;
        }
        SetPos(Clamp(curPos + delta));
    }

    public void FocusToIndex(int idx, float duration = 0f)
    {
        if (box == null || box.GetItemCount() == 0) return;

        Vector2 target = curPos;
        Vector2 offset = box.GetFocusOffsetByIndex(idx);
        if (hScroll) target.x = offset.x;
        if (vScroll) target.y = offset.y;
        target = Clamp(target);

        velocity = Vector2.zero;
        if (duration <= 0f)
        {
            IsAutoScrolling = false;
            SetPos(target);
            return;
        }

        focusFrom = curPos;
        focusTo = target;
        focusTime = 0f;
        focusDuration = duration;
        IsAutoScrolling = true;
    }

    /// <summary>
    /// Puts content that is smaller than the view in its middle; the items move at the next update
    /// (UIStageLeaderboard_Panel.Initialize centres before it can take new items).
    /// </summary>
    public void CenterChildren()
    {
        Vector2 view = ViewSize;
        Vector2 content = ContentSize;
        Vector2 pos = curPos;
        if (hScroll || !vScroll)
            pos.x = (view.x - content.x) * 0.5f;
        if (vScroll)
            pos.y = -(view.y - content.y) * 0.5f;
        StopScroll();
        curPos = pos;
        if (box != null) box.SetDirty();
    }

    public void CenterChildrenIfNotEnoughContent()
    {
        Vector2 view = ViewSize;
        Vector2 content = ContentSize;
        bool notEnough = vScroll ? content.y < view.y : content.x < view.x;
        if (notEnough)
            CenterChildren();
    }

    /// <summary>
    /// After the box turned between rows and columns, the offset moves to the new axis.
    /// </summary>
    public void RotateCurrentPos(bool hasChanged)
    {
        if (hasChanged)
        {
            curPos = new Vector2(-curPos.y, -curPos.x);
        }
        StopScroll();
        curPos = Clamp(curPos);
        if (box != null)
            box.SetViewRect(curPos, GetClippingRect());
    }

    public bool OnDown(Vector2 pos)
    {
        if (!canScroll) return false;

        isDragging = true;
        StopScroll();
        return true;
    }

    public bool OnDrag(Vector2 pos, Vector2 delta)
    {
        if (!canScroll || !isDragging) return false;

        MoveChildren(delta);
        return true;
    }

    /// <summary>
    /// delta is the smoothed move of the last frames; the content keeps gliding at that speed.
    /// </summary>
    public bool OnUp(Vector2 pos, bool cancel, Vector2 delta)
    {
        if (!canScroll) return false;

        isDragging = false;
        float dt = Time.deltaTime > 0f ? Time.deltaTime : 1f / 60f;
        velocity = delta / dt;
        if (!hScroll) velocity.x = 0f;
        if (!vScroll) velocity.y = 0f;
        return true;
    }

    public bool OnWheel(Vector2 pos, float delta)
    {
        if (!canScroll) return false;

        StopScroll();
        MoveChildren(vScroll ? new Vector2(0f, -delta) : new Vector2(delta, 0f));
        return true;
    }

    public void OnUpdate(float dt)
    {
        if (box == null) return;

        if (IsAutoScrolling)
        {
            focusTime += dt;
            float t = Mathf.Clamp01(focusTime / focusDuration);
            // Eases out: fast at first, slowing into the target.
            float e = 1f - (1f - t) * (1f - t);
            SetPos(Vector2.Lerp(focusFrom, focusTo, e));
            if (t >= 1f)
                IsAutoScrolling = false;
        }
        else if (!isDragging && velocity != Vector2.zero)
        {
            Vector2 before = curPos;
            MoveChildren(velocity * dt);
            velocity *= Mathf.Pow(deceleration, dt);
            // Stops when slow, or when an end has been reached.
            if (velocity.sqrMagnitude < 1f || curPos == before)
                velocity = Vector2.zero;
        }

        // Laid out again when the view moves or scales too (a panel opening from a small scale).
        Rect view = GetClippingRect();
        if (box.dirty || view != laidOutView)
        {
            laidOutView = view;
            box.SetViewRect(curPos, view);
        }
    }
}
