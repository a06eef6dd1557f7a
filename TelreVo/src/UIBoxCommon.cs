/*
 * Keeps a list of UIEntity items cloned from the template itemObject and parented under this
 * container. Append and Insert clone the template or take a given entity, reset its pose to the
 * template's (or the anchor's) local position and scale, add it to the list and set dirty. Remove
 * and Clear destroy items. Pointer events go first to an optional UIScrollView on the same object
 * and then to the UIContainer base; only the scroll view's result is returned.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base class for UIBox
/// </summary>

public class UIBoxCommon : UIContainer
{
    /// <summary>
    /// Set by every list change and by SetDirty; in this class only SetViewRect clears it.
    /// </summary>
    public bool dirty { get; protected set; }

    protected List<UIEntity> _list = new List<UIEntity>();
    public UIEntity itemObject;
    public GameObject itemAnchor;
    public Transform itemAnchorTransform;
    protected UIScrollView scrollView;

    public override string debugName()
    {
        return "UIBoxCommon";
    }

    public override void Awake()
    {
        base.Awake();

        scrollView = GetComponent<UIScrollView>();

        // The template is hidden so it never shows as an item; clones start inactive too, which is
        // why Insert and Append activate them.
        if (itemObject != null)
            itemObject.SetActive(false);

        if (null != itemAnchor)
        {
            itemAnchorTransform = itemAnchor.transform;
        }
    }

    public virtual void Init()
    {

    }

    public virtual void Clear()
    {
        if (scrollView != null)
        {
            scrollView.Clear();
        }

        for (int i = 0; i < _list.Count; ++i)
        {
            var e = _list[i];
            // Deactivating first hides the item at once, since Destroy only takes effect at the
            // end of the frame.
            e.SetActive(false);
            GameObject.Destroy(e.gameObject);
        }
        _list.Clear();
    }

    protected Vector3 GetItemWorldPos()
    {
        if (itemObject == null)
        {
            return Vector3.zero;
        }

        // With an anchor the result is the anchor's world position moved by half the item's rect.
        // Example: rect 100 by 40 at anchor (10, 20, 0) gives (60, 40, 0).
        if (itemAnchor != null)
        {
            var rect = itemObject.GetRect();
            var basePos = itemAnchorTransform.position;
            return new Vector3(rect.width / 2f + basePos.x, rect.height / 2f + basePos.y, basePos.z);
        }
        else
        {
            return itemObject.transform.position;
        }
    }

    protected Vector3 GetItemLocalScale()
    {
        if (itemObject == null)
        {
            return Vector3.one;
        }

        return itemObject.transform.localScale;
    }

    protected Vector3 GetItemLocalPos()
    {
        if (itemObject == null)
        {
            return Vector3.zero;
        }

        if (itemAnchor != null)
        {
            // The anchor's local position takes precedence over the template's for new items.
            return itemAnchor.transform.localPosition;
        }

        return itemObject.transform.localPosition;
    }

    public void SetDirty()
    {
        dirty = true;
    }

    public virtual void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force = false)
    {
        dirty = false;
    }

    public virtual void OnChildrenMove(Vector2 pos)
    {
    }

    public virtual Vector2 GetFocusOffsetByIndex(int idx)
    {
        return Vector2.zero;
    }

    public int GetItemCount()
    {
        return _list.Count;
    }

    public virtual void Remove(int idx)
    {
        if (idx >= 0 && idx < _list.Count)
        {
            var e = _list[idx];
            _list.RemoveAt(idx);
            // Detaching first takes the item out of this transform's children right away, before
            // the deferred destroy.
            e.gameObject.transform.parent = null;
            GameObject.DestroyObject(e.gameObject);
            dirty = true;
        }
    }

    public virtual bool Remove(UIEntity e)
    {
        // Returns false for null or for an entity that is not in the list.
        if (e == null) return false;
        var index = _list.IndexOf(e);
        if (index == -1) return false;
        Remove(index);
        return true;
    }

    public virtual GameObject Insert(int index)
    {
        var go = GameObject.Instantiate(itemObject.gameObject) as GameObject;
        if (go != null)
        {
            var entity = go.GetComponent<UIEntity>();
            if (!entity)
            {
                // A clone without a UIEntity component is destroyed and null is returned.
                GameObject.DestroyObject(go);
                return null;
            }

            Insert(entity, index);
            return go;
        }

        return null;
    }
    public virtual void Insert(UIEntity e, int index)
    {
        var go = e.gameObject;
        go.transform.parent = this.transform;
        go.transform.localPosition = GetItemLocalPos();
        go.transform.localScale = GetItemLocalScale();
        go.transform.rotation = Quaternion.identity;
        go.SetActive(true);

        // index must lie between 0 and the item count; List.Insert throws otherwise, after the
        // object has already been reparented and activated.
        _list.Insert(index, e);

        dirty = true;
    }

    public virtual GameObject Append()
    {
        var go = GameObject.Instantiate(itemObject.gameObject) as GameObject;
        if (go != null)
        {
            var entity = go.GetComponent<UIEntity>();
            if (!entity)
            {
                GameObject.DestroyObject(go);
                return null;
            }

            Append(entity);
            return go;
        }

        return null;
    }

    public virtual void Append(UIEntity e)
    {
        var go = e.gameObject;
        go.transform.parent = this.transform;
        go.transform.localPosition = GetItemLocalPos();
        go.transform.localScale = GetItemLocalScale();   
        go.transform.rotation = Quaternion.identity;
        go.SetActive(true);

        _list.Add(e);

        dirty = true;
    }

    public virtual void ForEach(System.Action<UIEntity> func)
    {
        for (int i = 0; i < _list.Count; ++i)
        {
            var e = _list[i];
            func(e);
        }
    }

    public virtual void OnOrientationChanged()
    {
        for (int i = 0; i < _list.Count; ++i)
        {
            var entity = _list[i];
            if (entity != null)
            {
                entity.transform.rotation = Quaternion.identity;
            }
        }
    }

    public override bool OnDown(Vector2 pos)
    {
        var result = false;
        if (scrollView != null)
        {
            // The scroll view sees the press before the base forwards it to the target entity.
            result = scrollView.OnDown(pos);
        }

        base.OnDown(pos);
        return result;
    }

    public override bool OnUp(Vector2 pos, bool cancel, Vector2 delta)
    {
        var result = false;
        if (scrollView != null)
        {
            result = scrollView.OnUp(pos, cancel, delta);
        }

        base.OnUp(pos, cancel, delta);
        return result;
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta)
    {
        var result = false;
        if (scrollView != null)
        {
            result = scrollView.OnDrag(pos, delta);
        }

        base.OnDrag(pos, delta);

        return result;
    }

    public override bool OnWheel(Vector2 pos, float delta)
    {
        var result = false;
        if (scrollView != null)
        {
            result = scrollView.OnWheel(pos, delta);
        }

        base.OnWheel(pos, delta);

        return result;
    }

    public override void OnUpdate(float deltaT)
    {
        if (scrollView != null)
        {
            scrollView.OnUpdate(deltaT);
        }

        base.OnUpdate(deltaT);
    }
}
