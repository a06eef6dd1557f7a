// Stand-in for the Unity engine: TextAsset (a file's bytes).
using System.Text;

namespace UnityEngine
{
	public sealed class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];

		public byte[] bytes { get { return m_Bytes; } }
		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(m_Bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public override string ToString() { return text; }
	}
}
