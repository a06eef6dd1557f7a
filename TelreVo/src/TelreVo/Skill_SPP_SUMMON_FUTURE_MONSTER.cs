/*
 * A timed skill that temporarily swaps the owner's main hero on the board for a character the
 * player does not hold in inventory, then restores the original. Activation picks and loads the
 * replacement once, hides the dark field, sets the screen effect's icon to the replacement's face
 * and queues sounds. TickFunction then runs its phases in order: the intro countdown plays the
 * fall visual, a short countdown swaps the hero and turns board input, matching and the stage
 * timer back on, the skill duration runs out, and a final delay calls Deactivate, which puts the
 * original template back.
 */
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using System.Collections.Generic;


namespace TelreVo
{
    public class Skill_SPP_SUMMON_FUTURE_MONSTER : Skill
    {
        /// <summary>
        /// Captured while the replacement is built, before any swap, so Deactivate can restore it.
        /// </summary>
        private StageCharacter originalHeroTemplate;
        private StageCharacter summonHeroTemplate;
        
        /// <summary>
        /// Phase timers, each counted down by dt in TickFunction; a later phase counts only once
        /// every earlier one has reached zero or below.
        /// </summary>
        private float duration;
        private float delayTimer;
        private float introTimer;
        private float vfxTimer;

        public Skill_SPP_SUMMON_FUTURE_MONSTER(SkillProperties props, int level) : base(props, level)
        {
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();
            
            // Read as an integer from the first parameter of the current rank and counted down in
            // the same units as dt.
            duration = GetParam(Rank, 0).GetInt();
            delayTimer = 0.5f;
            introTimer = 3f;
            vfxTimer = 0.5f;
            
            //select a undiscovered character from the pool
            if(summonHeroTemplate == null)
            {
                // Chosen only on the first activation of this instance; later activations reuse
                // both this character and the stored originalHeroTemplate.
                summonHeroTemplate = GetRandomUndiscoveredCharacter();
            }
            
            //hide darkfield
            Hud.Instance.darkField.gameObject.SetActive(false);
            
            //set the sprite
            var charIcon = ActiveScreenVfx.GetComponent<SpawnCharacterIcon>().character.GetComponent<UICharacterIcon>();
            // Must run after the selection above, because it reads the replacement's face sprite.
            charIcon.sprite.sprite = summonHeroTemplate.face.sprite;
            
            
            //sound
            AudioUtils.FireCustomEvent("MPSkillComboLevelUp");
            AudioUtils.FireCustomEvent("TutorialTextZoom", 0.5f);
            AudioUtils.FireCustomEvent("MPFriendSkillActivate", 1.0f);
            AudioUtils.FireCustomEvent("TutorialCharFlies00", 2.0f);
        }

        protected override void Deactivate()
        {
            ReplaceHero(originalHeroTemplate);
            base.Deactivate(); 
        }


        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            // The else-if chain means only one timer counts down per tick. For example, with dt
            // 0.1 the intro takes about 30 ticks, and the vfx phase about 5 more.
            if(introTimer > 0f)
            {
                introTimer -= dt;
                
                if(introTimer <= 0f)
                {
                    PlayVisualOnly(summonHeroTemplate);
                }
            }
            
            else if(vfxTimer > 0f)
            {
                vfxTimer -= dt;
                if(vfxTimer <= 0f)
                {
                    // No fall visual here, because PlayVisualOnly already played it when the intro
                    // ended.
                    ReplaceHero(summonHeroTemplate, false);
                    // Board input, block matching and the stage timer are turned back on only at
                    // the moment of the swap.
                    Stage.Current.Board.InputEnabled = true;
                    Stage.Current.Logic.IsBlockMatchingEnabled = true;

                    Stage.Current.Logic.SetPauseStageTimer(false);
                }
            }
            
            else if(duration > 0)
            {
                duration -= dt;
            }
            else if(delayTimer > 0f)
            {
                delayTimer -= dt;
                
                //skill is done!
                if(delayTimer <= 0f)
                {
                    // Deactivate calls ReplaceHero with the original template, using the default
                    // fall visual.
                    Deactivate();
                }
            }
        }
        
