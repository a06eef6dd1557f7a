/*
 * Freezes the highest-health monsters for a while and has the skill owner's hero hit them once,
 * with damage set as a percentage of the strongest target's health. ActivateFunction picks and
 * freezes the targets, adding duration to monsters already frozen, and TickFunction waits
 * DelayBetweenBlocks, spawns and scales the hero, attacks once and then exits. The freeze records
 * in deactiveDur are not cleared when the skill exits: stage time events count them down and
 * monster damage events release them when a monster dies. Both handlers are subscribed in the
 * constructor and removed in Shutdown.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class Skill_SPP_MOVE_STOP_DMG : Skill
    {
        /// <summary>
        /// Wait before the hero attack; this is only reset after an attack, so later activations
        /// start with the same delay.
        /// </summary>
        const float DelayBetweenBlocks = 1.5f;
        float delayTimer = DelayBetweenBlocks;


        int count;


        float delayToExit;
        float dmgPercent;

        /// <summary>
        /// One freeze record per monster, shared across activations.
        /// </summary>
        List<DeactiveDuration> deactiveDur = new List<DeactiveDuration>();
        float elixirDuration;  

        Group attackGrp;

        List<StageCharacter> target = new List<StageCharacter>();

        bool specialHandlingChecked;
        public Skill_SPP_MOVE_STOP_DMG(SkillProperties props, int level) : base(props, level) 
        {
            Stage.Current.Logic.StageTimeChangedEvent += OnStageTimeChangeEvent;
            Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamaged;
        }
        public override void Shutdown()
        {
            base.Shutdown();
            Stage.Current.Logic.StageTimeChangedEvent -= OnStageTimeChangeEvent;
            Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
        }
        void OnStageTimeChangeEvent(float value)
        {
            // Freeze time does not run down while skill mode is on.
            if (SkillBar.IsInSkillMode)
            {
                return;
            }
            // Returns after releasing the first entry that expired or was unfrozen elsewhere, so
            // entries at lower indices are not counted down in that call.
            for (int i = deactiveDur.Count - 1; i >= 0; i--)
            {
                deactiveDur[i].duration -= value;
                if (deactiveDur[i].duration <= 0 || (deactiveDur[i].monster != null && !deactiveDur[i].monster.Frozen))
                {
                    if (deactiveDur[i].monster != null)
                    {
                        deactiveDur[i].monster.MovementDisabled = false;
                        deactiveDur[i].monster.SetMovementActive(true);
                        deactiveDur[i].monster.Freeze(false);
                    }
                    if (deactiveDur[i].vfx != null)
                    {
                        deactiveDur[i].vfx.GetComponent<OnParticleEndDelete>().ManualRelease();
                    }
                    deactiveDur.RemoveAt(i);
                    return;
                }
            }

        }
        void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
        {
            // Acts only when a tracked monster's health has reached zero or below.
            if (deactiveDur.Count == 0 || monster.Health > 0)
            {
                return;
            }
            for (int i = deactiveDur.Count - 1; i >= 0; i--)
            {
                if (monster == deactiveDur[i].monster)
                {
                    deactiveDur[i].monster.MovementDisabled = false;
                    deactiveDur[i].monster.Freeze(false);
                    if (deactiveDur[i].vfx != null)
                    {
                        deactiveDur[i].vfx.GetComponent<OnParticleEndDelete>().ManualRelease();
                    }
                    deactiveDur.RemoveAt(i);
                }
            }

            // Plays an extra sound only when the owner's main hero template has the one character
            // id checked here.
            if (CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main).characterId == eCharacterId.CBS_CHAR_FOOD_HERO_004)
            {
                AudioUtils.FireCustomEvent("LockBlockSpawn0");
            }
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

            if (delayTimer > 0)
            {
                delayTimer -= dt;
                return;
            }


            delayTimer = DelayBetweenBlocks;

            // ActivateFunction sets an exit countdown when there are no targets, so the attack
            // runs only with at least one target.
            StageHero mainHero = Stage.Current.AddHero(SkillOwnerBlockId, CharacterRole.Main);
            if (mainHero != null)
            {
                SetGroup(mainHero);
                mainHero.Initialize(null);
                mainHero.SetAttackParameters(0, 1, 0, 0, null);
                mainHero.Attack(target, attackGrp, false);
                mainHero.transform.position = HexUtils.HexToWorld(3, 3);
                mainHero.transform.localScale = new Vector3(2, 2, 1);
                // target[0] is the highest-health target, so, for example, 800 health with
                // dmgPercent 0.25 gives an attack power of 200.
                mainHero.AttackPower = target[0].Health * dmgPercent;

                // The face is moved under a new child scaled 3 by 3, on top of the hero's own 2 by
                // 2 scale.
                Transform tr = new GameObject().transform;
                tr.parent = mainHero.transform;
                tr.localPosition = Vector3.zero;
                tr.localScale = Vector3.one;
                mainHero.face.transform.parent = tr;
                tr.localScale = new Vector3(3,3,1);

                mainHero.additionalAttackAudio = "SuperBlockAttackHit";
                
            }
            // A single attack per activation; the skill exits half a second after it.
            delayToExit = 0.5f;
        }

        void SetGroup(StageHero main)
        {
            attackGrp = new Group();
            attackGrp.id = SkillOwnerBlockId;
            attackGrp.SquadLeader = main;
            attackGrp.Targets = target;
            attackGrp.SubSpawnLocation = new HexCoord(3, 3);
            attackGrp.AllowMultipleTargetAttack = true;
        }

        protected override void ActivateFunction()
        {
            Hud.Instance.darkField.gameObject.SetActive(false);
            target.Clear();
            base.ActivateFunction();
            elixirDuration = GetParam(Rank, 0).GetFloat();
            count = GetParam(Rank, 1).GetInt();
            // The integer percent is turned into a fraction, so 25 becomes 0.25.
            dmgPercent = GetParam(Rank, 2).GetInt() / 100f;
            
            
            List<StageMonster> monsters = new List<StageMonster>(Stage.Current.Monsters);
            monsters.Sort((a, b) =>
            {
                // The health difference is cast to int, so monsters less than one point apart
                // compare equal.
                return (int)(b.Health - a.Health);
            });


            for (int i = 0; i < monsters.Count; i++)
            {
                StageMonster monster = monsters[i];
                // A monster already frozen by an earlier activation keeps its record and effect,
                // and only gets more duration.
                DeactiveDuration dd = deactiveDur.Find(a => a.monster == monster);
                if (dd == null)
                {
                    dd = new DeactiveDuration();
                    dd.monster = monster;
                    dd.vfx = PlayTargetVisual(Rank, monster);
                    dd.vfx.transform.parent = monster.transform;

                    Vector3 scale = monster.transform.localScale;

                    // Boss effects are tripled in x and y on top of the monster's own scale.
                    if (monster.isBoss)
                    {
                        scale.x *= 3;
                        scale.y *= 3;
                    }
                    dd.vfx.transform.localScale = scale;

                    dd.vfx.particleSystem.Play();

                    monster.MovementDisabled = true;
                    monster.SetMovementActive(false);
                    monster.Freeze(true);
                    monster.BitchSlapEnabled = true;
                    deactiveDur.Add(dd);
                }

                // Durations stack, so a monster with 2 seconds left gets 7 seconds from an
                // elixirDuration of 5.
                dd.duration += elixirDuration;     
                target.Add(monster);

                // The check comes after adding, so at least one monster is targeted even when
                // count is zero or less.
                if (target.Count >= count)
                {
                    break;
                }
            }

            if (target.Count == 0)
            {
                delayToExit = 0.5f;
            }
            else
            {
                delayToExit = 0;
            }
        }
        /// <summary>
        /// Freeze record for one monster: its remaining time and the effect released when the
        /// freeze ends.
        /// </summary>
        class DeactiveDuration
        {
            public StageMonster monster;
            public float duration;
            public GameObject vfx;
        }
    }

}
