using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// A cell of the board: holds at most one block. isLocked keeps falling and matching off the
	/// slot (it also serves as the visited mark of the board's flood fills).
	/// </summary>
	public class Slot : MonoBehaviour
	{
		public SlotVisual visual;
		public HexCoord hc;
		public int index;
		public Block block;
		public bool isLocked;
		public bool isRecursiveLocked;
		public bool isTutorialLocked;
		public bool allowFallThrough;
		public bool markedAsMonsterDestination;

		public int MatchStreakBonus { get; set; }
		public bool IsOccupiedByMonsterMovement { get; set; }
		/// <summary>The slot counts as empty for the board-clear check even with a block in it.</summary>
		public bool IsCountedAsEmpty { get; set; }

		public Vector3 Position
		{
			get { return transform.position; }
		}

		/// <summary>
		/// A slot for cell (q, r) made from the template under anchor, placed at the cell's centre.
		/// </summary>
		public static Slot Create(Slot template, Transform anchor, int q, int r)
		{
			Slot slot = (Slot)Object.Instantiate(template);
			slot.name = "Slot_" + q + "_" + r;
			slot.transform.parent = anchor;
			slot.transform.localScale = Vector3.one;
			Vector3 position = HexUtils.HexToWorld(q, r);
			if (anchor != null)
				position.z = anchor.position.z;
			slot.transform.position = position;
			slot.hc = new HexCoord(q, r);
			slot.index = HexUtils.HexCoordToIndex(q, r);
			slot.block = null;
			slot.isLocked = false;
			slot.isRecursiveLocked = false;
			slot.isTutorialLocked = false;
			slot.MatchStreakBonus = 0;
			if (slot.visual == null)
				slot.visual = slot.GetComponentInChildren<SlotVisual>();
			slot.gameObject.SetActive(true);
			return slot;
		}

		/// <summary>Returns the slot's block to the pool and empties the slot.</summary>
		public void FreeBlock()
		{
			if (null == block)
				return;
			BlockPool.Instance.Free(block);
			block = null;
		}

		public void Tick(float dt)
		{
			if (visual != null)
				visual.Tick(dt);
		}
	}
}
