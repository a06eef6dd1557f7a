/*
 * Cycles a monster through three phases on one shared timer that restarts at every transition. In
 * Moving it walks in random hex directions for moveDuration, then pauses for idleDuration. It then
 * vanishes in smoke, with damage, slap and impact all disabled, and keeps walking unseen for
 * warpDuration. It reappears in smoke on a new cell, pauses again and resumes moving.
 * stateAfterIdle records whether the next idle ends in a warp or in moving. Damage is allowed only
 * outside the warp.
 */
using UnityEngine;

namespace TelreVo
{
	public class MonsterMovement_SPP_MOVE_DIRECTIONAL_WARP : MonsterMovement
	{
		enum State
		{
			Moving,
			Idle,
			Warp,
		}
				
		public MonsterMovement_SPP_MOVE_DIRECTIONAL_WARP (StageMonster monster, global::TelreVo.Game.Shared.SkillProperties props, int level) : base (monster, props, level)
		{
			// The nested movement reads its own speed from param[3]. It is activated once here and
			// only Reset afterwards.
			movement = new RandomDirectionMovement(monster, props, level);
			movement.Activate();
			var param = props.LevelProps[level].Params;
			moveDuration = param[0].GetFloat();
			idleDuration = param[1].GetFloat();
			warpDuration = param[2].GetFloat();
		}
		
		public override bool IsTakeDamageAllowed()
		{
			// While warped the monster is hidden, so damage is refused.
			return (state == State.Idle || state == State.Moving);
		}
		
		protected override void OnActivate()
		{
			Reset();
		}

		public override void Reset()
		{
			base.Reset();
			warpDestinationRetryCount = 0;
			timer = 0;
			state = State.Moving;
			movement.Reset();
		}

		protected override void OnTick (float dt)
		{
			switch (state)
			{
			case State.Moving: TickMoving(dt); break;
			case State.Idle: TickIdle(dt); break;
			case State.Warp : TickWarp(dt); break;
			}
		}
		
		void TickMoving(float dt)
		{
			timer += dt;
			if (timer < moveDuration)
			{
				movement.Tick(dt);
				return;
			}
			
			// Remembers where the warp began so TickWarp can tell whether the monster actually
			// moved.
			warpStartHc = HexUtils.WorldToHex(Monster.Position);
			warpDestinationRetryCount = 0;
			timer = 0;
			state = State.Idle;
			stateAfterIdle = State.Warp;
		}
		
		void TickIdle(float dt)
		{
			timer += dt;
			if (timer < idleDuration)
			{
				return;
			}

			// hide monster
			if (stateAfterIdle == State.Warp)
			{
				Monster.SetActive(false);
				Monster.TakeDamageEnabled = false;
				Monster.BitchSlapEnabled = false;
				Monster.CanImpact = false;
				SpawnSmoke();
			}
			timer = 0;
			state = stateAfterIdle;
		}
		
		void TickWarp(float dt)
		{
			// Keeps walking while hidden; that walk is what carries the monster to its new cell.
			movement.Tick(dt);
			timer += dt;
			if (timer < warpDuration)
			{
				return;
			}

			// If the monster is still on its start cell, the warp is extended up to three times.
			// After the third retry it reappears there anyway.
			if (HexUtils.WorldToHex(Monster.Position) == warpStartHc && warpDestinationRetryCount < 3)
			{
				++warpDestinationRetryCount;
				// do the movement for another sec
				timer = Mathf.Max(warpDuration - 1, 0);
				return;
			}

			// appear monster
			Monster.SetActive(true);
			Monster.TakeDamageEnabled = true;
			Monster.BitchSlapEnabled = true;
			Monster.CanImpact = true;
			Monster.PlayIdleAnim(false);
			SpawnSmoke();

			timer = 0;
			state = State.Idle;
			stateAfterIdle = State.Moving;
		}

		void SpawnSmoke()
		{
			Vector3 pos = Monster.Position;
			// Lifts the smoke onto the skill VFX depth and 64 units above the monster's position.
			pos.z = UIDepthDefinition.SkillScreenVfx;
			pos.y += 64;
			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxWarpSmoke, pos);
			AudioUtils.FireCustomEvent("GachaInstallmentBounce");
		}

		State state;
		State stateAfterIdle;
		float moveDuration;
		float idleDuration;
		float warpDuration;
		float timer;
		
		HexCoord warpStartHc;
		int warpDestinationRetryCount;

		RandomDirectionMovement movement;

		public class RandomDirectionMovement : MonsterMovement_BlockMovementBase
		{
			public RandomDirectionMovement (StageMonster monster, global::TelreVo.Game.Shared.SkillProperties props, int level) : base (monster, props, level)
			{
				// Random starting direction drawn by RangeInt(0, 6).
				direction = Stage.Current.Rand.RangeInt(0, 6);
				var param = props.LevelProps[level].Params;
				BlockMoveDist = 1;
				Speed = param[3].GetFloat();
				IdleDuration = 0;
		
				movesLeft = BlockMoveDist;
				// One block per move with no pause between moves, starting from the Idle move
				// state.
				State = MoveState.Idle;
			}

			int direction;

			protected override void UpdateMoveDirection ()
			{
				HexCoord hc = HexUtils.WorldToHex(Monster.Position);
				HexCoord hcAheadNeighbour = HexUtils.GetNeighbour(hc, direction);
				
				if (HexUtils.IsOutsideGrid(ref hcAheadNeighbour) || !IsValidSlot(hcAheadNeighbour))
				{
					// A blocked heading is replaced by a new random one, which may differ from the
					// old one or not.
					direction = Stage.Current.Rand.RangeInt(0, 6);
				}
			}
			
			protected override Vector3 GetNewPosition()
			{
				Vector3 newWorldPos = HexUtils.SnapToHexToWorld(Monster.Position);
				HexCoord currHc = HexUtils.WorldToHex(newWorldPos);
				HexCoord hcAheadNeighbour = HexUtils.GetNeighbour(currHc, direction);
				
				Slot slot;
				if (IsValidSlot(hcAheadNeighbour, out slot))
				{
					newWorldPos = slot.Position;
				}
				
				return newWorldPos;
			}
		}
	}
}
