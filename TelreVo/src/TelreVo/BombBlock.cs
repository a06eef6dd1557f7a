/*
 * Implements the ordinary bomb block, plus a constructor that lets subclasses pass their own block
 * type. Initialize runs the base setup, swaps in the bomb sprite for the id's family, enables
 * matching and sets the detonator pattern from the id. OnRelease sets the bomb off at once from
 * its current slot, with a shake and a build-up sound.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// 평범한 폭탄 블럭.
    /// </summary>
    public class BombBlock : BombBlockBase
    {
        public BombBlock() : base(BlockType.BTY_BOMB)
        {}

        /// <summary>
        /// Lets subclasses such as the coin bomb reuse this setup under their own block type.
        /// </summary>
        public BombBlock(BlockType type) : base(type)
        {}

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
            var index = GetSpriteResourceIndex(id);

            if (index >= 0)
            {
                sprite.gameObject.SetActive(false);
                sprite = bombs[index];
                sprite.gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// Groups ids into five visual families that index bombs: 0 for plain-size bombs, 1 for
        /// cross bombs and the load miracle bomb, 2 for super, 3 for ultra and 4 for legend. Any
        /// other id gives -1. The bombs array needs at least five entries to cover every family.
        /// </summary>
        public int GetSpriteResourceIndex(BlockId id)
        {
            switch (id)
            {
                case BlockId.BBS_BOMB:
                case BlockId.BBS_ROULETTE_BOMB:
                case BlockId.BBS_VERTICAL_BOMB:
                case BlockId.BBS_MYBLOCK_BOMB:
                case BlockId.BBS_RESCUE_BOMB:
                case BlockId.BBS_COIN_BOMB:
                case BlockId.BBS_ELIXIR_BOMB:
                case BlockId.BBS_COIN_ELIXIR_BOMB:
                case BlockId.BBS_LOAD_BOMB:
                    return 0;

                case BlockId.BBS_CROSS_BOMB:
                case BlockId.BBS_ROULETTE_CROSS_BOMB:
                case BlockId.BBS_ELIXIR_CROSS_BOMB:
                case BlockId.BBS_MYBLOCK_CROSS_BOMB:
                case BlockId.BBS_COIN_CROSS_BOMB:
                case BlockId.BBS_COIN_ELIXIR_CROSS_BOMB:
                case BlockId.BBS_POISON_ELIXIR_CROSS_BOMB:
                case BlockId.BBS_RESCUE_CROSS_BOMB:
                case BlockId.BBS_LOAD_MIRACLE_BOMB:
                    return 1;
                case BlockId.BBS_SUPER_BOMB:
                case BlockId.BBS_ROULETTE_SUPER_BOMB:
                case BlockId.BBS_ELIXIR_SUPER_BOMB:
                case BlockId.BBS_MYBLOCK_SUPER_BOMB:
                case BlockId.BBS_COIN_SUPER_BOMB:
                case BlockId.BBS_COIN_ELIXIR_SUPER_BOMB:
                case BlockId.BBS_POISON_ELIXIR_SUPER_BOMB:
                case BlockId.BBS_RESCUE_SUPER_BOMB:
                case BlockId.BBS_LOAD_SUPER_BOMB:
                    return 2;
                case BlockId.BBS_ULTRA_BOMB:
                case BlockId.BBS_ROULETTE_ULTRA_BOMB:
                case BlockId.BBS_ELIXIR_ULTRA_BOMB:
                case BlockId.BBS_MYBLOCK_ULTRA_BOMB:
                case BlockId.BBS_COIN_ULTRA_BOMB:
                case BlockId.BBS_COIN_ELIXIR_ULTRA_BOMB:
                case BlockId.BBS_POISON_ELIXIR_ULTRA_BOMB:
                case BlockId.BBS_RESCUE_ULTRA_BOMB:
                case BlockId.BBS_LOAD_ULTRA_BOMB:
                    return 3;
                case BlockId.BBS_LEGEND_BOMB:
                case BlockId.BBS_ELIXIR_LEGEND_BOMB:
                case BlockId.BBS_MYBLOCK_LEGEND_BOMB:
                case BlockId.BBS_COIN_LEGEND_BOMB:
                case BlockId.BBS_COIN_ELIXIR_LEGEND_BOMB:
                case BlockId.BBS_POISON_ELIXIR_LEGEND_BOMB:
                case BlockId.BBS_RESCUE_LEGEND_BOMB:
                case BlockId.BBS_LOAD_LEGEND_BOMB:
                    return 4;
                default:
                    return -1;
            }
        }

        public override void OnRelease()
        {
            CanBeTakenByMonster = false;
            // With zero delay, the detonation starts from the current slot right away.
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
