/*
 * A monster skill state machine that jumps onto the board, spawns monsters and jumps back, eating
 * bombs as it goes. Once the monster first goes idle, it records its snapped start position. It
 * then waits until the board is clear enough, jumps along an arc to a random free slot, spits out
 * a configured number of monsters one by one, jumps back, and repeats. In every state after
 * Initialize, it also pulls bomb blocks within a hex radius, plus a nearby dragged bomb, off the
 * board into Items. Each Item shakes, then accelerates into the monster, and its block is freed to
 * the pool. jumpTimer is shared by the wait and both jumps, and InitializeJump must set
 * fromPosition and toPosition before TickJump reads them.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class MonsterSkill_SPP_EAT_BOMBS_SPIT_MONSTERS : MonsterSkill
	{
		enum State
		{
			Initialize,
			WaitAtStartPosition,
			JumpToBoard,
			SpitMonsters,
			JumpBack
		}

		/// <summary>
		/// One eaten bomb in flight. The block shakes at fromPos while shakeT climbs to 1, then t
		/// advances by a growing speed until the block reaches the monster at t = 1.
		/// </summary>
		class Item
		{
			public Vector3 fromPos;
			public Block block;
			public float t;
			public float shakeT;
			public float speed;
		}

		State state;
		/// <summary>
		/// These five values are read from level params 0 to 4, in the order they are assigned in
		/// OnCreate.
		/// </summary>
		int eatBombRadius;
		eCharacterId monsterId;
		int monsterCount;
		int monsterLevel;
		int monsterSkillLevel;
		List<Item> items;
		Vector3 startPosition;
		Vector3 fromPosition;
		Vector3 toPosition;
		/// <summary>
		/// Counts the pause before a jump and the length of each jump; each state sets it before
		/// moving on.
		/// </summary>
		Timer jumpTimer;
		Timer spawnTimer;
		int spawnCount;

		/// <summary>
		/// Units per second, so a 650-unit jump lasts 0.5 s; MaxJumpHeight is the arc's peak,
		/// reached halfway through.
		/// </summary>
		static float JumpSpeed = 1300f;
		static float MaxJumpHeight = 300f;

		public override void OnCreate(StageMonster monster, SkillProperties props, int level)
		{
			base.OnCreate(monster, props, level);

			IsActive = true;
			items = new List<Item>();

			// The row is chosen by monster.skillLevel, not by the level argument.
			SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];
			eatBombRadius = levelProps.Params[0].GetInt();
			monsterCount = levelProps.Params[1].GetInt();
			monsterId = levelProps.Params[2].GetEnum<eCharacterId>();
			monsterLevel = levelProps.Params[3].GetInt();
			monsterSkillLevel = levelProps.Params[4].GetInt();

			state = State.Initialize;
		}

		/// <summary>
		/// Returns every bomb still in flight to the block pool, so none stays stranded on screen
		/// after death.
		/// </summary>
		public override void OnMonsterKilled(DamageMetadata meta)
		{
			base.OnMonsterKilled(meta);

			for(int i = 0; i < items.Count; ++i)
			{
				DestroyItem(items[i]);
			}
			items.Clear();
		}

		public override void Tick(float dt)
		{
			if(!IsActive)
				return;

			switch(state)
			{
				case State.Initialize:       TickInitialize(dt); break;
				case State.WaitAtStartPosition:  TickWaitAtStartPosition(dt); break;
				case State.JumpToBoard:      TickJumpToBoard(dt); break;
				case State.SpitMonsters:     TickSpitMonsters(dt); break;
				case State.JumpBack:         TickJumpBack(dt); break;
			}

			// Eating and item animation start only after the start position is known.
			if(state != State.Initialize)
			{
				TickEatBombs(dt);
				TickItems(dt);
			}
		}

		void TickInitialize(float dt)
		{
			Monster.BitchSlapEnabled = false;
			if(Monster.state == StageMonster.State.Idle)
			{
				startPosition = Monster.GetSnapToHexWorldPosition();
				state = State.WaitAtStartPosition;
			}
		}

		void TickWaitAtStartPosition(float dt)
		{
			jumpTimer.Update(dt);

			Stage stage = Stage.Current;

			int nonMonsterCount = stage.GetMonsterCount(true) + stage.GetReadyToCollectCount();
			// Each blocked tick re-arms the timer, so a jump can begin only 0.7 s after the count
			// drops to one or less and no eaten bomb is still flying.
			if(nonMonsterCount > 1 || items.Count != 0)
			{
				jumpTimer.Set(0.7f);
				return;
			}

			if(!jumpTimer.IsFinished)
				return;

			Slot slot = FindAvailableJumpSlot();
			if(null == slot)
				return; // Wait for an empty slot.

			// The monster can't be hit or slapped while airborne; TickJumpToBoard turns both back
			// on when it lands.
			Monster.TakeDamageEnabled = false;
			Monster.BitchSlapEnabled = false;
			Monster.ClearAndStopAllAnimations();

			InitializeJump(startPosition, slot.Position);
			state = State.JumpToBoard;
		}

		void TickJumpToBoard(float dt)
		{
			jumpTimer.Update(dt);

			if(jumpTimer.IsFinished)
			{
				Monster.TakeDamageEnabled = true;
				Monster.BitchSlapEnabled = true;
				Monster.Position = toPosition;
				Monster.PlayIdleAnim();

				// Visual rank 1 waits 10 s before the first spawn; any other rank waits 1 s.
				bool highRank = 1 == GameData.Instance.SkillData.GetVisualRank(Monster.Skill.Props, Monster.Skill.Level);
				spawnTimer.Set(highRank ? 10f : 1f);
				spawnCount = 0;

				state = State.SpitMonsters;
				// 소리 - 몬스터 소환 - 언락 블록
				AudioUtils.FireCustomEvent("LockBlockSpawn0");
				AudioUtils.FireCustomEvent("LockBlockSpawn1");
			}
			else
				TickJump();
		}

		void TickSpitMonsters(float dt)
		{
			Monster.shakeRange = 5f;

			spawnTimer.Update(dt);
			if(!spawnTimer.IsFinished)
				return;

			// With monsterCount 3, spawns come at the first timer end, then 0.3 s and 0.3 s later,
			// followed by a 1 s pause before jumping back.
			if(spawnCount < monsterCount)
			{
				SpawnMonster();

				bool lastChance = spawnCount >= monsterCount;
				spawnTimer.Set(lastChance ? 1f : 0.3f);

				// 소리 - 몬스터 소환
				AudioUtils.FireCustomEvent("LockBlockSpawn0");
				AudioUtils.FireCustomEvent("LockBlockSpawn1");
			}
			else
			{
				// The return jump starts from wherever the monster now stands and ends at the
				// recorded start position.
				InitializeJump(Monster.Position, startPosition);
				Monster.ClearAndStopAllAnimations();
				Monster.TakeDamageEnabled = false;
				Monster.BitchSlapEnabled = false;
				state = State.JumpBack;
			}
		}

		void TickJumpBack(float dt)
		{
			jumpTimer.Update(dt);

			if(jumpTimer.IsFinished) 
			{
				Monster.TakeDamageEnabled = true;
				// After returning, slapping stays off, and the 1 s timer is the shortest wait
				// before the next jump.
				Monster.BitchSlapEnabled = false;
				Monster.Position = toPosition;
				Monster.PlayIdleAnim();
				jumpTimer.Set(1f);
				state = State.WaitAtStartPosition;
			}
			else
				TickJump();
		}

		/// <summary>
		/// Tests the centre hex and then each ring out to eatBombRadius. Ring r starts r steps out
		/// in direction 4 and walks r steps in each direction. For example, radius 1 tests the
		/// centre plus every cell one step away.
		/// </summary>
		void TickEatBombs(float dt)
		{
			HexCoord hc = HexUtils.WorldToHex(Monster.Position);

			TryEatBomb(hc);

			for(int r = 1; r <= eatBombRadius; ++r)
			{
				HexCoord t = HexUtils.GetNeighbourRadius(hc, 4, r);
				for(int d = 0; d < HexUtils.MaxNeighbours; ++d)
				{
					for(int i = 0; i < r; ++i)
					{
						TryEatBomb(t);
						t = HexUtils.GetNeighbour(t, d);
					}
				}
			}

			// 드래그 인풋된 블록 먹는 파트
			DragGroup dragGroup = Stage.Current.Board.dragGroup;

			// A dragged bomb counts when the drag position is within the radius. The first drag
			// info's block is cleared before the drag ends, because the block now belongs to an
			// Item.
			if(dragGroup.IsActive && BombHelper.IsAnyBomb(dragGroup.Id) &&
			   HexUtils.IsInRadius(hc, eatBombRadius, HexUtils.WorldToHex(dragGroup.Position)))
			{
				EatBomb(dragGroup.dragInfos[0].block);
				dragGroup.dragInfos[0].block = null;
				Stage.Current.Board.EndDragInput();
			}
		}

		public void TickItems(float dt)
		{
			SimulationRandom rand = Stage.Current.Rand;

			Vector3 shakePos = Vector3.zero;

			for(int i = 0; i < items.Count; ++i)
			{
				var item = items[i];
				
				// Block shake before it goes inside monster.
				if(item.shakeT < 1f)
				{
					// Shaking lasts half a second, since shakeT gains 2 per second; the random
					// offset's bound scales with shakeT up to 10 units and comes from the stage's
					// simulation random.
					item.shakeT = Mathf.Clamp01(item.shakeT + 2f * dt);
					float shakeRange = -10f * item.shakeT;
					shakePos.x = rand.RangeFloat(-shakeRange, shakeRange);
					shakePos.y = rand.RangeFloat(-shakeRange, shakeRange);
					item.block.Position = item.fromPos + shakePos;
					continue;
				}

				// t is exactly 0 only on the first frame after shaking, so these sounds fire once
				// per bomb.
				if(item.t == 0f)
				{
					// 제거(폭탄) - 빨아들이기 작동
					AudioUtils.FireCustomEvent("CleanerBombVacuum");
					AudioUtils.FireCustomEvent("RankResultOvertake1");
				}

				// Speed grows by 1 per second, and the lerp uses t squared, so the block starts
				// slowly and speeds up toward the monster.
				item.speed += 1f * dt;
				item.t += item.speed * dt;
				
				if(item.t >= 1f)
					DestroyItem(item);
				else
				{
					item.fromPos.z = UIDepthDefinition.MonsterFace - 0.1f; // Position block behind monster.
					Vector3 toPos = Monster.Position;
					toPos.z = item.fromPos.z;
					item.block.Position = Vector3.Lerp(item.fromPos, toPos, item.t * item.t);
				}
			}

			// Removed after the loop, because DestroyItem only nulls the block; removing inside
			// the loop would shift indices.
			items.RemoveAll(item => null == item.block);
		}

		//==================================================
		void TryEatBomb(HexCoord hc)
		{
			Slot slot = Stage.Current.Board.GetSlot(hc);
			// Null or locked slots are skipped; EatBomb rejects empty slots and non-bombs.
			if(null == slot || slot.isLocked) return;
			
			EatBomb(slot.block);
		}

		void EatBomb(Block block)
		{
			if(null == block || !BombHelper.IsAnyBomb(block.Id))
				return; // Not allowed.

			// Detaches the block from its transform parent and its slot, so the board no longer
			// owns it.
			block.cachedTransform.parent = null;
			block.Slot.block = null;

			float distance = Vector3.Distance(Monster.Position, block.Position);
			// Distance is normalized by the board width and clamped. Speed runs from 5 for a bomb
			// at the monster to 1 at full width or beyond, so at half width it is 3.
			float t = Mathf.Clamp(distance / (HexUtils.Columns * HexUtils.ColumnSpacing), 0f, 1f);

			var item = new Item();
			items.Add(item);

			item.fromPos = block.Position;
			item.block = block;
			item.t = 0f;
			item.speed = Mathf.Lerp(1f, 5f, 1f - t);
			item.shakeT = 0f;
		}

		void DestroyItem(Item item)
		{
			// Both TickItems and OnMonsterKilled reach this method, and the null-block check stops
			// a second free.
			if(null == item || null == item.block) return;
			
			BlockPool.Instance.Free(item.block);
			item.block = null;

			Monster.PlaySwallowBombAnim();
		}

		void InitializeJump(Vector3 fromPos, Vector3 toPos)
		{
			fromPosition = fromPos;
			toPosition = toPos;
			float distance = Vector3.Distance(fromPosition, toPosition);
			// A 1300-unit jump takes 1 s, and zero distance gives a zero-length timer.
			float jumpTime = distance / JumpSpeed;
			jumpTimer.Set(jumpTime);
		}

		void TickJump()
		{
			// sin(pi * t) is 0 at both ends and 1 at t = 0.5, lifting the monster MaxJumpHeight
			// above the straight line; depth is recalculated each frame.
			float t = jumpTimer.Normalized();
			float y = Mathf.Sin(t * Mathf.PI);
			Vector3 pos = Vector3.Lerp(fromPosition, toPosition, t) + Vector3.up * y * MaxJumpHeight;
			pos.z = Monster.CalculateDepth();
			Monster.Position = pos;
		}

		Slot FindAvailableJumpSlot()
		{
			Stage stage = Stage.Current;
			Board board = stage.Board;

			// The shuffled order makes the first passing slot a random pick. Slots are rejected if
			// locked, within one hex of the monster, reserved by monster movement, or holding a
			// monster; null means none qualify.
			StageUtils.GetShuffledIndices(stage, 0, ref tmpIndices);

			HexCoord fromHc = HexUtils.WorldToHex(Monster.Position);

			for(int i = 0; i < tmpIndices.Length; ++i)
			{
				Slot slot = board.Slots[tmpIndices[i]];
				if(null == slot || slot.isLocked || HexUtils.IsInRadius(fromHc, 1, slot.hc) || slot.IsOccupiedByMonsterMovement)
					continue;

				if(null != Stage.Current.Logic.FindMonsterByHexCoord(slot.hc)) // 몬스터의 점유를 검사해도 되지만, 몬스터는 너무 많고 보통 경로 상에 거의 없어.
					continue;

				return slot;
			}

			// 지금 상황에서는 뛰어다니는 중단점 포인트가 되는 좋은 슬롯이 없음.
			return null;
		}

		void SpawnMonster()
		{
			Monster.PlaySwallowBombAnim();

			SpawnMonster(HexUtils.WorldToHex(Monster.Position));

			// Counts attempts, so a failed allocation still uses up one of monsterCount.
			spawnCount++;
		}

		void SpawnMonster(HexCoord fromHc)
		{
			// A null result from the pool spawns nothing.
			StageMonster monster = CharacterPool.Instance.AllocateMonster(monsterId, monsterLevel, monsterSkillLevel, false);
			if(null == monster) return;

			// The new monster is parented under the template parent at local zero before the stage
			// adds it. It is then placed at this monster's position and slapped outward from
			// fromHc.
			monster.Radius = 0;

			monster.Skill.IsDisabled = false;
			monster.healthBar.gameObject.SetActive(true);

			monster.CachedTransform.parent = CharacterPool.Instance.monsterTemplatesParentTransform;
			monster.CachedTransform.localPosition = Vector3.zero;

			Stage stage = Stage.Current;
			stage.AddMonster(null, monster, true);
			monster.SpawnInBoard(true);
			monster.OnBoardReady();

			monster.Position = Monster.Position;
			monster.PlayIdleAnim();
			monster.BitchSlap(0, null, fromHc);
			// 소리 - 적(몬스터) 생성
			AudioUtils.FireCustomEvent("MPEnemySpawn00");
			AudioUtils.FireCustomEvent("TutorialCharFlies02");
		}
	}
}
