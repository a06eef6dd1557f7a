// Stands in for ex2D's exSpriteBase: a sprite's size, anchor, colour, clipping and mesh, kept and computed without drawing.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class exSpriteBase : MonoBehaviour
{
	public Color color = Color.white;
	public Anchor anchor = Anchor.MidCenter;
	public exUpdateFlags updateFlags = exUpdateFlags.All;

	[SerializeField] protected float width_ = 0.0f;
	[SerializeField] protected float height_ = 0.0f;
	[SerializeField] protected bool customSize_ = false;
	[SerializeField] protected Shader shader_;

	private exClipping clip_;
	private Material material_;
	private Mesh mesh_;

	public float width
	{
		get { return width_; }
		set
		{
			width_ = value;
			updateFlags |= exUpdateFlags.Vertex;
		}
	}

	public float height
	{
		get { return height_; }
		set
		{
			height_ = value;
			updateFlags |= exUpdateFlags.Vertex;
		}
	}

	/// <summary>
	/// Without a custom size the sprite takes its texture's size.
	/// </summary>
	public bool customSize
	{
		get { return customSize_; }
		set
		{
			customSize_ = value;
			if (!customSize_)
			{
				UpdateSizeFromTexture();
			}
		}
	}

	public exClipping clip
	{
		get { return clip_; }
		internal set
		{
			clip_ = value;
			UpdateMaterial();
		}
	}

	public Shader shader
	{
		get { return shader_; }
		set
		{
			shader_ = value;
			UpdateMaterial();
		}
	}

	/// <summary>
	/// The material that draws the sprite, also its renderer's: the clipping's when it is clipped, else its own.
	/// </summary>
	public Material material
	{
		get
		{
			if (material_ == null)
			{
				UpdateMaterial();
			}
			return material_;
		}
	}

	/// <summary>
	/// The mesh of the sprite, its vertices rebuilt when its size, anchor or type changed.
	/// </summary>
	public Mesh mesh
	{
		get
		{
			if (mesh_ == null)
			{
				mesh_ = new Mesh();
			}
			if ((updateFlags & exUpdateFlags.Vertex) != 0)
			{
				mesh_.vertices = GetLocalVertices();
				updateFlags &= ~exUpdateFlags.Vertex;
			}
			return mesh_;
		}
	}

	public virtual int vertexCount
	{
		get { return 4; }
	}

	protected virtual Texture texture
	{
		get { return null; }
	}

	/// <summary>
	/// The corners of the sprite in local space, from its size and anchor: bottom left, top left, top right,
	/// bottom right.
	/// </summary>
	public virtual Vector3[] GetLocalVertices()
	{
		Rect rect = GetLocalRect();
		return new Vector3[] {
			new Vector3(rect.xMin, rect.yMin, 0.0f),
			new Vector3(rect.xMin, rect.yMax, 0.0f),
			new Vector3(rect.xMax, rect.yMax, 0.0f),
			new Vector3(rect.xMax, rect.yMin, 0.0f)
		};
	}

	/// <summary>
	/// The axis-aligned rect in world space that holds the sprite's corners.
	/// </summary>
	public Rect GetWorldAABoundingRect()
	{
		Rect rect = GetLocalRect();
		Vector3[] corners = {
			transform.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0.0f)),
			transform.TransformPoint(new Vector3(rect.xMin, rect.yMax, 0.0f)),
			transform.TransformPoint(new Vector3(rect.xMax, rect.yMax, 0.0f)),
			transform.TransformPoint(new Vector3(rect.xMax, rect.yMin, 0.0f))
		};
		float xMin = corners[0].x, xMax = corners[0].x, yMin = corners[0].y, yMax = corners[0].y;
		for (int i = 1; i < corners.Length; ++i)
		{
			xMin = Mathf.Min(xMin, corners[i].x);
			xMax = Mathf.Max(xMax, corners[i].x);
			yMin = Mathf.Min(yMin, corners[i].y);
			yMax = Mathf.Max(yMax, corners[i].y);
		}
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}

	protected Rect GetLocalRect()
	{
		float x, y;
		switch (anchor)
		{
		case Anchor.TopLeft: case Anchor.MidLeft: case Anchor.BotLeft: x = 0.0f; break;
		case Anchor.TopRight: case Anchor.MidRight: case Anchor.BotRight: x = -width_; break;
		default: x = -width_ * 0.5f; break;
		}
		switch (anchor)
		{
		case Anchor.TopLeft: case Anchor.TopCenter: case Anchor.TopRight: y = -height_; break;
		case Anchor.BotLeft: case Anchor.BotCenter: case Anchor.BotRight: y = 0.0f; break;
		default: y = -height_ * 0.5f; break;
		}
		return new Rect(x, y, width_, height_);
	}

	protected virtual void UpdateSizeFromTexture()
	{
	}

	protected void UpdateMaterial()
	{
		if (clip_ != null)
		{
			material_ = clip_.GetClippedMaterial(shader_, texture);
		}
		else
		{
			material_ = new Material(shader_);
			material_.mainTexture = texture;
		}
		if (renderer != null)
		{
			renderer.sharedMaterial = material_;
		}
	}

	protected virtual void Awake()
	{
		UpdateMaterial();
	}

	protected virtual void OnDestroy()
	{
		if (clip_ != null)
		{
			clip_.Remove(this);
		}
	}
}
