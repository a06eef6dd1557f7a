// Stand-in for the Unity engine: RaycastHit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Collider collider { get { return m_Collider; } }
	}
}
