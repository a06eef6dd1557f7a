/*
 * Adds load to randomly chosen blocks and to the blocks in a cross around each one. The base class
 * drives the timing. FindSlot only picks blocks after OnAddLoad has enabled it, and each pick gets
 * a marker effect. AddLoad lifts each block the first time it is touched, records it in
 * affectedBlocks and keeps every visual it spawns, so Deactivate can lower those blocks and
 * destroy the visuals.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace TelreVo
{
	public class Skill_SPP_BLOCK_RANDOM_CROSS_LOAD : Skill_BlockLoadGroup
	{
		
		bool enableFindSlot;
		List<Block> affectedBlocks = new List<Block>();
		int radius = 1;
		List<GameObject> blockVisualList = new List<GameObject>();

		public Skill_SPP_BLOCK_RANDOM_CROSS_LOAD(Game.Shared.SkillProperties props, int level) : base(props, level)
		{
			// Set in the constructor, so it holds for every activation of this skill.
			DelayBetweenBlocks = 2.5f;
		}

		protected override void ActivateFunction()
		{
			toAddLoad.Clear();
			affectedBlocks.Clear();
			blockVisualList.Clear();
			// Keeps FindSlot from choosing blocks while base.ActivateFunction runs, so selection
			// waits until OnAddLoad.
			enableFindSlot = false;
			count = GetParam(Rank, 0).GetInt();
			blockCount = GetParam(Rank, 1).GetInt();
			loadCount = GetParam(Rank, 2).GetInt();
			base.ActivateFunction();

		}

		protected override void Deactivate()
		{
			for (int i = 0; i < affectedBlocks.Count; i++)
			{
				if (null == affectedBlocks[i])
				{
					continue;
				}
				affectedBlocks[i].transform.position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				affectedBlocks[i].ConnectionLayer = (int)ConnectionLayer.Below;
			}
			for (int i = 0; i < blockVisualList.Count; i++)
			{
				if (null == blockVisualList[i])
				{
					continue;
				}
				GameObject.Destroy(blockVisualList[i]);
			}
			blockVisualList.Clear();

			base.Deactivate();
		}

		protected override void FindSlot()
		{
			if (!enableFindSlot)
			{
				return;
			}
			toAddLoad.Clear();

			List<Slot> all = new List<Slot>(Stage.Current.Board.Slots);
			// Makes up to Slots.Count random draws with replacement, so fewer than blockCount
			// blocks may be found; blocks already loaded in this activation are skipped, so each
			// pass picks new ones.
			for (int i = all.Count - 1; i >= 0; i--)
			{
				Slot slot = all[UnityEngine.Random.Range(0, all.Count)];
				if (null == slot
					|| slot.isLocked
					|| null == slot.block
					|| !CanChange(slot.block))
				{
					continue;
				}
				if (affectedBlocks.Contains(slot.block))
				{
					continue;
				}
				
				toAddLoad.Add(slot.block);

				GameObject vfx = VisualTemplate[Rank][3];
				Vector3 pos = slot.block.Position + (Vector3.forward * UIDepthDefinition.SkillScreenVfx);
				ObjectPool.Instance.SpawnObject(vfx, pos, null);
				if (toAddLoad.Count >= blockCount)
				{
					break;
				}
			}
		}

		protected override void OnAddLoad(int completeCount)
		{
			enableFindSlot = true;
			FindSlot();

			// The bound is the smaller of blockCount and the number of blocks found; example:
			// blockCount 3 with 2 found runs two crosses.
			for (int i = 0, j = Mathf.Min(blockCount, toAddLoad.Count); i < j; i++)
			{
				for (int k = 0; k < 4; k++)
				{
					// A block with no slot gets no cross but still receives its own load below.
					if (null == toAddLoad[i].Slot)
					{
						continue;
					}
					HexCoord cHc = HexUtils.GetNeighbourRadius(toAddLoad[i].Slot.hc, HexUtils.CrossPatternDir[k], radius);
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

					// Bomb blocks inside the cross receive no load.
					BombBlockBase bomb = s.block as BombBlockBase;
					if (null != bomb)
					{
						continue;
					}

					AddLoad(s.block);
				}


				AddLoad(toAddLoad[i]);
			}
			AudioUtils.FireCustomEvent("StageGiftBoxOpen");
		}

		void AddLoad(Block block)
		{
			// The depth shift and layer change happen once per block, so Deactivate lowers each
			// block once; the bonus and visual below happen on every call, so a block reached by
			// two crosses gets the bonus twice.
			if (!affectedBlocks.Contains(block))
			{
				block.transform.position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				block.ConnectionLayer = (int)ConnectionLayer.Above;
				affectedBlocks.Add(block);
			}

			block.AddMatchStreakBonus(loadCount, true, true);
			GameObject go = PlayBlockVisual(Rank, block);
			blockVisualList.Add(go);

		}
	}
}
