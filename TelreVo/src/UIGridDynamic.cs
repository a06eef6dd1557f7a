/*
 * Lays out items in lines of noOfItemPerLine cells; lines run down when verticalAligned and across
 * otherwise. SetViewRect places every item relative to the scroll offset. It gives an entity to
 * each item whose cell IsWithinView accepts, removes the entities of the others, and sizes
 * scrollView's content. GetFocusOffsetByIndex gives the scroll offset of an item's line.
 */
using UnityEngine;

/// <summary>
/// Grid of noOfItemPerLine cells a line whose entities exist only while their cell is in view, as
/// UIListDynamic does for a single line.
/// </summary>
public class UIGridDynamic : UIBoxCommonDynamic
{
    public int noOfItemPerLine = 1;

    public override void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force = false)
    {
        GetTemplateItemSize();
        float sc_x = transform.lossyScale.x;
        float sc_y = transform.lossyScale.y;
        // The cell step in world units is the item size plus padding, both scaled by the lossy
        // scale.
        float cell_x = _templateItemSize.x * sc_x + padding * sc_x;
        float cell_y = _templateItemSize.y * sc_y + padding * sc_y;
        // Clamped to 1 so that a zero or negative setting cannot divide by zero.
        int per_line = Mathf.Max(1, noOfItemPerLine);

        Vector3 ac = GetItemWorldPos();
        Vector2 origin = new Vector2(ac.x + cur_pos.x, ac.y + cur_pos.y);
        // With a sized view_rect, the grid starts at its top edge (vertical) or left edge, shifted
        // by the scroll; a zero-sized rect keeps the item anchor.
        if (view_rect.size != Vector2.zero)
        {
            if (verticalAligned)
                origin.y = view_rect.yMax + cur_pos.y;
            else
                origin.x = view_rect.xMin + cur_pos.x;
        }

        for (int i = 0; i < _itemList.Count; ++i)
        {
            DynamicItem item = _itemList[i];
            int line = i / per_line;
            int place = i % per_line;
            // Top-left of the cell along the scrolled axis, centre across it, as IsWithinView takes it.
            Vector2 pos = origin;
            if (verticalAligned)
            {
                pos.x += place * cell_x;
                pos.y -= line * cell_y;
            }
            else
            {
                pos.x += line * cell_x;
                pos.y -= place * cell_y;
            }

            // Stored without the scroll offset, so it stays fixed as the view scrolls.
            item.xy = pos - cur_pos;

            bool within = IsWithinView(pos, _templateItemSize.x * sc_x, _templateItemSize.y * sc_y, view_rect);
            if (within)
            {
                if (item.entity == null)
                    _CreateItem(item, i);
                else if (force)
                    OnCreateEntity(item.entity, i);

                if (item.entity != null)
                {
                    Vector3 new_pos = new Vector3(pos.x, pos.y, ac.z);
                    // Moves the entity from the cell's edge to its centre along the scrolled axis.
                    if (verticalAligned)
                        new_pos.y -= _templateItemSize.y * 0.5f * sc_y;
                    else
                        new_pos.x += _templateItemSize.x * 0.5f * sc_x;
                    item.entity.transform.position = new_pos;
                }
            }
            else if (item.entity != null)
            {
                _RemoveItem(item);
            }
        }

        if (scrollView != null)
        {
            // Ceiling division: 7 items at 3 per line make 3 lines with 3 places, while 2 items
            // make one line of 2.
            int lines = (_itemList.Count + per_line - 1) / per_line;
            int places = Mathf.Min(_itemList.Count, per_line);
            if (verticalAligned)
                scrollView.ContentSize = new Vector2(places * cell_x, lines * cell_y);
            else
                scrollView.ContentSize = new Vector2(lines * cell_x, places * cell_y);
        }

        dirty = false;
    }

    public override Vector2 GetFocusOffsetByIndex(int idx)
    {
        GetTemplateItemSize();
        // Negative indices count as 0. Vertical offsets grow in +y and horizontal ones in -x, one
        // whole cell per line.
        int line = Mathf.Max(0, idx) / Mathf.Max(1, noOfItemPerLine);
        if (verticalAligned)
            return new Vector2(0f, line * (_templateItemSize.y + padding) * transform.lossyScale.y);
        return new Vector2(-line * (_templateItemSize.x + padding) * transform.lossyScale.x, 0f);
    }
}
