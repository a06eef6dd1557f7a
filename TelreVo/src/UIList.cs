/*
 * Lays out every child entity in _list as a single column or row. Each item is centered by its own
 * size, and consecutive items are separated by padding scaled into world units. SetViewRect places
 * the items, pushes the resulting content extent to the scroll view when one is attached, and
 * clears dirty. GetFocusOffsetByIndex gives the scroll offset that brings a chosen item to the
 * start of the list.
 */
using UnityEngine;

public class UIList : UIBoxCommon
{
    public float padding = 5.0f;
    public bool verticalAligned = true;

    public UIList()
    : base()
    {
    }

    public override string debugName()
    {
        return "UIList";
    }

    /// <summary>
    /// Items start at the top edge (vertical) or left edge (horizontal) of a non-empty view rect,
    /// shifted by cur_pos, and run downward or rightward. For example, with yMax 10, cur_pos.y 0,
    /// heights 2 and 3 and a world padding of 1: the first center is at 9, the next top edge is at
    /// 7, and the second center is at 5.5.
    /// </summary>
    public override void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force = false)
    {
        // Padding is multiplied by the lossy scale on the layout axis only, so it keeps its
        // on-screen size under parent scaling.
        float world_padding = padding * ( verticalAligned ? transform.lossyScale.y : transform.lossyScale.x );
        Vector3 anchor_pos = GetItemWorldPos();
        float init_x = anchor_pos.x + cur_pos.x;
        float init_y = anchor_pos.y + cur_pos.y;
        float init_z = anchor_pos.z;

        if ( view_rect.size != Vector2.zero )
        {
            if ( verticalAligned )
            {
                init_y = view_rect.yMax + cur_pos.y;
            }
            else
            {
                init_x = view_rect.xMin + cur_pos.x;
            }
        }

        for ( int i = 0; i < _list.Count; ++i )
        {
            UIEntity entity = _list[ i ];
            Vector2 size = entity.GetSize();

            Vector3 new_pos = new Vector3( init_x, init_y, init_z );
            if ( verticalAligned )
            {
                new_pos.y -= size.y * 0.5f;
            }
            else
            {
                new_pos.x += size.x * 0.5f;
            }

            entity.transform.position = new_pos;

            if ( verticalAligned )
            {
                init_y = init_y - size.y - world_padding;
            }
            else
            {
                init_x = init_x + size.x + world_padding;
            }
        }

        if ( scrollView != null )
        {
            // The extent runs from the first item's outer edge to the last item's outer edge, so
            // padding is included through the distance between their centers. The cross-axis size
            // is taken from the first item alone.
            Vector2 content_size = new Vector2( 0, 0 );
            if ( _list.Count > 0 )
            {
                Rect first = _list[ 0 ].GetRect();
                Rect last = _list[ _list.Count - 1 ].GetRect();
                if ( verticalAligned )
                {
                    content_size.x = first.width;
                    content_size.y = Mathf.Abs( last.center.y - first.center.y ) + last.height / 2 + first.height / 2;
                }
                else
                {
                    content_size.x = Mathf.Abs( last.center.x - first.center.x ) + last.width / 2 + first.width / 2;
                    content_size.y = first.height;
                }
            }

            scrollView.ContentSize = content_size;
        }

        dirty = false;
    }
    /// <summary>
    /// Needs a non-empty list, since _list[0] is always read; idx is clamped only from above.
    /// Vertically, the result is the distance from the first item's top edge to the chosen item's
    /// top edge. For example, first center 9 and height 2 against center 5.5 and height 3 gives 9 -
    /// 5.5 - 1.5 + 1 = 3.
    /// </summary>
    public override Vector2 GetFocusOffsetByIndex( int idx )
    {
        int safe_idx = Mathf.Min( idx, _list.Count - 1 );

        Rect first = _list[ 0 ].GetRect();
        Rect cur = _list[ safe_idx ].GetRect();
        if ( verticalAligned )
        {
            return new Vector2( 0, first.center.y - cur.center.y - cur.height / 2 + first.height / 2 );
        }
        else
        {
            return new Vector2( -( cur.center.x - first.center.x + first.width / 2 - cur.width / 2 ), 0 );
        }
    }
}
