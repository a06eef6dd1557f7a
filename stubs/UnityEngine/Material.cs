// Stand-in for the Unity engine: Material (its properties kept by name).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();

		public Shader shader;
		/// <summary>
		/// In Unity, color is the "_Color" shader property, but here it is a separate field that
		/// SetVector("_Color") leaves untouched.
		/// </summary>
		public Color color = Color.white;

		// A material asset, as a view makes it.
		Material() { }

		public Material(Shader shader)
		{
			this.shader = shader;
			if (shader != null)
				name = shader.name;
		}

		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			name = source.name;
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
			m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
		}

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset
		{
			get { Vector2 v; return m_Offsets.TryGetValue("_MainTex", out v) ? v : Vector2.zero; }
			set { m_Offsets["_MainTex"] = value; }
		}
		public Vector2 mainTextureScale
		{
			get { Vector2 v; return m_Scales.TryGetValue("_MainTex", out v) ? v : Vector2.one; }
			set { m_Scales["_MainTex"] = value; }
		}

		public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }
		public void SetFloat(int nameID, float value) { m_Floats[Shader.IdToName(nameID)] = value; }
		public void SetVector(string propertyName, Vector4 vector) { m_Vectors[propertyName] = vector; }
		public void SetTexture(string propertyName, Texture texture) { m_Textures[propertyName] = texture; }
		Texture GetTexture(string propertyName) { Texture t; return m_Textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_Scales[propertyName] = scale; }
	}
}
