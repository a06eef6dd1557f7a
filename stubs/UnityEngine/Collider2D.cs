// Stand-in for the Unity engine: Collider2D.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		/// <summary>
		/// Zero-size here, unlike Unity's shape bounds.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}
}
