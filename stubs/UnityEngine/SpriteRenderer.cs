// Stand-in for the Unity engine: SpriteRenderer.
namespace UnityEngine
{
	public sealed class SpriteRenderer : Renderer
	{
		static Material s_Default;

		public Sprite sprite;
		public Color color = Color.white;

		// Like Unity, a new sprite renderer draws with the shared default sprite material.
		public SpriteRenderer()
		{
			sharedMaterial = s_Default ?? (s_Default = new Material(Shader.Find("Sprites/Default")));
		}

		public override Bounds bounds
		{
			get { return sprite == null ? new Bounds(transform.position, Vector3.zero) : WorldBounds(sprite.bounds); }
		}
	}
}
