/*
 * Column-and-row board coordinate with component-wise addition and subtraction and value equality.
 * Because it implements Equals, GetHashCode and IEquatable consistently, it works as a dictionary
 * or set key without boxing through IEquatable.
 */
using System;

namespace TelreVo
{
	/// <summary>
	/// A cell of the board: column q and row r, row 0 at the bottom of the column (see HexUtils).
	/// </summary>
	[Serializable]
	public struct HexCoord : IEquatable<HexCoord>
	{
		/// <summary>
		/// Null is an ordinary value, (-1, -1), and is detected with ==. For example, new
		/// HexCoord(-1, -1) == Null is true.
		/// </summary>
		public static readonly HexCoord Null = new HexCoord(-1, -1);
		public static readonly HexCoord Zero = new HexCoord(0, 0);

		public int q;
		public int r;

		public HexCoord(int q, int r)
		{
			this.q = q;
			this.r = r;
		}

		public static HexCoord operator +(HexCoord a, HexCoord b)
		{
			return new HexCoord(a.q + b.q, a.r + b.r);
		}

		public static HexCoord operator -(HexCoord a, HexCoord b)
		{
			return new HexCoord(a.q - b.q, a.r - b.r);
		}

		public static bool operator ==(HexCoord a, HexCoord b)
		{
			return a.q == b.q && a.r == b.r;
		}

		public static bool operator !=(HexCoord a, HexCoord b)
		{
			return a.q != b.q || a.r != b.r;
		}

		public bool Equals(HexCoord other)
		{
			return q == other.q && r == other.r;
		}

		public override bool Equals(object obj)
		{
			return obj is HexCoord && Equals((HexCoord)obj);
		}

		public override int GetHashCode()
		{
			// For example, (1, 2) hashes to 397 ^ 2 = 399. The multiplication wraps silently on
			// overflow in the default unchecked context.
			return (q * 397) ^ r;
		}

		public override string ToString()
		{
			return "(" + q + ", " + r + ")";
		}
	}
}
