// Stand-in for the Unity engine: SpriteRenderer.
namespace UnityEngine
{
	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		public override Bounds bounds
		{
			get { return sprite == null ? new Bounds(transform.position, Vector3.zero) : WorldBounds(sprite.bounds); }
		}
	}
}
