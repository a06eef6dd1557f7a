/*
 * Keeps inactive template characters and clones them into live heroes and monsters for a stage.
 * Initialize must run before any load or allocate call, because it creates the template
 * dictionaries. Shutdown, which also runs from OnDestroy, destroys every template and clears the
 * static Instance. Hero templates are loaded ahead of time per block id and role, while monster
 * templates are made on first request and cached by a hash of their load parameters. Allocated
 * characters are newly instantiated copies, and the Free methods destroy them rather than
 * returning them to a pool.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;

namespace TelreVo
{
	public class CharacterPool : MonoBehaviour
	{
		// base source of character templates.
		public StageCharacter baseHeroTemplate; 
		public StageCharacter baseMonsterTemplate;

		/// <summary>
		/// Each value holds two templates indexed by (int)role, so only roles that cast to 0 or 1
		/// fit.
		/// </summary>
		public Dictionary<BlockId, StageCharacter[]> heroTemplates;
		public Transform heroTemplatesParentTransform; 

		/// <summary>
		/// Keyed by the hash that AllocateMonster builds from character id, level, skill level and
		/// boss flag.
		/// </summary>
		public Dictionary<int, StageCharacter> monsterTemplates;
		public Transform monsterTemplatesParentTransform;

        public StageCharacter baseFriendTemplate;
		public Transform friendTemplatesParentTransform;
        public static CharacterPool Instance { get; private set; }

        /// <summary>
        /// The single character whose skill is excluded from rental eggs; Initialize resets it to
        /// NULL.
        /// </summary>
        public eCharacterId skillExclusionCharacter { get; set; }

        public void Awake()
        {
            // Only the first CharacterPool to wake becomes Instance; later ones keep running but
            // cannot be reached through it.
            if (Instance == null)
            {
                Instance = this;
                this.heroTemplatesParentTransform.position = Vector3.zero;
                this.monsterTemplatesParentTransform.position = Vector3.zero;
            }
        }
        public bool IsSkillExcludedFromRentalEgg(eCharacterId character)
        {
            return skillExclusionCharacter == character;
        }
		public void Start () 
		{
		}
		
		void OnDestroy()
		{
			Shutdown (); 
		}		

		public void Initialize() 
		{ 
			heroTemplates = new Dictionary<BlockId, StageCharacter[]>();
            monsterTemplates = new Dictionary<int, StageCharacter>();
            skillExclusionCharacter = eCharacterId.NULL;
		}
 
		
		public void Shutdown() 
		{
			// Without a prior Initialize there is nothing to destroy, and Instance stays set.
			if (null == heroTemplates)
				return;
			
			// unspawn and free all character templates.
			foreach (KeyValuePair<BlockId, StageCharacter[]> pair in heroTemplates)
			{
				// Either role slot may be empty when only one role was loaded for a block id.
				if (null != pair.Value[0])
				{
                    GameObject.Destroy(pair.Value[0].gameObject);
				}

				if (null != pair.Value[1])
				{
					GameObject.Destroy(pair.Value[1].gameObject);
				}
			}

			heroTemplates.Clear ();
            heroTemplates = null;
			
			// unspawn and free all monster templates.
			foreach (KeyValuePair<int, StageCharacter> pair in monsterTemplates)
			{
				if (null != pair.Value)
				{
					GameObject.Destroy(pair.Value.gameObject);
				}
			}

            monsterTemplates.Clear();
			monsterTemplates = null;

            // After this, no pool is reachable through Instance until a new CharacterPool runs
            // Awake.
            Instance = null;
		}

		public StageFriendPic AllocateFriendPicInstance(int q, int r, Multiplayer.NetworkPlayer pPlayer)
		{
			return StageFriendPic.CreateNewInstance (baseFriendTemplate, q, r, pPlayer);
		}

        public void LoadHeroTemplate(CharacterRole role, eCharacterId characterId, int level, int skillLevel)
        {
			
            if (eCharacterId.NULL == characterId)
                return;

            // Resolves the block id from the character id, then defers to the overload that takes
            // it directly.
            BlockId blockId = StageUtils.GetBlockIdFromCharacterId(characterId);
			LoadHeroTemplate (role, characterId, blockId, level, skillLevel);
        }

		public void LoadHeroTemplate(CharacterRole role, eCharacterId characterId, BlockId blockId, int level, int skillLevel)
		{
			
			if (eCharacterId.NULL == characterId)
				return;
			
			StageCharacter[] _heroTemplates;
			// The first load for a block id creates the two-slot array shared by both roles.
			if (heroTemplates.TryGetValue(blockId, out _heroTemplates) == false) 
			{
				_heroTemplates = new StageCharacter[2];
				heroTemplates.Add(blockId, _heroTemplates);
			}

			if ( null != _heroTemplates[ (int)role ]
				&& _heroTemplates[ (int)role ].characterId == characterId)
			{
				// already loaded.		
				return;
			}
			
			
			// A different character in the same block id and role replaces the stored reference.
			_heroTemplates[ (int)role ] = LoadCharacterTemplate(baseHeroTemplate, characterId, 
			                                                    level, skillLevel, false, heroTemplatesParentTransform, role, blockId);							  
		}

        public bool ContainsElementHero(eElementTypeId elementType, CharacterRole role)
        {
            // The element must map to a block id; the result only tells whether a template was
            // loaded for that role.
            BlockId id = StageUtils.elementToBlockIdMap[elementType];

            StageCharacter[] _heroTemplates;
            if (heroTemplates.TryGetValue(id, out _heroTemplates) == false)
            {
                return false;
            }
            return (_heroTemplates[(int)role] != null);
        }

		public StageHero GetHeroTemplate(BlockId blockId, CharacterRole role)
		{
			StageCharacter[] heroTemplate; 
			if (heroTemplates.TryGetValue(blockId, out heroTemplate) == false)
			{
				return null;
			}
			// The cast assumes the stored template is a StageHero; an empty role slot gives null.
			return (StageHero)heroTemplate[(int)role]; 
		}

		public StageHero AllocateHero (BlockId blockId, CharacterRole role)
		{
			StageCharacter heroTemplate = GetHeroTemplate(blockId, role);
			if (null == heroTemplate)
				return null;
			
			// The clone is activated and given the requested role, while the template itself stays
			// inactive.
			StageHero newObject = GameObject.Instantiate(heroTemplate) as StageHero; 
			newObject.OnAllocate(heroTemplate);
			newObject.characterRole = role;
			newObject.SetActive (true); 
			
			return newObject;
		}
		
		public StageMonster AllocateMonster(eCharacterId characterId, int level, int skillLevel, bool isBoss = false)
		{
			// Combines the four load parameters with a 17/23 multiply-add in C#'s default
			// unchecked int arithmetic, so repeat requests with equal parameters reuse one cached
			// template.
			int hash = 17;
			hash = hash * 23 + characterId.GetHashCode();
			hash = hash * 23 + level.GetHashCode();
			hash = hash * 23 + skillLevel.GetHashCode();
			hash = hash * 23 + isBoss.GetHashCode();

			StageCharacter monsterTemplate = null;

			if (monsterTemplates.TryGetValue(hash,  out monsterTemplate) == false)
			{ 
				// Monster templates always use role None and BlockId.NULL, since block ids only
				// matter for heroes.
				monsterTemplate = LoadCharacterTemplate(baseMonsterTemplate, characterId, level, skillLevel, isBoss,
				                                        monsterTemplatesParentTransform, CharacterRole.None, BlockId.NULL);
				
				monsterTemplates.Add(hash, monsterTemplate);
			}
			
			StageMonster newObject = GameObject.Instantiate(monsterTemplate) as StageMonster; 
			newObject.OnAllocate(monsterTemplate);

			// Skill, trigger and movement are built for each instance from the template's
			// CharProps and the requested skill level, so every monster gets its own objects.
			newObject.Skill = MonsterSkill.Create(newObject, newObject.CharProps.enemySkillId, skillLevel);
			newObject.skillTrigger = SkillTrigger.Create(newObject.CharProps.skillTriggerType, 
			                                             newObject.CharProps.skillTriggerParam0, newObject.CharProps.skillTriggerReqLevel ,newObject.Skill);
			newObject.movement = MonsterMovement.Create(newObject, newObject.CharProps.movementSkillId, skillLevel);

			// Unlike heroes, monsters are returned inactive.
			newObject.SetActive (false); 
			
			return newObject;
		}

		// free hero instance that allocated from pool.
		public void FreeHero (StageHero hero)
		{
			if (null == hero)
				return;
			
			// Deactivated first so it vanishes within the current frame, since Unity's Destroy
			// takes effect later.
			hero.gameObject.SetActive(false); 
			GameObject.Destroy (hero.gameObject);
		}
		
		// free monster instance that allocated from pool.
		public void FreeMonster (StageMonster monster)
		{
			if (null == monster)
				return;
			
			monster.gameObject.SetActive(false);
			GameObject.Destroy (monster.gameObject);
		}

		
		private StageCharacter LoadCharacterTemplate(StageCharacter baseTemplate, eCharacterId characterId, int level, int skillLevel, bool isBoss, Transform parentTransform, CharacterRole role, BlockId blockId)
		{
			if (eCharacterId.NULL == characterId)
				return null;
			
			// spawn template instance 
			StageCharacter newTemplate = GameObject.Instantiate(baseTemplate) as StageCharacter;
			// Parented under the matching templates transform, which Awake places at the origin.
			newTemplate.transform.parent = parentTransform;
			
			// load data
			newTemplate.Load(characterId, level, skillLevel, isBoss, role, blockId);
			
			// disable not in use
			newTemplate.gameObject.SetActive(false);
			
			return newTemplate;
		}
	}
}
