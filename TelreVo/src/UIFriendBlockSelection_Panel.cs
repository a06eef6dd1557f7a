/*
 * Holds the friend list behind a dynamic scrolling list and hands each created entry its friend by
 * index. Callers fill the list through AddFriend. While an entry's click sequence runs, the
 * IsItemClick flag blocks dragging. The panel supplies the entry with the animation curves, the
 * ice block and smoke objects, and the HideButtons, StopScroll and Close calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;

public class UIFriendBlockSelection_Panel : UIListDynamic
{

    public bool IsItemClick { get; set; }
    public AnimationCurve posCurveX;
    public AnimationCurve posCurveY;
    public AnimationCurve rotationCurveZ;
    public AnimationCurve scaleCurve;
    public GameObject smokePuff;
    public SpriteRenderer iceBlock;

    List<Friend> sanitisedFriend;

    public override void Awake()
    {
        // The flag is cleared before base.Awake, and the friend list is created before Init runs.
        IsItemClick = false;
        base.Awake();

        sanitisedFriend = new List<Friend>();
        Init();

    }

    /// <summary>
    /// True when no friends have been added.
    /// </summary>
    public bool hasNoFriend
    {
        get{ return sanitisedFriend.Count == 0; }
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta)
    {
        // While an entry's click sequence runs, drags are refused and never reach the base list.
        if (IsItemClick)
        {
            return false;
        }
        return base.OnDrag(pos, delta);
    }

    public void AddFriend(Friend friend)
    {
        this.sanitisedFriend.Add(friend);
    }

    public override void OnCreateEntity(UIEntity entity, int idx)
    {
        UIFriendBlockSelection_Item item = entity as UIFriendBlockSelection_Item;
        if (null == item)
            return;
        // The base list's index is used directly as a position in sanitisedFriend; a null friend
        // leaves the entry unfilled.
        Friend friend = this.sanitisedFriend[idx];
        if (friend == null)
            return;
        item.OnCreate(this, friend, idx);
    }

    public override void OnRemoveEntity(UIEntity entity)
    {
        UIFriendBlockSelection_Item item = entity as UIFriendBlockSelection_Item;
        if (null == item)
            return;
        item.OnRemove();
    }

    public IEnumerator HideButtons(UIFriendBlockSelection_Item item)
    {
        // Walks the created entries backwards and skips the clicked one. Each other entry has the
        // rank 4 effects of both its character icons released and its collider disabled, and is
        // scaled to zero over 0.2 s.
        int i = this._itemList.Count - 1;
        while (i>= 0)
        {
            UIBoxCommonDynamic.DynamicItem n = _itemList[i]; 
            UIEntity _entity = n.entity;
            if (_entity != null && _entity != item)
            {
                UIFriendBlockSelection_Item subItem = _entity as UIFriendBlockSelection_Item;
                if (subItem != null)
                {
                    if (subItem.mainCharacter != null)
                    {
                        subItem.mainCharacter.RelaseRank4Vfx();
                    }

                    if (subItem.subCharacter != null)
                    {
                        subItem.subCharacter.RelaseRank4Vfx();
                    }
                }
                _entity.collider2D.enabled = false;
                StartCoroutine(TransformUtils.LocalScaleTo(_entity.gameObject.transform, _entity.gameObject.transform.localScale, Vector3.zero, 0.2f));
            }
            i--;
        }
        // The shrinks are started without waiting, so this single 0.2 second wait covers all of
        // them at once.
        yield return new WaitForSeconds(0.2f);
    }

    public void Close()
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
    }

    public void StopScroll()
    {
        this.scrollView.StopScroll();
    }
}
