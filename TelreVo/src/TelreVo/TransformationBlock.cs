/*
 * Defines two block types. A matchable block changes its color id to the next entry of the logic's
 * drop-block list on each swap. A vertical bomb block does not match.
 */
using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
	public class TransformationBlock : Block
	{
		public TransformationBlock() : base(BlockType.BTY_TRANSFORMATION)
        {}

        protected override void Awake()
        {
            base.Awake();
        }

		public override void Initialize (BlockId id, BlockProperties props)
		{
			base.Initialize (id, props);

			IsMatchingEnabled = true;
		}

		public override void OnSwap()
		{
			base.OnSwap ();

			var cells = Stage.Current.Logic.DropBlocks;
			// FindIndex gives -1 when the id is absent, so the increment picks entry 0.
			var idx = cells.FindIndex(b => b.Id == Id);
			// Wraps at the end; with four drop blocks, index 3 becomes 4 and then 0.
			if (++idx >= cells.Count) {
				idx = 0;
			}

			Id = cells[idx].Id;
			color = GameConfig.Instance.GetBlockIdColor(Id);
			sprite.color = color;
		}
    }

    public class VerticalBombBlock : BombBlock
    {
        public VerticalBombBlock() : base(BlockType.BTY_VERTICAL_BOMB)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            // Set after base.Initialize so the vertical pattern is the one left in place.
            Detonator.pattern = BlockDetonator.Pattern.Vertical;

            IsMatchingEnabled = false;
        }
    }
}
