/*
 * Fires the skill immediately when the first hero attacks this trigger's monster, subscribing in
 * Initialize and unsubscribing in Shutdown.
 */
using UnityEngine;

namespace TelreVo {
	public class SkillTrigger_STT_ATTACK_START : SkillTrigger {
		public SkillTrigger_STT_ATTACK_START(MonsterSkill skill, int triggerValue) : base(skill, triggerValue) {}

		public override void Initialize() {
			StageLogic logic = Stage.Current.Logic;
			// Removing before adding keeps repeated Initialize calls from registering the handler
			// twice.
			logic.OnAttackedByFirstHeroEvent -= OnAttackedByFirstHero;
			logic.OnAttackedByFirstHeroEvent += OnAttackedByFirstHero;
		}

		public override void Shutdown() {
			StageLogic logic = Stage.Current.Logic;
			logic.OnAttackedByFirstHeroEvent -= OnAttackedByFirstHero;
		}

		private void OnAttackedByFirstHero(StageMonster monster) {
			if (monster == Skill.Monster) {
				Trigger();
			}
		}
	}
}
