// Stand-in for the Unity engine: SpriteRenderer.
namespace UnityEngine
{
	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		// Like Unity, a sprite renderer starts with the default sprite material.
		public SpriteRenderer() { sharedMaterial = new Material(Shader.Find("Sprites/Default")); }

		public override Bounds bounds
		{
			get { return sprite == null ? new Bounds(transform.position, Vector3.zero) : WorldBounds(sprite.bounds); }
		}
	}
}
