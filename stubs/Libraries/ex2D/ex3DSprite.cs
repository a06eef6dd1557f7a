// Stands in for ex2D's ex3DSprite: a sprite showing a texture info, whole or sliced, in the world; nothing is drawn.
using UnityEngine;

public class ex3DSprite : exSpriteBase
{
	public bool useTextureOffset = false;
	/// <summary>The atlas its texture infos are taken from.</summary>
	public exAtlas atlas;

	[SerializeField] private exTextureInfo textureInfo_;
	[SerializeField] private exSpriteType spriteType_ = exSpriteType.Simple;

	public exTextureInfo textureInfo
	{
		get { return textureInfo_; }
		set
		{
			textureInfo_ = value;
			updateFlags |= exUpdateFlags.All;
			if (!customSize_)
			{
				UpdateSizeFromTexture();
			}
			UpdateMaterial();
		}
	}

	public exSpriteType spriteType
	{
		get { return spriteType_; }
		set
		{
			spriteType_ = value;
			updateFlags |= exUpdateFlags.All;
		}
	}

	/// <summary>
	/// A sliced sprite has a vertex at each of the four cuts across and the four cuts down.
	/// </summary>
	public override int vertexCount
	{
		get { return spriteType_ == exSpriteType.Sliced ? 16 : 4; }
	}

	protected override Texture texture
	{
		get { return textureInfo_ != null ? textureInfo_.texture : null; }
	}

	public void SetClip(exClipping clipping)
	{
		if (clip == clipping)
		{
			return;
		}
		if (clip != null)
		{
			clip.Remove(this);
		}
		if (clipping != null)
		{
			clipping.Add(this);
		}
	}

	/// <summary>
	/// A sliced sprite's vertices row by row from the bottom, cut across at its texture's left and right borders.
	/// </summary>
	public override Vector3[] GetLocalVertices()
	{
		if (spriteType_ != exSpriteType.Sliced)
		{
			return base.GetLocalVertices();
		}
		Rect rect = GetLocalRect();
		float left = textureInfo_ != null ? textureInfo_.borderLeft : 0.0f;
		float right = textureInfo_ != null ? textureInfo_.borderRight : 0.0f;
		float[] xs = { rect.xMin, rect.xMin + left, rect.xMax - right, rect.xMax };
		float[] ys = { rect.yMin, rect.yMin, rect.yMax, rect.yMax };
		Vector3[] vertices = new Vector3[16];
		for (int row = 0; row < 4; ++row)
		{
			for (int col = 0; col < 4; ++col)
			{
				vertices[row * 4 + col] = new Vector3(xs[col], ys[row], 0.0f);
			}
		}
		return vertices;
	}

	protected override void UpdateSizeFromTexture()
	{
		if (textureInfo_ != null)
		{
			width = textureInfo_.width;
			height = textureInfo_.height;
		}
	}
}
