// Stand-in for the Unity engine: LayerMask, with Unity's built-in layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			int i = Array.IndexOf(names, layerName);
			if (i >= 0 && layerName != "")
				return i;
			i = Array.IndexOf(Host.LayerNames, layerName);
			return i >= 0 && layerName != "" ? i + 8 : -1;
		}

		public static string LayerToName(int layer)
		{
			if (layer >= 0 && layer < names.Length)
				return names[layer];
			return layer >= 8 && layer - 8 < Host.LayerNames.Length ? Host.LayerNames[layer - 8] : "";
		}
	}
}
