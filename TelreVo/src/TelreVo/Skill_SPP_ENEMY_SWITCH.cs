/*
 * Temporarily turns the weakest ordinary stage monsters into another character, then turns them
 * back after a set number of match jets. ReplaceMonsters picks targets by ascending HealthPercent
 * and skips bosses and mid-bosses. SpawnMonster saves each target's identity, skill, trigger,
 * movement, max health, face and element in a MonsterHolder, then overwrites them from a cached
 * template. OnMatchGroupsJet counts jets down, after which Deactivate unsubscribes and
 * RevertMonsters restores the saved fields, keeping the health percentage across both swaps. If
 * nothing was switched, the skill ends at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_ENEMY_SWITCH : Skill
    {
        /// <summary>
        /// Holds the fields SpawnMonster overwrites so RevertMonsters can put them back; monster is
        /// the live object being switched.
        /// </summary>
        private class MonsterHolder
        {
            public StageMonster monster;
            public eCharacterId charId;
            public Sprite face;
            public float maxHealth;
            public MonsterSkill skill;
            public SkillTrigger trigger;
            public MonsterMovement movement;
            public eElementTypeId elementType;
        }

        List<MonsterHolder> monsters = new List<MonsterHolder>();
        List<StageMonster> originalMonsters = new List<StageMonster>();
        List<StageMonster> replacingMonsters = new List<StageMonster>();
        /// <summary>
        /// Rank parameters 0 to 2 give the jets left before the switch ends, the character to
        /// switch into (NULL means none) and the most monsters to switch.
        /// </summary>
        int jetCount;
        eCharacterId switchCharId;
        int enemyCount;

        public Skill_SPP_ENEMY_SWITCH(SkillProperties props, int level) : base(props, level) { }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            jetCount = GetParam(Rank, 0).GetInt();
            switchCharId = GetParam(Rank, 1).GetEnum<eCharacterId>("NULL");
            enemyCount = GetParam(Rank, 2).GetInt();
            
            originalMonsters.Clear();
            replacingMonsters.Clear();
            monsters.Clear();

            if (switchCharId != eCharacterId.NULL)
                ReplaceMonsters();

            // Nothing was switched, because the id was NULL or no ordinary monster was found, so
            // there is nothing to revert later.
            if (monsters.Count <= 0)
            {
                Deactivate();
                return;
            }
            
            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Logic.IsBlockMatchingEnabled = true;
            Hud.Instance.darkField.gameObject.SetActive(false);
            Stage.Current.Logic.SetPauseStageTimer(false);

            Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
        }

        void OnMatchGroupsJet(List<Group> groups)
        {
            // Auto-match jets are ignored. Every other event costs one jet however many groups it
            // holds: a jetCount of 3 ends the switch on the third, and zero or less ends it on the
            // first. Only groups[0] is read, so the list must not be empty.
            if (groups[0].isAutoMatch)
                return;
            
            --jetCount;
            if (jetCount <= 0)
                Deactivate();
        }

        protected override void Deactivate()
        {
            // Unsubscribed first so no later jet event reaches this skill.
            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
            
            RevertMonsters();

            base.Deactivate();
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);
        }

        void ReplaceMonsters()
        {
            var stageMonsters = new List<StageMonster>(Stage.Current.Monsters);
            // Sorts lowest HealthPercent first. The difference is scaled by 100 and truncated to
            // int, so monsters closer than 0.01 sort as equal: 0.305 against 0.300 gives (int)0.5,
            // which is 0.
            Comparison<StageMonster> comparison = (a, b) => (int)((a.HealthPercent - b.HealthPercent) * 100);
            stageMonsters.Sort(comparison);

            for (var i = 0; i < stageMonsters.Count; ++i)
            {
                if (stageMonsters[i].isBoss == true || stageMonsters[i].IsMidBoss == true )
                    continue;

                SpawnMonster(stageMonsters[i]);
                PlayTargetVisual(Rank, stageMonsters[i]);

                // The limit is checked after each spawn, so an enemyCount of zero or less still
                // switches one monster.
                if (monsters.Count >= enemyCount)
                    break;
            }
        }

        void SpawnMonster(StageMonster monster)
        {
            // The key combines the new id, level, skill level and boss flag, so monsters that
            // share these values reuse one template across activations.
            var hash = 17;
            hash = hash * 23 + switchCharId.GetHashCode();
            hash = hash * 23 + monster.level.GetHashCode();
            hash = hash * 23 + monster.skillLevel.GetHashCode();
            hash = hash * 23 + monster.isBoss.GetHashCode();

            var templates = CharacterPool.Instance.monsterTemplates;
            StageCharacter template = null;
            if (templates.TryGetValue(hash, out template) == false)
            {
                template = LoadCharacterTemplate(
                    CharacterPool.Instance.baseMonsterTemplate, 
                    switchCharId, 
                    monster.level,
                    monster.skillLevel,
                    monster.isBoss, 
                    CharacterPool.Instance.monsterTemplatesParentTransform,
                    CharacterRole.None,
                    BlockId.NULL
                    );
                templates.Add(hash, template);
            }

            // Initialize.
            var monsterHolder = new MonsterHolder();
            
            monsterHolder.monster = monster;
            monsterHolder.face = monster.face.sprite;
            monsterHolder.charId = monster.characterId;
            monsterHolder.maxHealth = monster.maxHealth;
            monsterHolder.skill = monster.Skill;
            monsterHolder.trigger = monster.skillTrigger;
            monsterHolder.movement = monster.movement;
            monsterHolder.elementType = monster.ElementType;
            
            
            // Taken before anything changes, so the health fraction carries over to the new max:
            // 0.4 of a template health of 500 gives 200.
            var recoveredHealth = template.Health * monster.HealthPercent;

            if(monster.Skill != null)
                monster.Skill.Reset();

            monster.characterId = switchCharId;
            monster.OnAllocate(monster);
            
            // Built from the template's properties but with the monster's own skill level. The
            // trigger wraps the new skill, so the skill must be created first.
            monster.Skill = MonsterSkill.Create(monster, template.CharProps.enemySkillId, monster.skillLevel);
            monster.skillTrigger = SkillTrigger.Create(template.CharProps.skillTriggerType, template.CharProps.skillTriggerParam0, template.CharProps.skillTriggerReqLevel, monster.Skill);
            monster.movement = MonsterMovement.Create(monster, template.CharProps.movementSkillId, monster.skillLevel);

            // Called with the new max while maxHealth still holds the old value.
            monster.UpdateRecoveredHealthPercentWithNewMaxHealth(template.Health);
            monster.maxHealth = template.Health;
            // The third argument is 100 for mid-bosses and 150 otherwise, the same choice
            // RevertMonsters makes.
            monster.healthBar.Initialize (
                template.Health, 
                false, 
                monster.IsMidBoss ? 100 : 150, 
                monster.ElementType, 
                monster.face.transform,
                true);
            monster.healthBar.SetHealth(recoveredHealth);
            monster.Health = recoveredHealth;
            
            monster.face.sprite = template.face.sprite;
            monster.face.color = Color.white;

            monsters.Add(monsterHolder);
        }

        /// <summary>
        /// Makes a hidden copy of the base template, loaded as the given character; only its
        /// properties, health and face are read.
        /// </summary>
        StageCharacter LoadCharacterTemplate(StageCharacter baseTemplate, eCharacterId characterId, int level, int skillLevel, bool isBoss, Transform parentTransform, CharacterRole role, BlockId blockId)
        {
            // A NULL kind yields no template.
            if (characterId == eCharacterId.NULL)
                return null;

            var newCharacter = MonoBehaviour.Instantiate(baseTemplate) as StageCharacter;
            
            newCharacter.transform.parent = parentTransform;
            newCharacter.Load(characterId, level, skillLevel, isBoss, role, blockId);
            newCharacter.gameObject.SetActive(false);
            
            return newCharacter;
        }
        
        /// <summary>
        /// Health is rebuilt from the saved max and the current HealthPercent, so damage taken
        /// while switched carries over: a saved max of 1000 at 30% comes back as 300. The list is
        /// cleared at the end, so a second call does nothing.
        /// </summary>
        void RevertMonsters()
        {
            for (var i = 0; i < monsters.Count; ++i)
            {
                var holder = monsters[i];

                var recoveredHealth = holder.maxHealth * holder.monster.HealthPercent;

                holder.monster.characterId = holder.charId;
                holder.monster.OnAllocate(holder.monster);
                
                holder.monster.face.sprite = holder.face;
                holder.monster.face.color = Color.white;

                // Original skill, trigger and movement are always put back; the current skill is
                // reset first when present.
                if (holder.monster.Skill != null)
                {
                    holder.monster.Skill.Reset();
                }
                holder.monster.Skill = holder.skill;

                holder.monster.skillTrigger = holder.trigger;

                holder.monster.movement = holder.movement;

                holder.monster.maxHealth = holder.maxHealth;
                holder.monster.healthBar.Initialize(
                    holder.maxHealth,
                    false,
                    holder.monster.IsMidBoss ? 100 : 150,
                    holder.elementType,
                    holder.monster.face.transform,
                    true);
                holder.monster.healthBar.SetHealth(recoveredHealth);
                holder.monster.Health = recoveredHealth;

                PlayTargetVisual(Rank, holder.monster);
                holder.monster = null;
            }

            monsters.Clear();
        }
    }
}
