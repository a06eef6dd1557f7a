// Stand-in for the Unity engine: Collider.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}
}
