/*
 * GooNode pairs a position with a radius, and UIMapClickable is a button that holds a list of
 * them, appended by AddGooNode. In the editor it marks the top-left corner of its collider with a
 * checkmark icon when it has nodes and a crossmark when it has none.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GooNode {
    public Vector3 pos;
    public float radius;

    public GooNode(Vector3 p, float r) {
        this.pos = p;
        this.radius = r;        
    }
}

public class UIMapClickable : UIButton  {
    public List<GooNode> gooNodes = new List<GooNode>();

    public void AddGooNode(Vector3 pos, float r) {
        gooNodes.Add(new GooNode(pos, r));
    }

    void OnDrawGizmos()
    {
        // For a collider 2 wide and 1 tall, the icon sits 1 unit left of and 0.5 units above the
        // transform.
        if (gooNodes.Count > 0)
            Gizmos.DrawIcon(transform.position - Vector3.right * collider2D.bounds.size.x/2 + Vector3.up * collider2D.bounds.size.y/2, "Checkmark.psd", false);
        else
            Gizmos.DrawIcon(transform.position - Vector3.right * collider2D.bounds.size.x/2 + Vector3.up * collider2D.bounds.size.y/2, "Crossmark.psd", false);
    }

    public virtual string GetNodeId()
    {
        // Returns an empty string unless a subclass overrides it.
        return "";
    }
}
