/*
 * Strikes up to a set number of monsters one after another, highest health first. Each 0.5 second
 * step damages the next target by a health-derived amount, plays its visual, and detonates a
 * circular area of board blocks around the slot under it. Activation reads count, radius and
 * damage percent from rank params 1 to 3, builds shared damage metadata, and picks targets whose
 * board slot exists and isn't locked. After the last target, or at once when none qualify, the
 * skill deactivates half a second later.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo
{
    public class Skill_SPP_ELEMENT_AOE_ATTACK : Skill
    {
        private const float DelayBetweenBlocks = 0.5f;
        private const string SpecialReuseCharacter = "CBS_CHAR_CANDY_MONSTER_007";
        private int count;
        private int completeCount;
        private int radius; // Monster target radius
        private float dmgPercent; // Current monster percent of damage;

        private float delayToExit;
        private float delayTimer = DelayBetweenBlocks;

        private DamageMetadata meta;
        private List<Slot> targetSlots = new List<Slot>();
        private List<StageMonster> targetMonster = new List<StageMonster>();

        /// <summary>
        /// Ensures SpecialHandling's visual reload runs at most once per skill instance.
        /// </summary>
        private bool specialHandlingChecked = false;

        public Skill_SPP_ELEMENT_AOE_ATTACK(SkillProperties props, int level)
           : base(props, level)
        {
        }

        /// <summary>
        /// When the owner's main hero isn't SpecialReuseCharacter, reloads this skill's visuals
        /// from a fixed skill id parsed by name.
        /// </summary>
        private void SpecialHandling()
        {
            if (specialHandlingChecked)
            {
                return;
            }
            specialHandlingChecked = true;
            StageHero heroTemplate = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);
            if (heroTemplate.characterId.ToString() == SpecialReuseCharacter)
            {
                return;
            }

            eSkillId skillId = (eSkillId)System.Enum.Parse(typeof(eSkillId), "SBS_SKILL00_CHAR_CANDY_MONSTER_007");
            SpecialReloadVisual(skillId);
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);
            if (delayToExit > 0)
            {
                delayToExit -= dt;
                if (delayToExit <= 0)
                {
                    Deactivate();
                }

                return;
            }
            else if (delayTimer > 0)
            {
                delayTimer -= dt;
                return;
            }

            delayTimer = DelayBetweenBlocks;

            if (targetMonster.Count > completeCount)
            {
                StageMonster target = targetMonster[completeCount];
                // The damage is Health divided by HealthPercent, times dmgPercent. For example,
                // Health 400, HealthPercent 0.5 and dmgPercent 0.3 give 800 × 0.3 = 240.
                target.OnDamage(null, (target.Health / target.HealthPercent) * dmgPercent, Vector3.zero, meta);
                PlayTargetVisual(Rank, target);
            }

            // The circle detonation runs on every step, using the freshly reset 0.5 second timer
            // as its delay.
            BombDetonator detonator = new BombDetonator();
            detonator.pattern = BlockDetonator.Pattern.Circle;
            detonator.radius = radius;
            detonator.Detonate(targetSlots[completeCount], delayTimer);

            completeCount++;

            StageHero hero = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);
            // Extra hit sounds play only for one specific owner hero.
            switch (hero.characterId.ToString())
            {
                case "CBS_CHAR_FOOD_HERO_064":
                    {
                        // Sfx
                        AudioUtils.FireCustomEvent("CriticalAttackLight");
                        AudioUtils.FireCustomEvent("EnemyOnHit");
                    }
                    break;
            }

            // After the last slot, the half-second exit delay takes over the following ticks.
            if (completeCount >= targetSlots.Count)
            {
                delayToExit = DelayBetweenBlocks;
            }
        }

        protected override void ActivateFunction()
        {
            SpecialHandling();
            targetSlots.Clear();
            targetMonster.Clear();
            base.ActivateFunction();
            count = GetParam(Rank, 1).GetInt();
            radius = GetParam(Rank, 2).GetInt();
            dmgPercent = GetParam(Rank, 3).GetInt() / 100f;
            // One metadata object, with a new unique Id and an empty attack group, is shared by
            // every hit of this activation.
            meta = new DamageMetadata
            {
                Id = System.Guid.NewGuid().ToString(),
                Source = DamageSource.SKILL,
            };
            meta.AttackGroup = new Group();

            List<StageMonster> monsters = new List<StageMonster>(Stage.Current.Monsters);
            // Sorts by descending Health. The difference is truncated to int, so monsters less
            // than one health point apart compare as equal.
            monsters.Sort(
                delegate (StageMonster sm1, StageMonster sm2)
                {
                    return (int)(sm2.Health - sm1.Health);
                }
            );

            for (int i = 0; i < monsters.Count; i++)
            {
                StageMonster monster = monsters[i];
                // A monster with no board slot under it, or on a locked slot, is skipped, and the
                // next in health order is tried.
                Slot s = Stage.Current.Board.FindSlot(monster.Position);
                if (s == null || s.isLocked)
                {
                    continue; // sorry chap, nothing cannot be done.
                }
                targetMonster.Add(monster);
                targetSlots.Add(s);

                if (targetSlots.Count >= count)
                {
                    break;
                }
            }

            // With no target, the tick only counts down the exit, so targetSlots is never indexed.
            if (targetSlots.Count == 0)
            {
                delayToExit = 0.5f; // quick exit.
                return;
            }

            completeCount = 0;
            delayToExit = 0f;
        }
    }
}
