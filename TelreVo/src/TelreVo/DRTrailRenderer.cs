/*
 * Leaves a fading trail behind the object. LateUpdate runs after movement each frame: it adds the
 * current position once the object has moved at least minVertexDistance, drops points older than
 * lifetime and rebuilds the mesh. Points are stored in world space and converted to this
 * transform's local space when the mesh is built, so the trail stays where the object has been.
 * Flush empties both the point list and the mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// A trail behind a moving object: the positions it passed during the last lifetime seconds,
	/// built each frame into a strip mesh coloured from colors[0] (head) to colors[2] (tail).
	/// </summary>
	public class DRTrailRenderer : MonoBehaviour
	{
		/// <summary>
		/// BuildMesh reads indices 0, 1 and 2, so the array must hold at least three colours.
		/// </summary>
		public Color[] colors = { Color.white, Color.white, Color.white };
		public float lifetime = 0.3f;
		public float width = 10f;
		/// <summary>
		/// A new point is added only after this much movement from the last point, so a still
		/// object adds none.
		/// </summary>
		public float minVertexDistance = 2f;
		public MeshFilter meshFilter;

		struct TrailPoint
		{
			public Vector3 position;
			public float time;
		}

		List<TrailPoint> points = new List<TrailPoint>();
		Mesh mesh;

		void Awake()
		{
			if (meshFilter == null)
				meshFilter = GetComponentInChildren<MeshFilter>();
			mesh = new Mesh();
			if (meshFilter != null)
				meshFilter.mesh = mesh;
		}

		/// <summary>Forgets the trail, so it starts again from the current position.</summary>
		public void Flush()
		{
			points.Clear();
			if (mesh != null)
			{
				mesh.vertices = new Vector3[0];
				mesh.triangles = new int[0];
			}
		}

		public void SetMeshLocalPosition(Vector3 localPosition)
		{
			if (meshFilter != null && meshFilter.transform != transform)
				meshFilter.transform.localPosition = localPosition;
		}

		void LateUpdate()
		{
			float now = Time.time;
			Vector3 p = transform.position;
			// Squared lengths are compared to avoid a square root. With a minimum distance of 2, a
			// move of at least 2 units (4 squared) adds a point. The first point is always added.
			if (points.Count == 0 || (points[points.Count - 1].position - p).sqrMagnitude >= minVertexDistance * minVertexDistance)
				points.Add(new TrailPoint { position = p, time = now });
			// Points are appended in time order, so the expired ones are all at the front and
			// removal stops at the first live point.
			while (points.Count > 0 && now - points[0].time > lifetime)
				points.RemoveAt(0);
			BuildMesh();
		}

		void BuildMesh()
		{
			if (mesh == null)
				return;
			int n = points.Count;
			if (n < 2)
			{
				mesh.vertices = new Vector3[0];
				mesh.triangles = new int[0];
				return;
			}
			Vector3[] vertices = new Vector3[n * 2];
			Color[] vertexColors = new Color[n * 2];
			int[] triangles = new int[(n - 1) * 6];
			for (int i = 0; i < n; ++i)
			{
				// The direction at a point is taken between its two neighbours. The first and last
				// points use themselves in place of the missing neighbour. Two equal neighbour
				// positions normalise to zero and give both side vertices the same position.
				Vector3 a = points[Mathf.Max(0, i - 1)].position;
				Vector3 b = points[Mathf.Min(n - 1, i + 1)].position;
				Vector3 dir = (b - a).normalized;
				Vector3 side = new Vector3(-dir.y, dir.x, 0f) * (width * 0.5f);
				// Vertices are in this transform's local space, while the points keep their world
				// positions.
				Vector3 c = transform.InverseTransformPoint(points[i].position);
				vertices[i * 2] = c - side;
				vertices[i * 2 + 1] = c + side;
				// t is 0 at the oldest point and 1 at the newest. With n = 5, point 0 gets
				// colors[2], point 2 gets colors[1] and point 4 gets colors[0], and the points
				// between are blended linearly.
				float t = (float)i / (n - 1);
				Color col = t > 0.5f ? Color.Lerp(colors[1], colors[0], (t - 0.5f) * 2f) : Color.Lerp(colors[2], colors[1], t * 2f);
				vertexColors[i * 2] = vertexColors[i * 2 + 1] = col;
				if (i < n - 1)
				{
					// Two triangles join the pair of vertices at point i to the pair at point i+1,
					// giving 6 indices per gap and (n-1)*6 in all.
					int k = i * 6;
					triangles[k] = i * 2;
					triangles[k + 1] = i * 2 + 1;
					triangles[k + 2] = i * 2 + 2;
					triangles[k + 3] = i * 2 + 1;
					triangles[k + 4] = i * 2 + 3;
					triangles[k + 5] = i * 2 + 2;
				}
			}
			mesh.vertices = vertices;
			mesh.colors = vertexColors;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
		}
	}
}
