/*
 * Trigger with empty Initialize and Shutdown, so it never subscribes or fires.
 */
namespace TelreVo {
	public class SkillTrigger_NULL : SkillTrigger {
		public SkillTrigger_NULL(MonsterSkill skill, int triggerValue) : base(skill, triggerValue) {}

		public override void Initialize() {}
		public override void Shutdown() {}
	}
}
