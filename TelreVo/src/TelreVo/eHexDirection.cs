using System;

namespace TelreVo
{
	/// <summary>
	/// Edge flags of a block's connections: bit i is the edge toward hex direction i (see HexUtils),
	/// as Block.SetConnections reads them.
	/// </summary>
	[Flags]
	public enum eHexDirection
	{
		NONE = 0,
		UP_RIGHT = 1 << 0,
		DOWN_RIGHT = 1 << 1,
		DOWN = 1 << 2,
		DOWN_LEFT = 1 << 3,
		UP_LEFT = 1 << 4,
		UP = 1 << 5
	}
}
