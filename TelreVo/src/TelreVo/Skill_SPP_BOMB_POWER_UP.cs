/*
 * Upgrades bombs already on the board and turns ordinary blocks into bombs, one block every half
 * second. ActivateFunction reads the bomb count, power-up amount and select-all flag, fills
 * bombList and convertList through FindBombs, and lifts those blocks forward in z onto the Above
 * connection layer. TickFunction drains bombList through LevelUpBomb before convertList through
 * ConvertToBomb; both end in SpawnBomb, which puts a new block in the slot and records it in
 * affectedList. Deactivate moves every block left in the three lists back in z onto the Below
 * layer, clears them and releases the screen effect.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelreVo
{
	public class Skill_SPP_BOMB_POWER_UP : Skill
	{
		private int completeCount;
		
		private int bombCount;

		private int powerUpCount;

		private bool selectAllBomb;

		private float delayToExit;

		private List<Block> convertList = new List<Block>();

		private List<Block> bombList = new List<Block>();

		private List<Block> affectedList = new List<Block>();

		private const float DelayBetweenBlocks = 0.5f;

		private float delayTimer = DelayBetweenBlocks;

		public Skill_SPP_BOMB_POWER_UP(SkillProperties props, int level) : base(props, level)
		{
		}

		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);

			if (this.delayToExit > 0.0f)
			{
				delayToExit -= dt;
				if (delayToExit <= 0.0f)
				{
					Deactivate();
				}
				return;
			}

			if (delayTimer > 0.0f)
			{
				delayTimer -= dt;
				return;
			}
			delayTimer = DelayBetweenBlocks;

			// All bomb upgrades happen before any conversion because bombList is drained first.
			if (this.bombList.Count > 0)
			{
				var block = this.bombList[0];
				this.bombList.RemoveAt(0);
				LevelUpBomb(block);
			}
			else if (this.convertList.Count > 0)
			{
				var block = this.convertList[0];
				this.convertList.RemoveAt(0);
				ConvertToBomb(block);
			}

			// Both sounds play on every step, including a step where both lists were already
			// empty.
			AudioUtils.FireCustomEvent("SecretFloorClear00");
			AudioUtils.FireCustomEvent("SecretFloorClear01");
			this.completeCount++;

			// Exits half a second after both lists are empty. The conversion branch only runs
			// while convertList is non-empty.
			if (this.bombList.Count == 0 && this.convertList.Count == 0)
			{
				delayToExit = DelayBetweenBlocks;
			}
		}

		private void FindBombs()
		{
			this.convertList.Clear();
			this.bombList.Clear();

			var slots = Stage.Current.Board.Slots;
			var availableList = new List<Block>();
			var bombableList = new List<Block>();

			for (int i = 0; i < slots.Length; i++)
			{
				var slot = slots[i];
				if (null == slot || null == slot.block)
				{
					continue;
				}

				switch (slot.block.Type)
				{
					case BlockType.BTY_BOMB:
					case BlockType.BTY_COIN_BOMB:
					case BlockType.BTY_CROSS_BOMB:

					case BlockType.BTY_ROULETTE_BOMB:
					case BlockType.BTY_LOAD_BOMB:

					case BlockType.BTY_ELIXIR_BOMB:

					case BlockType.BTY_MYBLOCK_BOMB:
					case BlockType.BTY_VERTICAL_BOMB:
						bombableList.Add(slot.block);
						break;
					default:
						{
							if (CanChange(slot.block))
							{
								availableList.Add(slot.block);
							}
						}
						break;
				}
			}

			// Example: bombCount 3, select-all off and one bomb on the board give one upgrade and,
			// through the leftover selectCount of 2, two conversions. With select-all on and four
			// bombs, selectCount is 4, all four are upgraded and nothing is converted; with
			// select-all on and no bombs, bombCount blocks are converted.
			var selectCount = (selectAllBomb && bombableList.Count != 0) ? bombableList.Count : bombCount;
			for (; bombableList.Count > 0 && selectCount > 0; selectCount--)
			{
				var randIndex = Random.Range(0, bombableList.Count);
				var block = bombableList[randIndex];
				bombableList.RemoveAt(randIndex);
				this.bombList.Add(block);
			}

			// The remainder left after the bomb picks is capped by how many blocks passed
			// CanChange.
			selectCount = Mathf.Min(selectCount, availableList.Count);
			for (; selectCount > 0; selectCount--)
			{
				var randIndex = Random.Range(0, availableList.Count);
				var block = availableList[randIndex];
				availableList.RemoveAt(randIndex);
				this.convertList.Add(block);
			}
		}

		private void LevelUpBomb(Block block)
		{
			// The block keeps its type; only its id moves along that type's level list by
			// powerUpCount, and the out id is not used.
			var list = BombHelper.GetBombLevelIds(block.Type);
			BlockId nextBlockId;
			var newBombId = BombHelper.GetLevelUpBombId(list, block.Id, powerUpCount, out nextBlockId);
			SpawnBomb(block.Slot, block.Type, newBombId);
		}

		private void ConvertToBomb(Block block)
		{
			// Clamped so a powerUpCount above the list length picks the last id; e.g. powerUpCount
			// 2 picks the second entry.
			var bombId = Mathf.Min(powerUpCount, BombHelper.BombLevelIds.Count) - 1;

			// get bomb blockid
			var newBombId = BombHelper.BombLevelIds[bombId];

			// The slot is read before RemoveBlock so the new bomb can still be placed in it.
			var slot = block.Slot;
			RemoveBlock(block);

			SpawnBomb(slot, BlockType.BTY_BOMB, newBombId);
		}

		private void SpawnBomb(Slot slot, BlockType blockType, BlockId blockId)
		{
			// Frees whatever block the slot holds at this moment before allocating the new one.
			BlockPool.Instance.Free(slot.block);

			var block = BlockPool.Instance.Allocate(blockType, blockId, Vector3.zero);
			block.Position = slot.Position + (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
			// New bombs sit on the Above layer and forward in z like the blocks lifted at
			// activation, until Deactivate puts them back.
			block.ConnectionLayer = (int)ConnectionLayer.Above;
			block.Slot = slot;

			slot.block = block;
			PlayBlockVisual(Rank, block);

			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, block.Position);

			this.affectedList.Add(block);
		}

		/// <summary>
		/// Only blocks that can detonate, are not locked and are in place may be converted.
		/// </summary>
		private bool CanChange(Block block)
		{
			if (null == block)
			{
				return false;
			}
			if (!block.CanDetonate || block.IsLocked)
			{
				return false;
			}
			if (!block.IsInPlace)
			{
				return false;
			}
			return true;
		}

		private BlockRemover CreateRemover(Group group)
		{
			List<Group> groups = new List<Group>();
			groups.Add(group);

			var remover = new BlockRemover();
			remover.Initialize(groups, false, 0.0f, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT);

			return remover;
		}

		private void RemoveBlock(Block block)
		{
			// Lock blocks return straight to the pool; any other block is queued for removal on
			// the board as a one-slot group run without sorting or waiting.
			if (block.Type == BlockType.BTY_LOCK)
			{
				BlockPool.Instance.Free(block);
			}
			else
			{
				var g = new Group();
				g.id = BlockId.NULL;
				g.blocks = new List<BlockInfo>(1);
				// Gives the removed block a random clear priority drawn from Stage.Current.Rand.
				block.ClearPriority = Stage.Current.Rand.RangeInt(2, 100000);
				g.blocks.Add(new BlockInfo(block.Slot, 0));

				var remover = CreateRemover(g);
				Stage.Current.Board.AddBlockRemover(remover);
			}
		}

		protected override void ActivateFunction()
		{
			// Cleared first so Deactivate only restores blocks spawned during this activation.
			this.affectedList.Clear();
			base.ActivateFunction();

			this.bombCount = GetParam(Rank, 0).GetInt();
			this.powerUpCount = GetParam(Rank, 1).GetInt();
			this.selectAllBomb = GetParam(Rank, 2).GetInt() == 1;

			FindBombs();
			for (int i = 0; i < this.bombList.Count; i++)
			{
				this.bombList[i].transform.position += (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
				this.bombList[i].ConnectionLayer = (int)ConnectionLayer.Above;
			}
			for (int i = 0; i < this.convertList.Count; i++)
			{
				this.convertList[i].transform.position += (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
				this.convertList[i].ConnectionLayer = (int)ConnectionLayer.Above;
			}

			this.completeCount = 0;
			delayToExit = 0.0f;
			delayTimer = DelayBetweenBlocks;
		}
		protected override void Deactivate()
		{
			// bombList and convertList hold only blocks not yet processed; processed ones were
			// replaced, and their replacements are in affectedList.
			for (int i = 0; i < this.bombList.Count; i++)
			{
				var block = this.bombList[i];
				if (null == block)
				{
					continue;
				}
				block.transform.position -= (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
				block.ConnectionLayer = (int)ConnectionLayer.Below;
			}
			this.bombList.Clear();

			for (int i = 0; i < this.convertList.Count; i++)
			{
				var block = this.convertList[i];
				if (null == block)
				{
					continue;
				}
				block.transform.position -= (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
				block.ConnectionLayer = (int)ConnectionLayer.Below;
			}
			this.convertList.Clear();

			for (int i = 0; i < this.affectedList.Count; i++)
			{
				var block = this.affectedList[i];
				if (null == block)
				{
					continue;
				}
				block.transform.position -= (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
				block.ConnectionLayer = (int)ConnectionLayer.Below;
			}
			this.affectedList.Clear();

			ObjectPool.Instance.ReleaseObject(this.ActiveScreenVfx);
			this.ActiveScreenVfx = null;

			base.Deactivate();
		}

		
	}
}
