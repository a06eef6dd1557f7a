// Stand-in for the Unity engine: Physics (rays against collider bounds).
namespace UnityEngine
{
	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float best = distance;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled)
					continue;
				float d;
				// Only bounding boxes are tested here, unlike Unity, which tests each collider's
				// real shape.
				if (Physics2D.RayBox(ray.origin, ray.direction, c.bounds, 3, out d) && d <= best)
				{
					best = d;
					hitInfo.m_Collider = c;
				}
			}
			return hitInfo.m_Collider != null;
		}
	}
}
