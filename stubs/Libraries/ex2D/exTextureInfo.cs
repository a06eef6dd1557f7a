// Stands in for ex2D's exTextureInfo: a named area of a texture, with its size and slicing borders.
using UnityEngine;

public class exTextureInfo : ScriptableObject
{
	public Texture2D texture;
	public int width;
	public int height;
	public int borderLeft;
	public int borderRight;

	/// <summary>
	/// A texture info covering the whole texture, named after it.
	/// </summary>
	public static exTextureInfo Create(Texture2D texture)
	{
		exTextureInfo textureInfo = ScriptableObject.CreateInstance<exTextureInfo>();
		textureInfo.name = texture.name;
		textureInfo.texture = texture;
		textureInfo.width = texture.width;
		textureInfo.height = texture.height;
		return textureInfo;
	}
}
