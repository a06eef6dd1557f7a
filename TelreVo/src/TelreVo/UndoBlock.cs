using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// A block and the slot position it held when the board was saved for undo.
	/// </summary>
	public class UndoBlock
	{
		public Block block;
		public Vector3 position;
	}
}
