// Stand-in for the Unity engine: RaycastHit2D.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		internal Collider2D m_Collider;
		internal Vector2 m_Point;

		public Collider2D collider { get { return m_Collider; } }
		public Vector2 point { get { return m_Point; } }
	}
}
