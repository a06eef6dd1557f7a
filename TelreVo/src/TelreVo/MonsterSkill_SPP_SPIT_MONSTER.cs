/*
 * Gives a boss a skill that, once activated, charges for one second and then spits out one monster
 * whose id, level and skill level come from the skill's level parameters. Activate arms the shared
 * timer and puts the skill in Charge. Each active Tick runs the current state: Charge counts the
 * timer down and shakes the boss, and Spit makes one spawn attempt before the skill deactivates.
 * SpawnMonster walks the board's slots in shuffled order and hands the first free slot to the slot
 * overload. That overload takes a monster from the pool, adds it to the stage at that slot, starts
 * it at the boss's position and calls BitchSlap toward the slot.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// For the boss to use on spawning other monsters.
    /// </summary>
    public class MonsterSkill_SPP_SPIT_MONSTER : MonsterSkill
    {
        private enum State
        {
            Charge,
            Spit,
        }
        #region Private Members

        private State state;
        private Timer timer;

        private eCharacterId monsterId;
        private int monsterLevel;
        private int monsterSkillLevel;

        #endregion

        public MonsterSkill_SPP_SPIT_MONSTER()
            : base()
        {
        }

        public override void OnCreate(StageMonster monster, SkillProperties props, int level)
        {
            base.OnCreate(monster, props, level);
            // The row is chosen by the owning monster's skillLevel, not by the level argument
            // passed in.
            SkillLevelProperties levelProps = Props.LevelProps[monster.skillLevel];

            // GetEnum receives "NULL" as its fallback name.
            monsterId = levelProps.Params[0].GetEnum<eCharacterId>("NULL");
            monsterLevel = levelProps.Params[1].GetInt();
            monsterSkillLevel = levelProps.Params[2].GetInt();

            state = State.Charge;
        }

        public override void Activate()
        {
            base.Activate();

            // Charge lasts until the dt values fed to the timer add up to one second.
            timer.Set(1f);
            state = State.Charge;
        }

        public override void Tick(float dt)
        {
            if (!IsActive)
            {
                return;
            }

            switch (state)
            {
                case State.Charge:
                    TickCharge(dt);
                    break;

                case State.Spit:
                    TickSpit(dt);
                    break;
            }
        }

        void TickCharge(float dt)
        {
            timer.Update(dt);
            if (timer.IsFinished)
            {
                state = State.Spit;
            }
            // The shake is set on every charge tick, including the tick that switches to Spit.
            Monster.shakeRange = 5f;
        }

        void TickSpit(float dt)
        {
            // Spit lasts a single tick: one spawn attempt, then the skill deactivates and returns
            // to Charge so the next Activate starts clean.
            SpawnMonster();
            IsActive = false;
            state = State.Charge;
        }

        void SpawnMonster()
        {
            Stage stage = Stage.Current;
            Board board = stage.Board;

            StageUtils.GetShuffledIndices(stage, 0, ref tmpIndices);
            HexCoord bossHC = HexUtils.WorldToHex(Monster.Position);

            for (int i = 0; i < tmpIndices.Length; i++)
            {
                Slot slot = board.Slots[tmpIndices[i]];
                // Skips missing slots, locked slots, slots within radius 1 of the boss's hex and
                // slots claimed by monster movement.
                if (null == slot || slot.isLocked || HexUtils.IsInRadius(bossHC, 1, slot.hc) || slot.IsOccupiedByMonsterMovement)
                {
                    continue;
                }

                StageMonster existingMonster = Stage.Current.Logic.FindMonsterByHexCoord(slot.hc, null);
                if (null != existingMonster)
                {
                    continue;
                }

                // Only the first slot that passes every check gets a monster, so each spit spawns
                // at most one; if no slot qualifies, nothing spawns.
                SpawnMonster(slot);
                return;
            }
        }

        void SpawnMonster(Slot slot)
        {
            StageMonster newMonster = CharacterPool.Instance.AllocateMonster(monsterId,
                                                                          monsterLevel,
                                                                          monsterSkillLevel,
                                                                          false);

            // If the pool returns no monster, nothing is placed, but TickSpit still deactivates
            // the skill.
            if (null == newMonster)
            {
                return;
            }

            newMonster.Radius = 0;
            newMonster.Skill.IsDisabled = false;

            newMonster.healthBar.gameObject.SetActive(true);
            newMonster.CachedTransform.parent = CharacterPool.Instance.monsterTemplatesParentTransform;
            newMonster.CachedTransform.localPosition = Vector3.zero;

            Stage.Current.AddMonster(slot, newMonster, true, false);
            newMonster.SpawnInBoard(true);
            newMonster.OnBoardReady();

            // The monster is registered at the slot but is visually moved to the boss, so
            // BitchSlap toward slot.hc appears to carry it out of the boss.
            newMonster.Position = Monster.Position;
            newMonster.PlayIdleAnim(false);
            newMonster.BitchSlap(0, null, slot.hc);

            AudioUtils.FireCustomEvent("MPEnemySpawn00");
            AudioUtils.FireCustomEvent("TutorialCharFlies02");
        }
    }
}
