/*
 * Chooses and runs the condition that fires a monster's skill. Create turns the trigger type into
 * a class name and builds that class by reflection. It returns a NULL trigger when the skill's
 * level is too low or construction fails. Subclasses hook stage attack events in Initialize,
 * unhook them in Shutdown and count down in Tick. They then call Trigger, which activates the
 * skill only when it is idle and not disabled, and the skill bar is not in skill mode.
 */
using System;
using System.Reflection;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public abstract class SkillTrigger
	{
		public MonsterSkill Skill {get; private set;}
		public int TriggerValue {get; set;}
		public bool SkillDisabled {get;set;}

		//===============================================================
		public SkillTrigger(MonsterSkill skill, int triggerValue)
		{			
			Skill = skill;
			TriggerValue = triggerValue;
		}

		//===============================================================
		public static SkillTrigger Create(eSkillTriggerType type, int triggerValue, int reqLevel, MonsterSkill skill)
		{			
			if(skill.Level < reqLevel)
			{
				return new SkillTrigger_NULL(skill, triggerValue);
			}

			SkillTrigger triggerInfo = null;
			try
			{
				object[] param = new object[]{skill, triggerValue};				
				// For a type value STT_TIMER this gives TelreVo.SkillTrigger_STT_TIMER, so each
				// enum name needs a matching class with a (MonsterSkill, int) constructor.
				string name = "TelreVo.SkillTrigger_" + type;
				triggerInfo = (SkillTrigger)Activator.CreateInstance("Assembly-CSharp", name, 
							true, BindingFlags.CreateInstance, null, param, null, null).Unwrap();
			}
			catch (Exception)
			{
				// An unknown name or a constructor error ends here, so Create hands back a trigger
				// instead of throwing.
				triggerInfo = new SkillTrigger_NULL(skill, triggerValue);
			}			
			return triggerInfo;
		}
		
		//===============================================================		
		public abstract void Initialize();
		
		//===============================================================
		public abstract void Shutdown();

		//===============================================================
		public virtual void Tick(float dt){}

		//===============================================================
		protected void Trigger()
		{
			if(Skill.IsActive || SkillDisabled || SkillBar.IsInSkillMode)
			{
				return;
			}
			Skill.Activate();
		}
	}

	//===============================================================
	public class SkillTrigger_STT_TIMER : SkillTrigger
	{
		private float timer;

		public SkillTrigger_STT_TIMER(MonsterSkill skill, int triggerValue) : base(skill, triggerValue)
		{
			this.timer = TriggerValue;
		}

		public override void Initialize()
		{
			StageLogic sl = Stage.Current.Logic;
			// Removing before adding keeps one subscription per event, even if Initialize runs
			// twice.
			sl.OnAttackedByFirstHeroEvent -= OnAttacked;
			sl.OnAttackedByFirstHeroEvent += OnAttacked;
			sl.OnAttackedByLastHeroEvent -= OnAttacked;
			sl.OnAttackedByLastHeroEvent += OnAttacked;
		}
		
		public override void Shutdown()
		{
			StageLogic sl = Stage.Current.Logic;
			sl.OnAttackedByFirstHeroEvent -= OnAttacked;
			sl.OnAttackedByLastHeroEvent -= OnAttacked;
		}

		//===============================================================
		public override void Tick(float dt)
		{
			if(Skill.IsActive)
			{
				return;
			}

			// Counting pauses while the skill is active. At zero the timer restarts even if
			// Trigger was refused, so with TriggerValue 5 the next try comes after another 5 of
			// dt.
			timer -= dt;

			if(timer > 0)
			{
				return;
			}

			Trigger();
			timer = TriggerValue;
		}
		
		//===============================================================
		private void OnAttacked(StageMonster monster)
		{
			// Any hit on this monster by the first or last hero restarts the full countdown.
			if(monster == Skill.Monster)
			{
				this.timer = TriggerValue;
			}
		}
	}

	//===============================================================
	public class SkillTrigger_STT_TIMER_OR_ATTACK_END : SkillTrigger
	{
		private float timer;
		private Timer attackTimer;

		public SkillTrigger_STT_TIMER_OR_ATTACK_END(MonsterSkill skill, int triggerValue) : base(skill, triggerValue)
		{
			this.timer = TriggerValue;
		}

		public override void Initialize()
		{
			StageLogic sl = Stage.Current.Logic;
			sl.OnAttackedByLastHeroEvent -= OnAttacked;
			sl.OnAttackedByLastHeroEvent += OnAttacked;
			attackTimer.IsEnabled = false;
		}
		
		public override void Shutdown()
		{
			StageLogic sl = Stage.Current.Logic;			
			sl.OnAttackedByLastHeroEvent -= OnAttacked;
		}
		
		public void Reset(float timer)
		{
			// The cast truncates, so Reset(2.7f) sets both TriggerValue and timer to 2 and also
			// clears IsActive.
			this.TriggerValue = (int)timer;
			this.timer = TriggerValue;
			Skill.IsActive = false;
		}

		//===============================================================
		public override void Tick(float dt)
		{
			if(Skill.IsActive)
			{
				return;
			}

			// A TriggerValue of 0 or less turns off the periodic path, leaving only the attack-end
			// path.
			if(TriggerValue > 0)
			{
				timer -= dt;
				if(timer <= 0)
				{
					Trigger();
					timer = TriggerValue;
				}
			}

			// IsActive is read again because the periodic Trigger just above may have started the
			// skill.
			if(!Skill.IsActive && attackTimer.IsEnabled)
			{
				attackTimer.Update(dt);
				if(attackTimer.IsFinished)
				{
					Trigger();
					attackTimer.IsEnabled = false;
				}
			}
		}
		
		//===============================================================
		private void OnAttacked(StageMonster monster)
		{
			if(monster == Skill.Monster && !Skill.IsActive)
			{
				// The skill fires 0.6 after the last hero's latest hit on this monster. Each new
				// hit restarts that window and also restarts the periodic countdown.
				attackTimer.Set(0.6f);
				attackTimer.IsEnabled = true;
				timer = TriggerValue;
			}
		}
	}
}
