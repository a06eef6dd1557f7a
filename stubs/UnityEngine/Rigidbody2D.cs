// Stand-in for the Unity engine: Rigidbody2D (state only; no simulation).
namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public float gravityScale = 1f;
		public Vector2 velocity;
		public float angularVelocity;
	}
}
