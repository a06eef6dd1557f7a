/*
 * Counts monster damage events whose source is JET, and unlocks when the count reaches the
 * configured value, which defaults to 2. Each counted hit runs CheckCondition and raises the
 * partial-progress event.
 */
namespace TelreVo
{
    //"URT_SNIPE_CHAIN_COUNT" 스나이퍼 캐치 연속 명장!
    public class UnlockCondition_URT_SNIPE_CHAIN_COUNT : UnlockCondition
    {
        private int totalHitReqCount = 2;                 //연계 스나이핑 합격 개수
        /// <summary>
        /// Starts at 1, so with a requirement of 2 a single JET hit unlocks.
        /// </summary>
        private int snipeCount = 1;
        public UnlockCondition_URT_SNIPE_CHAIN_COUNT()
        {
       
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                totalHitReqCount = int.Parse(var);

            Stage.Current.Logic.MonsterDamagedEvent += OnDamaged;
        }

        public override void Clear()
        {
            Stage.Current.Logic.MonsterDamagedEvent -= OnDamaged;
        }

        void OnDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
        {
            // Damage from any other source, or with no metadata, is ignored.
            if (meta == null || meta.Source != DamageSource.JET)
                return;
            snipeCount++;

            CheckCondition();
            TriggerPartialConditionMetEvent();
        }

        public override void Unlock()
        {
            if (snipeCount >= totalHitReqCount)
                isUnlocked = true;
        }
		public override float GetCurrentProgress()
		{
			return 0;
		}
    }
}
