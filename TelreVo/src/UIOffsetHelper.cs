/// <summary>
/// Each helper applies one reversible vertical shift. Set moves its entity down by the offset and
/// remembers the amount; Reset moves the entity back by that amount. Set always undoes the previous
/// shift first, so repeated calls do not accumulate. The second class does the same for a
/// UITextMeshShadow.
/// </summary>
internal class UIOffsetYHelper
{
    public float v;
    public UIEntity e;
    public UIOffsetYHelper( UIEntity entity )
    {
        e                   = entity;
        v                   = 0;
    }
    public void Reset()
    {
        if ( e == null ) return;
        // A stored value of zero means no shift is applied, so there is nothing to undo.
        if ( v == 0 ) return;

        e.Move( 0.0f, v );
        v = 0;
    }
    public void Set( float offset )
    {
        Reset();

        if ( e == null ) return;

        v = offset;
        e.Move( 0.0f, -v );
    }
}

/////////////////////////////////////////////

internal class UITextMeshOffsetYHelper
{
    public float v;
    public UITextMeshShadow e;
    public UITextMeshOffsetYHelper( UITextMeshShadow entity )
    {
        e                   = entity;
        v                   = 0;
    }
    public void Reset()
    {
        if ( e == null ) return;
        if ( v == 0 ) return;

        e.Move( 0.0f, v );
        v = 0;
    }
    public void Set( float offset )
    {
        Reset();

        if ( e == null ) return;

        v = offset;
        e.Move( 0.0f, -v );
    }
}
