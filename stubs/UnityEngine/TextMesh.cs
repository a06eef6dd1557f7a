// Stand-in for the Unity engine: TextMesh.
namespace UnityEngine
{
	/// <summary>
	/// Only the settings are kept here, while Unity also builds the text's mesh.
	/// </summary>
	[RequireComponent(typeof(MeshRenderer))]
	public sealed class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public float characterSize = 1f;
		public int fontSize;
		public TextAnchor anchor;
		public FontStyle fontStyle;
		public Color color = Color.white;
		public TextAlignment alignment;
		public float lineSpacing = 1f;
	}
}
