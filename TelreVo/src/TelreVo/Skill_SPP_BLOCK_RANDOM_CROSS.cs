using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace TelreVo
{
	/// <summary>
	/// Marks target tiles one at a time, the strongest enemies' tiles first and then random tiles,
	/// and blows each up in a cross pattern. All marked tiles go off together in a single remover
	/// per pass, and there are count passes.
	/// </summary>
	public class Skill_SPP_BLOCK_RANDOM_CROSS : Skill
	{
		const float DelayBetweenBlocks = 1.5f;

		List<Slot> targetSlots = new List<Slot>();
		int radius = 1;
		/// <summary>
		/// Reset to 1 in ActivateFunction; later gaps between tiles use DelayBetweenBlocks.
		/// </summary>
		float delayTimer = 1.5f;
		int count;
		int completeCount;
		int blockCount;
		int blockIndex;
		float delayToExit;
		Group group;

		public Skill_SPP_BLOCK_RANDOM_CROSS(Game.Shared.SkillProperties props, int level) : base(props, level) { }

		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);

			// After the last pass, waits delayToExit seconds (0.5) before deactivating.
			if (0 < delayToExit)
			{
				delayToExit -= dt;
				if (0 >= delayToExit)
				{
					Deactivate();
				}
				return;
			}

			if (0 >= targetSlots.Count)
			{
				return;
			}

			if (0 < delayTimer)
			{
				delayTimer -= dt;
				return;
			}
			else
			{
				//	after delay, load the block to be destroyed
				delayTimer = DelayBetweenBlocks;
			}

			// Each tick past the delay adds one target and its four cross neighbours to the group.
			// Once all blockCount targets are added, the next step fires the remover.
			if (blockIndex < blockCount)
			{
				AudioUtils.FireCustomEvent("CleanerBombDestroy");
				AudioUtils.FireCustomEvent("SkillPikoSlash");

				// CrossPatternDir is read at indices 0 to 3, so it must have at least four
				// directions.
				for (int i = 0; i < 4; i++)
				{
					HexCoord cHc = HexUtils.GetNeighbourRadius(targetSlots[blockIndex].hc, HexUtils.CrossPatternDir[i], radius);
					Slot s = Stage.Current.Board.GetSlot(cHc);
					if (null == s
						|| s.isLocked)
					{
						continue;
					}
					if (null == s.block)
					{
						continue;
					}
					if (null == s.block.gameObject)
					{
						continue;
					}
					if (s.block.CanDetonate == false)
					{
						continue;
					}
					// Bombs are not skipped here, unlike in the load variant.
					group.blocks.Add(new BlockInfo(s, 0));
					PlayBombGlowEffect(s.block);
					s.block.ConnectionLayer = (int)ConnectionLayer.Above;
				}

				//	detonate the main bomb
				if (null != targetSlots[blockIndex].block)
				{
					PlayBlockVisual(Rank, targetSlots[blockIndex].block);
					targetSlots[blockIndex].block.ConnectionLayer = (int)ConnectionLayer.Above;
				}
				group.blocks.Add(new BlockInfo(targetSlots[blockIndex], 0));
				PlayBombGlowEffect(targetSlots[blockIndex].block);
				blockIndex++;
			}
			else
			{
				//	---------------------------	destroy blocks start -----------------------------
				BlockRemover remove = CreateRemover(group);
				Stage.Current.Board.AddBlockRemover(remove);
				//	---------------------------	destroy blocks end -------------------------------

				//	repeat
				blockIndex = 0;
				delayTimer = DelayBetweenBlocks;
				completeCount++;
				if (completeCount >= count)
				{
					delayToExit = 0.5f;
					return;
				}
				// Emptying the targets makes the next board-idle event run FindSlot for the
				// following pass.
				targetSlots.Clear();
				Hud.Instance.darkField.gameObject.SetActive(false);
			}
		}

		void FindSlot()
		{
			targetSlots.Clear();
			blockCount = GetParam(Rank, 1).GetInt();
			List<StageMonster> monsters = new List<StageMonster>(Stage.Current.Monsters);
			// Highest health first. The difference is cast to int, so enemies whose health differs
			// by less than 1 count as equal.
			monsters.Sort((StageMonster m1, StageMonster m2) =>
			{
				//	higher health first
				return (int)(m2.Health - m1.Health);
			});
			for (int i = 0; i < monsters.Count; i++)
			{
				if (null == monsters[i].ParentBlock)
				{
					continue;
				}
				
				Slot slot = null;
				if (null == monsters[i].ParentBlock.Slot)
				{
					//	the monster is not yet attached to the block
					slot = Stage.Current.Board.FindSlot(monsters[i].ParentBlock.Position);
				}
				else
				{
					slot = Stage.Current.Board.GetSlot(monsters[i].ParentBlock.Slot.hc);
				}

				if (null != slot)
				{
					targetSlots.Add(slot);
					if (targetSlots.Count >= blockCount)
					{
						break;
					}
				}
			}

			//	fill the rest by random
			List<Slot> all = new List<Slot>(Stage.Current.Board.Slots);
			// Makes up to Slots.Count random draws. A rejected draw is not removed, so it can be
			// drawn again, and fewer than blockCount tiles may be found. An enemy slot picked
			// above is rejected here.
			for (int i = all.Count - 1; i >= 0; i--)
			{
				int nRand = UnityEngine.Random.Range(0, all.Count);
				Slot slot = all[nRand];
				if (null == slot
					|| targetSlots.Contains(slot)
					|| slot.isLocked
					|| null == slot.block
					|| !slot.block.CanDetonate	//	CanDetonate includes glow diamond
					|| !slot.block.IsInPlace)	//	just to be safe, don't touch en-route blocks
				{
					continue;
				}
				//	remove to prevent duplication when fill by random
				all.RemoveAt(nRand);
				targetSlots.Add(slot);
				if (targetSlots.Count >= blockCount)
				{
					break;
				}
			}

			// Lowers blockCount to the number actually found, so the tick loop never indexes past
			// the list. Each pass starts again from the parameter value.
			if (targetSlots.Count < blockCount)
			{
				blockCount = targetSlots.Count;
			}

			group = new Group();
			group.blocks = new List<BlockInfo>();
			Hud.Instance.darkField.gameObject.SetActive(true);
		}

		void PlayBombGlowEffect(Block block)
		{
			if (null == block)
			{
				return;
			}
			block.SetConnections(0);
			// Moves the block forward to SkillScreenVfx depth, which this class never moves back.
			block.transform.position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
			block.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, block.Position + (Vector3.forward * UIDepthDefinition.BombGlow),
				null);
			block.BombGlow.transform.parent = block.transform;
			block.EnableShake(true, 5, -1);
		}

		protected override void ActivateFunction()
		{
			targetSlots.Clear();
			base.ActivateFunction();
			count = GetParam(Rank, 0).GetInt();
			FindSlot();

			completeCount = 0;
			delayToExit = 0;
			delayTimer = 1;
			blockIndex = 0;

			Stage.Current.Board.BoardIdleEvent += OnBoardIdleEvent;
		}

		protected override void Deactivate()
		{
			Stage.Current.Board.BoardIdleEvent -= OnBoardIdleEvent;
			base.Deactivate();
		}

		void OnBoardIdleEvent()
		{
			if (0 >= targetSlots.Count)
			{
				//	retry adding
				FindSlot();
			}
		}

		BlockRemover CreateRemover(Group group)
		{
			List<Group> list = new List<Group>();
			list.Add(group);

			BlockRemover blockRemove = new BlockRemover();
			blockRemove.Initialize(list, false, 0f, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT);
			return blockRemove;
		}
	}
}
