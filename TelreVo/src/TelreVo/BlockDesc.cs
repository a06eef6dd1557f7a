/*
 * Plain data holder pairing a block's type, id and properties.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class BlockDesc
	{
		public BlockDesc()
		{
		}

		public BlockType Type{ get; set; }

		public BlockId Id{ get; set; }

		public BlockProperties Prop{ get; set; }
	}
}
