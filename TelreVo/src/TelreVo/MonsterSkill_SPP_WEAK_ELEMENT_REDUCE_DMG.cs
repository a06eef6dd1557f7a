/*
 * Reduces damage the monster takes from attackers whose element differs from the one it is weak
 * against, while the skill is active.
 */
using UnityEngine;

namespace TelreVo {
    public class MonsterSkill_SPP_WEAK_ELEMENT_REDUCE_DMG : MonsterSkill {
        // Configurable parameters
        private float damageMod;

        public override void Initialize(StageMonster monster) {
            base.Initialize(monster);

            var skillProps = Props.LevelProps[monster.skillLevel];
            // The param is a percent reduction: 30 gives a multiplier of 0.7.
            damageMod = 1f - skillProps.Params[0].GetFloat() / 100f;
        }

        public override float GetDamageModifier(StageCharacter attacker) {
            if (attacker == null) {
                return 1f;
            }

            bool active = IsActive && (attacker.ElementType != Monster.weakAgainstElement);
            return active ? damageMod : 1f;
        }
    }
}
