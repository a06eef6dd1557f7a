// Stand-in for the Unity engine: LayerMask, with Unity's built-in layer names; a user layer is numbered when first named.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		static List<string> s_UserLayers = new List<string>();

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			int i = Array.IndexOf(names, layerName);
			if (i >= 0)
				return i;
			i = s_UserLayers.IndexOf(layerName);
			// Unity returns -1 for any undefined name, but here -1 comes only after 24 user layers
			// exist.
			if (i < 0)
			{
				if (s_UserLayers.Count == 24)
					return -1;
				s_UserLayers.Add(layerName);
				i = s_UserLayers.Count - 1;
			}
			return i + 8;
		}

		public static string LayerToName(int layer)
		{
			if (layer >= 0 && layer < names.Length)
				return names[layer];
			return layer >= 8 && layer - 8 < s_UserLayers.Count ? s_UserLayers[layer - 8] : "";
		}
	}
}