        /// <summary>
        /// Collects every id except NULL, except those in the combined gacha list and except those
        /// already in inventory. It picks one uniformly and falls back to CBS_CHAR_FOOD_HERO_001
        /// when none are left.
        /// </summary>
        private StageCharacter GetRandomUndiscoveredCharacter()
        {
            var undiscoveredCharacter = new List<eCharacterId>();
            
            //characters to exclude
            eCharacterId charId;
            var exclusionChars = GachaHelper.GetCombinedGachaList(Player.Instance.UserState.Dto,Player.Instance.UserState.Progression, GameData.Instance.CharacterData, GameData.Instance.ProgressionData);
            for(int i = 0; i < (int)eCharacterId.COUNT; ++i)
            {
                charId = (eCharacterId)i;
                
                if(charId == eCharacterId.NULL)
                    continue;
                
                if(exclusionChars.Contains(charId))
                {
                    // Each id is visited once, so removing a match only shortens the lookups for
                    // later ids.
                    exclusionChars.Remove(charId);
                    continue;
                }
                
                if(!Player.Instance.UserState.Dto.Inventory.Characters.Exists(dto => dto.Id == charId))
                {
                    undiscoveredCharacter.Add(charId);
                }
            }
            
            var selectedCharId = eCharacterId.CBS_CHAR_FOOD_HERO_001;
            
            if(undiscoveredCharacter.Count > 0)
            {
                // The integer Random.Range excludes its maximum, so with 4 candidates r is 0 to 3.
                int r = Random.Range(0, undiscoveredCharacter.Count);
                selectedCharId = (eCharacterId)undiscoveredCharacter[r];
            }
            
            
            // Set only while the current template is fetched and the new one is loaded, then reset
            // to NULL.
            CharacterPool.Instance.skillExclusionCharacter = selectedCharId;
            originalHeroTemplate = CharacterPool.Instance.GetHeroTemplate(this.SkillOwnerBlockId, CharacterRole.Main);
            
            StageCharacter stageChar = Object.Instantiate(CharacterPool.Instance.baseHeroTemplate) as StageCharacter;
            stageChar.transform.parent = CharacterPool.Instance.heroTemplatesParentTransform;
            
            // The replacement takes the original's level and skill level, in the Main role, for
            // the owner's block id.
            stageChar.Load(selectedCharId, originalHeroTemplate.level, originalHeroTemplate.skillLevel, false, CharacterRole.Main, SkillOwnerBlockId);
                        
            stageChar.gameObject.SetActive(false);
            CharacterPool.Instance.skillExclusionCharacter = eCharacterId.NULL;

            return stageChar;
        }
        
        /// <summary>
        /// Writes stageChar into entry 0 of the owner's template list. It then reinitializes every
        /// HeroBlock with the owner's id in an unlocked slot, after removing its old hero from the
        /// stage. Sounds play only if at least one block changed.
        /// </summary>
        private void ReplaceHero(StageCharacter stageChar, bool playVisual = true)
        {
            CharacterPool.Instance.heroTemplates[this.SkillOwnerBlockId][0] = stageChar;
            
            var isReplaced = false;
            
            // switch to the new heroTemplate
            foreach (var slot in Stage.Current.Board.Slots)
            {	
                if (slot == null || slot.isLocked)
                    continue;
                
                var oldBlock = slot.block;
                if (oldBlock == null || oldBlock.Id != this.SkillOwnerBlockId)
                    continue;
                
                // cast it to Hero
                var hero = oldBlock as HeroBlock;
                if (hero == null)
                    continue;
                
                if(playVisual)
                {
                    PlayCharFallVisual(stageChar, hero.Position, Rank);
                }
                
                Stage.Current.RemoveHero(hero.Hero);
                hero.Initialize(hero.Id, hero.Props);
                hero.Hero.transform.localScale = Vector3.one;
                
                isReplaced = true;
            }
            
            if(isReplaced)
            {
                AudioUtils.FireCustomEvent("MPSkillComboLevelUp");
                AudioUtils.FireCustomEvent("BlockTapDark");
            }
        }
        
        /// <summary>
        /// Uses the same slot filter as ReplaceHero but only plays the fall visual and leaves the
        /// blocks unchanged.
        /// </summary>
        private void PlayVisualOnly(StageCharacter stageChar)
        {
            foreach (var slot in Stage.Current.Board.Slots)
            {	
                if (slot == null || slot.isLocked)
                    continue;
                
                var oldBlock = slot.block;
                if (oldBlock == null || oldBlock.Id != this.SkillOwnerBlockId)
                    continue;
                
                // cast it to Hero
                var hero = oldBlock as HeroBlock;
                if (hero == null)
                    continue;
                
                PlayCharFallVisual(stageChar, hero.Position, Rank);
            }
        }
    }
}
