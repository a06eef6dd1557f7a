// Stand-in for the Unity engine: BoxCollider2D.
namespace UnityEngine
{
	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public Vector2 center;

		public override Bounds bounds
		{
			get { return Physics2D.Transformed(transform, new Bounds(center, new Vector3(size.x, size.y, 0f))); }
		}
	}
}
