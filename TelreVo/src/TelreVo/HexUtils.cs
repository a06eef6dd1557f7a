using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// Hex-grid maths of the board. Flat-topped hexes in Columns columns; column q holds NumRows(q)
	/// rows, row 0 at the bottom. Odd columns hold one row more than even ones and sit half a hex
	/// lower, so a diagonal moves one row per two columns. Slots are stored column-major:
	/// index = q * MaxRows + r. Directions 0..5 go clockwise from up-right: 0 up-right,
	/// 1 down-right, 2 down, 3 down-left, 4 up-left, 5 up.
	/// </summary>
	public static class HexUtils
	{
		public const int Columns = 7;
		public const int EvenRows = 8;
		public const int MaxRows = EvenRows + 1;
		public const int MaxSlots = Columns * MaxRows;
		public const int ColumnMidIndex = Columns / 2;
		public const int MaxNeighbours = 6;

		/// <summary>Centre to corner of a hex, in world units.</summary>
		public const float Size = 50f;
		public const float Width = Size * 2f;
		public const float Height = Size * 1.7320508f;
		public const float HalfHeight = Height * 0.5f;
		public const float ColumnSpacing = Size * 1.5f;
		public const float SqrWorldNeighbourDistance = Height * Height;

		/// <summary>Directions of the cross pattern: the four diagonals.</summary>
		public static readonly int[] CrossPatternDir = { 0, 1, 3, 4 };

		// Axial steps (column, column-independent row) of the six directions.
		static readonly int[] DirQ = { 1, 1, 0, -1, -1, 0 };
		static readonly int[] DirB = { 0, -1, -1, 0, 1, 1 };

		static Vector3 origin = Vector3.zero;
		static Vector3 scale = Vector3.one;

		/// <summary>
		/// Board-local position of hex (0, 0); the grid is centred on the board anchor.
		/// </summary>
		static readonly Vector2 gridOffset = new Vector2(-(Columns - 1) * 0.5f * ColumnSpacing, -(EvenRows - 1) * 0.5f * Height);

		public static void UpdateWorldTransform(Transform boardAnchor)
		{
			if (null == boardAnchor)
				return;
			origin = boardAnchor.position;
			scale = boardAnchor.lossyScale;
		}

		public static int NumRows(int q)
		{
			return (q & 1) == 1 ? MaxRows : EvenRows;
		}

		public static bool IsOutsideGrid(int q, int r)
		{
			return q < 0 || q >= Columns || r < 0 || r >= NumRows(q);
		}

		public static bool IsOutsideGrid(ref HexCoord hc)
		{
			return IsOutsideGrid(hc.q, hc.r);
		}

		public static int HexCoordToIndex(int q, int r)
		{
			return q * MaxRows + r;
		}

		public static HexCoord HexCoordFromIndex(int index)
		{
			return new HexCoord(index / MaxRows, index % MaxRows);
		}

		// Row of a column-independent (axial) row b in column q, and back.
		static int ToAxialRow(int q, int r)
		{
			return r - ((q + (q & 1)) >> 1);
		}

		static int FromAxialRow(int q, int b)
		{
			return b + ((q + (q & 1)) >> 1);
		}

		public static HexCoord GetNeighbour(int q, int r, int direction)
		{
			return GetNeighbourRadius(new HexCoord(q, r), direction, 1);
		}

		public static HexCoord GetNeighbour(HexCoord hc, int direction)
		{
			return GetNeighbourRadius(hc, direction, 1);
		}

		/// <summary>The cell radius steps away from hc in the given direction.</summary>
		public static HexCoord GetNeighbourRadius(HexCoord hc, int direction, int radius)
		{
			direction = ((direction % MaxNeighbours) + MaxNeighbours) % MaxNeighbours;
			int q = hc.q + DirQ[direction] * radius;
			int b = ToAxialRow(hc.q, hc.r) + DirB[direction] * radius;
			return new HexCoord(q, FromAxialRow(q, b));
		}

		/// <summary>Number of steps between two cells.</summary>
		public static int Distance(HexCoord a, HexCoord b)
		{
			int dq = b.q - a.q;
			int db = ToAxialRow(b.q, b.r) - ToAxialRow(a.q, a.r);
			return (Mathf.Abs(dq) + Mathf.Abs(db) + Mathf.Abs(dq + db)) / 2;
		}

		public static bool IsInRadius(HexCoord center, int radius, HexCoord hc)
		{
			return Distance(center, hc) <= radius;
		}

		/// <summary>
		/// The cells of the grid within radius of hc, hc included; with onlyRing, only those at
		/// exactly radius steps.
		/// </summary>
		public static List<HexCoord> GetNeighbours(HexCoord hc, int radius, bool onlyRing = false)
		{
			List<HexCoord> list = new List<HexCoord>();
			for (int ring = onlyRing ? radius : 0; ring <= radius; ++ring)
			{
				if (ring == 0)
				{
					if (!IsOutsideGrid(hc.q, hc.r))
						list.Add(hc);
					continue;
				}
				// Walks the six sides of the ring from its up-left corner.
				HexCoord c = GetNeighbourRadius(hc, 4, ring);
				for (int d = 0; d < MaxNeighbours; ++d)
				{
					for (int i = 0; i < ring; ++i)
					{
						if (!IsOutsideGrid(c.q, c.r))
							list.Add(c);
						c = GetNeighbour(c, d);
					}
				}
			}
			return list;
		}

		/// <summary>The cells of the grid along the four cross arms of hc, out to the edges.</summary>
		public static List<HexCoord> GetCrossNeighbors(HexCoord hc)
		{
			List<HexCoord> list = new List<HexCoord>();
			int maxRadius = Mathf.Max(Columns, MaxRows);
			for (int radius = 1; radius <= maxRadius; ++radius)
			{
				for (int i = 0; i < CrossPatternDir.Length; ++i)
				{
					HexCoord c = GetNeighbourRadius(hc, CrossPatternDir[i], radius);
					if (!IsOutsideGrid(c.q, c.r))
						list.Add(c);
				}
			}
			return list;
		}

		public static HexCoord ClampToEdge(ref HexCoord hc)
		{
			int q = Mathf.Clamp(hc.q, 0, Columns - 1);
			int r = Mathf.Clamp(hc.r, 0, NumRows(q) - 1);
			return new HexCoord(q, r);
		}

		public static Vector3 HexToWorld(int q, int r)
		{
			float x = gridOffset.x + q * ColumnSpacing;
			float y = gridOffset.y + r * Height - (q & 1) * HalfHeight;
			return new Vector3(origin.x + x * scale.x, origin.y + y * scale.y, origin.z);
		}

		public static Vector3 HexToWorld(ref HexCoord hc)
		{
			return HexToWorld(hc.q, hc.r);
		}

		/// <summary>The cell whose centre is nearest to a world position (cells outside the grid included).</summary>
		public static HexCoord WorldToHex(Vector3 position)
		{
			float x = ((position.x - origin.x) / (scale.x != 0 ? scale.x : 1f)) - gridOffset.x;
			float y = ((position.y - origin.y) / (scale.y != 0 ? scale.y : 1f)) - gridOffset.y;
			float fq = x / ColumnSpacing;
			float fb = y / Height - fq * 0.5f;
			float fs = -fq - fb;
			int q = Mathf.RoundToInt(fq);
			int b = Mathf.RoundToInt(fb);
			int s = Mathf.RoundToInt(fs);
			float dq = Mathf.Abs(q - fq);
			float db = Mathf.Abs(b - fb);
			float ds = Mathf.Abs(s - fs);
			if (dq > db && dq > ds)
				q = -b - s;
			else if (db > ds)
				b = -q - s;
			return new HexCoord(q, FromAxialRow(q, b));
		}

		public static Vector3 SnapToHexToWorld(Vector3 position)
		{
			HexCoord hc = WorldToHex(position);
			Vector3 snapped = HexToWorld(hc.q, hc.r);
			snapped.z = position.z;
			return snapped;
		}

		/// <summary>The direction (0..5) nearest to a world direction.</summary>
		public static int WorldDirToHexDir(Vector3 dir)
		{
			float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
			int d = Mathf.RoundToInt((30f - angle) / 60f);
			return ((d % MaxNeighbours) + MaxNeighbours) % MaxNeighbours;
		}

		/// <summary>A flat-topped hex of Size as a mesh object.</summary>
		public static Transform CreateHexMesh()
		{
			GameObject g = new GameObject("Hex", typeof(MeshRenderer));
			MeshFilter mf = g.AddComponent<MeshFilter>();
			Vector3[] vertices = new Vector3[7];
			int[] triangles = new int[18];
			for (int i = 0; i < 6; ++i)
			{
				float angle = -Mathf.PI / 3f * i;
				vertices[i + 1] = new Vector3(Size * Mathf.Cos(angle), Size * Mathf.Sin(angle), 0f);
				triangles[i * 3] = 0;
				triangles[i * 3 + 1] = i + 1;
				triangles[i * 3 + 2] = (i + 1) % 6 + 1;
			}
			Mesh m = new Mesh();
			m.vertices = vertices;
			m.triangles = triangles;
			m.RecalculateBounds();
			mf.mesh = m;
			return g.transform;
		}
	}
}
