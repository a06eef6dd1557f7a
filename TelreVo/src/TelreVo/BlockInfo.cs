using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// A block of a group, with the slot it was taken from and when it clears.
	/// </summary>
	public class BlockInfo
	{
		public Slot slot;
		public Block block;
		public HexCoord hc;
		/// <summary>Id and type of the block when the info was taken; they stay if the block changes.</summary>
		public BlockId id;
		public BlockType type;
		public float clearDelaySeconds;
		public int clearPriority;
		/// <summary>Order in which the block was cleared within its group (1-based; 0 until cleared).</summary>
		public int clearedIndex;
		/// <summary>Streak steps already played out for this block while its group is removed.</summary>
		public int matchStreakBonus;
		public int baseBlockScore;
		public bool wasAppended;
		public bool unlockSlotOnFree;
		public bool sequenceWalked;
		public int barrageBonusIndex;

		public BlockInfo(Slot slot, float debrisDelayTime = 0f)
		{
			this.slot = slot;
			if (null != slot)
			{
				this.block = slot.block;
				this.hc = slot.hc;
			}
			if (null != block)
			{
				this.id = block.Id;
				this.type = block.Type;
			}
			this.clearDelaySeconds = debrisDelayTime;
			this.clearPriority = null != block ? block.ClearPriority : 0;
		}
	}
}
