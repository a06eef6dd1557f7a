using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// 평범한 폭탄 블럭.
    /// </summary>
    public class BombBlock : BombBlockBase
    {
        /// <summary>
        /// Parameterless constructor used for the plain bomb; subclasses pass their own block type
        /// through the other constructor.
        /// </summary>
        public BombBlock() : base(BlockType.BTY_BOMB_BLOCK)
        {}

        public BombBlock(BlockType type) : base(type)
        {}

        /// <summary>
        /// Base initialization runs first so the sprite and radius are set before the visual swap
        /// and the pattern lookup.
        /// </summary>
        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            // Initialize bomb visual based on Id and set pattern.
            InitializeBombVisual(id);

			IsMatchingEnabled = true;
            Detonator.pattern = BombHelper.GetPattern(id);
        }


        /// <summary>
        /// Changes visual according to this block's Id
        /// </summary>
        protected void InitializeBombVisual(BlockId id)
        {
            // Index into the bombs array; -1 means the id has no dedicated sprite and the default
            // sprite stays in use.
            var index = GetSpriteResourceIndex(id);

            if (index >= 0)
            {
                // Hide the current sprite before switching, so only one bomb sprite is ever active
                // at a time.
                sprite.gameObject.SetActive(false);
                sprite = bombs[index];
                sprite.gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// Maps a bomb id to its slot in the bombs array; every index returned must exist in that
        /// array or the swap above throws.
        /// </summary>
        public int GetSpriteResourceIndex(BlockId id)
        {
            switch (id)
            {
                case BlockId.BOMB_BLOCK_LV1:
                case BlockId.BOMB_BLOCK_LV2:
                case BlockId.BOMB_BLOCK_LV3:
                case BlockId.BOMB_BLOCK_L3_LV1:
                case BlockId.BOMB_BLOCK_L3_LV2:
                case BlockId.BOMB_BLOCK_COIN_LV1:
                case BlockId.BOMB_BLOCK_COIN_BTY_SHOP1:
                case BlockId.BOMB_BLOCK_COIN_BTY_SHOP2:
                case BlockId.BOMB_BLOCK_COIN_WEEKEND_EVENT:
                    return 0;

                case BlockId.BOMB_BLOCK_LV4:
                case BlockId.DIAMOND_BLOCK_LV1:
                case BlockId.BOMB_BLOCK_ELIXIR_LV1:
                case BlockId.BOMB_BLOCK_L5_LV1:
                case BlockId.BOMB_BLOCK_GOLD_LV1:
                case BlockId.BOMB_BLOCK_COIN_ELIXIR_LV1:
                case BlockId.BOMB_BLOCK_ELIXIR_GOLD_LV1:
                case BlockId.BOMB_BLOCK_DIAMOND_GOLD_LV1:
                case BlockId.BOMB_BLOCK_COIN_ELIXIR_WEEKEND_EVENT:
                    return 1;
                case BlockId.BOMB_BLOCK_LV1_2:
                case BlockId.DIAMOND_BLOCK_LV2:
                case BlockId.BOMB_BLOCK_ELIXIR_LV2:
                case BlockId.BOMB_BLOCK_L5_LV2:
                case BlockId.BOMB_BLOCK_GOLD_LV2:
                case BlockId.BOMB_BLOCK_COIN_ELIXIR_LV2:
                case BlockId.BOMB_BLOCK_ELIXIR_GOLD_LV2:
                case BlockId.BOMB_BLOCK_DIAMOND_GOLD_LV2:
                case BlockId.BOMB_BLOCK_COIN_ELIXIR_WEEKEND_EVENT_LV2:
                    return 2;
                case BlockId.BOMB_BLOCK_LV1_3:
                case BlockId.DIAMOND_BLOCK_LV3:
                case BlockId.BOMB_BLOCK_ELIXIR_LV3:
                case BlockId.BOMB_BLOCK_L5_LV3:
                case BlockId.BOMB_BLOCK_GOLD_LV3:
                case BlockId.BOMB_BLOCK_COIN_ELIXIR_LV3:
                case BlockId.BOMB_BLOCK_ELIXIR_GOLD_LV3:
                case BlockId.BOMB_BLOCK_DIAMOND_GOLD_LV3:
                case BlockId.BOMB_BLOCK_COIN_ELIXIR_WEEKEND_EVENT_LV3:
                    return 3;
                case BlockId.BOMB_BLOCK_LV1_4:
                case BlockId.BOMB_BLOCK_ELIXIR_LV4:
                case BlockId.BOMB_BLOCK_L5_LV4:
                case BlockId.BOMB_BLOCK_GOLD_LV4:
                case BlockId.BOMB_BLOCK_COIN_ELIXIR_LV4:
                case BlockId.BOMB_BLOCK_ELIXIR_GOLD_LV4:
                case BlockId.BOMB_BLOCK_DIAMOND_GOLD_LV4:
                case BlockId.BOMB_BLOCK_COIN_ELIXIR_WEEKEND_EVENT_LV4:
                    return 4;
                // Unlisted ids fall back to -1 and keep the current sprite.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Releasing a bomb arms it at once with zero delay and shakes it indefinitely until it is
        /// removed.
        /// </summary>
        public override void OnRelease()
        {
            // Cleared first so a monster cannot carry the bomb off while it detonates.
            CanBeTakenByMonster = false;
            this.Detonator.Detonate(this.Slot, 0f);
            this.EnableShake(true, 15f, -1f);

            AudioUtils.FireCustomEvent("BombBuildup");
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
	        base.OnRemoved(group, blockIndex, subBlockIndex);
        }

    } // class BombBlock


} // namespace TelreVo
