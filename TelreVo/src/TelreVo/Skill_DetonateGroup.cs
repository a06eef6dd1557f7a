/*
 * Builds one removal group from a list of hex coordinates and hands it to the board. On
 * activation, the virtual SearchDetonateCoords fills detonateCoordList for the current rank.
 * Detonate then filters those slots, marks the accepted blocks, queues a BlockRemover, and the
 * skill deactivates. When isManuallyDetonate is set, activation does nothing beyond the base call.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public class Skill_DetonateGroup : Skill {
		/// <summary>
		/// 터뜨릴 블럭들의 좌표정보
		/// </summary>
		protected List<HexCoord> detonateCoordList = new List<HexCoord>();

		/// <summary>
		/// 수동으로 터뜨릴 것?
		/// </summary>
		protected bool isManuallyDetonate;

		/// <summary>
		/// 랭크에 맞게 Detonate 타겟팅을 찾는다.
		/// </summary>
		/// <param name="rank"></param>
		protected virtual void SearchDetonateCoords(int rank)
		{
		}

		/// <summary>
		/// 특정 블럭그룹을 제거하라는 그룹을 보낸다.
		/// </summary>
		protected void Detonate(HexCoord lastBlockHc)
		{
			var board = Stage.Current.Board;

			Hud.Instance.ScreenFlash(Color.red, 0.5f);
		
			List<Group> groupList = new List<Group>();
			Group group = new Group();
			group.id = BlockId.NULL;
			group.blocks = new List<BlockInfo>(15);
			for(int i = 0; i<detonateCoordList.Count; ++i)
			{
				var vector = detonateCoordList[i];
				int pq = vector.q;
				int pr = vector.r;

				var slot = board.GetSlot(pq, pr);
				// Each accepted slot is locked further down, so a coordinate listed twice, or a
				// slot already claimed elsewhere, is skipped rather than added again.
				if(null == slot || slot.isLocked)
				{
					continue;
				}

				Block block = slot.block;
				if(null == block || block.Type == BlockType.NULL)
				{
					continue;
				}

				if(null != block && !block.CanDetonate)
				{
					continue;
				}

				if(!block.IsInPlace)
				{
					continue;
				}

				var visual = slot.visual;
				visual.Show(false, true);

				// An inactive block object is not queued; it goes back to the pool and its slot is
				// reset and unlocked instead.
				if(false == block.gameObject.activeSelf)
				{
					BlockPool.Instance.Free(slot.block);
					slot.block = null;
					slot.MatchStreakBonus = 0;
					slot.isLocked = false;
					continue;
				}

				//확정적으로 터지는 블럭은 clearPriority를 줄여준다.
				slot.block.ClearPriority = Stage.Current.Rand.RangeInt(2, 100000);

				// Each block joins with a zero clear delay; only the first block gets a delay,
				// after the loop.
				group.blocks.Add(new BlockInfo(slot, 0f));
				slot.isLocked = true;
			}

			for(int i = 0; i<group.blocks.Count; ++i)
			{
				var blockInfo = group.blocks[i];
				// Accepted blocks are moved along z by FinalRandomBombPlacement. A glow is spawned
				// one unit in front only if none exists, and it is parented to the sprite so it
				// follows the shake.
				blockInfo.block.Position += Vector3.forward * UIDepthDefinition.FinalRandomBombPlacement;
				if(null == blockInfo.block.BombGlow)
				{
					blockInfo.block.BombGlow = ObjectPool.Instance.SpawnObject (BoardVfx.Instance.bombGlow, blockInfo.block.Position - Vector3.forward, null, null);
					blockInfo.block.BombGlow.transform.parent = blockInfo.block.sprite.transform;
				}
				blockInfo.block.EnableShake(true, 5f, -1f);
				blockInfo.block.SetConnections(0);
			}

			// With nothing accepted, no remover is queued, although the screen flash has already
			// played.
			if(0 == group.blocks.Count)
				return;

			// The first block gets priority 1, below the random values of 2 or more given to the
			// others, so it clears first after 0.5 seconds.
			group.blocks[0].clearPriority = 1;
			group.blocks[0].clearDelaySeconds = 0.5f;

			groupList.Add(group);

			var remover = new BlockRemover();
			remover.Initialize(groupList, true, 0.2f, BlockRemover.Options.NONE);
			board.AddBlockRemover(remover);
		}

		public Skill_DetonateGroup(Game.Shared.SkillProperties props, int level)
		: base(props, level)
		{
		}
		
		protected override void ActivateFunction ()
		{
			base.ActivateFunction ();

			//수동으로 터뜨리도록 설정 되어 있습니다.
			if(isManuallyDetonate)
				return;

			SearchDetonateCoords(Rank);

			Detonate(lastBlockHc);

			Deactivate();
		}
	}
}
