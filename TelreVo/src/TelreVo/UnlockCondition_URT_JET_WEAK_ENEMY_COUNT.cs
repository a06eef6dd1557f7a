/*
 * Counts distinct attack groups that dealt damage with an element advantage over the damaged
 * monster, and unlocks when that count reaches the configured value. Damage events are filtered to
 * JET, CHARGEDJET, HERO and SNIPE sources that carry an attack group. Each qualifying group's hash
 * code is recorded once in history, and the length of history is the count.
 */
using System.Collections.Generic;

namespace TelreVo
{
    //"URT_JET_WEAK_ENEMY_COUNT"  ★연결명장pick마스터★
    public class UnlockCondition_URT_JET_WEAK_ENEMY_COUNT : UnlockCondition
    {
        private int reqCount;                                           //필요 조건 젯수
        private List<int> history = new List<int>();                //만족한 적 카운트에 대한 해시 코드

        public UnlockCondition_URT_JET_WEAK_ENEMY_COUNT()
        {
       
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqCount = int.Parse(var);

            Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamaged;
        }

        public override void Clear()
        {
            Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
            // Also empties history, so recorded groups do not carry past Clear.
            history.Clear();
        }

        void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
        {
            if (meta == null || meta.AttackGroup == null)
                return;

            if (meta.Source != DamageSource.JET &&
                meta.Source != DamageSource.CHARGEDJET &&
                meta.Source != DamageSource.HERO &&
                meta.Source != DamageSource.SNIPE)
                return;

            if (IsSuperiorAttack(meta.AttackGroup.ElementType(), monster.ElementType))
            {
                // Repeated hits from one attack group add a single entry, because membership is
                // checked by hash code. Two groups with equal hash codes would count once.
                if (history.Contains(meta.AttackGroup.GetHashCode()) == false)
                {
                    history.Add(meta.AttackGroup.GetHashCode());
                    CheckCondition();
                }
            }
        }

        public override void Unlock()
        { 
            if  (history.Count >= reqCount)
                isUnlocked = true;
        }

        /// <summary>
        /// Any positive bonus from the character data's element table counts as superior; zero or
        /// negative bonuses do not.
        /// </summary>
        bool IsSuperiorAttack(TelreVo.Game.Shared.eElementTypeId attackerElement, TelreVo.Game.Shared.eElementTypeId targetElement)
        {
            float bonusVal = GameData.Instance.CharacterData.GetElementAttackBonus(attackerElement, targetElement);
            return bonusVal > 0;
        }
    }
}
