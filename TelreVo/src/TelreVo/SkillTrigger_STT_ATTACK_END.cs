/*
 * Fires the skill 0.6 seconds after the last hero attacks its monster: the event handler arms a
 * timer and Tick counts it down, firing once.
 */
using UnityEngine;

namespace TelreVo {
	public class SkillTrigger_STT_ATTACK_END : SkillTrigger {
		public SkillTrigger_STT_ATTACK_END(MonsterSkill skill, int triggerValue) : base(skill, triggerValue) {}

		private Timer attackTimer;

		public override void Initialize() {
			StageLogic logic = Stage.Current.Logic;
			logic.OnAttackedByLastHeroEvent -= OnAttackedByLastHero;
			logic.OnAttackedByLastHeroEvent += OnAttackedByLastHero;

			// Starts disarmed, so Tick does nothing until an attack arrives.
			attackTimer.IsEnabled = false;
		}

		public override void Shutdown() {
			StageLogic logic = Stage.Current.Logic;
			logic.OnAttackedByLastHeroEvent -= OnAttackedByLastHero;
		}

		public override void Tick(float dt) {
			// The countdown pauses, not resets, while the skill is active.
			if (Skill.IsActive){
				return;
			}
			
			if (!attackTimer.IsEnabled) {
				return;
			}

			attackTimer.Update(dt);
			if (attackTimer.IsFinished) {
				Trigger();
				attackTimer.IsEnabled = false;
			}
		}

		private void OnAttackedByLastHero(StageMonster monster) {
			if (monster == Skill.Monster) {
				// A repeat attack restarts the full 0.6-second wait.
				attackTimer.Set(0.6f);
				attackTimer.IsEnabled = true;
			}
		}
	}
}
