/*
 * Forwards pointer events to one child entity chosen with SetTarget. The target stays valid until
 * SetTarget, a release or a drop, or until a drag moves more than dragThreshold from the press
 * point. Down, drag, wheel, hold and tap reach only a valid target; up and drop reach any target,
 * then clear it.
 */
using UnityEngine;

/// <summary>
/// Container
/// 
/// </summary>

public class UIContainer : UIEntity
{
    [System.NonSerialized]
    protected UIEntity targetEntity;
    protected bool isTargetValid = false;
    protected Vector2 downPos;

    protected float dragThreshold = 15f;

    public override bool OnTap(Vector2 pos)
    {
        bool result = false;
        if (targetEntity != null && isTargetValid)
        {
            result = targetEntity.OnTap(pos);
        }
        return result;
    }

    public void SetTarget(UIEntity target)
    {
        isTargetValid = false;

        if (target == null)
        {
            targetEntity = null;
        }
        else
        {
            // The container cannot target itself; that case leaves no target.
            if (gameObject != target.gameObject)
            {
                targetEntity = target;
                isTargetValid = true;
            }
            else
            {
                targetEntity = null;
            }
        }
    }

    public override bool OnDown(Vector2 pos)
    {
        bool result = false;
        if (targetEntity != null && isTargetValid)
        {
            result = targetEntity.OnDown(pos);
        }

        // The press point is stored even when no target takes the event.
        downPos = pos;

        return result;
    }

    public override bool OnUp(Vector2 pos, bool cancel, Vector2 delta)
    {
        bool result = false;
        if (targetEntity != null)
        {
            // An invalidated target still gets the release, marked as cancelled, so it can end its
            // press state.
            result = targetEntity.OnUp(pos, cancel || !isTargetValid, delta);
            targetEntity = null;
        }
        isTargetValid = false;

        return result;
    }

    public override bool OnDrop(UIEntity drop_ent)
    {
        bool result = false;
        if (targetEntity != null)
        {
            result = targetEntity.OnDrop(drop_ent);
            targetEntity = null;
        }
        isTargetValid = false;

        return result;
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta)
    {
        bool result = false;
        if (targetEntity != null && isTargetValid)
        {
            result = targetEntity.OnDrag(pos, delta);

            // invalidate this entity if dragged
            if (Mathf.Abs(pos.x - downPos.x) > dragThreshold || Mathf.Abs(pos.y - downPos.y) > dragThreshold)
            {
                isTargetValid = false;
            }
        }

        return result;
    }

    public override bool OnWheel(Vector2 pos, float delta)
    {
        bool result = false;
        if (targetEntity != null && isTargetValid)
        {
            result = targetEntity.OnWheel(pos, delta);
        }

        return result;
    }

    public override bool OnHold(Vector2 pos, float dur)
    {
        bool result = false;
        if (targetEntity != null && isTargetValid)
        {
            result = targetEntity.OnHold(pos, dur);
        }
        return result;
    }
}
