// Stand-in for the Unity engine: MaterialPropertyBlock.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class MaterialPropertyBlock
	{
		internal Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

		public void AddTexture(string name, Texture value) { m_Textures[name] = value; }
		public void Clear() { m_Textures.Clear(); }
	}
}
