/*
 * Cycles the monster through Idle, Disappear, Warp and Appear phases, driven by one timer that is
 * re-armed at each transition. When the idle time runs out and no hit effect or skill is running,
 * it switches off skill triggering, damage, slaps, impact and the health bar, and sinks the face
 * for one second. It then hides the monster for warpDuration and moves it to a random slot that is
 * not a lock, a big block or its current hex. Finally it hops the face back up over 0.6 seconds
 * and restores everything. Reset undoes whatever a half-finished phase switched off, and
 * OnActivate calls it, so each activation starts from Idle.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// Monster randomly warps around the board.
	/// </summary>
	public class MonsterMovement_SPP_MOVE_RANDOM_WARP : MonsterMovement
	{
		/// <summary>
		/// Local-space distance the face sinks below its resting position in Disappear, and the
		/// depth Appear starts its hop from.
		/// </summary>
		private const float MaxJumpHeight = 100f;

		/// <summary>
		/// Starts as Idle, the enum's zero value; OnTick dispatches on it.
		/// </summary>
		private State state;
		private float idleDuration;
		private float warpDuration;
		private Timer timer;
		private Vector3 fromPos;
		private Vector3 toPos;

		/// <summary>
		/// The face is added to this during the hidden phases and removed again on Appear or Reset.
		/// </summary>
		private exClipping clipping;
		/// <summary>
		/// Captured once at construction; Disappear and Appear offset from it, and Reset and Appear
		/// put the face back to it.
		/// </summary>
		private Vector3 originalFaceLocalPos;

		private ParticleSystem warpVfx;

		
		private enum State
		{
			Idle,
			Disappear,
			Warp,
			Appear
		}

		public MonsterMovement_SPP_MOVE_RANDOM_WARP(StageMonster monster, SkillProperties props, int level) : base(monster, props, level)
		{
			// p[0] is the idle time in seconds and p[1] the time spent hidden.
			List<SkillParam> p = props.LevelProps[level].Params;

			idleDuration = p[0].GetFloat();
			warpDuration = p[1].GetFloat();

			clipping = Monster.GetComponent<exClipping>();
			originalFaceLocalPos = Monster.face.transform.localPosition;

			timer.Set(idleDuration);
		}

		public override void Shutdown()
		{
			base.Shutdown();

			if(warpVfx != null)
			{
				warpVfx.Stop(true);
				warpVfx = null;
			}
		}

		public override void Reset()
		{
			base.Reset();

			// Undo what the disappear, warp and appear phases switched off.
			if (State.Idle != state)
			{
				// Only the Warp phase deactivates the monster's GameObject, so only that case
				// needs it re-enabled.
				if (State.Warp == state)
				{
					Monster.SetActive(true);
				}

				Monster.skillTrigger.SkillDisabled = false;
				Monster.TakeDamageEnabled = true;
				Monster.BitchSlapEnabled = true;
				Monster.CanImpact = true;
				Monster.healthBar.Enable(true);
				Monster.PlayIdleAnim(false);
			}

			if (warpVfx != null)
			{
				warpVfx.Stop(true);
				warpVfx = null;
			}

			Monster.face.transform.localPosition = originalFaceLocalPos;
			clipping.Remove(Monster.face.gameObject, false);
			timer.Set(idleDuration);
			state = State.Idle;
		}

		public override bool IsTakeDamageAllowed()
		{
			// Damage is blocked in every phase except Idle.
			return State.Idle == state;
		}

		protected override void OnActivate()
		{
			Reset();
		}

		protected override void OnTick(float dt)
		{
			// Idle duration must be greater than 0.
			if (idleDuration <= 0f)
			{
				IsActive = false;
				return;
			}

			switch(state)
			{
				case State.Idle:
					TickIdle(dt);
					break;

				case State.Disappear:
					TickDisappear(dt);
					break;

				case State.Warp:
					TickWarp(dt);
					break;

				case State.Appear:
					TickAppear(dt);
					break;
			}
		}

		private void TickIdle(float dt)
		{
			timer.Update(dt);
			// While a hit effect is active the finished timer is left as is, so the check repeats
			// on every tick until the effect clears.
			if (!timer.IsFinished || Monster.activeHitVfx != null)
			{
				return;
			}

			// If monster is activating skill, wait until skill is finished before disappearing.
			if(Monster.Skill.IsActive)
			{
				// A short 0.1 s re-arm polls the skill again, instead of restarting the full idle
				// wait.
				timer.Set(0.1f);
				return;
			}

			Monster.skillTrigger.SkillDisabled = true;
			Monster.ClearAndStopAllAnimations();
			Monster.TakeDamageEnabled = false;
			Monster.BitchSlapEnabled = false;
			Monster.CanImpact = false;
			Monster.healthBar.Enable(false);

			// Prevent other monsters being clipped by monster's face.
			clipping.Add(Monster.face.gameObject);

			SpawnWarpVfx();
			// The Disappear phase lasts a fixed 1 second.
			timer.Set(1f);
			state = State.Disappear;
			AudioUtils.FireCustomEvent("CactusDigDisappear");
		}

		private void TickDisappear(float dt)
		{
			timer.Update(dt);
			if(timer.IsFinished)
			{
				// Hidden from here until TickWarp finds a slot; Reset reactivates it if the warp
				// is interrupted.
				Monster.SetActive(false);

				if (warpVfx != null)
				{
					warpVfx.Stop(true);
					warpVfx = null;
				}
				timer.Set(warpDuration);
				state = State.Warp;
				return;
			}

			Vector3 dropPos = originalFaceLocalPos;
			dropPos.y -= MaxJumpHeight;
			Monster.shakeRange = 3f;
			// The face sinks in a straight line between rest and 100 units below, so when
			// Normalized() is 0.5 it sits 50 units down.
			Monster.face.transform.localPosition = Vector3.Lerp(originalFaceLocalPos, dropPos, timer.Normalized());
		}

		private void TickWarp(float dt)
		{
			timer.Update(dt);
			if(!timer.IsFinished)
			{
				return;
			}

			Slot destination = GetWarpDestination();
			if(null == destination)
			{
				// With no valid slot the monster stays hidden and retries every 0.5 s.
				timer.Set(0.5f);
				return;
			}

			// Position is set before SpawnWarpVfx, so the effect and its tint use the destination
			// slot.
			Monster.Position = destination.Position;
			Monster.SetActive(true);

			SpawnWarpVfx();
			timer.Set(0.6f);
			state = State.Appear;
			AudioUtils.FireCustomEvent("CactusDigAppear");
		}

		private void TickAppear(float dt)
		{
			timer.Update(dt);
			if (timer.IsFinished)
			{
				// Restore monster.
				Monster.skillTrigger.SkillDisabled = false;

				clipping.Remove(Monster.face.gameObject, false);
				Monster.face.transform.localPosition = originalFaceLocalPos;

				Monster.TakeDamageEnabled = true;
				Monster.BitchSlapEnabled = true;
				Monster.CanImpact = true;
				Monster.healthBar.Enable(true);

				Monster.PlayIdleAnim(false);

				if (warpVfx != null)
				{
					warpVfx.Stop(true);
					warpVfx = null;
				}

				timer.Set(idleDuration);
				state = State.Idle;
				return;
			}

			Vector3 dropPos = originalFaceLocalPos;
			dropPos.y -= MaxJumpHeight;

			float t = timer.Normalized();
			// 400·(t − t²) is 0 at t = 0 and t = 1 and peaks at 100 when t = 0.5. Added to the
			// straight rise, this puts the face 50 units above rest at the midpoint (−50 + 100).
			float height = 400f * (-t * t + t);

			Vector3 pos = Vector3.Lerp(dropPos, originalFaceLocalPos, t);
			pos.y += height;
			Monster.face.transform.localPosition = pos;
		}

		private void SpawnWarpVfx()
		{
			Vector3 pos = Monster.Position;
			// The effect is placed at skill-screen depth and 40 units below the monster's
			// position.
			pos.z = UIDepthDefinition.SkillScreenVfx;
			pos.y -= 40f;
			warpVfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxCactusWarp, pos).GetComponent<ParticleSystem>();
			// White is kept unless the slot under the monster holds a block, in which case the
			// block id's configured colour replaces it.
			warpVfx.startColor = Color.white;

			Slot destination = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(Monster.Position));
			if(null != destination && null != destination.block)
			{
				warpVfx.startColor = GameConfig.Instance.GetBlockIdColor(destination.block.Id);
			}
		}

		private Slot GetWarpDestination()
		{
			HexCoord startHc = HexUtils.WorldToHex(Monster.Position);
			Slot destination = null;

			// The callback rejects blocked and current slots. destination keeps the slot from an
			// accepting call and stays null if no block qualifies, which TickWarp handles by
			// retrying.
			StageUtils.ProcessRandomBlocks((block) =>
			{
				// Cannot warp to slot where exists object that inhibits monster movement.
				if (BlockType.BTY_LOCK == block.Type || BlockType.BTY_BIG_BLOCK == block.Type)
				{
					return false;
				}

				// Cannot warp to current slot.
				if(block.Slot.hc == startHc)
				{
					return false;
				}

				destination = block.Slot;
				return true;
			});

			return destination;
		}
	}
}
