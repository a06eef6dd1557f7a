/*
 * Fires the skill when the stage's block swap count reaches TriggerValue, checked after each swap
 * event.
 */
namespace TelreVo {
	public class SkillTrigger_STT_BLOCK_MOVE_COUNT : SkillTrigger {
		public SkillTrigger_STT_BLOCK_MOVE_COUNT(MonsterSkill skill, int triggerValue) : base(skill, triggerValue) {}

		public override void Initialize() {
			StageLogic logic = Stage.Current.Logic;
			logic.SwapBlocksEvent -= OnSwapBlocks;
			logic.SwapBlocksEvent += OnSwapBlocks;
		}

		public override void Shutdown() {
			StageLogic logic = Stage.Current.Logic;
			logic.SwapBlocksEvent -= OnSwapBlocks;
		}

		private void OnSwapBlocks(Slot toSlot) {
			// Compares for equality: with TriggerValue 3 it fires only when the count reads
			// exactly 3.
			if (Stage.Current.Logic.BlockSwapCount == TriggerValue) {
				Trigger();
			}
		}
	}
}
