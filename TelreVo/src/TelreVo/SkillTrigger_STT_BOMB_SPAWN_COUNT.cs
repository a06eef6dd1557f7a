/*
 * Counts bomb spawns since Initialize and fires the skill every TriggerValue spawns, resetting the
 * counter each time it fires.
 */
namespace TelreVo {
	public class SkillTrigger_STT_BOMB_SPAWN_COUNT : SkillTrigger {
		public SkillTrigger_STT_BOMB_SPAWN_COUNT(MonsterSkill skill, int triggerValue) : base(skill, triggerValue) {}

		public override void Initialize() {
			StageLogic logic = Stage.Current.Logic;
			logic.BombSpawnedEvent -= OnBombSpawned;
			logic.BombSpawnedEvent += OnBombSpawned;

			spawnCount = 0;
		}

		public override void Shutdown() {
			StageLogic logic = Stage.Current.Logic;
			logic.BombSpawnedEvent -= OnBombSpawned;
		}

		private int spawnCount = 0;
		private void OnBombSpawned(Slot slot) {
			++spawnCount;
			if (spawnCount == TriggerValue) {
				// Resetting makes it repeat: with TriggerValue 2 it fires on the 2nd, 4th and 6th
				// spawn.
				spawnCount = 0;
				Trigger();
			}
		}
	}
}
