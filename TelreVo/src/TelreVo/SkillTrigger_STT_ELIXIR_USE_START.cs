/*
 * Fires the skill on the stage's first block swap, when BlockSwapCount equals 1; TriggerValue is
 * not used.
 */
namespace TelreVo {
	public class SkillTrigger_STT_ELIXIR_USE_START : SkillTrigger {
		public SkillTrigger_STT_ELIXIR_USE_START(MonsterSkill skill, int triggerValue) : base (skill, triggerValue) {}

		public override void Initialize() {
			StageLogic logic = Stage.Current.Logic;
			logic.SwapBlocksEvent += OnSwapBlocks;
		}

		public override void Shutdown() {
			StageLogic logic = Stage.Current.Logic;
			logic.SwapBlocksEvent -= OnSwapBlocks;
		}

		private void OnSwapBlocks(Slot toSlot) {
			// Checked on every swap event, but only the swap that makes the count 1 fires.
			if (Stage.Current.Logic.BlockSwapCount == 1) {
				Trigger();
			}
		}
	}
}
