/*
 * Base class for gimmick blocks that hide a present. On Initialize it makes a weighted random pick
 * among a monster, a coin reward, a configured block or nothing, builds a faded preview of that
 * choice and stores the matching spawn method in a delegate. Subclasses call HidePresent to show
 * or hide the preview, and SpawnPresent to release it, which runs the stored delegate and adds the
 * gimmick score for gimmickId. Spawning hands the monster or block to the stage or board and
 * clears the reference. originalColor keeps the preview's unfaded color so that spawning can
 * restore it.
 */
using System;
using System.Linq;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public abstract class PresentBoxBase : Block
    {
        public int presentId;
        public Block block;
        public SpriteRenderer coin;
        public StageMonster monster;

        public Sprite[] coinVisuals;
        /// <summary>
        /// Alpha given to the monster face or block sprite while it is still only a preview inside
        /// the box.
        /// </summary>
        static float PresentAlpha = 0.35f;

        /// <summary>
        /// Set by InitializePresent to one of the Spawn*Present methods, so SpawnPresent needs
        /// Initialize to have run first.
        /// </summary>
        Action spawnPresent;
        eGimmickId gimmickId;

        Color originalColor;
        bool isCoin;
        

        public PresentBoxBase(BlockType type, eGimmickId gimmickId) : base(type)
        {
            this.gimmickId = gimmickId;
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            // The gimmick flag is set on the properties before the base initialization reads them.
            props.isGimmick = true;
            base.Initialize(id, props);
            
            CanBeTakenByMonster = false;

            InitializePresent();
        }


        public override void OnFree()
        {
            base.OnFree();

            // The spawn methods clear block and monster once they hand them over, so at this point
            // the pools only get back previews that were never spawned.
            spawnPresent = null;

            BlockPool.Instance.Free(block);
            block = null;

            CharacterPool.Instance.FreeMonster(monster);
            monster = null;
        }
        

        //================================================================//

        protected void HidePresent(bool hide)
        {
            // The coin stays hidden for any present that is not coins, even when hide is false.
            coin.gameObject.SetActive(isCoin && !hide);

            if (monster != null)
            {
                monster.SetActive(!hide);
            }

            if (block != null)
            {
                block.gameObject.SetActive(!hide);
            }
        }

        protected void SpawnPresent()
        {
            HidePresent(false);
            // Runs after the preview is shown again, so the spawn method starts from visible
            // objects.
            spawnPresent();

            Stage.Current.AddGimmickScore(gimmickId);
        }

        void InitializePresent()
        {
            PresentBoxBlockPropertiesBase props = (PresentBoxBlockPropertiesBase)Props;
            block = null;
            monster = null;
            coin.gameObject.SetActive(false);
            // Previews from an earlier use of this pooled box are reset before the new roll.
            isCoin = false;

            presentId = PickRandomPresent();
            switch (presentId)
            {
                case 0: InitializeCharacter(); spawnPresent = SpawnCharacterPresent; break;
                case 1: InitializeCoins(); spawnPresent = SpawnCoinPresent; break;
                case 2: InitializeBlock(props.Block); spawnPresent = SpawnBlockPresent; break;
                // Any index outside 0 to 2 leaves the delegate unchanged, so only the listed cases
                // are handled.
                case -1: spawnPresent = SpawnEmptyPresent; break;
            }
        }

        int PickRandomPresent()
        {
            PresentBoxBlockPropertiesBase props = (PresentBoxBlockPropertiesBase)Props;
            // The block weight is forced to 0 when no block is configured, so a missing block can
            // never be picked.
            int[] percents = new int[] { props.CharDropPercent, props.CoinDropPercent, props.Block == null ? 0 : props.BlockDropPercent };
            int total = 0;
            for (int i = 0; i < percents.Length; ++i) total += percents[i];
            // Weighted pick: with weights 20, 30 and 50 the total is 100. If r is 45, it is not
            // below 20, so 20 is taken off and r becomes 25. That is below 30, so index 1 (coins)
            // is returned.
            int r = Stage.Current.Rand.Rand.Next(total);
            for (int i = 0; i < percents.Length; ++i)
            {
                int percent = percents[i];
                if (r < percent) return i;
                r -= percent;
            }
            // Reached only when r is not below any running weight. InitializePresent turns this
            // into an empty present.
            return -1;
        }

        void InitializeCharacter()
        {
            var props = (PresentBoxBlockPropertiesBase)Props;
            int level = props.CharLevel;
            int skillLevel = props.CharSkillLevel;

            // Create Monster
            monster = CharacterPool.Instance.AllocateMonster(props.CharId, level, skillLevel);
            // The monster is parented to the box, and its z is pulled 0.1 forward so it draws in
            // front of the box.
            monster.transform.parent = cachedTransform;
            Vector3 monsterPosition = Vector3.zero;
            monsterPosition.z -= 0.1f;
            monster.CachedTransform.localPosition = monsterPosition;
            monster.Radius = props.Radius;
            monster.SetActive(true);
            // While it is a preview, the monster's skill, health bar and shadow are off.
            // SpawnCharacterPresent turns the skill and health bar back on.
            monster.Skill.IsDisabled = true;
            monster.healthBar.gameObject.SetActive(false);
            monster.shadow.SetActive(false);

            // The face color is saved before fading so the spawn can restore the exact original.
            originalColor = monster.face.color;
            Color fc = originalColor;
            fc.a = PresentAlpha;
            monster.face.color = fc;
        }

        void InitializeCoins()
        {
            coin.gameObject.SetActive(true);
            isCoin = true;

            int amt = ((PresentBoxBlockPropertiesBase)Props).CoinAmount;
            // The sprite depends on the amount: at or above the bag threshold it uses index 2, at
            // or above the big-coin threshold index 1, and otherwise index 0.
            if (amt >= (int)GameDefinitions.DEF_COIN_BAG_COIN_AMT)
                coin.sprite = coinVisuals[2];
            else if (amt >= (int)GameDefinitions.DEF_COIN_BIG_COIN_AMT)
                coin.sprite = coinVisuals[1];
            else
                coin.sprite = coinVisuals[0];
        }

        void InitializeBlock(PresentBoxBlockPropertiesBase.PresentBlock presentBlock)
        {
            // The present block's properties are built from its stored type and JSON before the
            // pool hands out an instance at the box's position.
            var bp = BlockProperties.Create(presentBlock.Type, presentBlock.PropsJson);
            block = BlockPool.Instance.Allocate(presentBlock.Type, presentBlock.Id, Position, bp);
            // The block is parented under the box's anchor so it moves and hides with the box
            // until it spawns.
            block.cachedTransform.parent = anchor;
            Vector3 blockPosition = Vector3.zero;
            blockPosition.z -= 0.1f;
            block.cachedTransform.localPosition = blockPosition;
            
            Color c = block.sprite.color;
            originalColor = c;
            c.a = PresentAlpha;
            block.sprite.color = c;
        }

        void SpawnEmptyPresent()
        {
        }

        void SpawnCharacterPresent()
        {
            monster.Skill.IsDisabled = false;
            monster.healthBar.gameObject.SetActive(true);
            monster.face.color = originalColor;

            // The monster is moved from the box back under the pool's template parent before it
            // joins the stage.
            monster.CachedTransform.parent = CharacterPool.Instance.monsterTemplatesParentTransform;
            monster.CachedTransform.localPosition = Vector3.zero;

            // The monster is registered on the box's slot before its board setup and positioning
            // calls run.
            Stage.Current.AddMonster(this.Slot, monster, true, false);
            monster.SpawnInBoard();
            monster.OnBoardReady();
            monster.Position = Position;
            monster.PlayIdleAnim(false);
            monster.BitchSlap(0, null, Slot.hc);
            
            // Ownership passes to the stage here, so OnFree will not send this monster back to the
            // pool.
            monster = null;
        }

        void SpawnCoinPresent()
        {
            var props = (PresentBoxBlockPropertiesBase)Props;
            Stage.Current.AddCoins(props.CoinAmount, Position);

            coin.gameObject.SetActive(false);
        }

        void SpawnBlockPresent()
        {
            // A block that is missing, or that has no slot at the box's world position, stays with
            // the box.
            if (null == block) return;

            Slot slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(Position));
            if (null == slot) return;
            block.sprite.color = originalColor;
            // The block is reparented to the box's parent so it outlives the box on the board.
            block.transform.parent = transform.parent;

            slot.block = block;
            slot.block.Slot = slot;
            slot.isLocked = false;
            // The slot is unlocked and the block is marked as not in place, handing it to the
            // board's normal handling.
            slot.block.IsInPlace = false;
            slot.isRecursiveLocked = false;

            // The board now owns the block, so OnFree will not free it.
            block = null;
        }
        
        /// <summary>
        /// Searches every monster wave in order and returns the first character resource whose Id
        /// matches. It returns null if none matches or there are no waves.
        /// </summary>
        StageCharacterResource FindStageMonster(eCharacterId id)
        {
            var monsters = Stage.Current.Setup.MonsterWaves;
            if (monsters.Count == 0) return null;

            for (int i = 0; i < monsters.Count; ++i)
            {
                StageMonsterWaveResource wave = monsters[i];
                for (int mIdx = 0; mIdx < wave.Monsters.Count; ++mIdx)
                {
                    StageCharacterResource monster = wave.Monsters[mIdx];
                    if (monster.Id == id)
                        return monster;
                }
            }
            return null;
        }

        /// <summary>
        /// Both values start at 1 and are left there when the stage has no monster waves.
        /// </summary>
        void GetMonsterLevels(ref int level, ref int skillLevel)
        {
            level = 1;
            skillLevel = 1;

            var monsters = Stage.Current.Setup.MonsterWaves;
            if (monsters.Count == 0) return;
            
            int levelSum = 0;
            int count = 0;
            for (int i = 0; i < monsters.Count; ++i)
            {
                StageMonsterWaveResource wave = monsters[i];
                count += wave.Monsters.Count;
                for (int mIdx = 0; mIdx < wave.Monsters.Count; ++mIdx)
                {
                    StageCharacterResource monster = wave.Monsters[mIdx];
                    levelSum += monster.Level;
                    skillLevel = Mathf.Min(skillLevel, monster.SkillLevel);
                }
            }
            // Integer average of all wave monster levels. For example, levels 3, 4 and 4 give 11 /
            // 3 = 3.
            level = levelSum / count;
        }
    }
}
