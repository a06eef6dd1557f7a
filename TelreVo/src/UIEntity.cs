using UnityEngine;

/// <summary>
/// Base of every touchable UI element. GuiManager hit-tests the 2D colliders, hands the touch to the
/// entity (or to its parent container) through OnDown_/OnDrag_/OnUp_, and calls OnUpdate every frame
/// while the entity is active. The handlers return true when they used the event.
/// </summary>

public class UIEntity : MonoBehaviour
{
    public delegate void PickupUpdateEventHandler(Vector2 pos);
    public event PickupUpdateEventHandler OnPickupUpdateEvent;

    /// <summary>
    /// Size in local units; taken from the BoxCollider2D when not set, and set by entities that
    /// lay themselves out.
    /// </summary>
    public Vector2 boundingSize = Vector2.zero;

    public bool enablePickup = false;
    public bool enableDrop = false;

    /// <summary>
    /// OnUIUpdate is called each frame only once an entity has turned this on.
    /// </summary>
    protected bool isEnableUpdateUICallBack = false;

    protected bool isDown = false;
    protected float holdTime = 0f;
    protected Vector2 lastTouchPos;

    public virtual string debugName()
    {
        return "UIEntity";
    }

    public virtual void Awake()
    {
        if (boundingSize == Vector2.zero)
        {
            UpdateBoundingSize();
        }
    }

    /// <summary>
    /// GuiManager keeps a cache of the active entities; a new one asks it to look again.
    /// </summary>
    public virtual void Start()
    {
        if (GuiManager.Instance != null)
        {
            GuiManager.Instance.RefreshCache();
        }
    }

    public virtual void OnUpdate(float dt)
    {
        if (isDown)
        {
            holdTime += dt;
            OnHold(lastTouchPos, holdTime);
        }

        if (isEnableUpdateUICallBack)
        {
            OnUIUpdate();
        }
    }

    public virtual void OnUIUpdate()
    {
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);

        if (!active)
        {
            isDown = false;
            if (GuiManager.Instance != null)
            {
                GuiManager.Instance.OnActiveEntityRemoved(this);
            }
        }

        if (GuiManager.Instance != null)
        {
            GuiManager.Instance.RefreshCache();
        }
    }

    public bool activeSelf()
    {
        return gameObject.activeSelf;
    }

    // Touch entry points, called by GuiManager.
    public void OnDown_(Vector2 pos)
    {
        isDown = true;
        holdTime = 0f;
        lastTouchPos = pos;
        OnDown(pos);
    }

    public void OnDrag_(Vector2 pos, Vector2 delta)
    {
        lastTouchPos = pos;
        OnDrag(pos, delta);
    }

    /// <summary>
    /// A release that is not cancelled (short and in place) is a tap as well.
    /// </summary>
    public void OnUp_(Vector2 pos, bool cancel, Vector2 delta)
    {
        isDown = false;
        lastTouchPos = pos;
        if (!cancel)
        {
            OnTap(pos);
        }
        OnUp(pos, cancel, delta);
    }

    public virtual bool OnTap(Vector2 pos)
    {
        return false;
    }

    public virtual bool OnDown(Vector2 pos)
    {
        return false;
    }

    public virtual bool OnUp(Vector2 pos, bool cancel, Vector2 delta)
    {
        return false;
    }

    public virtual bool OnDrag(Vector2 pos, Vector2 delta)
    {
        return false;
    }

    public virtual bool OnHold(Vector2 pos, float dur)
    {
        return false;
    }

    public virtual bool OnWheel(Vector2 pos, float delta)
    {
        return false;
    }

    public virtual bool OnPinch(float delta)
    {
        return false;
    }

    public virtual bool OnPinchPan(Vector2 delta)
    {
        return false;
    }

    public virtual bool OnDoubleTap()
    {
        return false;
    }

    public virtual bool OnDrop(UIEntity drop_ent)
    {
        return false;
    }

    /// <summary>
    /// Returns the entity that follows the finger once this one is dragged off (null: nothing).
    /// </summary>
    public virtual UIEntity OnPickup()
    {
        return null;
    }

    public virtual void OnCancelPickup(UIEntity drop_ent)
    {
    }

    public virtual void OnPickupUpdate()
    {
        if (OnPickupUpdateEvent != null)
        {
            OnPickupUpdateEvent(transform.position);
        }
    }

    public virtual bool AllowPickupOnDrag()
    {
        return false;
    }

    /// <summary>
    /// The nearest container above this entity, which takes its touches (a scrolling list).
    /// </summary>
    public UIContainer getParentContainer()
    {
        Transform t = transform.parent;
        while (t != null)
        {
            UIContainer c = t.GetComponent<UIContainer>();
            if (c != null)
            {
                return c;
            }
            t = t.parent;
        }
        return null;
    }

    protected void UpdateBoundingSize()
    {
        BoxCollider2D box = GetComponent<BoxCollider2D>();
        if (box != null)
        {
            boundingSize = box.size;
        }
    }

    /// <summary>
    /// Size in local units; update (or a size not known yet) measures it from the collider first.
    /// </summary>
    public Vector2 GetSize(bool update = false)
    {
        if (update || boundingSize == Vector2.zero)
        {
            UpdateBoundingSize();
        }
        return boundingSize;
    }

    /// <summary>
    /// World rect around the entity's position, scaled by its world scale.
    /// </summary>
    public Rect GetRect()
    {
        Vector3 scale = transform.lossyScale;
        Vector2 local = GetSize();
        Vector2 size = new Vector2(Mathf.Abs(local.x * scale.x), Mathf.Abs(local.y * scale.y));
        Vector3 pos = transform.position;
        return new Rect(pos.x - size.x * 0.5f, pos.y - size.y * 0.5f, size.x, size.y);
    }

    public bool IntersectRay(Ray ray)
    {
        return GetRect().Contains(new Vector2(ray.origin.x, ray.origin.y));
    }

    /// <summary>
    /// The first object named name below this entity, at any depth (null if none).
    /// </summary>
    public GameObject FindChild(string name)
    {
        return FindChild(transform, name);
    }

    private static GameObject FindChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
            {
                return child.gameObject;
            }
            GameObject found = FindChild(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public Vector3 GetLocalPosition()
    {
        return transform.localPosition;
    }

    public void SetPosX(float x)
    {
        Vector3 pos = transform.position;
        pos.x = x;
        transform.position = pos;
    }

    public void SetPosY(float y)
    {
        Vector3 pos = transform.position;
        pos.y = y;
        transform.position = pos;
    }

    public void Move(float dx, float dy)
    {
        Vector3 pos = transform.localPosition;
        pos.x += dx;
        pos.y += dy;
        transform.localPosition = pos;
    }
}
