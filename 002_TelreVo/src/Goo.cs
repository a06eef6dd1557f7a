using UnityEngine;
using System.Collections;

/// <summary>
/// Goo over an area map, drawn as the alpha of the mesh's vertex colours: 1 where the goo lies, 0
/// where the map shows. It registers with GooManager under its area; cleared stages wipe it away
/// around their buttons.
/// </summary>
public class Goo : MonoBehaviour
{
	public MeshFilter mf;
	public float clearRadius = 600f;
	public float clearDuration = 1f;

	private Mesh m;
	private Vector3[] verts;
	private Color[] currentCols;

	void Awake()
	{
		if (mf == null)
			mf = GetComponent<MeshFilter>();
		if (mf != null)
		{
			m = mf.mesh;
			verts = m.vertices;
			currentCols = new Color[m.vertexCount];
			// A mesh without colours starts all white and fully covered.
			for (int i = 0; i < currentCols.Length; i++)
				currentCols[i] = (i < m.colors.Length) ? m.colors[i] : Color.white;
		}

		UIAreaMap areaMap = GetComponentInParent<UIAreaMap>();
		if (areaMap != null)
			Singleton<GooManager>.Instance.AddArea(areaMap.areaId, this);
	}

	private void Apply()
	{
		if (m != null)
			m.colors = currentCols;
	}

	public void ClearGoo()
	{
		if (currentCols == null) return;

		for (int i = 0; i < currentCols.Length; i++)
			currentCols[i].a = 0f;
		Apply();
	}

	/// <summary>
	/// Covers the map within radius of the vertical line at world x.
	/// </summary>
	public void FillGooAlongX(float x, float radius)
	{
		if (verts == null) return;

		for (int i = 0; i < verts.Length; i++)
		{
			float d = Mathf.Abs(mf.transform.TransformPoint(verts[i]).x - x);
			if (d > radius)
				continue;
			currentCols[i].a = Mathf.Max(currentCols[i].a, 1f - d / radius);
		}
		Apply();
	}

	public void UpdateColors(Color[] cols)
	{
		if (currentCols == null || cols == null) return;

		System.Array.Copy(cols, currentCols, Mathf.Min(cols.Length, currentCols.Length));
		Apply();
	}

	/// <summary>
	/// Wipes the goo around a stage button, at once or spreading over clearDuration.
	/// </summary>
	public void InitGoo(UIStageButton button, bool animate)
	{
		if (verts == null || button == null) return;

		if (animate && gameObject.activeInHierarchy)
			StartCoroutine(ClearAround(button.transform.position));
		else
			Wipe(button.transform.position, clearRadius);
	}

	private IEnumerator ClearAround(Vector3 pos)
	{
		float t = 0f;
		while (t < clearDuration)
		{
			t += Time.deltaTime;
			Wipe(pos, clearRadius * Mathf.Clamp01(t / clearDuration));
			yield return null;
		}
	}

	private void Wipe(Vector3 pos, float radius)
	{
		for (int i = 0; i < verts.Length; i++)
		{
			Vector3 v = mf.transform.TransformPoint(verts[i]);
			v.z = pos.z;
			if ((v - pos).sqrMagnitude <= radius * radius)
				currentCols[i].a = 0f;
		}
		Apply();
	}
}
