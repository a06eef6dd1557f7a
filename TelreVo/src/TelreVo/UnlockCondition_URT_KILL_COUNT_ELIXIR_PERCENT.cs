/*
 * Unlocks when enough monsters are collected while enough of the stage play timer remains.
 * UnlockProps describes the two editor fields. The condition reads a remaining-time value and a
 * kill count from its values, counts each collection, and tests the timer only inside Unlock.
 */
using UnityEngine;

namespace TelreVo
{
    public class UnlockProps_URT_KILL_COUNT_ELIXIR_PERCENT : UnlockProperties
    {
        /// <summary>
        /// The editor restricts this field to 0 through 100.
        /// </summary>
        [EditorPercent("Remaining Elixir Percent", 0f, 100f)]
        public float RemainingElixirPercent { get; set; }
        [EditorInt("Kill Count", 1, int.MaxValue)]
        public int KillCount { get; set; }
    }

    //"URT_KILL_COUNT_ELIXIR_PERCENT"
    public class UnlockCondition_URT_KILL_COUNT_ELIXIR_PERCENT : UnlockCondition
    {
        private float reqTimePercent;            // 라운드 남은 시간 %
        private int reqKillCount;                // 최소 몬스터 kill count
        private int curKillCount;

        public UnlockCondition_URT_KILL_COUNT_ELIXIR_PERCENT()
        {
		}

        public override void OnCreate()
        {
            // Reset here so each creation starts from zero kills.
            curKillCount = 0;

            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqTimePercent = float.Parse(var);
            var = GetValue(1);
            if (string.IsNullOrEmpty(var) == false)
                reqKillCount = int.Parse(var);

            Stage.Current.Logic.MonsterCollectedEvent += OnKilled;
        }

        public override void Clear()
        {
            Stage.Current.Logic.MonsterCollectedEvent -= OnKilled;
        }

        void OnKilled(StageMonster monster, bool elementalAttack)
        {
            ++curKillCount;
            CheckCondition();
        }

        public override void Unlock()
        {
            if (curKillCount >= reqKillCount)
            {
                Timer elixirTimer = Stage.Current.PlayTimer;
                // The ratio TimeLeft/Duration is compared with reqTimePercent exactly as it was
                // parsed, with no scaling. A zero Duration leaves the condition locked.
                if (elixirTimer.Duration != 0 && (elixirTimer.TimeLeft / elixirTimer.Duration) >= reqTimePercent)
                    isUnlocked = true;
            }
        }
    }
}
