using TelreVo.Game.Shared;

namespace TelreVo
{
	public abstract class BlockProperties : EntityProperties
	{
		public bool isGimmick; // set in stage maker
		protected BlockProperties() { }

		public static BlockProperties Create(BlockType blockType, string json = null)
		{
			var result = BlockProperties.CreateByType(blockType, json);

			if (result == null)
			{
				// When the type has no properties class, the BASIC properties are created with the
				// same json instead.
				result = BlockProperties.CreateByType(BlockType.NULL, json);
			}

			return result;
		}

		public static BlockProperties CreateByType(BlockType blockType, string json)
		{
			// The class is looked up by name. BlockType.NULL resolves to "BlockProps_BASIC".
			return (BlockProperties)CreateById(string.Format("BlockProps_{0}", blockType), json);
		}
	}

	public class BlockProps_NULL : BlockProperties
	{
		public BlockProps_NULL() { }
	}
}
