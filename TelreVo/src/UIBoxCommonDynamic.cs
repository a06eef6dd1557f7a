/*
 * Virtualized list: _itemList holds one DynamicItem slot per logical item, with a size and an xy
 * offset, and only slots that are in view need a live entity. Append, Insert and Init add empty
 * slots sized from the template. _CreateItem fills a slot from the pool, or clones the template,
 * and raises evOnCreateEntity with the slot index; _RemoveItem empties a slot, raises
 * evOnRemoveEntity and returns the object to the pool. OnChildrenMove sets dirty when any slot's
 * visibility no longer matches whether it has an entity. The base _list is not used by these
 * overrides.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UIBoxCommonDynamic
/// 
/// Keeps a list of item slots and creates entities for them
/// from a pool while they are within the view.
/// </summary>

public class UIBoxCommonDynamic : UIBoxCommon
{
    public class DynamicItem
    {
        public UIEntity entity;
        public Vector2 size = Vector2.zero;
        public Vector2 xy = Vector2.zero;
    }

    public bool IsFixedSize = false;
    protected Vector2 _templateItemSize = Vector2.zero;
    public int InitItemNumber = 0;

    public float padding = 5f;
    public bool verticalAligned = true;

    public delegate void CreateEntityEventHandler(UIEntity ent, int idx);
    public CreateEntityEventHandler evOnCreateEntity;

    public delegate void RemoveEntityEventHandler(UIEntity ent);
    public RemoveEntityEventHandler evOnRemoveEntity;

    protected List<DynamicItem> _itemList = new List<DynamicItem>();

    //  object pool
    protected Queue<GameObject> pool = new Queue<GameObject>();
    /// <summary>
    /// A negative size means the pool is unbounded.
    /// </summary>
    protected int poolSize = -1;

    public override void Awake()
    {
        base.Awake();
        GetTemplateItemSize();
    }

    public void ClearPool()
    {
        while (true)
        {
            if (pool.Count == 0)
                break;
            var go = pool.Dequeue();
            Destroy(go.gameObject);
        }
    }

    public override void Clear()
    {
        if (scrollView != null)
        {
            scrollView.Clear();
        }

        // Live entities are destroyed here rather than pooled, and the pool itself is emptied
        // afterwards.
        foreach (var p in _itemList)
        {
            var e = p.entity;
            if (e == null) continue;

            OnRemoveEntity(e);

            Destroy(e.gameObject);
        }
        _itemList.Clear();

        ClearPool();
    }

    private void OnDestroy()
    {
        ClearPool();
    }


    public virtual void OnCreateEntity(UIEntity entity, int idx)
    {
        if (evOnCreateEntity != null)
        {
            evOnCreateEntity(entity, idx);
        }
    }

    public virtual void OnRemoveEntity(UIEntity entity)
    {
        if (evOnRemoveEntity != null)
        {
            evOnRemoveEntity(entity);
        }
    }

    public override void Remove(int idx)
    {
        if (idx >= 0 && idx < _itemList.Count)
        {
            var n = _itemList[idx];
            
            if (n.entity != null)
            {
                _RemoveItem(n);
            }
            
            _itemList.Remove(n);
            dirty = true;
        }
    }

    public override bool Remove(UIEntity e)
    {
        if (e == null) return false;
        var n = _itemList.Find(item => item.entity == e);
        if (n == null) return false;
        var index = _itemList.IndexOf(n);
        Remove(index);
        return true;
    }

    public override GameObject Append()
    {
        // The entity argument is ignored: only an empty slot is added, and no GameObject is
        // returned.
        Append(null);
        return null;
    }

    public override void Append(UIEntity e)
    {
        var item = new DynamicItem();

        // The template size is measured once and cached; while it is still zero, it is measured
        // again on each call.
        GetTemplateItemSize();

        item.entity = null;
        item.size = _templateItemSize;
        _itemList.Add(item);

        dirty = true;
    }

    public override GameObject Insert(int index)
    {
        Insert(null, index);
        return null;
    }

    public override void Insert(UIEntity e, int index)
    {
        var item = new DynamicItem();

        GetTemplateItemSize();

        item.entity = null;
        item.size = _templateItemSize;
        _itemList.Insert(index, item);

        dirty = true;
    }

    protected void _RemoveItem(DynamicItem n)
    {
        if (n.entity == null) return;

        // Listeners are notified before the object is hidden, moved to z -10000 and pooled.
        GuiManager.Instance.OnActiveEntityRemoved(n.entity);
        OnRemoveEntity(n.entity);
        n.entity.transform.parent = null;
        n.entity.gameObject.SetActive(false);
        n.entity.transform.position = new Vector3(0f, 0f, -10000f);
        
        // Example: poolSize 3 with 3 objects already queued means this object is destroyed instead
        // of pooled.
        if (poolSize < 0 || pool.Count < poolSize)
        {
            pool.Enqueue(n.entity.gameObject);
        }
        else
        {
            GameObject.Destroy(n.entity.gameObject);
        }
        
        n.entity = null;
    }

    protected void _CreateItem(DynamicItem n, int i)
    {
        // No-op for a slot that already has an entity.
        if (n.entity != null) return;

        var go = GetItemFromPool();

        var entity = go.GetComponent<UIEntity>();
        if (entity == null) return;

        entity.SetActive(true);

        OnCreateEntity(entity, i);
        n.entity = entity;

        // Without fixed size the slot is measured after OnCreateEntity, so content set by the
        // handler counts.
        if (!IsFixedSize)
            n.size = n.entity.GetSize();
    }

    private GameObject GetItemFromPool()
    {
        GameObject go = null;
        if (pool.Count > 0)
        {
            go = pool.Dequeue();
        }
        else
        {
            go = GameObject.Instantiate(itemObject.gameObject) as GameObject;
        }
        
        // Pooled objects go under the template's parent, not necessarily this transform as in the
        // base Append.
        go.transform.parent = itemObject.transform.parent;
        go.transform.localPosition = GetItemLocalPos();
        go.transform.localScale = GetItemLocalScale();
        go.transform.rotation = Quaternion.identity;

        return go;
    }

    protected bool IsWithinView(Vector2 offset, float s_x, float s_y, Rect view_rect)
    {
        if (this.verticalAligned)
        {
            // The margins are uneven: half an item on one side, one and a half on the other.
            // Example: view y from 0 to 400, scaled height 40: offset 430 gives 430 - 60 = 370, in
            // view; offset -25 gives -25 + 20 = -5 below 0, out of view.
            if (offset.y + s_y * 0.5f < view_rect.yMin || offset.y - s_y * 1.5f > view_rect.yMax) return false;
        }
        else
        {
            if (offset.x + s_x * 1.5f < view_rect.xMin || offset.x - s_x * 0.5f > view_rect.xMax) return false;
        }

        return true;
    }

    public override void OnChildrenMove(Vector2 pos)
    {
        // Skipped once dirty is set, since one mismatch is enough until the flag is cleared.
        if ((scrollView != null) && !dirty)
        {
            dirty = CheckViewRect(pos, scrollView.GetClippingRect());
        }
    }

    protected bool CheckViewRect(Vector2 cur_pos, Rect view_rect)
    {
        // Slot sizes are multiplied by this box's lossy scale before the view test.
        var s_x = base.transform.lossyScale.x;
        var s_y = base.transform.lossyScale.y;

        var pt = Vector2.zero;
        for (int i = 0; i < _itemList.Count; ++i)
        {
            var n = _itemList[i];

            // Each slot's xy is shifted by the current scroll position.
            pt = n.xy + cur_pos;

            var is_within = this.IsWithinView(pt, n.size.x * s_x, n.size.y * s_y, view_rect);
            if (is_within)
            {
                if (n.entity == null)
                {
                    // Returns at the first mismatch: a visible slot without an entity, or a hidden
                    // one that still has one.
                    return true;
                }
            }
            else
            {
                if (n.entity != null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public UIEntity GetEntityByIndex(int idx)
    {
        if (idx < 0 || idx >= _itemList.Count) return null;
        return _itemList[idx].entity;
    }

    protected void GetTemplateItemSize()
    {
        // A zero size means not yet measured.
        if (itemObject != null && _templateItemSize == Vector2.zero)
        {
            _templateItemSize = itemObject.GetSize();
        }
    }

    public override void Init()
    {
        GetTemplateItemSize();
        _itemList.Clear();
        // Existing slots are replaced by InitItemNumber empty slots, all with the template size.
        for (int i = 0, l = InitItemNumber; i < l; ++i)
        {
            var item = new DynamicItem();
            item.size = _templateItemSize;
            _itemList.Add(item);
        }

        dirty = true;
    }
}
