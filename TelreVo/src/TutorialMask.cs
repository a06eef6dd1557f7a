/*
 * Dims the screen with a background and cuts see-through holes in it by drawing unmask-material
 * meshes: hex holes over board cells and circle holes over UI targets. Hex holes are made once per
 * board cell in a flat array, then only shown or hidden; their coordinates are also kept in a
 * list. RefreshUnMaskedBlocks reshapes each visible hex from that list so neighbouring holes join
 * and outer edges bulge. Circle holes come from a single lazily built template and are pooled by
 * reusing inactive copies. Turning the mask off hides every hole.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;

public class TutorialMask : MonoBehaviour
{
    #region assets
    public Material unMaskMaterial;
    /// <summary>
    /// Six corners at radius 0.5, starting at 60 degrees and stepping by -60 degrees, the same
    /// order AdjustMeshVerts rewrites.
    /// </summary>
    private static readonly Vector3[] HexMeshVertices = {
            new Vector3(0.25f, 0.433f, 0),
            new Vector3(0.5f, 0, 0),
            new Vector3(0.25f, -0.433f, 0),
            new Vector3(-0.25f, -0.433f, 0),
            new Vector3(-0.5f, 0, 0),
            new Vector3(-0.25f, 0.433f, 0),
        };
    /// <summary>
    /// Four triangles, (0,1,3), (1,2,3), (0,3,4) and (0,4,5), cover the hexagon from its six
    /// corners.
    /// </summary>
    private static readonly int[] HexMeshIndices = { 0, 1, 3, 1, 2, 3, 0, 3, 4, 0, 4, 5 };
    public GameObject bg;
    /// <summary>
    /// -60 degrees in radians, the angle between hex corners and directions.
    /// </summary>
    const float DirDeltaAngle = -1.0471976f;
    private Transform circleTemplate;
    /// <summary>
    /// One slot per board cell at index q * MaxRows + r, created on first use and never destroyed,
    /// only deactivated.
    /// </summary>
    private Transform[] unMaskedBlocks = new Transform[HexUtils.Columns * HexUtils.MaxRows];
    /// <summary>
    /// Coordinates of every hole added since the last clear, used for neighbour checks; Add does
    /// not filter duplicates.
    /// </summary>
    private List<HexCoord> unMaskedBlockCoords = new List<HexCoord>();
    private List<Transform> circleHighlights = new List<Transform>();
    #endregion

    /// <summary>
    /// Acts only on a state change; disabling also hides all hex and circle holes, so they must be
    /// set again after re-enabling.
    /// </summary>
    public void SetEnable(bool is_enabled)
    {
        if (bg.gameObject.activeSelf != is_enabled)
        {
            bg.gameObject.SetActive(is_enabled);
            if (!is_enabled)
                ClearAllHighlights();
        }
    }

    #region unmasked blocks
    /// <summary>
    /// Builds the hex on first request at the cell's world position with z zeroed, so later calls
    /// for the same cell reuse it.
    /// </summary>
    private Transform GetBlock(int q, int r)
    {
        if (unMaskedBlocks[q * HexUtils.MaxRows + r] == null)
        {
            Transform t = CreateHexMesh();
            t.parent = this.transform;
            t.gameObject.renderer.material = unMaskMaterial;
            Vector3 pos = HexUtils.HexToWorld(q, r);
            pos.z = 0f;
            t.localPosition = pos;
            t.gameObject.SetActive(true);
            unMaskedBlocks[q * HexUtils.MaxRows + r] = t;
        }
        return unMaskedBlocks[q * HexUtils.MaxRows + r];
    }

    /// <summary>
    /// Call after the hole set changes: shapes depend on neighbours, and adding a hole does not
    /// reshape it or the holes beside it.
    /// </summary>
    public void RefreshUnMaskedBlocks()
    {
        for (int i = 0; i < unMaskedBlocks.Length; ++i)
        {
            if (unMaskedBlocks[i] != null)
            {
                HexCoord hc = HexUtils.HexCoordFromIndex(i);
                GameObject go = unMaskedBlocks[i].gameObject;
                if (go.gameObject.activeSelf)
                {
                    AdjustMeshVerts(go.gameObject, HexUtils.Size * 1.5f, hc);
                }
            }
        }
    }

    /// <summary>
    /// Corner i lies between directions i and i-1. If both neighbours are holes it stays at Size;
    /// if neither is, it moves out to radius; if one is, it stays at Size but shifts by radius -
    /// Size toward the corner on the open side's far end, so the edge shared with the neighbour
    /// lines up.
    /// </summary>
    private void AdjustMeshVerts(GameObject game_obj, float radius, HexCoord blockHc)
    {
        MeshFilter mf = game_obj.GetComponent<MeshFilter>();
        Mesh mesh = mf.mesh;

        Vector3[] vertices = mesh.vertices;// default is pointy-topped
        for (int i = 0; i < 6; i++)
        {
            bool hasLeftNeighbour = this.HasNeighbour(blockHc, i);
            int prevIdx = (i + 5) % 6;
            bool hasRightNeighbour = this.HasNeighbour(blockHc, prevIdx);
            // For i = 1, rad_i is 0, so with no neighbours the corner lands at (radius, 0, 0) and
            // radius = 1.5 * Size widens the hole.
            float rad_i = DirDeltaAngle * (i - 1);
            float prevRad = DirDeltaAngle * (prevIdx - 1);
            float nextRad = DirDeltaAngle * ((i + 1) % 6 - 1);
            float cos_i = Mathf.Cos(rad_i);
            float sin_i = Mathf.Sin(rad_i);
            if (hasLeftNeighbour && hasRightNeighbour)
            {
                vertices[i] = new Vector3(HexUtils.Size * cos_i, HexUtils.Size * sin_i, 0f);
            }
            if (!hasLeftNeighbour && !hasRightNeighbour)
            {
                vertices[i] = new Vector3(radius * cos_i, radius * sin_i, 0f);
            }
            if (hasLeftNeighbour && !hasRightNeighbour)
            {
                float offRad = radius - HexUtils.Size;
                Vector3 offset = new Vector3(offRad * Mathf.Cos(prevRad), offRad * Mathf.Sin(prevRad), 0f);
                vertices[i] = new Vector3(HexUtils.Size * cos_i, HexUtils.Size * sin_i, 0) + offset;
            }
            if (!hasLeftNeighbour && hasRightNeighbour)
            {
                float offRad = radius - HexUtils.Size;
                Vector3 offset = new Vector3(offRad * Mathf.Cos(nextRad), offRad * Mathf.Sin(nextRad), 0f);
                vertices[i] = new Vector3(HexUtils.Size * cos_i, HexUtils.Size * sin_i, 0) + offset;
            }
        }

        mesh.vertices = vertices;
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Linear search of the coordinate list, so the cost grows with the number of holes.
    /// </summary>
    private bool HasNeighbour(HexCoord blockHc, int d)
    {
        HexCoord neighbourHc = HexUtils.GetNeighbour(blockHc, d);
        return unMaskedBlockCoords.IndexOf(neighbourHc) >= 0;
    }

    private Transform CreateHexMesh()
    {
        GameObject g = new GameObject("Hex", typeof(MeshRenderer));
        MeshFilter mf = g.AddComponent<MeshFilter>();
        Mesh m = new Mesh();
        m.vertices = HexMeshVertices;
        m.triangles = HexMeshIndices;
        mf.mesh = m;
        g.renderer.material = unMaskMaterial;
        return g.transform;
    }

    /// <summary>
    /// Records the coordinate and shows the hole; call RefreshUnMaskedBlocks afterward to reshape
    /// it and its neighbours.
    /// </summary>
    public void AddUnMaskedBlock(int q, int r)
    {
        unMaskedBlockCoords.Add(new HexCoord(q, r));
        var b = GetBlock(q, r);
        b.gameObject.SetActive(true);
    }

    public void SetUnMaskedBlocks(List<HexCoord> coords)
    {
        unMaskedBlockCoords.AddRange(coords);
        for (int i = 0; i < coords.Count; ++i)
        {
            var q = coords[i].q;
            var r = coords[i].r;
            var b = GetBlock(q, r);
            b.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Empties the coordinate list and hides the hex meshes while keeping them in the array for
    /// reuse.
    /// </summary>
    public void ClearUnMaskedBlocks()
    {
        unMaskedBlockCoords.Clear();

        for (int i = 0; i < unMaskedBlocks.Length; ++i)
        {
            if (unMaskedBlocks[i] != null)
            {
                GameObject b = unMaskedBlocks[i].gameObject;
                if (b.gameObject.activeSelf)
                {
                    b.SetActive(false);
                }
            }
        }
    }
    #endregion

    #region circle
    /// <summary>
    /// Reuses the first inactive circle, otherwise clones the template, which starts inactive; pos
    /// takes the mask's z and the mesh child is scaled by r, so r is the world radius of the unit
    /// circle.
    /// </summary>
    public GameObject SetCircleHighlight(Vector3 pos, float r, Transform attach_trans = null, bool update_scale = false)
    {
        if (circleTemplate == null)
            circleTemplate = CreateCircleMesh(100);

        GameObject b = null;
        for (int i = 0; i < circleHighlights.Count; ++i)
        {
            if (!circleHighlights[i].gameObject.activeSelf)
            {
                b = circleHighlights[i].gameObject;
                break;
            }
        }
        if (b == null)
        {
            b = Instantiate(circleTemplate.gameObject) as GameObject;
            circleHighlights.Add(b.transform);
        }

        b.SetActive(true);
        b.transform.parent = this.transform;
        pos.z = this.transform.position.z;
        b.transform.position = pos;
        b.transform.GetChild(0).localScale = new Vector3(r, r, r);

        UIAttachHighlight uah = b.GetComponent<UIAttachHighlight>();
        if (uah != null)
        {
            uah.attachTransform = attach_trans;
            uah.updateScale = update_scale;
        }

        return b;
    }

    public void ClearCircleHighlights()
    {
        for (int i = 0; i < circleHighlights.Count; ++i)
        {
            GameObject b = circleHighlights[i].gameObject;
            if (b.activeSelf)
            {
                b.SetActive(false);
            }
        }
    }
    #endregion

    public void ClearAllHighlights()
    {
        ClearUnMaskedBlocks();
        ClearCircleHighlights();
    }

    #region building block
    /// <summary>
    /// Fan of n triangles around a centre vertex on a unit circle, under a parent that carries
    /// UIAttachHighlight and sits on the Gui layer; it is returned inactive for use as a template.
    /// </summary>
    public Transform CreateCircleMesh(int n)
    {

        GameObject parentGo = new GameObject("CircleTrans");
        parentGo.transform.parent = this.transform;
        parentGo.transform.localPosition = Vector3.zero;

        GameObject g = new GameObject("Circle", typeof(MeshRenderer));
        MeshFilter mf = g.AddComponent<MeshFilter>();
        Mesh m = new Mesh();
        // vertice
        Vector3[] vertices = new Vector3[n + 1];
        vertices[0] = Vector3.zero;
        int[] indices = new int[n * 3];

        for (int i = 1; i <= n; i++)
        {
            // For n = 100, vertex i sits at (i - 1) * 3.6 degrees, starting with vertex 1 at angle
            // 0.
            float rad = (i - 1) / (float)(n) * (float)System.Math.PI * 2f;
            vertices[i] = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f);
            // The last triangle wraps back to vertex 1 to close the ring.
            indices[(i - 1) * 3] = i < n ? i + 1 : 1;
            indices[(i - 1) * 3 + 1] = i;
            indices[(i - 1) * 3 + 2] = 0;
        }

        m.vertices = vertices;
        m.triangles = indices;
        m.Optimize();
        m.RecalculateNormals();
        m.RecalculateBounds();
        mf.mesh = m;
        g.renderer.material = unMaskMaterial;
        g.transform.parent = parentGo.transform;
        g.transform.localPosition = Vector3.zero;
        parentGo.SetActive(false);
        parentGo.AddComponent<UIAttachHighlight>();
        GameUtils.ChangeLayer(parentGo, "Gui");

        return parentGo.transform;
    }
    #endregion
}
