/*
 * Owns a hidden GameObject with a MeshFilter and MeshRenderer and draws outlines into its mesh.
 * SetPoints passes blocks or slots to an OutlineGenerator, and each outline the generator reports
 * through outlineGenerated is copied into outlines. Draw turns whatever outlines have been
 * collected by then into quads. Callers run Clear, SetPoints and Draw in that order, and Enable
 * shows or hides the result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// Outline around a set of blocks or slots, built with OutlineGenerator and drawn as a strip
	/// mesh of the given width. IsEqualToBlocks tells whether the set and colour are unchanged
	/// since the last SetPoints.
	/// </summary>
	public class BlocksOutline
	{
		/// <summary>
		/// Passed to the generator as its outline limit; width defaults to DefaultWidth until
		/// SetWidth changes it.
		/// </summary>
		private const int MaxOutlines = 8;
		private const float DefaultWidth = 8f;

		private GameObject root;
		private Transform rootTransform;
		private MeshFilter meshFilter;
		private MeshRenderer meshRenderer;
		private Mesh mesh;
		private OutlineGenerator generator;
		/// <summary>
		/// These arrays are passed to the generator as the same instances, not copies. Their
		/// length, MaxSlots, is also the largest set that SetPoints accepts.
		/// </summary>
		private Vector3[] blockPositions = new Vector3[HexUtils.MaxSlots];
		private HexCoord[] blockHexCoords = new HexCoord[HexUtils.MaxSlots];
		private List<List<Vector3>> outlines = new List<List<Vector3>>();
		private List<Block> lastBlocks = new List<Block>();
		private Color color = Color.white;
		private float width = DefaultWidth;

		public bool IsEnabled { get; private set; }

		public BlocksOutline()
		{
			root = new GameObject("BlocksOutline");
			rootTransform = root.transform;
			meshFilter = root.AddComponent<MeshFilter>();
			meshRenderer = root.AddComponent<MeshRenderer>();
			mesh = new Mesh();
			meshFilter.mesh = mesh;
			generator = new OutlineGenerator(MaxOutlines, 300f, blockPositions, blockHexCoords);
			generator.outlineGenerated = OnOutlineGenerated;
			// The outline starts hidden, and nothing shows until Enable(true) is called.
			root.SetActive(false);
		}

		public void Enable(bool enable)
		{
			IsEnabled = enable;
			if (root != null)
				root.SetActive(enable);
		}

		/// <summary>
		/// Only the outlines, the remembered blocks and the mesh are emptied. Colour and width are
		/// kept, so IsEqualToBlocks with an empty list and the same colour returns true after
		/// Clear.
		/// </summary>
		public void Clear()
		{
			outlines.Clear();
			lastBlocks.Clear();
			mesh.vertices = new Vector3[0];
			mesh.triangles = new int[0];
		}

		public void SetWidth(float width)
		{
			this.width = width;
		}

		public void SetAdditiveScale(float scale)
		{
			generator.AdditiveScale = scale;
		}

		public void SetLocalTRS(Vector3 localPosition)
		{
			rootTransform.localPosition = localPosition;
		}

		/// <summary>
		/// The check ignores order and uses Contains, so it costs count squared. Duplicates are not
		/// counted: with last blocks [A, B], the list [A, A] passes because the counts match and A
		/// is contained.
		/// </summary>
		public bool IsEqualToBlocks(List<Block> blocks, Color color)
		{
			if (this.color != color || lastBlocks.Count != blocks.Count)
				return false;
			for (int i = 0; i < blocks.Count; ++i)
			{
				if (!lastBlocks.Contains(blocks[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The blocks and colour are recorded before the size check, so an empty or oversized set
		/// is still remembered for IsEqualToBlocks. Its outlines stay empty, and the next Draw
		/// builds an empty mesh.
		/// </summary>
		public void SetPoints(List<Block> blocks, Color color)
		{
			this.color = color;
			lastBlocks.Clear();
			lastBlocks.AddRange(blocks);
			outlines.Clear();
			if (blocks.Count == 0 || blocks.Count > blockPositions.Length)
				return;
			generator.GenerateOutline(blocks);
		}

		/// <summary>
		/// The slot version remembers no blocks, so a later IsEqualToBlocks with a non-empty list
		/// returns false and callers redraw.
		/// </summary>
		public void SetPoints(List<Slot> slots, Color color)
		{
			this.color = color;
			lastBlocks.Clear();
			outlines.Clear();
			if (slots.Count == 0 || slots.Count > blockPositions.Length)
				return;
			generator.GenerateOutline(slots);
		}

		/// <summary>Builds the strip mesh of the current outlines.</summary>
		public void Draw()
		{
			List<Vector3> vertices = new List<Vector3>();
			List<int> triangles = new List<int>();
			List<Color> colors = new List<Color>();
			// Each segment of a polyline becomes its own quad, offset by half the width along its
			// perpendicular in the XY plane, with no joins between segments. For example, with
			// width 8 the segment from (0,0) to (10,0) gives the corners (0,-4), (0,4), (10,4) and
			// (10,-4). A polyline of k points yields k-1 quads.
			float half = width * 0.5f;
			for (int o = 0; o < outlines.Count; ++o)
			{
				List<Vector3> pts = outlines[o];
				for (int i = 0; i + 1 < pts.Count; ++i)
				{
					Vector3 a = pts[i];
					Vector3 b = pts[i + 1];
					Vector3 dir = (b - a).normalized;
					Vector3 n = new Vector3(-dir.y, dir.x, 0f) * half;
					int v = vertices.Count;
					vertices.Add(a - n);
					vertices.Add(a + n);
					vertices.Add(b + n);
					vertices.Add(b - n);
					for (int c = 0; c < 4; ++c)
						colors.Add(color);
					// Two triangles share the diagonal from v to v+2. Every vertex gets the same
					// colour, so the whole outline is one flat colour.
					triangles.Add(v);
					triangles.Add(v + 1);
					triangles.Add(v + 2);
					triangles.Add(v);
					triangles.Add(v + 2);
					triangles.Add(v + 3);
				}
			}
			mesh.vertices = vertices.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.colors = colors.ToArray();
			mesh.RecalculateBounds();
		}

		private void OnOutlineGenerated(int index, List<Vector3> points)
		{
			// The points are copied, so outlines does not share the list instance that the
			// generator passed in.
			outlines.Add(new List<Vector3>(points));
		}
	}
}
