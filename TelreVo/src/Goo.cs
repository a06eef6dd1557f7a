using UnityEngine;
using System.Collections;
using TelreVo.Game.Shared;

/// <summary>
/// The goo overlay of an area on the world map: a mesh whose vertex alpha shows where the goo
/// lies (1 covered, 0 clear). It registers itself with the GooManager under its area.
/// </summary>
public class Goo : MonoBehaviour
{
	public eAreaId areaId;
	public MeshFilter mf;
	public float clearRadius = 600f;
	public float clearDuration = 1f;

	private Color[] currentCols;

	void Awake()
	{
		if (mf == null)
		{
			mf = GetComponent<MeshFilter>();
		}
		Singleton<GooManager>.Instance.AddArea(areaId, this);
	}

	private Color[] Colors
	{
		get
		{
			if (currentCols == null || currentCols.Length != mf.mesh.vertexCount)
			{
				currentCols = new Color[mf.mesh.vertexCount];
				mf.mesh.colors.CopyTo(currentCols, 0);
			}
			return currentCols;
		}
	}

	/// <summary>
	/// Hides all the goo; only the alpha is reset, the vertex colours stay.
	/// </summary>
	public void ClearGoo()
	{
		Color[] cols = Colors;
		for (int i = 0; i < cols.Length; i++)
		{
			cols[i].a = 0f;
		}
		mf.mesh.colors = cols;
	}

	/// <summary>
	/// Covers with goo the band of the mesh within radius of x (world units).
	/// </summary>
	public void FillGooAlongX(float x, float radius)
	{
		Color[] cols = Colors;
		Vector3[] verts = mf.mesh.vertices;
		for (int i = 0; i < verts.Length; i++)
		{
			if (Mathf.Abs(mf.transform.TransformPoint(verts[i]).x - x) <= radius)
			{
				cols[i].a = 1f;
			}
		}
		mf.mesh.colors = cols;
	}

	/// <summary>
	/// Takes over the colours that a splat reveal ended with.
	/// </summary>
	public void UpdateColors(Color[] colors)
	{
		currentCols = (Color[])colors.Clone();
		mf.mesh.colors = currentCols;
	}

	/// <summary>
	/// Wipes the goo around a stage button, at once or spreading over clearDuration.
	/// </summary>
	public void InitGoo(UIStageButton button, bool animate)
	{
		if (button == null) return;

		if (animate && gameObject.activeInHierarchy)
		{
			StartCoroutine(ClearAround(button.transform.position));
		}
		else
		{
			Wipe(button.transform.position, clearRadius);
		}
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
		Color[] cols = Colors;
		Vector3[] verts = mf.mesh.vertices;
		for (int i = 0; i < verts.Length; i++)
		{
			Vector3 v = mf.transform.TransformPoint(verts[i]);
			v.z = pos.z;
			if ((v - pos).sqrMagnitude <= radius * radius)
			{
				cols[i].a = 0f;
			}
		}
		mf.mesh.colors = cols;
	}
}
