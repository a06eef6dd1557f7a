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
		public float clearDelaySeconds;
		public int clearPriority;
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
			this.clearDelaySeconds = debrisDelayTime;
			this.clearPriority = null != block ? block.ClearPriority : 0;
		}
	}
}
