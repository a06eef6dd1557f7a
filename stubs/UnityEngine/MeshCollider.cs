// Stand-in for the Unity engine: MeshCollider (hit through its mesh's bounds).
namespace UnityEngine
{
	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		public override Bounds bounds
		{
			get { return sharedMesh == null ? base.bounds : Physics2D.Transformed(transform, sharedMesh.bounds); }
		}
	}
}
