// Stand-in for the Unity engine: Shader (found by name; global values kept).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		internal static Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();

		/// <summary>
		/// An unknown name still yields a new Shader here, kept for later calls, while Unity's
		/// Shader.Find returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				s_Shaders[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_Ids.TryGetValue(name, out id))
				s_Ids[name] = id = s_Ids.Count + 1;
			return id;
		}

		internal static string IdToName(int id)
		{
			foreach (KeyValuePair<string, int> p in s_Ids)
				if (p.Value == id)
					return p.Key;
			return "#" + id;
		}

		public static void SetGlobalVector(string propertyName, Vector4 vec) { s_GlobalVectors[propertyName] = vec; }
	}
}
