/*
 * Drives special monster movement behaviours that are chosen from skill properties and stepped
 * every frame. Create gives bosses a wave movement; for other monsters it instantiates the class
 * named "TelreVo.MonsterMovement_" plus the skill's PartId through reflection, and falls back to
 * MonsterMovement_NULL if that fails. The base Tick does nothing until Activate is called, and
 * holds off while an attack runs or after OnBitchSlap. When the hold timer finishes, it calls
 * OnActivate once, and it resets if something else moved the monster since the previous tick. The
 * block-movement base alternates idle and move states, hopping between slots and marking each
 * destination slot as occupied. The line subclass bounces off grid edges and invalid slots, and
 * the boss critical-hit class runs a scripted sequence that freezes the board.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo {

	/// <summary>
	/// Base class for special monster spawn related spell behaviour.
	/// </summary>
	public abstract class MonsterMovement {
		public MonsterMovement(StageMonster monster, SkillProperties props, int level) {
			Monster = monster;
			Props = props;
			Level = level;
			TimeMultiplier = 1;
			snipeTimer.Set (0);
		}

		public bool IsActive { get; set; }
		public SkillProperties Props { get; private set; }
		public int Level { get; private set; }
		public StageMonster Monster { get; private set; }
		public float TimeMultiplier { get; set; }

		/// <summary>
		/// When true, SetIdleState skips the next idle wait. TickIdle sets it while hops remain in
		/// the current run.
		/// </summary>
		public bool CancelIdle { get; set; }

		private Timer snipeTimer;
		private Vector3 previousTickPosition;

		/// <summary>
		/// Bosses always get SPP_MOVE_WAVE, whatever id is passed. Missing properties return null,
		/// while a failed reflective creation falls back to MonsterMovement_NULL with the wave
		/// properties.
		/// </summary>
		public static MonsterMovement Create(StageMonster monster, eSkillId id, int level) {
			SkillData skillData = GameData.Instance.SkillData;

			if (monster.isBoss)
				return new MonsterMovement_SPP_MOVE_WAVE (monster, skillData.GetProperties (eSkillId.SPP_MOVE_WAVE), level);

			var props = skillData.GetProperties (id);
			if (props == null)
				return null;

			MonsterMovement movement = null;

			try {
				object[] parameters = { monster, props, level };
				// The type is looked up by name in Assembly-CSharp. A PartId with no matching
				// class, or a class without a (StageMonster, SkillProperties, int) constructor,
				// throws and lands in the catch.
				string classType = "TelreVo.MonsterMovement_" + props.PartId;
				movement = (MonsterMovement)Activator.CreateInstance(
					"Assembly-CSharp", classType, true, System.Reflection.BindingFlags.CreateInstance, null, parameters,
					null, null).Unwrap();
			} catch (System.Exception) {
				id = eSkillId.SPP_MOVE_WAVE;
				props = skillData.GetProperties (eSkillId.SPP_MOVE_WAVE);
				movement = new MonsterMovement_NULL (monster, props, level);
			}

			return movement;
		}

		public virtual void Shutdown() {
		}

		/// <summary>
		/// Re-bases the interruption check on the current position, so the next Tick does not count
		/// the reset itself as outside movement.
		/// </summary>
		public virtual void Reset() {
			previousTickPosition = Monster.Position;

			TimeMultiplier = 1;
			snipeTimer.Set (0);
		}

		public void Activate() {
			IsActive = true;
		}

		public void Tick(float dt) {
			if (!IsActive)
				return;

			// An attack in progress re-arms the 0.5 second hold on every frame, so movement
			// resumes only half a second after the attack ends.
			if (Monster.IsAttackInProgress)
				snipeTimer.Set (0.5f);

			snipeTimer.Update (dt);
			// The subclass is not ticked while the hold runs. When the hold finishes with the
			// timer still enabled, OnActivate restarts the subclass state once and the timer is
			// disabled.
			if (!snipeTimer.IsFinished) {
				return;
			} else if( snipeTimer.IsEnabled ) {
				OnActivate ();
				snipeTimer.IsEnabled = false;
			}

			// If the monster's x or y changed since the last tick, for example because something
			// else moved it, the state is reset before the subclass tick.
			if (MovementGotInterrupted ()) {
				Reset ();
			}
			// TimeMultiplier scales only the subclass's time; the hold timer runs on unscaled dt.
			OnTick (dt * TimeMultiplier);

			previousTickPosition = Monster.Position;
		}

		public virtual void TickAlways(float dt) {
		}

		public virtual bool IsOnSlot() {
			return true;
		}

		/// <summary>
		/// Holds movement for two seconds; after that, OnActivate runs again through Tick.
		/// </summary>
		public virtual void OnBitchSlap() {
			// stop monster for awhile!!
			snipeTimer.Set (2);
		}

		public virtual bool IsTakeDamageAllowed() {
			return true;
		}

		public virtual bool IsBitchSlapCandidate( Slot slot ) {
			return true;
		}

		private bool MovementGotInterrupted() {
			var monsterPosition = Monster.Position;
			// z is ignored, so a depth change alone does not count as an interruption.
			return previousTickPosition.x != monsterPosition.x || previousTickPosition.y != monsterPosition.y;
		}

		protected abstract void OnActivate();
		protected abstract void OnTick(float dt);
	}


	/// <summary>
	/// Base class for monster movements with block unit.
	/// </summary>
	public abstract class MonsterMovement_BlockMovementBase : MonsterMovement {
		public enum MoveState {
			Idle,
			Move,
		}

		public MoveState State { get; set; }

		protected int BlockMoveDist { get; set; }
		protected float Speed { get; set; }
		protected float IdleDuration { get; set; }
		protected float MoveDuration { get; set; }

		protected float Timer { get; set; }
		protected Vector3 FromPosition { get; set; }
		protected Vector3 ToPosition { get; set; }

		protected int movesLeft;

		public MonsterMovement_BlockMovementBase(StageMonster monster, SkillProperties props, int level) : base(monster, props, level) {
			if (props != null) {
				// Parameters come from the given level: index 0 is the block move distance, 1 the
				// speed and 2 the idle duration. movesLeft counts the hops left in the current
				// run.
				List<SkillParam> skillParams = props.LevelProps [level].Params;
				BlockMoveDist = skillParams [0].GetInt ();
				Speed = skillParams [1].GetFloat ();
				IdleDuration = skillParams [2].GetFloat ();

				movesLeft = BlockMoveDist;
			}
			State = MoveState.Idle;
		}

		public override bool IsOnSlot() {
			return State == MoveState.Idle;
		}

		/// <summary>
		/// Releases the slot claimed as the old destination and claims the slot under the current
		/// position, so the claim follows the monster.
		/// </summary>
		public override void Reset() {
			base.Reset ();
			State = MoveState.Idle;
			Timer = 0;

			// clear previous lock
			Slot prevSlot = Stage.Current.Board.GetSlot (HexUtils.WorldToHex (ToPosition));
			if (prevSlot != null) {
				prevSlot.IsOccupiedByMonsterMovement = false;
			}

			FromPosition = Monster.Position;
			ToPosition = FromPosition;

			Slot nextSlot = Stage.Current.Board.GetSlot (HexUtils.WorldToHex (ToPosition));
			if (nextSlot != null) {
				nextSlot.IsOccupiedByMonsterMovement = true;
			}
		}

		protected override void OnActivate() {
			State = MoveState.Idle;
			Timer = 0;
			FromPosition = Monster.Position;
			ToPosition = FromPosition;
		}

		protected override void OnTick(float dt) {
			switch (State) {
			case MoveState.Idle:	TickIdle (dt);	break;
			case MoveState.Move:	TickMove (dt);	break;
			}
		}

		protected abstract void UpdateMoveDirection();
		protected abstract Vector3 GetNewPosition();

		protected bool IsValidSlot( HexCoord hc ) {
			Slot slot = null;
			return IsValidSlot (hc.q, hc.r, out slot);
		}

		protected bool IsValidSlot( int q, int r ) {
			Slot slot = null;
			return IsValidSlot (q, r, out slot);
		}

		protected bool IsValidSlot( HexCoord hc, out Slot slot ) {
			return IsValidSlot (hc.q, hc.r, out slot);
		}

		private static HexCoord InPlaceHexCoord;
		/// <summary>
		/// A slot is valid only if it has an in-place block that is not champagne or missile, it is
		/// not locked or claimed by a moving monster, and no monster is found at InPlaceHexCoord,
		/// which is filled with q and r for that lookup.
		/// </summary>
		protected bool IsValidSlot ( int q, int r, out Slot slot ) {
			InPlaceHexCoord.q = q;
			InPlaceHexCoord.r = r;

			slot = Stage.Current.Board.GetSlot (q, r);
			return slot != null && 
				!slot.IsOccupiedByMonsterMovement && 
				!slot.isLocked && 
				slot.block != null &&
				slot.block.IsInPlace &&
				slot.block.Type != BlockType.BTY_CHAMPAGNE_BLOCK &&
				slot.block.Type != BlockType.BTY_MISSILE_BLOCK &&
				Stage.Current.Logic.FindMonsterByHexCoord (InPlaceHexCoord) == null;
		}

		private void TickIdle(float dt) {
			// A zero or negative speed or move distance keeps the monster idle forever. Otherwise
			// it waits IdleDuration before choosing the next hop.
			if (Speed <= 0 || BlockMoveDist <= 0)
				return;

			Timer += dt;
			if (Timer < IdleDuration)
				return;

			UpdateMoveDirection ();

			// The monster is detached from blocks for the hop and reattached in SetIdleState.
			Monster.EnableAttachToBlocks (false);

			FromPosition = Monster.Position;
			ToPosition = GetNewPosition ();

			Board board = Stage.Current.Board;

			Slot fromSlot = board.GetSlot (HexUtils.WorldToHex (FromPosition));
			if (fromSlot != null) {
				fromSlot.IsOccupiedByMonsterMovement = false;
			}

			Slot toSlot = board.GetSlot (HexUtils.WorldToHex (ToPosition));
			if (toSlot != null) {
				toSlot.IsOccupiedByMonsterMovement = true;
			}

			// With BlockMoveDist 3, the first two hops set CancelIdle so each next hop starts
			// without waiting. The third hop refills movesLeft to 3, and the monster then waits a
			// full IdleDuration.
			movesLeft--;
			if (movesLeft == 0)
				movesLeft = BlockMoveDist;
			else {
				CancelIdle = true;
			}

			// When GetNewPosition finds no move, the hop is skipped and the idle wait restarts.
			if (FromPosition == ToPosition) {
				SetIdleState ();
				return;
			}

			float dist = (FromPosition - ToPosition).magnitude;
			// Duration is distance divided by speed; for example, 120 units at speed 240 gives 0.5
			// seconds.
			MoveDuration = dist / Speed;

			Timer = 0;
			State = MoveState.Move;

		}

		private void TickMove(float dt) {
			Timer += dt;

			// Progress is clamped to 1. On arrival, the landing animations fire only if the
			// monster is active and enabled, and SetIdleState snaps it to ToPosition.
			float t = Mathf.Clamp01 (Timer / MoveDuration);
			if (t >= 1) {
                if (Monster.isActiveAndEnabled)
                {
                    Monster.animationEventHandler.TriggerMonsterLandingBlockAnimation();
                    Monster.animationEventHandler.TriggerMonsterTouchdownBlockAnimation();
                }
				SetIdleState ();
				return;
            }

			Monster.Position = Vector3.Lerp (FromPosition, ToPosition, t);
		}

		private void SetIdleState() {
			State = MoveState.Idle;
			Timer = 0;
			Monster.EnableAttachToBlocks (true);
			Monster.Position = ToPosition;

			// Setting Timer to IdleDuration makes the next TickIdle pass its wait check at once.
			if (CancelIdle) {
				CancelIdle = false;
				Timer = IdleDuration;
			}
		}
	}

	/// <summary>
	/// Warcry boss
	/// </summary>
	public class MonsterMovement_BossCriticalHit : MonsterMovement {
		private const float WarCryDelay = 0.2f;

		private Timer timer;
		private Timer destroyTimer;
		private int slotStartIndex;
		private Timer warCryTimer;

		private enum State {
			Wait,
			Bounce,
			WaitFalling,
			Spawn,
			Recover
		}

		private State state;
		private Vector3 vel;
		private Vector3 acc;
		private bool enableAcc;
		private float ang;
		private float angVel;

		public MonsterMovement_BossCriticalHit(StageMonster monster, SkillProperties props, int level) : base(monster, props, level) {
			state = State.Bounce;
		}

		/// <summary>
		/// Freezes block falling, the play timer, block-invalid events and input for the whole
		/// sequence; TickRecover undoes each of these. The launch speed is 2500 in a random
		/// direction between 45 and 135 degrees, so the monster starts moving upward.
		/// </summary>
		protected override void OnActivate() {
			timer.Set (3);
			state = State.Wait;

			destroyTimer.Set (0);

			Stage.Current.Board.BlockFallingEnabled = false;
			Stage.Current.PlayTimer.Pause (true);
			Stage.Current.Logic.DisableBlockInvalidEvent = true;
			Stage.Current.Board.InputEnabled = false;

			vel = Quaternion.Euler (0, 0, Stage.Current.Rand.RangeFloat (45, 135)) * Vector3.right * 2500;
			acc = Vector3.zero;
			enableAcc = false;

			ang = 0;
			angVel = 200;

			Stage stage = Stage.Current;
			// The shuffled slot indices set the order in which DestroyRandomBlocks clears blocks,
			// and slotStartIndex marks where the next call continues.
			StageUtils.GetShuffledIndices (stage, 0, ref this.tmpIndices);
			slotStartIndex = 0;

			warCryTimer.Set (0);
		}

		/// <summary>
		/// The states run in order: Wait, Bounce, WaitFalling, Spawn, Recover. Each moves on when
		/// its timer finishes, except Bounce, which ends once the monster has fallen far enough.
		/// </summary>
		protected override void OnTick(float dt) {
			if (!IsActive)
				return;

			switch (state) {
			case State.Wait:		TickWait (dt); 			break;
			case State.Bounce:		TickBounce (dt); 		break;
			case State.WaitFalling:	TickWaitFalling (dt); 	break;
			case State.Spawn: 		TickSpawn (dt); 		break;
			case State.Recover: 	TickRecover (dt); 		break;
			}
		}

		private void TickWait(float dt) {
			timer.Update (dt);

			if (timer.IsFinished) {
				timer.Set (3.0f);
				state = State.Bounce;
				return;
			}

			// the bigger value is needed or it won't reveal
			Monster.shakeRange = 10f;
		}

		private void TickWaitFalling(float dt) {
			timer.Update (dt);

			if (timer.IsFinished) {
				Hud.Instance.boardOutline.Enable(false);

				timer.Set (3);
				state = State.Spawn;
				return;
			}
		}

		private int [] tmpIndices = new int [HexUtils.MaxSlots];

		private void TickBounce(float dt) {
			timer.Update (dt);
			destroyTimer.Update (dt);
			if (destroyTimer.IsFinished) {
				// Spreads block destruction over the bounce timer's duration. For example, with 30
				// active slots and a 3 second timer, two blocks go every 0.1 seconds.
				destroyTimer.Set (timer.Duration / Stage.Current.Board.activeSlots.Count);
				DestroyRandomBlocks (2);
			}

			if (enableAcc) {
				Stage.Current.Board.Enable( false );
				acc += Physics.gravity * dt;
			}

			vel += acc * dt;
			ang += angVel * dt;

			Monster.Position += vel * dt;
			Monster.CachedTransform.localRotation = Quaternion.Euler (0, 0, ang);

			bool bounced = false;
			// The walls at ±800 on x and 800 on top reflect velocity only when the monster moves
			// outward, so a monster already past a wall is not flipped every frame. Each x bounce
			// reverses the spin and cuts it by 10%.
			if ((Monster.Position.x > 800 && vel.x > 0) ||
				(Monster.Position.x < -800 && vel.x < 0)) {
				vel.x = -vel.x;
				angVel = -angVel;
				angVel *= 0.9f;
				bounced = true;
			}
			if ((Monster.Position.y > 800 && vel.y > 0) ||
				(!enableAcc && Monster.Position.y < -500 && vel.y < 0)) {
				vel.y = -vel.y;

				// Once the bounce timer has finished, the next bounce off the top turns on gravity
				// and disables the floor at -500, so the monster falls off the bottom.
				if (timer.IsFinished && vel.y < 0) {
					enableAcc = true;
					vel.y = 0;
					Stage.Current.Board.Enable(false);

					AudioUtils.FireCustomEvent ("EnemyTitanOakFlyOut");
				}

				bounced = true;
			}

			if (bounced) {
				Monster.shakeRange = 10f;
				BoardVfx.Instance.cameraShake.Shake (20, 0.5f);
				AudioUtils.FireCustomEvent ("EnemySpawn01");
			}

			// Below -1500, every remaining candidate block is destroyed, all rotations are cleared
			// and WaitFalling starts with a zero timer.
			if (Monster.Position.y < -1500) {
				DestroyRandomBlocks (tmpIndices.Length);
				Stage.Current.Board.InputEnabled = false;
				Stage.Current.Board.Enable (false);
				BoardVfx.Instance.cameraShake.Shake (50, 0.3f);

				Monster.CachedTransform.localRotation = Quaternion.identity;
				Monster.faceAnimator.transform.localRotation = Quaternion.identity;
				Monster.face.transform.localRotation = Quaternion.identity;

				timer.Set (0);
				state = State.WaitFalling;

				AudioUtils.FireCustomEvent ("EnemySpawn01");
            }
        }

        private void TickSpawn(float dt) {
			timer.Update (dt);

			if (timer.IsFinished) {
				timer.Set (2.0f);
				state = State.Recover;
				Monster.Position = Vector3.zero;
				return;
			}

			// Fires the revive sound on the single frame when the remaining time crosses 2
			// seconds, one second into the 3 second rise.
			if (timer.TimeLeft < 2.0f + dt && timer.TimeLeft >= 2.0f) {
				AudioUtils.FireCustomEvent ("EnemyTitanOakRevive");
			}

			float t = timer.Normalized ();

			// Rises from y -1500 to the origin over the spawn timer, with up to 10 units of random
			// jitter on each frame.
			Vector3 pos = Vector3.Lerp (Vector3.up * -1500, Vector3.zero, t);

			pos += (Vector3)UnityEngine.Random.insideUnitCircle * 10;
			pos.z = UIDepthDefinition.BossMovement;

			Monster.Position = pos;
		}

		private void TickRecover(float dt) {
			timer.Update (dt);

			// Ending the sequence deactivates the movement, undoes each freeze set in OnActivate,
			// and shows the skill bar and the board outline again.
			if (timer.IsFinished) {
				state = State.Bounce;
				IsActive = false;
				Hud.Instance.skillBar.SetActive(true);
				Stage.Current.Board.InputEnabled = true;
				Stage.Current.Board.Enable (true);
				Stage.Current.Logic.DisableBlockInvalidEvent = false;
				Stage.Current.Board.BlockFallingEnabled = true;
				Stage.Current.PlayTimer.Pause(false);
				Hud.Instance.boardOutline.Enable(true);
				return;
			}

			// the bigger value is needed or it won't reveal
			Monster.shakeRange = 10f;

			SpawnWarCryVfx (dt);
		}

		/// <summary>
		/// Walks tmpIndices from slotStartIndex and skips slots that lack an in-place, unlocked
		/// hero block. It stops once numBlocks are destroyed or the indices run out, and stores its
		/// position so later calls continue from there; after the last index, calls return at once.
		/// </summary>
		private void DestroyRandomBlocks ( int numBlocks ) {
			if (slotStartIndex >= tmpIndices.Length)
				return;

			var stage = Stage.Current;
			Board board = stage.Board;

			int destroyedBlocks = 0;
			int i = slotStartIndex;
			for (; destroyedBlocks < numBlocks && i < tmpIndices.Length; ) {
				Slot slot = board.Slots[ tmpIndices[i++] ];
				if (null == slot || slot.isLocked || null == slot.block || !slot.block.IsInPlace || slot.block.IsLocked || slot.block.Type != BlockType.BTY_HERO)
					continue;

				destroyedBlocks++;

				// set destroy and free it.
				slot.block.BreakFx();
				slot.block.DestroyOnFree = true;
				BlockPool.Instance.Free (slot.block);
				slot.isLocked = false;

				slot.visual.Show (false, true);
				slot.visual.ShowBg (false);
			}

			// The outline is hidden when a call clears nothing.
			if (destroyedBlocks == 0) {
				Hud.Instance.boardOutline.Enable(false);
			}

			slotStartIndex = i;

			AudioUtils.FireCustomEvent ("BlockBreak");
		}

		private void SpawnWarCryVfx( float dt ) {
			warCryTimer.Update (dt);
			if (!warCryTimer.IsFinished)
				return;

			// Spawns one war cry effect every 0.2 seconds at the monster's position while Recover
			// runs.
			warCryTimer.Set (WarCryDelay);

			Vector3 position = Monster.Position;
			position.z = UIDepthDefinition.DeadMonster;

			GameObject vfxInstance = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBossWarCry, position, null);
			vfxInstance.transform.localScale = new Vector3(1f, 1f, 1f);
		}
	}

	/// <summary>
	/// Linerar monster movement base.
	/// </summary>
	public class MonsterMovement_LineBase : MonsterMovement_BlockMovementBase {
		private HexCoord moveDirection;

		public MonsterMovement_LineBase(StageMonster monster, SkillProperties props, int level, int dirQ, int dirR) : base(monster, props, level) {
			moveDirection.q = dirQ;
			moveDirection.r = dirR;
		}

		/// <summary>
		/// Each axis is checked on its own: a blocked or off-grid step along q or r flips the
		/// direction on that axis, like a ball bouncing off a wall.
		/// </summary>
		protected override void UpdateMoveDirection() {
			HexCoord hc = HexUtils.WorldToHex (Monster.Position);

			if (HexUtils.IsOutsideGrid (hc.q + moveDirection.q, hc.r) ||
				!IsValidSlot (hc.q + moveDirection.q, hc.r)) {
				moveDirection.q = -moveDirection.q;
			}

			if (HexUtils.IsOutsideGrid (hc.q, hc.r + moveDirection.r) ||
				!IsValidSlot (hc.q, hc.r + moveDirection.r)) {
				moveDirection.r = -moveDirection.r;
			}
		}

		/// <summary>
		/// Snaps to the nearest hex before stepping. If the diagonal target is invalid, the snapped
		/// position is returned, which means no move when the monster already sits on that hex.
		/// </summary>
		protected override Vector3 GetNewPosition() {
			Vector3 nextPos = HexUtils.SnapToHexToWorld (Monster.Position);
			HexCoord hc = HexUtils.WorldToHex (nextPos);

			int q = hc.q + moveDirection.q;
			int r = hc.r + moveDirection.r;

			Slot slot = null;
			if (IsValidSlot (q, r, out slot))
				nextPos = slot.Position;

			return nextPos;
		}
	}

	/// <summary>
	/// An NULL object for Monster Movement.
	/// </summary>
	public class MonsterMovement_NULL : MonsterMovement {
		/// <summary>
		/// Create's fallback movement: it activates and ticks without ever moving the monster.
		/// </summary>
		public MonsterMovement_NULL(StageMonster monster, SkillProperties props, int level) : base(monster, props, level) {
		}

		protected override void OnActivate() {
		}

		protected override void OnTick(float dt) {
		}
	}

}
