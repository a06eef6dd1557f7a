// Stand-in for the Unity engine: MeshFilter.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		internal Mesh m_Mesh;

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
					m_Mesh = new Mesh();
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}
}
