/*
 * Adds load to blocks around the player's next matched groups. Activation turns on input and hooks
 * MatchGroupsJetEvent. OnMatchJet gathers the distinct slots of the matched blocks and calls
 * FindSlot, which collects changeable blocks within radius of each slot, picks random indices and
 * moves the base state machine to SpawnSub. OnAddLoad then gives each chosen block the load bonus
 * and drops a sub hero of its kind, and OnPlayVfx lifts the block to skill depth until Deactivate
 * sets it back to zero.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelreVo
{
	public class Skill_SPP_BLOCK_LOAD_SURROUND : Skill_BlockLoadGroup
	{
		public Skill_SPP_BLOCK_LOAD_SURROUND(Game.Shared.SkillProperties props, int level) : base(props, level) { }

		static readonly Color Orange = new Color(1f, 0.5f, 0f, 1);

		int radius;
		List<Slot> selectedSlots = new List<Slot>();

		protected override void ActivateFunction()
		{
			isManualInput = true;
			radius = GetParam(Rank, 0).GetInt();
			loadCount = GetParam(Rank, 1).GetInt();
			base.ActivateFunction();

			Hud.Instance.darkField.gameObject.SetActive(false);

			// hacky haaaaaaacksss!!
			Stage.Current.Board.InputEnabled = true;
			Stage.Current.Logic.IsBlockMatchingEnabled = true;

			Stage.Current.Board.MatchGroupsJetEvent += OnMatchJet;

			TintBackground(Orange);
		}

		void OnMatchJet(List<Group> groups)
		{
			// Matches that arrive while the skill is not active are ignored.
			if (!IsActive)
			{
				return;
			}
			Hud.Instance.darkField.gameObject.SetActive(true);
			selectedSlots.Clear();
			for (int i = 0; i < groups.Count; i++)
			{
				for (int j = 0; j < groups[i].blocks.Count; j++)
				{
					Slot s = groups[i].blocks[j].slot;
					// A null or repeated slot is skipped, and the scan goes on to the next block.
					if (null == s || selectedSlots.Contains(s))
					{
						continue;
					}
					selectedSlots.Add(s);
				}
			}
			FindSlot();
		}

		protected override void Deactivate()
		{
			TintBackground(Color.white);
			Stage.Current.Board.MatchGroupsJetEvent -= OnMatchJet;

			int block_index = 0;
			Block block = null;
			for (int i = 0; i < generated.Count; i++)
			{
				block_index = generated[i];
				block = toAddLoad[block_index];
				if (null == block)
				{
					continue;
				}
				Vector3 position = block.Position;
				// Depth is set to 0 rather than shifted back, to match OnPlayVfx, which sets it to
				// SkillScreenVfx.
				position.z = 0;
				block.Position = position;
			}

			base.Deactivate();
		}

		protected override void FindSlot()
		{
			if (null == selectedSlots
				|| 0 == selectedSlots.Count)
			{
				return;
			}

			for (int i = 0; i < selectedSlots.Count; i++)
			{
				//	get slots surrounding the matched slots
				List<HexCoord> neighbours = HexUtils.GetNeighbours(selectedSlots[i].hc, radius);
				for (int n = 0; n < neighbours.Count; n++)
				{
					Slot slot = Stage.Current.Board.GetSlot(neighbours[n]);
					if (null == slot
						|| slot.isLocked
						|| null == slot.block
						|| !CanChange(slot.block))
					{
						continue;
					}
					if (!toAddLoad.Contains(slot.block))
					{
						toAddLoad.Add(slot.block);
					}
				}
			}

			// Cleared so that the next match starts only from its own slots.
			selectedSlots.Clear();
			GenerateRandomIndices();

			state = State.SpawnSub;
		}

		protected override void OnAddLoad(int completeCount)
		{
			for (int i = 0; i < generated.Count; i++)
			{
				int block_index = generated[i];
				Block block = toAddLoad[block_index];
				if (null == block)
				{
					continue;
				}
				block.AddMatchStreakBonus(loadCount, true, true);

				//	Spawn character
				StageHero sh = CharacterPool.Instance.GetHeroTemplate(block.Id, CharacterRole.Sub);
				PlayCharFallVisual(sh, block.Position, sh.SkillLevelProps.VisualRank);
			}
		}

		protected override void OnPlayVfx(int completeCount)
		{
			for (int i = 0; i < generated.Count; i++)
			{
				int block_index = generated[i];
				Block block = toAddLoad[block_index];
				if (null == block)
				{
					continue;
				}
				PlayBlockVisual(Rank, block);
				Vector3 position = block.Position;
				position.z = UIDepthDefinition.SkillScreenVfx;
				block.Position = position;
			}
		}
	}
}
