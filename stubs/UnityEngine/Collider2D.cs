// Stand-in for the Unity engine: Collider2D.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}
}
