/*
 * Runs a timed skill that hits up to a set number of living monsters, one at a time in random
 * order, each for a percentage of a health value. ActivateFunction reads the rank parameters,
 * picks the targets, lifts them above the dark field, shuffles the firing order and tints the
 * background. TickFunction then steps through the shuffled targets, alternating an effect phase
 * and a damage phase spaced by DelayBetweenBlocks. After the last hit, a final delay restores
 * monster depth, clears the border and tint, and deactivates the skill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using Object = UnityEngine.Object;

namespace TelreVo
{
    /// <summary>
    /// This class represents massive special skill forms.
    /// </summary>
    public class Skill_SPP_ELEMENT_ATTACK : Skill
    {
        /// <summary>
        /// Seconds waited before each damage phase and before exiting; also the starting value of
        /// delayTimer.
        /// </summary>
        private const float DelayBetweenBlocks = 0.5f;

        private float damagePercent;
        private eElementTypeId element;
        private int count;
        /// <summary>
        /// Number of targets already damaged, so generated[completeCount] is always the next
        /// target.
        /// </summary>
        private int completeCount;
        private float delayTimer = DelayBetweenBlocks;
        /// <summary>
        /// When positive, TickFunction only counts it down and then finishes the skill; zero means
        /// targets remain.
        /// </summary>
        private float delayToExit;
        private DamageMetadata meta;
        /// <summary>
        /// True when the next step plays hit effects and false when it applies damage; both steps
        /// act on the same target.
        /// </summary>
        private bool isEffectPhase;
        private List<StageMonster> toDamage = new List<StageMonster>();
        /// <summary>
        /// Indices into toDamage in firing order.
        /// </summary>
        private List<int> generated = new List<int>();
        private float screenPosOffset;
        private float screenRotOffset;
        /// <summary>
        /// Border anchor sets indexed by Rank - 1, so ranks 1 to 3 are supported.
        /// </summary>
        private Anchor[][] screenAnchors;
        private bool isInitialized;

        public Skill_SPP_ELEMENT_ATTACK(SkillProperties props, int level)
            : base(props, level)
        {
        }

        private void Init()
        {
            // Later activations keep the offsets and anchors chosen on the first call.
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;

            var heroTemplate = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);
            screenAnchors = new Anchor[3][];
            // The second case repeats the default values, while the first uses no offset and fewer
            // anchors per rank, including none at rank 1.
            switch (heroTemplate.characterId.ToString())
            {
                case "CBS_CHAR_FOOD_HERO_014":
                    screenPosOffset = 0.0f;
                    screenRotOffset = 0.0f;
                    screenAnchors[0] = new Anchor[0];
                    screenAnchors[1] = new Anchor[] { Anchor.BotCenter };
                    screenAnchors[2] = new Anchor[] { Anchor.TopCenter, Anchor.BotCenter };
                    break;
                case "CBS_CHAR_CANDY_MONSTER_050":
                    screenPosOffset = 1.0f;
                    screenRotOffset = -90.0f;
                    screenAnchors[0] = new Anchor[] { Anchor.BotCenter };
                    screenAnchors[1] = new Anchor[] { Anchor.MidLeft, Anchor.MidRight };
                    screenAnchors[2] = new Anchor[] { Anchor.MidLeft, Anchor.MidRight, Anchor.TopCenter, Anchor.BotCenter };
                    break;
                default:
                    screenPosOffset = 1.0f;
                    screenRotOffset = -90.0f;
                    screenAnchors[0] = new Anchor[] { Anchor.BotCenter };
                    screenAnchors[1] = new Anchor[] { Anchor.MidLeft, Anchor.MidRight };
                    screenAnchors[2] = new Anchor[] { Anchor.MidLeft, Anchor.MidRight, Anchor.TopCenter, Anchor.BotCenter };
                    break;
            }
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            if (delayToExit > 0.0f)
            {
                delayToExit -= dt;
                if (delayToExit <= 0.0f)
                {
                    // Set array layer to normal.
                    for (var i = 0; i < toDamage.Count; ++i)
                    {
                        var monster = toDamage[i];
                        var anchorPosition = monster.offsetAnchor.transform.localPosition;
                        // Subtracts the same offset ActivateFunction added, so both expressions
                        // must stay identical for monsters to return to their original depth.
                        anchorPosition.z -= Hud.Instance.darkField.transform.localPosition.z + -20.0f;
                        monster.offsetAnchor.transform.localPosition = anchorPosition;
                    }

                    RemoveScreenBorderVisual();
                    TintBackground(Color.white);
                    Deactivate();
                }
                return;
            }

            if (delayTimer > 0.0f)
            {
                delayTimer -= dt;
                return;
            }

            // Reached only once delayTimer runs out; the effect phase leaves delayTimer at zero,
            // so the damage phase follows on the next tick without waiting.
            var index = generated[completeCount];
            var targetMonster = toDamage[index];
            if (isEffectPhase)
            {
                var visual = PlayTargetVisual(Rank, targetMonster);
                visual.particleSystem.Play();
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, targetMonster.Position + Vector3.forward * UIDepthDefinition.SkillScreenVfx, null, null);
                BoardVfx.Instance.cameraShake.Shake(100.0f, 0.5f);
                isEffectPhase = false;

                var heroTemplate = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);
                switch (heroTemplate.characterId.ToString())
                {
                    case "CBS_CHAR_CANDY_MONSTER_050":
                        AudioUtils.FireCustomEvent("CriticalAttackFire");
                        AudioUtils.FireCustomEvent("ChampagnePop01");
                        break;
                }


            }
            else
            {
                delayTimer = DelayBetweenBlocks;

                // Health divided by HealthPercent, scaled by damagePercent: with Health 300,
                // HealthPercent 0.6 and damagePercent 0.25, damage is 500 × 0.25 = 125.
                var damage = (targetMonster.Health / targetMonster.HealthPercent) * damagePercent;
                targetMonster.OnDamage((StageCharacter)null, damage, targetMonster.transform.position, meta);
                targetMonster.DisplayDamage((int)damage, true, 2.0f, 0, meta);
                isEffectPhase = true;

                completeCount++;
                // After the last target the exit delay takes over on later ticks, so no index past
                // the end of generated is read.
                if (completeCount >= generated.Count)
                {
                    delayToExit = DelayBetweenBlocks;
                }
            }
        }

        protected override void ActivateFunction()
        {
            Init();

            // A fresh id per activation tags every hit of this cast with the same metadata.
            meta = new DamageMetadata
            {
                Id = Guid.NewGuid().ToString(),
                Source = DamageSource.SKILL
            };

            toDamage.Clear();
            generated.Clear();
            base.ActivateFunction();
            
            element = GetParam(Rank, 0).GetEnum<eElementTypeId>("NULL");
            // Caps how many targets are picked; it is decremented after each add, so a value of 0
            // or less still selects the first living monster.
            count = GetParam(Rank, 1).GetInt();
            // The parameter is a whole percent, e.g. 25 becomes 0.25.
            damagePercent = (float)GetParam(Rank, 2).GetInt() / 100.0f;
            
            for (var i = 0; i < Stage.Current.Monsters.Count; ++i)
            {
                var monster = Stage.Current.Monsters[i];
                if (monster.IsDead)
                {
                    continue;
                }

                toDamage.Add(monster);

                // Set array layer to above darkfield.
                var anchorPosition = monster.offsetAnchor.transform.localPosition;
                // Raises each target's anchor depth by the dark field depth minus 20 so it draws
                // above the darkened field; TickFunction reverses this on exit.
                anchorPosition.z +=  Hud.Instance.darkField.transform.localPosition.z + -20.0f;
                monster.offsetAnchor.transform.localPosition = anchorPosition;

                --count;
                if (count <= 0)
                {
                    break;
                }
            }

            // No valid monsters
            if (toDamage.Count == 0)
            {
                // With no targets only the exit delay is set, so TickFunction goes straight to
                // cleanup without reading generated.
                RemoveScreenBorderVisual();
                delayToExit = DelayBetweenBlocks;
                return;
            }

            // Randomize firing order.
            var random = new System.Random();
            // Each pass draws until it finds an unused index, giving a permutation of 0 to Count -
            // 1; three targets might fire as 2, 0, 1.
            for (var i = 0; i < toDamage.Count; ++i)
            {
                int index;
                do
                {
                    index = random.Next(0, toDamage.Count);
                }
                while (generated.Exists(val => val == index));

                generated.Add(index);
            }

            // The element's integer value indexes the color table.
            TintBackground(GameConfig.Instance.elementColors[(int)element]);
            // Resets step state for this cast; the first target's effect phase comes after one
            // DelayBetweenBlocks.
            completeCount = 0;
            delayTimer = DelayBetweenBlocks;
            delayToExit = 0.0f;
            isEffectPhase = true;

            if (ActiveScreenVfx != null)
            {
                PlayScreenSideVisual(Rank, screenPosOffset, screenRotOffset, screenAnchors[Rank - 1]);
            }


            var heroTemplate = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);
            switch (heroTemplate.characterId.ToString())
            {
                case "CBS_CHAR_CANDY_MONSTER_050":
                    AudioUtils.FireCustomEvent("CriticalAttackFireLoop");
                    break;
            }
        }
    }
}
