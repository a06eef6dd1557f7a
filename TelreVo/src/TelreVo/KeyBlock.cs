/*
 * Key block with detonation radius 1 that cannot be matched. The first release, removal, or
 * NULL-id matched group that contains it tries to open a secret door in its slot or a neighbouring
 * slot during Play. If that fails, it plays a fail sound and explodes the stage's hidden door, or
 * sets SecretDoorBlock.TriggerExplode when there is none. CheckSlotIsDropSuitable allows a drop by
 * column.
 */
using System;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class KeyBlock : BombBlock
	{
		bool unlockTried;

		public KeyBlock()
			: base(BlockType.BTY_KEY)
		{

		}

		protected override void Awake()
		{
			base.Awake();
		}

		public override void Initialize(BlockId id, BlockProperties props)
		{
			base.Initialize(id, props);
			Detonator.radius = 1;
			IsMatchingEnabled = false;
			// This static flag is shared by all secret doors and is cleared each time a key
			// initializes.
			SecretDoorBlock.TriggerExplode = false;

			Stage.Current.Logic.GroupMatchedEvent += OnGroupMatched;
		}

		public override void OnEndDrag(Slot dropSlot)
		{
			if (null == dropSlot)
				return;
		}
		private SecretDoorBlock FindSecretDoorBlock(Slot slot)
		{
			Board board;
			var door = GetDoor(slot);
			// The key's own slot is checked first, then each neighbour in index order; the first
			// door found wins.
			if (null != door)
				return door;
			board = Stage.Current.Board;
			for (int i = 0; i < HexUtils.MaxNeighbours; i++)
			{
				var nhc = HexUtils.GetNeighbour(slot.hc, i);
				var ns = board.GetSlot(nhc);
				door = GetDoor(ns);
				if (null != door)
					return door;
			}
			return null;
		}

		private SecretDoorBlock GetDoor(Slot ns)
		{
			if (null != ns && null != ns.block && ns.block.Type == BlockType.BTY_SECRET_DOOR)
				return ns.block as SecretDoorBlock;
			return null;
		}

		public override void OnRelease()
		{
			// The unlock is tried before detonation is enabled and base release runs.
			TryUnlockDoor();
			CanDetonate = true;
			base.OnRelease();
		}

		public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
		{
			base.OnRemoved(group, blockIndex, subBlockIndex);
			TryUnlockDoor();
		}

		private bool OnGroupMatched(Group group)
		{
			// Reacts only to groups with a NULL id that contain this key.
			if (group.id != BlockId.NULL || !group.Contains(this))
				return true;
			TryUnlockDoor();
			Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
			return true;
		}

		private void TryUnlockDoor()
		{
			// Only the first attempt counts, so the key's removal after a release or a match does
			// not try again.
			if (unlockTried)
				return;
			unlockTried = true;
			bool isStageStateOk = Stage.Current.State == StageState.Play;
			var target = FindSecretDoorBlock(Slot);
			// Key block 을 꼭 잡아야만 숨겨진 블럭에 접근할 수 있도록..
			if (null != target && isStageStateOk)
			{
				target.CanDetonate = true;
				target.OpenDoor();
				target = null;
			}
			else
			{
				AudioUtils.FireCustomEvent("SecretStageUnlockFail");
				FindAndDestroyDoor();
			}
			// Unsubscribes after the attempt on either path.
			Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
		}

		private void FindAndDestroyDoor()
		{
			var door = GetStageHiddenDoor();
			if (null != door)
				door.Explode();
			else
				SecretDoorBlock.TriggerExplode = true;
		}

		private StageHiddenDoor GetStageHiddenDoor()
		{
			var items = Stage.Current.Elements;
			for (int i = 0; i < items.Count; i++)
			{
				var se = items[i];
				if (se is StageHiddenDoor)
					return (StageHiddenDoor)se;
			}
			return null;
		}

		//if true, drop is allowed..
		public override bool CheckSlotIsDropSuitable(HexCoord hc)
		{
			// Collect all slots within q's column..
			var returns = Stage.Current.Board.activeSlots.FindAll(
				s => s.hc.q == hc.q);

			// Scans the column's active slots in list order. The first empty slot, or the first
			// unlocked block that can be dragged or detonated, allows the drop. Locked or inert
			// blocks are skipped, and a column holding only those rejects it.
			for (int i = 0; i < returns.Count; i++)
			{
				var targetSlot = returns[i];
				if (null == targetSlot)
					continue;
				var block = targetSlot.block;
				if (null == block)
					return true;
				if (block.IsLocked)
					continue;
				if (!block.CanDrag && !block.CanDetonate)
					continue;
				else
					return true;
			}
			return false;
		}
	}
}
