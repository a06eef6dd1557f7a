namespace TelreVo
{
    using System;
    using System.Collections.Generic;
    using TelreVo.Game.Shared;
    using UnityEngine;

    public class Skill_SPP_ATTACK_MULTIPLE : Skill
    {
        private StageMonster selectedMonster;

        /// <summary>
        /// Multiplier from the first parameter of the current rank; one attack's damage is
        /// multiplied by it rather than dealt as separate hits.
        /// </summary>
        private int count;

        private float delayTimer;
        private float delayToExit;

        private DamageMetadata meta;

        public Skill_SPP_ATTACK_MULTIPLE(SkillProperties props, int level)
            : base(props, level)
        {
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            // Once the exit delay is set, ticks only count it down and then deactivate, so at most
            // one hit lands per activation.
            if (delayToExit > 0f)
            {
                delayToExit -= dt;

                if (delayToExit <= 0f)
                    Deactivate();

                return;
            }

            if (delayTimer > 0f)
            {
                delayTimer -= dt;
                return;
            }

            // If the monster refuses damage, nothing is dealt, but the exit delay below still
            // starts, so the skill ends either way.
            var success = selectedMonster.TryEnableTakeDamage();

            if (success)
            {
                // The hero is allocated inactive and serves only to compute attack power and be
                // the damage source.
                var hero = CharacterPool.Instance.AllocateHero(SkillOwnerBlockId, CharacterRole.Main);
                hero.SetActive(false);

                var damage = hero.CalculateAttackPower(selectedMonster);
                // For example, attack power 120 with count 3 deals 360 in a single call.
                selectedMonster.OnDamage(hero, damage * count, selectedMonster.transform.position, meta);
                BoardVfx.Instance.cameraShake.Shake(50, 0.5f);
                PlayTargetVisual(Rank, selectedMonster);
            }

            delayToExit = 0.5f;
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            // Each activation gets a fresh id, tagging its damage as skill damage.
            meta = new DamageMetadata()
            {
                Id = Guid.NewGuid().ToString(),
                Source = DamageSource.SKILL
            };
            
            count = GetParam(Rank, 0).GetInt();
            Debug.Log("ATK Count: " + count);

            // Deactivating here keeps list[0] below from running on an empty list.
            if (Stage.Current.Monsters.Count == 0)
            {
                Deactivate();
                return;
            }

            //select highest hp monster
            var list = new List<StageMonster>(Stage.Current.Monsters);
            // Orders by health, highest first, so the healthiest monster is targeted.
            list.Sort((a, b) => (int)(b.Health - a.Health));
            this.selectedMonster = list[0];

            delayTimer = 0.5f;
        }

        protected override void Deactivate()
        {
            base.Deactivate();
        }
    }
}
