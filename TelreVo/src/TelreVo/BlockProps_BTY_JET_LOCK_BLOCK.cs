/*
 * Editor-set data for a lock block: how many jets clear it, and the type, id and JSON props of the
 * block it holds.
 */
namespace TelreVo
{
	public class BlockProps_BTY_JET_LOCK_BLOCK : BlockProperties
	{
		public class InternalBlock
		{
			public Game.Shared.BlockType Type { get; set; }
			public Game.Shared.BlockId Id { get; set; }
			public string PropsJson { get; set; }
		}

		[EditorIntSlider("Jets to Clear", 1, 3)]
		public int ReqJetCount { get; set; }

		public InternalBlock Block { get; set; }
	}
}
