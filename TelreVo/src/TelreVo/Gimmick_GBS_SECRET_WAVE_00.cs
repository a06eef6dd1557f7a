/*
 * Holds back a monster wave until an unlock condition fires. Initialize allocates the configured
 * monsters from the character pool and parks them inactive with skills, health bars and shadows
 * off, then subscribes to the condition's unlock event. If that event fires during play, the
 * gimmick score is added and each monster is placed on the next free slot in the order given by
 * GetShuffledIndices, reactivated and added to the stage with addToWave set.
 */
using TelreVo;
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo
{
	public class Gimmick_GBS_SECRET_WAVE_00 : Gimmick
	{
		/// <summary>
		/// Stays null when the properties list no monsters; SpawnMonsters then returns without
		/// spawning anything.
		/// </summary>
		private List<StageMonster> monsters;

		public Gimmick_GBS_SECRET_WAVE_00()
		{
		}

		public override void Initialize()
		{
			base.Initialize();

			// Instantiate some monsters and initialize it - but not spawn on stage. we have one secret stairs for one secret wave thus it is okay to just instantiate the monsters for this wave.
			InitializeMonsters();

			var props = (GimmickProps_GBS_SECRET_WAVE_00)Props;
			var cond = Stage.Current.GimmickManager.AddConditionWithProps(props.UnlockType, props.UnlockPropsJson);

			// Without a condition nothing subscribes, so these monsters are never spawned here.
			if(cond != null)
			{
				cond.UnlockEvent += () =>
				{
					// Unlocks outside play are ignored: no score is added and no monsters appear.
					if(Stage.Current.State == StageState.Play)
					{
						Stage.Current.AddGimmickScore(eGimmickId.GBS_SECRET_WAVE_00);
						SpawnMonsters(monsters);
					}
				};
			}
		}

		private void InitializeMonsters()
		{
			var props = (GimmickProps_GBS_SECRET_WAVE_00)Props;

			if (props == null || props.Monsters == null)
			{
				return;
			}

			this.monsters = new List<StageMonster>();
			for (int i = 0; i < props.Monsters.Count; i++)
			{
				var monsterProp = props.Monsters [i];
				var monster = CharacterPool.Instance.AllocateMonster(monsterProp.Id, monsterProp.Level, monsterProp.SkillLevel, isBoss: false);
				this.monsters.Add(monster);
				monster.Radius = monsterProp.Radius;
				var pos = UnityEngine.Vector3.zero;
				pos.z -= 0.1f;
				monster.CachedTransform.localPosition = pos;
				monster.SetActive (true);
				monster.Skill.IsDisabled = true;
				monster.healthBar.gameObject.SetActive(false);
				monster.shadow.SetActive(false);
				monster.SetActive (false);
			}
		}

		/// <summary>
		/// Spawn monsters on empty slots
		/// </summary>
		/// <param name="monsters"></param>
		private void SpawnMonsters(List<StageMonster> monsters)
		{
			if (monsters == null || monsters.Count == 0)
			{
				return;
			}
			// slots, monsters
			var stage = Stage.Current;

			// Prepare to get random slot
			var tmpIndices = new int[HexUtils.MaxSlots];
			StageUtils.GetShuffledIndices(stage, 0, ref tmpIndices);

			// Get a slot for each character in the team
			var slotIndex = 0;
			for (int i = 0; i < monsters.Count; i++)
			{
				// slotIndex carries across calls, so each search resumes after the slot the
				// previous monster took instead of revisiting it.
				var slot = this.NextSlot(ref tmpIndices, ref slotIndex);
				if (null == slot)
				{
					// A monster left without a free slot stays inactive.
					continue;
				}
				this.SpawnMonster(slot, monsters[i]);
			}
		}

		/// <summary>
		/// Scans at most one full pass of tmpIndices starting at slotIndex and wrapping around. It
		/// returns the first slot that exists, is unlocked, is not claimed by monster movement and
		/// holds no monster, or null if none qualifies. With 4 indices and slotIndex 3, it checks
		/// positions 3, 0, 1, 2.
		/// </summary>
		private Slot NextSlot(ref int[] tmpIndices, ref int slotIndex)
		{
			var board = Stage.Current.Board;

			for (int i = 0; i < tmpIndices.Length; i++)
			{
				var slot = board.Slots[tmpIndices[slotIndex]];
				slotIndex = (slotIndex + 1) % tmpIndices.Length;
				if (null == slot || slot.isLocked || slot.IsOccupiedByMonsterMovement || Stage.Current.Logic.FindMonsterByHexCoord(slot.hc) != null)
				{
					continue;
				}
				return slot;
			}

			return null;
		}

		/// <summary>
		/// Undoes the hidden setup from InitializeMonsters and moves the monster under the pool's
		/// template parent before adding it to the stage at the slot.
		/// </summary>
		private void SpawnMonster(Slot slot, StageMonster monster)
		{
			monster.SetActive (true);
			monster.Skill.IsDisabled = false;
			monster.healthBar.gameObject.SetActive(true);
			monster.CachedTransform.parent = CharacterPool.Instance.monsterTemplatesParentTransform;
			monster.CachedTransform.localPosition = UnityEngine.Vector3.zero;
			Stage.Current.AddMonster(slot, monster, addToWave: true);
			monster.SpawnInBoard (true);

			monster.OnBoardReady();

			// Initialize some values
			monster.Position = slot.Position;
			monster.PlayIdleAnim();

			monster.BitchSlap(0, null, slot.hc);
			var fxPos = monster.face.transform.position + UnityEngine.Vector3.down * 150f - UnityEngine.Vector3.forward * 10f;
			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDustGeneric, fxPos);
			AudioUtils.FireCustomEvent("MPEnemySpawn00");
			AudioUtils.FireCustomEvent("TutorialCharFlies02");
		}
	}
}
