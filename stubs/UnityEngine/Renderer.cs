// Stand-in for the Unity engine: Renderer (keeps materials and property blocks; draws nothing).
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_SharedMaterial;
		bool m_Instanced;
		MaterialPropertyBlock m_Block;

		public bool enabled = true;

		public Material sharedMaterial
		{
			get { return m_SharedMaterial; }
			set { m_SharedMaterial = value; m_Instanced = false; }
		}

		// Like Unity, the first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!m_Instanced && m_SharedMaterial != null)
				{
					m_SharedMaterial = new Material(m_SharedMaterial);
					m_SharedMaterial.name += " (Instance)";
					m_Instanced = true;
				}
				return m_SharedMaterial;
			}
			set { m_SharedMaterial = value; m_Instanced = true; }
		}

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_Textures.Clear();
			if (m_Block != null)
				foreach (var p in m_Block.m_Textures)
					dest.m_Textures[p.Key] = p.Value;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_Block = new MaterialPropertyBlock();
			if (properties != null)
				foreach (var p in properties.m_Textures)
					m_Block.m_Textures[p.Key] = p.Value;
		}

		// The world box around a local box, through this transform.
		internal Bounds WorldBounds(Bounds local)
		{
			return Physics2D.Transformed(transform, local);
		}
	}
}
