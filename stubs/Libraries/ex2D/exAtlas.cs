// Stands in for ex2D's exAtlas: the texture infos it was given, looked up by name.
using System.Collections.Generic;
using UnityEngine;

public class exAtlas : ScriptableObject
{
	public List<exTextureInfo> textureInfos = new List<exTextureInfo>();

	/// <summary>
	/// The texture info of that name, or null when the atlas has none.
	/// </summary>
	public exTextureInfo GetTextureInfoByName(string name)
	{
		for (int i = 0; i < textureInfos.Count; ++i)
		{
			if (textureInfos[i] != null && textureInfos[i].name == name)
			{
				return textureInfos[i];
			}
		}
		return null;
	}
}
