/*
 * Keeps a mid-boss anchored to a start hex that absorbs a number of bomb hits there. While it
 * waits at the start, either of two events spends one bomb and moves to WaitingToShrink: a matched
 * group with id BlockId.NULL that covers its hex, or a board clear. WaitingToShrink picks a
 * smaller base scale and starts the pinch animation, which TickShrink advances on every tick. If
 * the monster is pushed off the hex, it waits idleDuration of undisturbed idle, refills its bombs
 * and jumps back. Unless the skill's visual rank is 1, a shield rides on the face and blocks
 * damage while the monster is at the start. When the monster leaves, the shield is left growing at
 * the start hex.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public class MonsterMovement_SPP_MOVE_RETURN_TO_START_POSITION : MonsterMovement
	{
		private enum State
		{
			Initialize,
			WaitingAtStartPosition,
			WaitingToShrink,
			WaitingToJumpBack,
			JumpingBack
		}

		private enum ShieldState
		{
			AttachedToMonster,
			AtStartPosition,
		}

		/// <summary>
		/// shrinkTimer advances at 1.5 per second, so 2 units take about 1.33 s of real time.
		/// </summary>
		private const float ShrinkDuration = 2f;
		/// <summary>
		/// Height above the start position that the dropped shield rises to as it grows.
		/// </summary>
		private const float ShieldOffset = 160f;
		private const float ShieldWobbleSpeed = 2f;
		private const float ShieldIdleWobbleScale = 0.08f;

		private State state;
		private ShieldState shieldState;

		private Vector3 startPosition;
		private Vector3 fromPosition;

		private Timer idleTimer;
		/// <summary>
		/// Jump progress from 0 to 1, advanced at 1.2 per second, so a jump lasts about 0.83 s.
		/// </summary>
		private float jumpTimer;
		/// <summary>
		/// Recovery duration until ShieldHp is recovered by 1.
		/// If 0 no recovery.
		/// </summary>
		private float recoveryTimer;
		/// <summary>
		/// Bombs still needed; refilled to bombCount on each jump back and raised by one per
		/// recovery period.
		/// </summary>
		private int bombsLeft;

		private float idleDuration;
		private int bombCount;
		private float recoveryDuration;

		private BombHintGetText hint;

		/// <summary>
		/// With shrinkTimer at or past ShrinkDuration and stepTimer at 0, no pinch is running;
		/// setting both to 0 starts one.
		/// </summary>
		private float shrinkTimer;
		private float stepTimer;

		private MonsterShield shield;
		/// <summary>
		/// Fires once per third of the idle duration; each firing grows shieldScaleT by a third.
		/// </summary>
		private Timer shieldGrowTimer;
        private float shieldScaleT;
		/// <summary>
		/// Stage the monster was created on; the shield is shown only while that stage is current.
		/// </summary>
		private eStageId startStage;
		bool enableShield = false;

		public MonsterMovement_SPP_MOVE_RETURN_TO_START_POSITION(StageMonster monster, SkillProperties props, int level) : base(monster, props, level)
		{
			state = State.Initialize;

			// Provisional value; TickInitialize re-snaps it once the monster is first idle.
			startPosition = monster.GetSnapToHexWorldPosition();

			// p[0] is the idle wait in seconds, p[1] the bomb count and p[2] the recovery period
			// (0 disables recovery). All are read from the monster's skillLevel entry.
			SkillLevelProperties p = Props.LevelProps[monster.skillLevel];
			idleDuration = p.Params[0].GetFloat();
			bombCount = p.Params[1].GetInt();
			recoveryDuration = p.Params[2].GetFloat();

			bombsLeft = bombCount;
			recoveryTimer = recoveryDuration;
			idleTimer.Set(idleDuration);
			shrinkTimer = ShrinkDuration;


			shieldGrowTimer.IsEnabled = false;
            
			Stage.Current.Logic.GroupMatchedEvent += OnGroupMatched;
			Stage.Current.Logic.OnSwapStageEvent += OnSwapStageEvent;
			Stage.Current.Board.GroupPreMatchedEvent += OnPreGroupMatched;
			Stage.Current.Logic.BoardClearedEvent += OnAllClear;

			// Visual rank 1 runs without shield or bomb hint.
			enableShield = (GameData.Instance.SkillData.GetVisualRank(Monster.Skill.Props, Monster.Skill.Level) != 1);
			if (enableShield == true)
			{
				GameObject hintObj = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombHintGet.gameObject);
				hint = hintObj.GetComponent<BombHintGetText>();
				hint.transform.parent = Monster.transform;
				// The hint hangs 20 units below the monster at half scale and stays hidden until
				// UpdateHint shows it.
				hint.transform.localPosition = new Vector3(0f, -20f, UIDepthDefinition.StageElements);
				hint.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
				hint.gameObject.SetActive(false);
			}

			startStage = Stage.Current.Resource.Id;
		}

		// Monster's scale depending on count of Bomb effect left.
		private static float[][] scales = new []
		{
			new []{ 0.5f * StageMonster.MidBossDefaultScale, StageMonster.MidBossDefaultScale },
			new []{ 0.5f * StageMonster.MidBossDefaultScale, 0.5f * StageMonster.MidBossDefaultScale, StageMonster.MidBossDefaultScale },
			new []{ 0.5f * StageMonster.MidBossDefaultScale, 0.5f * StageMonster.MidBossDefaultScale, 0.75f * StageMonster.MidBossDefaultScale, StageMonster.MidBossDefaultScale },
		};

		/// <summary>
		/// Scale of the shield while it rides on the face.
		/// </summary>
		private static float ShieldAttachedScale = 0.55f;
        /// <summary>
        /// Full scale the dropped shield grows to at the start position.
        /// </summary>
        private static float ShieldDefaultScale = 2.2f;
        
		public override void Shutdown()
		{
			base.Shutdown();

			Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
			Stage.Current.Logic.OnSwapStageEvent -= OnSwapStageEvent;
			Stage.Current.Board.GroupPreMatchedEvent -= OnPreGroupMatched;
			Stage.Current.Logic.BoardClearedEvent -= OnAllClear;
			if (hint != null)
			{
				hint.transform.parent = null;
				ObjectPool.Instance.ReleaseObject(hint.gameObject);
			}
			
			if(shield != null)
			{
				shield.Destroy();
				shield = null;
			}

			// Without this the shrunken base scale would outlive the movement.
			Monster.MidBossBaseScale = StageMonster.MidBossDefaultScale;
		}

		protected override void OnActivate()
		{
		}

		protected override void OnTick(float dt)
		{
			switch(state)
			{
				case State.Initialize:
					TickInitialize(dt);
					break;

				case State.WaitingAtStartPosition:
					TickWaitingAtStartPosition(dt);
					break;

				case State.WaitingToShrink:
					TickWaitingToShrink(dt);
					break;

				case State.WaitingToJumpBack:
					TickWaitingToJumpBack(dt);
					break;

				case State.JumpingBack:
					TickJumpingBack(dt);
					break;
			}

			// Runs in every state so a pinch started anywhere plays to its end.
			TickShrink(dt);
		}

		//Monster_mid_2차원관련 타격 범위 정책 수정 에 적용됨.
		public override bool IsBitchSlapCandidate(Slot slot)
		{
			// Slots within radius 1 of the start hex are never slap candidates.
			return false == HexUtils.IsInRadius(HexUtils.WorldToHex(startPosition), 1, slot.hc);
		}

		public override void TickAlways(float dt)
		{
			TickShield(dt);
		}

		/// <summary>
		/// Attaching parents the shield to the face and blocks damage. Detaching leaves it at zero
		/// scale at the start hex, at face depth, and arms the grow timer to a third of the idle
		/// wait. The three grow steps therefore take about as long as the wait before the jump
		/// back.
		/// </summary>
		private void AttachShield(bool attach, bool wobble = true)
		{
			if(null == shield)
			{
				return;
			}
            
			if(attach)
			{
                Monster.TakeDamageEnabled = false;
				shield.Position = Vector3.zero;
				shield.Parent = Monster.face.transform;
				shield.EnableMissWobble = true;
                shield.LocalPosition = Vector3.zero;

				shield.Scale = ShieldAttachedScale;
				if (wobble == true)
				{
					shield.SetImpactWobble(0.3f, 2f, 3f);
				}
				shieldState = ShieldState.AttachedToMonster;
			}
			else
			{
                Monster.TakeDamageEnabled = true;
				shield.Parent = null;
                shield.LocalPosition = Vector3.zero;
				shield.EnableMissWobble = false;
                Vector3 pos = startPosition;
                pos.z = UIDepthDefinition.MonsterFace;
				shield.Position = pos;
				shieldGrowTimer.Set(idleTimer.Duration / 3f);
				shield.Scale = 0;
				shieldScaleT = 0;

                shieldState = ShieldState.AtStartPosition;
			}
		}

		private void OnSwapStageEvent(Stage from, Stage to)
		{
			if(shield != null)
			{
				// Hidden on any stage other than the one the monster started on.
				shield.SetVisible(to.Resource.Id == startStage);
				shield.LocalPosition = Vector3.zero;
			}
		}

		private void OnPreGroupMatched(List<Group> groups)
		{
			if(!IsActive || state != State.WaitingAtStartPosition)
			{
				return;
			}

			// The first non-NULL group covering the monster's hex decides. Slapping is allowed
			// only when no bombs remain.
			for (int i = 0; i < groups.Count; ++i)
			{
				Group g = groups[i];

				if (BlockId.NULL == g.id)
				{
					continue;
				}

				if(!g.Contains(HexUtils.WorldToHex(Monster.Position)))
				{
					continue;
				}

				// Disable bitch slap if this moves towards start position and destroys bombs.
				Monster.BitchSlapEnabled = bombsLeft <= 0;
				break;
			}
		}

		private void OnAllClear()
		{
			if(!IsActive || 0 == bombsLeft || state != State.WaitingAtStartPosition)
			{
				return;
			}
			// A board clear spends a bomb the same way a bomb match does.
			bombsLeft--;
			UpdateHint();
			state = State.WaitingToShrink;

		}

		private bool OnGroupMatched(Group group)
		{
			// Returns true on every path. Only a group with id BlockId.NULL that covers the
			// monster's hex spends a bomb.
			if (!IsActive || 0 == bombsLeft || state != State.WaitingAtStartPosition)
			{
				return true;
			}

			if(BlockId.NULL != group.id)
			{
				return true;
			}

			if (!group.Contains(HexUtils.WorldToHex(Monster.Position)))
			{
				return true;
			}
								
			bombsLeft--;
			UpdateHint();
			state = State.WaitingToShrink;

			return true;
		}

		private void TickInitialize(float dt)
		{
			//monster_mid_2차원관련 방어막 피침 방지로직 추가됨
			Monster.TakeDamageEnabled = !enableShield;
			// Waits for the monster to settle in Idle before fixing the start hex and creating the
			// shield. The shield attaches without the impact wobble.
			if (Monster.state == StageMonster.State.Idle)
			{
				//monster_mid_2차원관련 타격범위 정책 수정 적용됨.
				Monster.UseRandomBitchSlapDestination = true;
				startPosition = Monster.GetSnapToHexWorldPosition();

				if(shield == null && enableShield)
				{
					shield = MonsterShield.Create(Monster, ShieldAttachedScale, ShieldIdleWobbleScale, ShieldWobbleSpeed, Monster.face.transform);
					shield.EnableUpDownAnimation = false;
					AttachShield(true, false);
				}

				state = State.WaitingAtStartPosition;
			}
		}

		private void TickWaitingToShrink(float dt)
		{
			// Shrink only when monster is not attacking and stopped moving.
			if(Monster.state != StageMonster.State.Idle)
			{
				return;
			}

			float scale = GetScale();
			// The pinch starts only if the bomb count moved into a different scale bucket; either
			// way the state goes back to waiting.
			if(Monster.MidBossBaseScale != scale)
			{
				Monster.MidBossBaseScale = scale;
				shrinkTimer = 0f;
				stepTimer = 0f;
				AudioUtils.FireCustomEvent("EnemyShrink");
			}
			state = State.WaitingAtStartPosition;
		}

		private void TickWaitingAtStartPosition(float dt)
		{
			UpdateRecovery(dt);
			UpdateHint();

			// When only 1 is left, we allow bitch slap which will reset count.
			Monster.BitchSlapEnabled = bombsLeft <= 1;
			//monster_mid_2차원관련 타격범위 정책 수정 적용됨.
			Monster.UseRandomBitchSlapDestination = true;
			//monster_mid_2차원관련 방어막 피침 방지로직 추가됨
			Monster.TakeDamageEnabled = !enableShield;
			// Check if monster has moved from start position by bitch slap or monster itself.
			if (Monster.GetSnapToHexWorldPosition() != startPosition)
			{
				// Leaving is acted on only once the monster is idle, so slap or move animations
				// finish first. Off the start hex, damage is enabled again.
				if(Monster.state == StageMonster.State.Idle)
				{
					Monster.TakeDamageEnabled = true;
					Monster.UseRandomBitchSlapDestination = false;
					idleTimer.Set(idleDuration);
					state = State.WaitingToJumpBack;
				}
			}
		}

		private void TickWaitingToJumpBack(float dt)
		{
			// Any attack or non-idle state restarts the full wait, so the jump needs idleDuration
			// of uninterrupted idle.
			if(Monster.IsAttackInProgress || Monster.state != StageMonster.State.Idle)
			{
				idleTimer.Set(idleDuration);
			}

			idleTimer.Update(dt);
			if(idleTimer.IsFinished)
			{
				fromPosition = Monster.Position;
				jumpTimer = 0f;
				state = State.JumpingBack;

				// Always jump back with full health.
				bombsLeft = bombCount;

				Monster.TakeDamageEnabled = !enableShield;

				// Restarting the pinch lets TickShrink apply the refilled bomb count's full scale
				// when it ends.
				shrinkTimer = 0f;
				stepTimer = 0f;
			}
		}

		private void TickJumpingBack(float dt)
		{
			// Interrupt jumping if monster has been moved by something else while jumping.
			if(Monster.state != StageMonster.State.Idle)
			{
				state = State.WaitingAtStartPosition;
				return;
			}

			// The height sin(π·jumpTimer) peaks at 300 units when jumpTimer is 0.5 and is 0 at
			// both ends.
			jumpTimer += dt * 1.2f;
			if (jumpTimer > 1f)
			{
				Monster.animationEventHandler.TriggerMonsterLandingBlockAnimation();
				Monster.animationEventHandler.TriggerMonsterTouchdownBlockAnimation();
				// Landing exactly on startPosition makes the snapped-position check in
				// TickWaitingAtStartPosition match again.
				Monster.Position = startPosition;
				state = State.WaitingAtStartPosition;
				return;
			}

			float t = Mathf.Sin(jumpTimer * Mathf.PI);
			Vector3 pos = Vector3.Lerp(fromPosition, startPosition, jumpTimer) + Vector3.up * t * 300f;
			pos.z = Monster.CalculateDepth();
			Monster.Position = pos;
		}

		private void UpdateHint()
		{
			if(hint == null)
			{
				return;
			}

			// The hint is hidden at zero bombs and shows the remaining count otherwise.
			bool enable = bombsLeft > 0;
			if(hint.gameObject.activeSelf != enable)
			{
				hint.gameObject.SetActive(enable);
			}
			hint.SetCount(bombsLeft);
		}

		private void TickShrink(float dt)
		{
			// Nothing to do once the pinch has ended and no new one has been started.
			if(shrinkTimer >= ShrinkDuration && stepTimer == 0f)
			{
				return;
			}

			float shrinkSpeed = 1.5f;
			shrinkTimer += dt * shrinkSpeed;

			stepTimer += dt * shrinkSpeed;
			// Snap to 30Hz.
			if (stepTimer < 0.035f)
			{
				return;
			}

			stepTimer = 0f;

			// Oscillates between 0 and 1 with a period of 0.25 shrinkTimer units, giving 8 pulses
			// over the whole pinch.
			float z = 0.5f * Mathf.Sin(8f * shrinkTimer * Mathf.PI) + 0.5f; // Yeah not really z.
			
			float shrink = Mathf.Lerp(1f, 0f, shrinkTimer / ShrinkDuration);
			// The animator scale swings between 1 and 1 + shrink, and shrink falls from 1 to 0.
			// For example, at shrinkTimer 0.1875, z is 0 and shrink is about 0.906, giving a pinch
			// of about 1.906.
			float pinch = Mathf.Lerp(1f + shrink, 1f, z);
			Monster.SetAnimatorScale(pinch);

			if(shrinkTimer >= ShrinkDuration)
			{
				Monster.MidBossBaseScale = GetScale();
				Monster.SetAnimatorScale(1f);
				// The anchor offset scales with the base scale, so at half the default scale it is
				// half of PositionOffsetMidBoss.
				Monster.offsetAnchor.localPosition = StageMonster.PositionOffsetMidBoss * (Monster.MidBossBaseScale / StageMonster.MidBossDefaultScale);
			}

		}

		private void UpdateRecovery(float dt)
		{
			// Called only from TickWaitingAtStartPosition, so recovery counts down only while
			// waiting at the start.
			if(recoveryDuration <= 0f || recoveryTimer <= 0f)
			{
				return;
			}

			// Always start counting down in idle state.
			// Don't start counting down until Monster is in its initial scale,
			// Otherwise bomb effect look may look weird when this recovers bomb.
			if(shrinkTimer < ShrinkDuration)
			{
				return;
			}
			recoveryTimer -= dt;

			if(recoveryTimer > 0f)
			{
			return;
			}

			recoveryTimer = recoveryDuration;
			float prevScale = GetScale();

			// Capped at bombCount.
			bombsLeft = Mathf.Min(bombsLeft + 1, bombCount);

			// Start visual shrink if scale has changed.
			if(prevScale != GetScale())
			{
				shrinkTimer = 0f;
				stepTimer = 0f;
			}
		}

		private float GetScale()
		{
			// The row is bombCount − 1 clamped to 0..2, and the column is bombsLeft clamped to the
			// row's last index. With bombCount 3 and bombsLeft 2 this gives 0.75 ×
			// MidBossDefaultScale. A bombCount of 5 also uses the last row, with bombsLeft 5
			// clamped to index 3.
			int scaleLevel = Mathf.Clamp(bombCount - 1, 0, scales.Length - 1);
			int scaleIndex = Mathf.Clamp(bombsLeft, 0, scales[scaleLevel].Length - 1);
			return scales[scaleLevel][scaleIndex];
		}

		private void TickShield(float dt)
		{
			if(shield == null)
			{
				return;
			}

			switch(shieldState)
			{
				case ShieldState.AtStartPosition :
					TickShieldAtStartPosition(dt);
					break;

				case ShieldState.AttachedToMonster:
					TickShieldAttachedToMonster(dt);
					break;
			}

            // The shield's own animation runs after the state handling, in both shield states.
            shield.Tick(dt);
		}

		private void TickShieldVisibility(float dt)
		{
			if (shield == null)
			{
				return;
			}

			shield.SetVisible(!Stage.Current.Rules.IsSecretStage());
		}

		private void TickShieldAtStartPosition(float dt)
		{
			shieldGrowTimer.Update(dt);
			if(shieldGrowTimer.IsFinished)
			{
				shieldGrowTimer.Set(idleTimer.Duration / 3f);
                float oldScaleT = shieldScaleT;
                // Each step adds a third. After three steps the scale is 2.2 and the shield sits
                // 160 units above the start; later steps are clamped and skip the wobble.
                shieldScaleT = Mathf.Clamp01(shieldScaleT + 1f / 3f);
				shield.Scale = Mathf.Lerp(0, ShieldDefaultScale, shieldScaleT);

				Vector3 pos = startPosition;
				pos.y += ShieldOffset;
                pos.z = UIDepthDefinition.MonsterFace;
                shield.Position = Vector3.Lerp(startPosition, pos, shieldScaleT);
                if(oldScaleT != shieldScaleT)
                {
                    shield.SetImpactWobble(0.4f, 0.5f, 0.5f);
                }
			}

			if(Monster.GetSnapToHexWorldPosition() != startPosition)
			{
				return;
			}

			// The shield reattaches only once the monster is back on the start hex and no pinch is
			// running.
			if(shrinkTimer >= ShrinkDuration && stepTimer == 0f)
			{
				AttachShield(true);
			}
		}

		private void TickShieldAttachedToMonster(float dt)
		{
			// The shield detaches as soon as the monster's snapped position leaves the start hex.
			if(Monster.GetSnapToHexWorldPosition() == startPosition)
			{
				return;
			}

			AttachShield(false);
		}
	}
}
