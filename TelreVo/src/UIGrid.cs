using UnityEngine;

/// <summary>
/// Lays the items out in lines of noOfItemPerLine cells the size of the template item: rows that
/// grow downward when verticalAligned, else columns that grow to the right.
/// </summary>
public class UIGrid : UIBoxCommon
{
    public int noOfItemPerLine = 1;
    public Vector2 padding = new Vector2(5f, 5f);
    public bool verticalAligned = true;

    public override string debugName()
    {
        return "UIGrid";
    }

    /// <summary>
    /// Cell size and padding in world units.
    /// </summary>
    protected void GetCell(out Vector2 cell, out Vector2 pad)
    {
        Vector3 sc = transform.lossyScale;
        Vector2 size = Vector2.zero;
        if (itemObject != null)
            size = itemObject.GetSize();
        else if (_list.Count > 0)
            size = _list[0].GetSize();
        cell = new Vector2(size.x * sc.x, size.y * sc.y);
        pad = new Vector2(padding.x * sc.x, padding.y * sc.y);
    }

    protected int GetLineCount(int count)
    {
        int per_line = Mathf.Max(1, noOfItemPerLine);
        return (count + per_line - 1) / per_line;
    }

    /// <summary>
    /// Item i sits in line i / noOfItemPerLine at place i % noOfItemPerLine; the first line starts at
    /// the top (or left) edge of the view when there is one, else at the item anchor.
    /// </summary>
    public override void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force = false)
    {
        Vector2 cell, pad;
        GetCell(out cell, out pad);
        int per_line = Mathf.Max(1, noOfItemPerLine);

        Vector3 ac = GetItemWorldPos();
        float init_x = ac.x + cur_pos.x;
        float init_y = ac.y + cur_pos.y;
        if (view_rect.size != Vector2.zero)
        {
            if (verticalAligned)
                init_y = view_rect.yMax + cur_pos.y;
            else
                init_x = view_rect.xMin + cur_pos.x;
        }

        for (int i = 0; i < _list.Count; ++i)
        {
            int line = i / per_line;
            int place = i % per_line;
            Vector3 new_pos = new Vector3(init_x, init_y, ac.z);
            if (verticalAligned)
            {
                new_pos.x += place * (cell.x + pad.x);
                new_pos.y -= cell.y * 0.5f + line * (cell.y + pad.y);
            }
            else
            {
                new_pos.x += cell.x * 0.5f + line * (cell.x + pad.x);
                new_pos.y -= place * (cell.y + pad.y);
            }
            _list[i].transform.position = new_pos;
        }

        if (scrollView != null)
        {
            int lines = GetLineCount(_list.Count);
            int places = Mathf.Min(_list.Count, per_line);
            Vector2 along = new Vector2(lines * cell.x + Mathf.Max(0, lines - 1) * pad.x, lines * cell.y + Mathf.Max(0, lines - 1) * pad.y);
            Vector2 across = new Vector2(places * cell.x + Mathf.Max(0, places - 1) * pad.x, places * cell.y + Mathf.Max(0, places - 1) * pad.y);
            scrollView.ContentSize = verticalAligned ? new Vector2(across.x, along.y) : new Vector2(along.x, across.y);
        }

        dirty = false;
    }

    /// <summary>
    /// Scroll offset that brings the line of item idx to the top (or left) of the view.
    /// </summary>
    public override Vector2 GetFocusOffsetByIndex(int idx)
    {
        Vector2 cell, pad;
        GetCell(out cell, out pad);
        int line = Mathf.Max(0, idx) / Mathf.Max(1, noOfItemPerLine);
        if (verticalAligned)
            return new Vector2(0f, line * (cell.y + pad.y));
        return new Vector2(-line * (cell.x + pad.x), 0f);
    }
}
