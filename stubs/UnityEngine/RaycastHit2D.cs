// Stand-in for the Unity engine: RaycastHit2D.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		internal Collider2D m_Collider;
		internal Vector2 m_Point;

		public Collider2D collider { get { return m_Collider; } }
		public Vector2 point { get { return m_Point; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
	}
}
