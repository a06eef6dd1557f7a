// Stand-in for the Unity engine: Physics2D (rays against the boxes of enabled 2D colliders).
namespace UnityEngine
{
	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			return Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity);
		}

		// Among the hits at the same distance, the one nearest the camera (lowest z) wins.
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
		{
			RaycastHit2D hit = new RaycastHit2D();
			float best = float.PositiveInfinity, bestZ = float.PositiveInfinity;
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				float z = c.transform.position.z;
				if (z < minDepth || z > maxDepth)
					continue;
				float d;
				if (!RayBox(origin, direction, c.bounds, 2, out d) || d > distance)
					continue;
				if (d < best || (d == best && z < bestZ))
				{
					best = d;
					bestZ = z;
					hit.m_Collider = c;
					hit.m_Point = origin + direction.normalized * d;
				}
			}
			return hit;
		}

		// Distance along a ray (or a point test for a zero direction) to a box, in the first dims axes.
		internal static bool RayBox(Vector3 origin, Vector3 direction, Bounds box, int dims, out float distance)
		{
			Vector3 min = box.min, max = box.max;
			float tmin = 0f, tmax = float.PositiveInfinity;
			for (int i = 0; i < dims; i++)
			{
				if (direction[i] == 0f)
				{
					if (origin[i] < min[i] || origin[i] > max[i])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
				tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
				tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
			}
			distance = tmin * (dims == 2 ? new Vector2(direction.x, direction.y).magnitude : direction.magnitude);
			return tmin <= tmax;
		}

		// The world box around a local box, through a transform.
		internal static Bounds Transformed(Transform t, Bounds local)
		{
			Vector3 c = local.center, e = local.extents;
			Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}
	}
}
