/*
 * Covers another block until enough groups of its own Id are removed. On Initialize with props, it
 * reads ReqJetCount, allocates the covered block from the props as a child, and subscribes to
 * GroupRemovedEvent. Each matching removal counts down and updates the sprite. At zero the lock
 * frees itself, places the covered block into the board slot at its position, and unsubscribes.
 */
using TelreVo.Game.Shared;
using System;
using UnityEngine;

namespace TelreVo
{
	public class JetLockBlock : Block
	{
		public Sprite[] sprites;
		public JetLockBlock()
			: base(BlockType.BTY_JET_LOCK_BLOCK)
		{

		}

		private Block LockedBlock { get; set; }
		private int JetsLeft { get; set; }

		/// <summary>
		/// Sets the count and sprite without allocating a covered block.
		/// </summary>
		public void Initialize(int reqJetCount)
		{
			JetsLeft = reqJetCount;
			UpdateVisual();
		}

		public void SetBlock(Block block)
		{
			// Adopts an existing block and aligns it. Initialize is called with null props, so
			// JetsLeft has to come from Initialize(int).
			LockedBlock = block;
			LockedBlock.Position = Position;
			Initialize(block.Id, null);

		}

		public override void Initialize(BlockId id, BlockProperties props)
		{
			base.Initialize(id, props);

			// A null props passes the cast and skips the count setup; props of another type would
			// throw.
			var pp = (BlockProps_BTY_JET_LOCK_BLOCK)props;
			if (null != pp)
			{
				JetsLeft = pp.ReqJetCount;
				InitializeLockedBlock();
				UpdateVisual();
			}

			color = Color.white;
			sprite.color = Color.white;
			IsMatchingEnabled = true;
			CanSwap = false;
			CanDetonate = false;
			CanDrag = false;
			CanDrop = false;
			CanSelect = false;
			CanBeTakenByMonster = false;
			AllowFallThrough = true;
			IsLocked = true;

			Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
		}

		public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
		{
			base.OnRemoved(group, blockIndex, subBlockIndex);

			// A match does not destroy the lock; it stays in its slot.
			DestroyOnFree = false;
			this.Slot.block = this;
		}

		private bool OnGroupRemoved(Group group)
		{
			if (group.id != Id)
				return true;

			// Counts down before testing. With 2 left it drops to 1 and updates the sprite; with 1
			// left it drops to 0 and opens.
			if (0 < --JetsLeft)
			{
				UpdateVisual();
				return true;
			}

			BlockPool.Instance.Free(this);
			SpawnBlock(LockedBlock);
			LockedBlock = null;
			Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
			return true;
		}

		private void UpdateVisual()
		{
			// Sprite index is JetsLeft - 1, clamped to the array. For example, 3 left with 3
			// sprites shows sprites[2], and 0 shows sprites[0].
			var index = Mathf.Clamp(JetsLeft - 1, 0, sprites.Length - 1);
			sprite.sprite = sprites[index];
		}

		private void InitializeLockedBlock()
		{
			if (null == Props)
				return;
			if (null != LockedBlock)
				return;

			BlockProps_BTY_JET_LOCK_BLOCK props = (BlockProps_BTY_JET_LOCK_BLOCK)Props;
			// Built from the stored type, id and JSON, and parented here so it moves with the
			// lock.
			LockedBlock = BlockPool.Instance.Allocate(props.Block.Type, props.Block.Id, Position,
				BlockProperties.Create(props.Block.Type, props.Block.PropsJson), true);
			LockedBlock.transform.parent = cachedTransform;
		}

		private void SpawnBlock(Block block)
		{
			if (null == block)
				return;
			// The slot comes from converting the world position to hex. With no slot there, the
			// block is left unplaced.
			var slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(Position));
			if (null == slot)
				return;
			block.Slot = slot;
			block.transform.parent = transform.parent;
			slot.block = block;
		}
	}
}
