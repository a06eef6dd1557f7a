// Stand-in for the Unity engine: MeshRenderer.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				return f == null || f.m_Mesh == null ? base.bounds : WorldBounds(f.m_Mesh.bounds);
			}
		}
	}
}
