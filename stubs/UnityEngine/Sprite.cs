// Stand-in for the Unity engine: Sprite.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit = 100f;

		public Texture2D texture { get { return m_Texture; } }
		public Rect textureRect { get { return m_Rect; } }
		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
				Vector3 center = new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f);
				return new Bounds(center, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			// Any rect is accepted here, while Unity rejects a rect outside the texture and
			// returns null.
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = pivot;
			s.m_PixelsPerUnit = pixelsPerUnit;
			if (texture != null)
				s.name = texture.name;
			return s;
		}
	}
}
