/*
 * Base component for a board character: it holds its identity, stats and the blocks it occupies,
 * and leaves behaviour hooks as virtual no-ops for subclasses. Load (or OnAllocate when reusing an
 * instance) pulls character, level and skill data from GameData and sets the face sprite.
 * Initialize then attaches the character to a board slot, and Shutdown hides it and detaches it
 * from every block it holds. The static LoadFaceIntoSprite builds a face resource path from the
 * character and skill rank, so rocket and HUD code can use it too.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class StageCharacter : MonoBehaviour
    {
        public SpriteRenderer face;

        public eCharacterId characterId;
        public eCharacterTypeId characterType;
        public int level;
        public int skillLevel;
        public bool isBoss;
        public int legendSpiceBoost;

        public float Health;
        public float AttackPower;
        private float _baseScoreMultiplier = 1.0f;
        private float _baseAttackMultiplier = 1.0f;
        public eElementTypeId ElementType;
        public int Radius;

        /// <summary>
        /// A mid-boss is any non-boss with a positive Radius.
        /// </summary>
        public bool IsMidBoss {
            get {
                return !isBoss && Radius > 0;
            }
        }

        public virtual bool IsCollected { get; set; }

        public Vector3 Position {
            get { return CachedTransform.position; }
            set { CachedTransform.position = value; }
        }

        /// <summary>
        /// Health of exactly zero already counts as dead.
        /// </summary>
        public virtual bool IsDead
        {
            get { return Health <= 0; }
        }

        public CharacterRole role {
            get;
            protected set;
        }

        public CharacterProperties CharProps;
        public CharacterLevelProperties LevelProps;
        public SkillLevelProperties SkillLevelProps;

        public Block ParentBlock { get; set; }
        /// <summary>
        /// Blocks this character occupies; created fresh by Initialize and emptied by Shutdown.
        /// </summary>
        protected List<Block> Blocks { get; set; }

        public bool TakeDamageEnabled { get; set; }

        public bool CanImpact { get; set; }

        public bool SpawnSuperBlockDamageFx { get; set; }

       
        public eElementTypeId weakAgainstElement { get; protected set; }

        public bool IsWeakAgainstAllElement { get; set; }


        public Transform CachedTransform { get; set; }

        public float BaseScoreMultiplier {
            get { return _baseScoreMultiplier; }
            set { _baseScoreMultiplier = value; }
        }

        public float BaseAttackMultiplier {
            get { return _baseAttackMultiplier; }
            set { _baseAttackMultiplier = value; }
        }

        void Awake ()
        {
            CachedTransform = gameObject.transform;
        }

        /// <summary>
        /// Resets both multipliers whenever the object is enabled, so a re-enabled instance does
        /// not keep boosts from its last use.
        /// </summary>
        void OnEnable() {
            BaseScoreMultiplier = 1.0f;
            BaseAttackMultiplier = 1.0f;
        }

        /// <summary>
        /// Health starts at the chosen level's healthPoints, and level must be a valid index into
        /// levelProps. In a multiplayer stage, the behaviour flags on CharProps disable falling
        /// through, dropping and swapping before the face is loaded.
        /// </summary>
        public virtual void Load(eCharacterId characterId, int level, int skillLevel, bool isBoss, CharacterRole role, BlockId blockId)
        {
            this.characterId = characterId;
            this.level = level;
            this.skillLevel = skillLevel;
            this.isBoss = isBoss;
            this.role = role;

            CharacterData data = GameData.Instance.CharacterData;
            CharProps = data.GetProperties(characterId);
            LevelProps = CharProps.levelProps[level];
            ElementType = CharProps.elementType;
            Health = LevelProps.healthPoints;
            characterType = CharProps.type;
            SkillLevelProps = GameData.Instance.SkillData.GetLevelProperties(CharProps.skillId, skillLevel);

            if (Stage.Current != null && Stage.Current.IsMultiplayer) {
                CharProps.behaviourProps.allowFallThrough = false;
                CharProps.behaviourProps.canDrop = false;
                CharProps.behaviourProps.canSwap = false;
            }



            LoadFace();
        }

        public virtual void LoadFace()
        {
            LoadFaceIntoSprite(face, characterId, CharProps.skillId, skillLevel);
        }

        public static void LoadRentalEggIntoSprite(SpriteRenderer theFace) {
            theFace.sprite = Resources.Load<Sprite>("Common/RentalEgg");
        }

        /// <summary>
        /// Does nothing for a missing renderer or the default character id. The face index comes
        /// from the skill and its level. For example, index 2 for a boss gives
        /// "Characters/&lt;charId&gt;/Images/Face_Boss_2.png", with the enum's name in the path;
        /// without bIsBoss it gives "Face_2.png".
        /// </summary>
        public static void LoadFaceIntoSprite(SpriteRenderer theFace, eCharacterId charId, eSkillId skillId, int iSkillLevel, bool bIsBoss = false)
        {
            if (theFace == null || charId == default(eCharacterId))
                return;

            int faceIndex = GameData.Instance.SkillData.GetFaceIndex(skillId, iSkillLevel);

            string faceSpritePath = null;
            if (bIsBoss)
                faceSpritePath = string.Format("Characters/{0}/Images/Face_Boss_{1}.png", charId, faceIndex);
            else
                faceSpritePath = string.Format("Characters/{0}/Images/Face_{1}.png", charId, faceIndex);
            theFace.sprite = ResourcesManager.Load<Sprite>(faceSpritePath);
        }

        /// <summary>
        /// Reinitialises this instance from its own characterId and level, copying only
        /// legendSpiceBoost and role from the source. The face is tinted gray.
        /// </summary>
        public virtual void OnAllocate(StageCharacter from)
        {
            CachedTransform = gameObject.transform;

            CharacterData data = GameData.Instance.CharacterData;
            CharProps = data.GetProperties(characterId);
            LevelProps = CharProps.levelProps[level];
            ElementType = CharProps.elementType;
            Health = LevelProps.healthPoints;
            legendSpiceBoost = from.legendSpiceBoost;

            role = from.role;

            face.color = Color.gray;
        }

        /// <summary>
        /// A null slot or empty block leaves ParentBlock and Position untouched. Otherwise the
        /// character snaps to the block's position, and that block becomes the first entry of
        /// Blocks.
        /// </summary>
        public virtual void Initialize(Slot slot)
        {
            CachedTransform = gameObject.transform;

            Blocks = new List<Block>();

            SpawnSuperBlockDamageFx = false;
            if (slot != null && slot.block != null)
            {
                ParentBlock = slot.block;
                Position = slot.block.Position;
                if (ParentBlock != null)
                    Blocks.Add(ParentBlock);
            }
        }

        public virtual void Shutdown()
        {
            gameObject.SetActive(false);

            if (Blocks != null)
            {
                // Walks Blocks from the end. Before each step down, the index is clamped to the
                // current last index, so it stays in range if the list shrinks during
                // DetachCharacter. With three blocks and nothing removed, i runs 2, 1, 0.
                for (int i = Blocks.Count - 1; i >= 0; i = Mathf.Min(i, Blocks.Count - 1), i--)
                {
                    Block block = Blocks[i];

                    block.DetachCharacter();
                }
                ParentBlock = null;
                Blocks.Clear();
            }
        }

        public virtual void OnAttach(Block block)
        {
        }

        public virtual void OnDetach(Block block)
        {
        }

        public virtual void OnTargetDeadSwitch(StageElement newTarget)
        {
        } 

        public virtual void OnAttackerLocked(StageCharacter attacker) 
        {
        }

        public virtual void OnTargeted()
        {
        }

        /// <summary>
        /// A collected character can be hidden but never shown again; requests that would not
        /// change the state are ignored.
        /// </summary>
        public virtual void SetActive(bool enable)
        {
            if (IsCollected && enable)
                return;

            if (enable != gameObject.activeSelf)
            {
                gameObject.SetActive(enable);
            }
        }

        public virtual void Tick(float dt)
        {
        }

        public virtual void Attack(List<StageCharacter> targets, Group launchGroup, bool subSpawn)
        {
        }

        public virtual void EnterBlock(float delay)
        {
        }

        public virtual void OnDamage(StageCharacter attacker, float attackPower, Vector3 attackPosition, DamageMetadata meta)
        {
        }

        public virtual void OnMissedAttack(StageCharacter attacker, float attackPower, Vector3 attackPosition, DamageMetadata meta)
        {
        }

        /// <summary>
        /// Caps the skill's visual rank at 3, so rank 5 yields face index 3.
        /// </summary>
        protected int GetFaceIndex(eSkillId skillId)
        {
            return Mathf.Min(GameData.Instance.SkillData.GetVisualRank(skillId, skillLevel), 3);
        }
    }
}
