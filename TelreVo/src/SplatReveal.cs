/*
 * Paints goo onto a mesh by raising per-vertex colour alpha around splat points, and can also push
 * vertices outward for a short wobble. Init must run first, because it copies the mesh's vertices
 * and colours into working arrays. AddSplat records a splat and arms the timer. Each Update then
 * grows every splat radius by 1000 units per second, reapplies Reveal, runs Deform while affectors
 * remain, and writes colours and vertices back to the mesh only when something changed. Once the
 * timer passes two seconds, the colours are handed to the goo manager's area and the component
 * disables itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class SplatReveal : MonoBehaviour
{
	public MeshFilter mf;
	private Mesh m;
	private MeshCollider mc;
	private Vector3 downPos;
	private Vector3 upPos;
	private Transform t;
	private Color[] currentCols;
	private Vector3[] verts;
	private Vector3[] modifiedVerts;
	private bool drag;
	private bool shift;
	private bool control;
	public GameObject gooSplash;
	private bool dirty;

	public AnimationCurve modCurve;
	public AnimationCurve radiusCurve;

	public float radiusDivisor;
	public float radiusMod = 1f;

	public float heightRatio;

	public bool deform;

	List<Vector3> splatOrigins = new List<Vector3>();

	List<float> splatRadii = new List<float>();

	public List<Vector3> affectors = new List<Vector3>();
	public List<float> affectorRadii = new List<float>();
	public List<float> affectorTimes = new List<float>();

	float timer = -1f;

	public void Init()
	{
		mf = GetComponent<MeshFilter>();
		m = mf.mesh;
		mc = gameObject.AddComponent<MeshCollider>();

		mc.sharedMesh = m;

		// verts keeps the untouched rest positions that Deform offsets from and ClearGoo restores.
		// modifiedVerts receives the deformed result.
		verts = new Vector3[m.vertexCount];
		m.vertices.CopyTo(verts, 0);

		modifiedVerts = new Vector3[m.vertexCount];
		m.vertices.CopyTo(modifiedVerts, 0);

		currentCols = new Color[m.vertexCount];
		m.colors.CopyTo(currentCols, 0);

		ClearGoo();
	}

	void Update()
	{
		if (timer < 0f)
			return;

		if (timer > 2f)
		{
			if (currentCols != null && currentCols.Length > 0)
			{
				Singleton<GooManager>.Instance.GetArea(TelreVo.Game.Shared.eAreaId.ABS_AREA01_00).UpdateColors(currentCols);

			}
			enabled = false;
		}
		timer += Time.deltaTime;

		for (int i = 0; i < splatOrigins.Count; i++)
		{
			// Splat radii keep growing; e.g. a 400-unit splat reaches 2400 after two seconds, so
			// the revealed area spreads until the component disables.
			splatRadii[i] += Time.deltaTime * 1000f;
			Reveal(splatOrigins[i], splatRadii[i]);
		}

		if (affectors.Count > 0)
			Deform();

		// The mesh arrays are reassigned at most once per frame, after all splats and affectors
		// have written into the working arrays.
		if (dirty)
		{
			m.colors = currentCols;
			m.vertices = modifiedVerts;
			dirty = false;
		}
	}

	private void Deform()
	{
		// Increment times
		for (int a = 0; a < affectorTimes.Count; a++)
			affectorTimes[a] += Time.deltaTime;

		// Vertices
		for (int a = 0; a < verts.Length; a++)
		{
			// Distances are measured in world space, so affector positions and radii are world
			// values, while offsets are added to local vertex positions.
			Vector3 worldVert = mf.transform.TransformPoint(verts[a]);

			// Count affectors
			int total = 0;
			// Each vertex's offset is modCurve at the normalised distance, times radiusCurve at
			// the affector's age, scaled by radius / radiusDivisor. Where affectors overlap, one
			// push is kept rather than summed: the existing push stays only if it is longer than
			// twice the new offset.
			Vector3 totalMod = Vector3.zero;

			// Affectors
			for (int i = 0; i < affectors.Count; i++)
			{
				Vector3 origin = affectors[i];
				float radius = affectorRadii[i];

				// Distance 
				if ((origin - worldVert).sqrMagnitude > radius * radius)
					continue;

				// Total
				total++;

				// Offset 
				float offset = modCurve.Evaluate((worldVert - origin).magnitude / radius) * radiusCurve.Evaluate(affectorTimes[i]) * radius / radiusDivisor;

				// Find biggest mod
				totalMod = totalMod.sqrMagnitude > (offset + offset) * (offset + offset) ? totalMod : (worldVert - origin).normalized * offset + Vector3.up * offset * heightRatio;
			}

			// Move vert by offset
			if (total > 0)
				modifiedVerts[a] = verts[a] + totalMod;
			else
				modifiedVerts[a] = verts[a];

			dirty = true;
		}

		// Remove complete affectors
		for (int i = 0; i < affectorTimes.Count; i++)
		{
			// Affectors expire once they are older than one second.
			if (affectorTimes[i] > 1f)
			{
				affectors.RemoveAt(i);
				affectorRadii.RemoveAt(i);
				affectorTimes.RemoveAt(i);
			}
		}
	}

	IEnumerator Reveal()
	{

		for (int i = 0; i < 25; i++)
		{
			int v = Random.Range(0, verts.Length);
			Vector3 pos = mf.transform.TransformPoint(verts[v]);
			float radius = (float)Random.Range(333, 666);


			// Only vertices inside this fixed world rectangle get a splash; a vertex outside it
			// just waits before the next attempt.
			if (pos.x >= 1000f &&
			    pos.x <= 5500f &&
			    pos.y >= -400f &&
			    pos.y <= 600f)
			{
				GameObject go = Instantiate(gooSplash, pos - Vector3.forward, Quaternion.identity) as GameObject;
				go.transform.localScale = new Vector3(radius / 250f, radius / 250f, 1f);
				go.SetActive(true);

				AddSplat(pos, radius);
			}

			yield return new WaitForSeconds(Random.Range(0, 0.1f));
		}

	}

	public void AddSplat(Vector3 pos, float radius)
	{
		// The splash visual is placed 10 units back along z and scaled by radius / 100.
		GameObject go = Instantiate(gooSplash, pos - Vector3.forward * 10f, Quaternion.identity) as GameObject;

		AudioUtils.FireCustomEvent("MapSlimeImpact");

		go.transform.localScale = new Vector3(radius / 100f, radius / 100f, 1f);
		go.SetActive(true);

		splatOrigins.Add(pos);
		splatRadii.Add(radius);
		Reveal(pos, radius);

		if (deform)
		{
			affectors.Add(pos);
			affectorRadii.Add(radius);
			affectorTimes.Add(0f);
		}

		// Arms or restarts the two-second window that Update runs in.
		timer = 0f;
	}

	public void ClearGoo()
	{
		StopCoroutine(Reveal());

		splatOrigins.Clear();
		splatRadii.Clear();

		affectors.Clear();
		affectorRadii.Clear();
		affectorTimes.Clear();

		// Clear
		for (int i = 0; i < currentCols.Length; i++)
		{
			// Only alpha is cleared, so colour RGB is kept; vertices are reset to their rest
			// positions.
			currentCols[i].a = 0f;
		}
		m.colors = currentCols;
		m.vertices = verts;
	}

	public void Reveal(Vector3 pos, float radius)
	{
		for (int i = 0; i < verts.Length; i++)
		{
			Vector3 worldVert = mf.transform.TransformPoint(verts[i]);
			if ((pos - worldVert).sqrMagnitude > radius * radius)
				continue;
			// Falloff example: at the centre the gain is 1, and a lerp factor of 2 forces alpha to
			// 1. At half radius the gain is 0.5, smoothstep leaves 0.5, squaring gives 0.25, so
			// alpha moves halfway to 1 on each call.
			float multGain = 1f - Mathf.Clamp01((pos - worldVert).magnitude / radius);
			multGain = Mathf.SmoothStep(0f, 1f, multGain);
			multGain *= multGain;
			currentCols[i].a = Mathf.Lerp(currentCols[i].a, 1f, multGain * 2f);
		}
		dirty = true;
	}
}
