/*
 * Alternates an inner movement with pauses and skill use. The monster moves for moveDuration
 * (paused while the skill is active), stops for stopDuration, activates the skill, waits for it to
 * end, stops again, then moves. The inner movement is built by reflection from the type suffix in
 * p[0] and the parameters from p[3] on; p[1] and p[2] are the move and stop durations.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// Monster moves a little, stops, and activate skill.
	/// </summary>
	public class MonsterMovement_SPP_MOVE_STOP_ACTIVATE_SKILL : MonsterMovement
	{
		private enum State
		{
			Initialize,
			Move,
			Stop,
			WaitForSkill
		}

		private State state;
		/// <summary>
		/// Holds the state that follows Stop: WaitForSkill after moving, Move after the skill.
		/// </summary>
		private State stateAfterStop;
		private MonsterMovement movement;

		private float moveDuration;
		private float stopDuration;

		private Timer timer;

		public MonsterMovement_SPP_MOVE_STOP_ACTIVATE_SKILL(StageMonster monster, SkillProperties props, int level) : base(monster, props, level)
		{
			List<SkillParam> p = props.LevelProps[level].Params;

			moveDuration = p[1].GetFloat();
			stopDuration = p[2].GetFloat();

			movement = CreateMovement(p);
			state = State.Initialize;
		}

		public override void Reset()
		{
			base.Reset();

			movement.Reset();
			state = State.Initialize;
		}

		protected override void OnActivate()
		{
			movement.Activate();
			// Initialize occurs only before the first activation or after Reset; later activations
			// begin with a stop before moving.
			if(state == State.Initialize)
			{
				state = State.Move;
				timer.Set(moveDuration);
			}
			else
			{
				state = State.Stop;
				stateAfterStop = State.Move;
				timer.Set(stopDuration);
			}
		}

		protected override void OnTick(float dt)
		{
			switch(state)
			{
				case State.Move :
					TickMove(dt);
					break;

				case State.Stop:
					TickStop(dt);
					break;

				case State.WaitForSkill:
					TickWaitForSkill(dt);
					break;
			}
		}

		private void TickMove(float dt)
		{
			if(Monster.Skill.IsActive)
			{
				return;
			}

			movement.Tick(dt);

			timer.Update(dt);
			if(!timer.IsFinished)
			{
				return;
			}

			Monster.PlayIdleAnim(false);
			timer.Set(stopDuration);
			state = State.Stop;
			stateAfterStop = State.WaitForSkill;
		}

		private void TickStop(float dt)
		{
			timer.Update(dt);
			if (!timer.IsFinished)
			{
				return;
			}

			// The timer is re-armed for moveDuration even when WaitForSkill comes next, where it
			// goes unused.
			timer.Set(moveDuration);
			state = stateAfterStop;

			if(state == State.WaitForSkill)
			{
				Monster.Skill.Activate();
			}
		}

		private void TickWaitForSkill(float dt)
		{
			if(Monster.Skill.IsActive)
			{
				return;
			}

			timer.Set(stopDuration);
			state = State.Stop;
			stateAfterStop = State.Move;
		}

		private MonsterMovement CreateMovement(List<SkillParam> p)
		{
			SkillProperties skillProps = new SkillProperties();
			skillProps.LevelProps = new List<SkillLevelProperties>();

			// Add empty level 1.
			skillProps.LevelProps.Add(new SkillLevelProperties());

			// Add level 2.
			SkillLevelProperties skillLevel = new SkillLevelProperties();
			skillProps.LevelProps.Add(skillLevel);

			// Copy params for movement.
			skillLevel.Params = new List<SkillParam>();
			// Skips the outer durations and type name, so p[3] becomes the inner movement's p[0].
			for (int i = 3; i < p.Count; ++i)
			{
				skillLevel.Params.Add(p[i]);
			}

			// Create MonsterMovement_XXX
			object[] args = { Monster, skillProps, 1 };
			// p[0].Value names the suffix of a MonsterMovement subclass in TelreVo; that class
			// needs a (StageMonster, SkillProperties, int) constructor.
			string typeName = "TelreVo.MonsterMovement_" + p[0].Value;

			// The type is looked up by name in the Assembly-CSharp assembly and constructed with
			// args; a missing type or matching constructor makes CreateInstance throw.
			System.Runtime.Remoting.ObjectHandle h =
				(System.Runtime.Remoting.ObjectHandle)System.Activator.CreateInstance("Assembly-CSharp", typeName,
					true, System.Reflection.BindingFlags.CreateInstance, null, args, null, null);

			return (MonsterMovement)h.Unwrap();
		}
	}
}
