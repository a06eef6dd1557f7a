/*
 * Fires the skill once, immediately on Initialize, with no event subscription to remove.
 */
namespace TelreVo {
	public class SkillTrigger_STT_PASSIVE : SkillTrigger {
		public SkillTrigger_STT_PASSIVE(MonsterSkill skill, int triggerValue) : base(skill, triggerValue) {}

		public override void Initialize() {
			Trigger();
		}

		public override void Shutdown() {}
	}
}
