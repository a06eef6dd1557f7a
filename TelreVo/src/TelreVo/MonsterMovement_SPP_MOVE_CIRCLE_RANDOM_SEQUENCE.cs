/*
 * Drives a monster that circles the board or wanders at random while other monsters remain, and
 * fires its skill once it is alone. State picks which sub-movement ticks, and moveState remembers
 * which movement to resume after the skill finishes. Damage to this monster, reported through the
 * stage's MonsterDamagedEvent, resets both sub-movements and waits for the monster to go idle. It
 * then wanders randomly for randomDuration and goes back to circling. The constructor subscribes
 * to the event and Shutdown must run to unsubscribe.
 */
using UnityEngine;

namespace TelreVo
{
	public class MonsterMovement_SPP_MOVE_CIRCLE_RANDOM_SEQUENCE : MonsterMovement
	{
		public MonsterMovement_SPP_MOVE_CIRCLE_RANDOM_SEQUENCE (StageMonster monster, global::TelreVo.Game.Shared.SkillProperties props, int level) : base(monster, props, level)
		{
			// Only param[0] (speed) and param[2] (random phase length) are read here; both
			// sub-movements share the same speed.
			var param = props.LevelProps[level].Params;
			speed = param[0].GetFloat();
			randomDuration = param[2].GetFloat();
			circleMovement = new MonsterMovement_SPP_MOVE_OUTER_CLOCKWISE_CIRCLE(Monster, speed);
			randomMovement = new MonsterMovement_SPP_MOVE_RANDOM(Monster, speed);
			state = State.MoveCircle;
			moveState = State.MoveCircle;
			// Only the circle movement is activated up front; the random movement is first
			// activated by Reset, which runs before the random phase starts.
			circleMovement.Activate();
			SetMoveState(State.MoveCircle);
			
			Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamage;
		}

		public override void Shutdown()
		{
			base.Shutdown();

			Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamage;
		}

		enum State
		{
			MoveCircle,
			MoveRandom,
			WaitForEndOfBitchSlap,
			ActivateSkill,
			WaitForSkill,
		}

		/// <summary>
		/// Current step of the sequence.
		/// </summary>
		private State state;
		/// <summary>
		/// Movement to return to once the skill ends; only SetMoveState changes this besides Reset.
		/// </summary>
		private State moveState;
		private Timer timer;
		private MonsterMovement circleMovement;
		private MonsterMovement randomMovement;
		private float speed;
		private float randomDuration;

		public override void Reset ()
		{
			base.Reset ();
			circleMovement.Reset();
			circleMovement.Activate();
			randomMovement.Reset();
			randomMovement.Activate();
			moveState = State.MoveCircle;
			state = State.MoveCircle;
		}

		protected override void OnActivate()
		{
		}

		protected override void OnTick (float dt)
		{
			// Reapplied on every tick, so anything that turns these flags back on is overridden on
			// the next tick.
			Monster.TakeDamageEnabled = false;
			Monster.BitchSlapEnabled = false;
			if (Monster.Shield == null && Monster.state == StageMonster.State.Idle)
				Monster.CreateShield();
			 
			switch (state)
			{
				case State.MoveCircle: TickMoveCircle(dt); break;
				case State.MoveRandom: TickMoveRandom(dt); break; 
				case State.ActivateSkill: TickActivateSkill(dt); break;
				case State.WaitForSkill: TickWaitForSkill(dt); break;
				case State.WaitForEndOfBitchSlap: TickWaitForEndOfBitchSlap(dt); break;
			}
		}

		void TickMoveCircle(float dt)
		{
			// When this monster is the last one, movement stops and the skill phase takes over.
			if (!HasMonstersInBoard())
			{	
				state = State.ActivateSkill;
				return;
			}
			
			circleMovement.Tick(dt);
		}

		void TickMoveRandom(float dt)
		{
			if (!HasMonstersInBoard())
			{	
				state = State.ActivateSkill;
				return;
			}
			randomMovement.Tick(dt);
			// The timer is loaded with randomDuration in TickWaitForEndOfBitchSlap before this
			// state is entered.
			timer.Update(dt);
			if (timer.IsFinished)
				{
				Reset();
				SetMoveState(State.MoveCircle);
			}
		}

		void TickActivateSkill(float dt)
		{
			// Waits for the monster to be idle so the skill does not start mid-animation.
			if (Monster.state != StageMonster.State.Idle)
				return;
			Monster.Skill.Activate();
			state = State.WaitForSkill;
		}

		void TickWaitForSkill(float dt)
		{
			if (Monster.Skill.IsActive)
				return;
			
			// Resumes circle or random movement, whichever was running when the skill phase began.
			state = moveState;                                                  
		}

		void TickWaitForEndOfBitchSlap(float dt)
		{
			if (Monster.state != StageMonster.State.Idle)
				return;
			
			// Reset sets moveState back to MoveCircle, so SetMoveState must come after it to make
			// the random phase stick.
			Reset();
			timer.Set(randomDuration);
			
			SetMoveState(State.MoveRandom);
		}

		void SetMoveState(State setState)
		{
			state = setState;
			moveState = setState;
		}

		bool HasMonstersInBoard()
		{
			// The sum includes this monster, so a total of 1 means it is alone. That returns false
			// and switches the sequence to activating the skill.
			return Stage.Current.GetMonsterCount(true) + Stage.Current.GetReadyToCollectCount() > 1;
		}

		void OnMonsterDamage(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
		{
			// Ignores damage while the movement is inactive or when another monster is hit.
			if (!IsActive || monster != Monster)
				return;

			Reset();
			// Overrides whatever step was running, including a skill wait.
			state = State.WaitForEndOfBitchSlap;
		}
	}
}
