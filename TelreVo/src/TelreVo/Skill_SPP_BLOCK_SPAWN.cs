/*
 * Turns a random set of board blocks into bombs of a configured kind, one every half second, while
 * the screen effect is up. Activate reads the bomb id and count, picks targets with FindBlocks and
 * shifts them forward in z. Tick then waits on delayTimer, swaps the next target for a freshly
 * allocated block in the same slot, and starts delayToExit once all are swapped. When that timer
 * runs out, Tick moves the targets back in z, releases the screen effect and deactivates.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace TelreVo
{
	public class Skill_SPP_BLOCK_SPAWN : Skill
	{
		/// <summary>
		/// Index of the next entry in targetBlocks to replace, which is also the number replaced so
		/// far.
		/// </summary>
		private int completeCount;

		private int blockCount;

		private BlockId blockId;

		private BlockType blockType;

		private float delayToExit;

		private List<Block> targetBlocks = new List<Block>();

		private const float DelayBetweenBlocks = 0.5f;

		/// <summary>
		/// Starts at one full interval, so the first swap happens half a second after activation.
		/// </summary>
		private float delayTimer = DelayBetweenBlocks;

		private int rank;
		 public Skill_SPP_BLOCK_SPAWN(SkillProperties props, int level) : base(props, level)
		{
		}

		public override void Tick(float dt)
		{
			base.Tick(dt);
			// Exit phase: once delayToExit is set, no more swaps happen and each frame only counts
			// it down.
			if (this.delayToExit > 0.0f)
			{
				delayToExit -= dt;
				if (delayToExit <= 0.0f)
				{
					for (int i = 0; i < this.targetBlocks.Count; i++)
					{
						var block = this.targetBlocks[i];
						if (null == block)
						{
							continue;
						}
						// Undoes the forward shift given in Activate, or the one given to new
						// blocks when they were placed.
						block.transform.position -= (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
					}
					ObjectPool.Instance.ReleaseObject(this.ActiveScreenVfx);
					this.ActiveScreenVfx = null;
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
			// Reached when there are no targets at all, so the skill still exits half a second
			// later.
			if (this.completeCount >= this.targetBlocks.Count)
			{
				delayToExit = DelayBetweenBlocks;
				return;
			}
			var slot = this.targetBlocks[this.completeCount].Slot;
			BlockPool.Instance.Free(slot.block);

			var newBlock = BlockPool.Instance.Allocate(this.blockType, this.blockId, Vector3.zero);
			newBlock.Position = slot.Position + (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
			newBlock.Slot = slot;

			slot.block = newBlock;
			// Pointing the entry at the new block makes the exit step shift back the block that is
			// actually on the board.
			this.targetBlocks[this.completeCount] = newBlock;

			PlayBlockVisual(rank, newBlock);

			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, newBlock.Position);

			this.completeCount++;
			if (completeCount >= this.targetBlocks.Count)
			{
				delayToExit = DelayBetweenBlocks;
			}
		}

		private void FindBlocks()
		{
			this.targetBlocks.Clear();
			var elementBlocks = new List<Block>[(int)eElementTypeId.COUNT];
            var blocks = Stage.Current.Board.GetElementBlocks(
                 out elementBlocks[(int)eElementTypeId.ETY_FIRE], out elementBlocks[(int)eElementTypeId.ETY_WATER], out elementBlocks[(int)eElementTypeId.ETY_TREE], out elementBlocks[(int)eElementTypeId.ETY_DARK], out elementBlocks[(int)eElementTypeId.ETY_LIGHT], out elementBlocks[(int)eElementTypeId.NULL]);
			var blockList = elementBlocks[(int)Stage.Current.MyBlockElement];

            // Runs once per starting entry, and each pass removes a random entry, so every block
            // is seen once in random order until blockCount targets are found.
            for (int i = blockList.Count - 1; i >= 0; --i)
			{
				var randIndex = Random.Range(0, blockList.Count);
				var b = blockList[randIndex];
				blockList.RemoveAt(randIndex);

				if (b.Type == BlockType.BTY_BIG_BLOCK)
				{
					continue;
				}

				if (ContainsStageElement(b.Slot.hc))
				{
					continue;
				}

				this.targetBlocks.Add(b);

				if (this.targetBlocks.Count >= this.blockCount)
				{
					break;
				}
			}

			// Tops up from the other list GetElementBlocks returns, skipping blocks already
			// chosen.
			if (this.targetBlocks.Count < this.blockCount)
			{
				for (int i = blocks.Count - 1; i >= 0; --i)
				{
					var randIndex = Random.Range(0, blocks.Count);
					var b = blocks[randIndex];
					blocks.RemoveAt(randIndex);

					if (b.Type == BlockType.BTY_BIG_BLOCK)
					{
						continue;
					}

					if (ContainsStageElement(b.Slot.hc))
					{
						continue;
					}

					if (this.targetBlocks.Contains(b))
					{
						continue;
					}

					this.targetBlocks.Add(b);

					if (this.targetBlocks.Count >= this.blockCount)
					{
						break;
					}
				}
			}
		}

		private bool ContainsStageElement(HexCoord hc)
		{
			for (int i = 0; i < Stage.Current.Elements.Count; i++)
			{
				var element = Stage.Current.Elements[i];
				if (element.Hc == hc)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Ignored while active. Only the four bomb ids set blockType; any other id clears the
		/// targets and sets delayToExit, so the skill exits half a second later without swapping
		/// anything.
		/// </summary>
		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			if (IsActive)
			{
				return;
			}

			this.rank = rank;
			base.Activate(rank, lastBlockHc);
			this.blockId = GetParam(rank, 0).GetEnum<BlockId>("NULL");
			this.blockCount = GetParam(rank, 1).GetInt();

			switch (this.blockId)
			{
				case BlockId.BBS_CROSS_BOMB:
				case BlockId.BBS_SUPER_BOMB:
				case BlockId.BBS_ULTRA_BOMB:
				case BlockId.BBS_BOMB:
					this.blockType = BlockType.BTY_BOMB;
					break;
				default:
					{
						this.targetBlocks.Clear();
						delayToExit = DelayBetweenBlocks;
						return;
					}
			}

			FindBlocks();
			for (int i = 0; i < this.targetBlocks.Count; i++)
			{
				this.targetBlocks[i].transform.position += (Vector3.forward * (UIDepthDefinition.SkillScreenVfx));
			}

			this.completeCount = 0;
			delayToExit = 0.0f;
			delayTimer = DelayBetweenBlocks;
		}
	}
}
