/*
 * Fires the skill when this trigger's own monster is killed, listening to the stage-wide kill
 * event between Initialize and Shutdown.
 */
namespace TelreVo {
	public class SkillTrigger_STT_HP_ZERO : SkillTrigger {
		public SkillTrigger_STT_HP_ZERO(MonsterSkill skill, int triggerValue) : base(skill, triggerValue) {}

		public override void Initialize() {
			StageLogic logic = Stage.Current.Logic;
			logic.MonsterKilledEvent -= OnMonsterKilled;
			logic.MonsterKilledEvent += OnMonsterKilled;
		}

		public override void Shutdown() {
			StageLogic logic = Stage.Current.Logic;
			logic.MonsterKilledEvent -= OnMonsterKilled;
		}

		private void OnMonsterKilled(StageMonster monster, StageCharacter attacker, bool elementalAttack, DamageMetadata meta) {
			// The event reports every monster's death, so kills of other monsters are ignored.
			if (monster == Skill.Monster) {
				Trigger();
			}
		}
	}
}
