/*
 * Holds the shared tuning tables: an enum of campaign kinds and a static class of default values.
 * The defaults cover currencies, shop tiers, gacha costs, stage scoring, bombs, roulette odds,
 * inbox limits, social rewards and the candy event. Each value is a public static float with no
 * readonly, so any code can overwrite it at runtime, and every later reader in the process then
 * sees the new value. Nothing here computes anything; callers read the fields directly. Integer
 * uses such as counts need a cast, which truncates toward zero.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
    /// <summary>
    /// Each member has an explicit number, so reordering members keeps their values. The numbers
    /// run without gaps from 0 to 20. NONE is 0, which is also what an unset eCampaignId field
    /// holds.
    /// </summary>
    public enum eCampaignId
    {
        NONE = 0,
        ELIXIR_SALE = 1,
        COIN_SALE = 2,
        DIAMOND_SALE = 3,
        SOCIAL_INVITE = 4,
        RATE_APP = 5,
        PLAIN_ANNOUNCEMENT = 6,
        CUSTOM_ANNOUNCEMENT = 7,
        BEGINNER_SALE = 8,
        INVITE_COIN = 9,
        INVITE_ELIXIR = 10,
        INVITE_SUCCESS = 11,
        ELIXIR_GIFT_EXTRA_ELIXIR = 12,
        ELIXIR_GIFT_EXTRA_COINS = 13,
        ELIXIR_GIFT_COOLDOWN = 14,
        FRIEND_RANKING_EXTRA = 15,
        WORLD_RANKING_EXTRA = 16,
        MULTIPLAYER_DROP_RATE = 17,
        RETRY_GACHA = 18,
        PRE_CANDY_EVENT = 19,
        CANDY_EVENT = 20
    }
}

namespace TelreVo.Game.Shared
{
    /// <summary>
    /// The class is static, so it has no instances. Its field initializers run once, before any
    /// field is first read.
    /// </summary>
    public static class GameDefinitions
    {
        /// <summary>
        /// These are the starting amounts for the three currencies. They are floats, so code that
        /// needs a whole-number balance must cast them.
        /// </summary>
        public static float DEF_PLAYER_STARTING_DIAMOND = 50f;
        public static float DEF_PLAYER_STARTING_COIN = 8000f;
        public static float DEF_PLAYER_STARTING_ELIXIR = 5f;
        /// <summary>
        /// The diamond-to-coin tiers pair by suffix with the coin counts below. Tier 000 is 5
        /// against 3000 and tier 003 is 250 against 170000. That works out to 600, 660, 670 and 680
        /// coins per diamond, so the rate rises with each tier.
        /// </summary>
        public static float DEF_DIAMOND_TOCOIN_COST_TIER_000 = 5f;
        public static float DEF_DIAMOND_TOCOIN_COST_TIER_001 = 50f;
        public static float DEF_DIAMOND_TOCOIN_COST_TIER_002 = 100f;
        public static float DEF_DIAMOND_TOCOIN_COST_TIER_003 = 250f;
        public static float DEF_COIN_COUNT_TIER_000 = 3000f;
        public static float DEF_COIN_COUNT_TIER_001 = 33000f;
        public static float DEF_COIN_COUNT_TIER_002 = 67000f;
        public static float DEF_COIN_COUNT_TIER_003 = 170000f;
        public static float DEF_INSTALLMENT_GACHA_TAB_COUNT = 10f;
        public static float DEF_MAX_SKILL_LEVEL = 20f;
        public static float DEF_GACHA_COIN_COST_HERO = 10000f;
        public static float DEF_GACHA_COIN_COST_MONSTER = 30000f;
        public static float DEF_STAGE_DIVISOR_ELIXIR_TO_BLOCK = .25f;
        public static float DEF_SHOP_DIAMOND_COUNT_TIER_000 = 10f;
        public static float DEF_SHOP_JPY_COST_TIER_000 = 120f;
        public static float DEF_SHOP_USD_COST_TIER_000 = .99f;
        /// <summary>
        /// The elixir tiers pair by suffix with the elixir counts below: 10 for 5, 30 for 20 and 60
        /// for 50. Elixir per diamond therefore rises from 0.5 to about 0.83.
        /// </summary>
        public static float DEF_DIAMOND_TOELIXIR_COST_TIER_000 = 10f;
        public static float DEF_DIAMOND_TOELIXIR_COST_TIER_001 = 30f;
        public static float DEF_DIAMOND_TOELIXIR_COST_TIER_002 = 60f;
        public static float DEF_ELIXIR_COUNT_TIER_000 = 5f;
        public static float DEF_ELIXIR_COUNT_TIER_001 = 20f;
        public static float DEF_ELIXIR_COUNT_TIER_002 = 50f;
        public static float DEF_ELIXIR_SEND_FRIEND_TIMER = 86400f;
        public static float DEF_ELIXIR_REGEN_TIMER = 900f;
        public static float DEF_STAGE_NEW_CHALLENGE_DIAMOND_COUNT = 1f;
        public static float DEF_SCORE_STARSTICK_ADD_AMT = 1000f;
        public static float DEF_SCORE_TREASUREBOX_ADD_AMT = 1000f;
        public static float DEF_SCORE_ALLCLEAR_ADD_AMT = 10000f;
        /// <summary>
        /// Every enemy coin reward has a minimum equal to its maximum, all at 50. Any pick between
        /// min and max therefore yields 50, whatever the enemy kind.
        /// </summary>
        public static float DEF_COIN_ENEMY_NORMAL_REWARD_MIN = 50f;
        public static float DEF_COIN_ENEMY_NORMAL_REWARD_MAX = 50f;
        public static float DEF_COIN_ENEMY_MIDBOSS_REWARD_MIN = 50f;
        public static float DEF_COIN_ENEMY_MIDBOSS_REWARD_MAX = 50f;
        public static float DEF_COIN_ENEMY_BOSS_REWARD_MIN = 50f;
        public static float DEF_COIN_ENEMY_BOSS_REWARD_MAX = 50f;
        /// <summary>
        /// Race and multiplayer share the same player-count range, 2 to 5.
        /// </summary>
        public static float DEF_RACE_MIN_PLAYER_COUNT = 2f;
        public static float DEF_RACE_MAX_PLAYER_COUNT = 5f;
        public static float DEF_RACE_MATCHMAKE_PLAYER_LV_DIFF = 5f;
        public static float DEF_MULTIPLAYER_MIN_PLAYER_COUNT = 2f;
        public static float DEF_MULTIPLAYER_MAX_PLAYER_COUNT = 5f;
        public static float DEF_FEVER_GAUGE_MAX = 200f;
        public static float DEF_FEVER_TIME_DURATION = 10f;
        public static float DEF_SKILL_RANK_2_DIAMOND_COST = 5f;
        public static float DEF_SKILL_RANK_3_DIAMOND_COST = 9f;
        public static float DEF_STAGE_MULTIPLAYER_RESCUED_ELIXIR_PERCENT = 25f;
        public static float DEF_STAGE_MULTIPLAYER_RESCUE_BLOCK_REQ_COUNT = 10f;
        public static float DEF_SHOP_SPECIAL_ITEM_APPEAR_PERCENT = 15f;
        public static float DEF_SHOP_CONTINUE_REQ_SCORE_PERCENT = 70f;
        public static float DEF_STAGE_WARNING_ELIXIR_LOW_PERCENT = 25f;
        public static float DEF_SHOP_MEDAL_COIN_ELIXIR_DEFAULT_PERCENT = 25f;
        public static float DEF_SHOP_MEDAL_LUCKY_BOMB_DEFAULT_PERCENT = 1f;
        /// <summary>
        /// This field has no initializer, so it is 0f until some code assigns it.
        /// </summary>
        public static float DEF_SHOP_MEDAL_SCORE_DEFAULT_VALUE;
        public static float DEF_BLOCK_TIME_STOP_DURATION = 15f;
        public static float DEF_BLOCK_TIME_REFILL_BASE = 3f;
        public static float DEF_BLOCK_TIME_REFILL = 1f;
        public static float DEF_SCORE_CONNECT_BONUS = 10f;
        public static float DEF_ELIXIR_BLOCK_MOVE_MIN = 1f;
        /// <summary>
        /// This field has no initializer, so it is 0f until some code assigns it, unlike the down
        /// delta of 3.
        /// </summary>
        public static float DEF_STAGE_PICK_PLAYER_UP_DELTA;
        public static float DEF_STAGE_PICK_PLAYER_DOWN_DELTA = 3f;
        public static float DEF_STAGE_PICK_FRIEND_COOLDOWN = 300f;
        public static float DEF_INBOX_MAX_HELPER_EXP_GET = 5f;
        public static float DEF_FRIEND_FB_CLOSENESS_REWARD_COIN_COUNT = 500f;
        public static float DEF_FRIEND_RENTED_CLOSENESS_REWARD_COIN_COUNT = 500f;
        public static float DEF_JUICE_SCORE_PER_CHAR = 1000f;
        public static float DEF_JUICE_SCORE_MAX = 10000f;
        /// <summary>
        /// Bomb attack values rise by one per bomb level, from 1 to 4.
        /// </summary>
        public static float DEF_BOMB_ATT = 1f;
        public static float DEF_SUPER_BOMB_ATT = 2f;
        public static float DEF_ULTRA_BOMB_ATT = 3f;
        public static float DEF_LEGEND_BOMB_ATT = 4f;
        /// <summary>
        /// The HP ranges 1–2, 3–4 and 5–99 adjoin without overlap. Any whole HP from 1 to 99
        /// therefore falls into exactly one box size.
        /// </summary>
        public static float DEF_TREASURE_BOX_SMALL_REQ_HP_MIN = 1f;
        public static float DEF_TREASURE_BOX_SMALL_REQ_HP_MAX = 2f;
        public static float DEF_TREASURE_BOX_MEDIUM_REQ_HP_MIN = 3f;
        public static float DEF_TREASURE_BOX_MEDIUM_REQ_HP_MAX = 4f;
        public static float DEF_TREASURE_BOX_LARGE_REQ_HP_MIN = 5f;
        public static float DEF_TREASURE_BOX_LARGE_REQ_HP_MAX = 99f;
        public static float DEF_STAGE_SEND_ELIXIR_COOLDOWN = 3600f;
        public static float DEF_INBOX_SIZE_MAX = 100f;
        public static float DEF_INBOX_ITEM_EXPIRE_TIME = 1210000f;
        public static float DEF_INBOX_MESSAGE_EXPIRE_TIME = 604800f;
        public static float DEF_INBOX_HELPER_EXP_GET_COOLDOWN = 28800f;
        public static float DEF_BLOCK_FRIEND_TO_ELIXIR_PERCENT = 10f;
        /// <summary>
        /// The premium coin costs are ten times the regular gacha coin costs: 100000 against 10000
        /// and 300000 against 30000.
        /// </summary>
        public static float DEF_GACHA_COIN_COST_PREMIUM_HERO = 100000f;
        public static float DEF_GACHA_COIN_COST_PREMIUM_MONSTER = 300000f;
        public static float DEF_GACHA_DIAMOND_COST_PREMIUM_HERO = 150f;
        public static float DEF_GACHA_DIAMOND_COST_PREMIUM_MONSTER = 450f;
        public static float DEF_GACHA_COUNT_PREMIUM = 11f;
        public static float DEF_BLOCK_COIN_BOMB_AMOUNT = 5f;
        public static float DEF_STAGE_ENEMY_RESURRECT_TIMER = 8f;
        public static float DEF_STAGE_ENEMY_RESURRECT_CHAR_BONUS_LEVEL = 1f;
        public static float DEF_RANKING_NPC_001_SCORE = 3000f;
        public static float DEF_RANKING_NPC_002_SCORE = 5000f;
        public static float DEF_RANKING_NPC_003_SCORE = 10000f;
        /// <summary>
        /// Each bomb level needs one more color than the last, from 2 to 6. Its load amount rises
        /// by two, from 3 to 11.
        /// </summary>
        public static float DEF_BLOCK_LOAD_BOMB_REQ_COLOR_COUNT = 2f;
        public static float DEF_BLOCK_LOAD_SUPER_BOMB_REQ_COLOR_COUNT = 3f;
        public static float DEF_BLOCK_LOAD_ULTRA_BOMB_REQ_COLOR_COUNT = 4f;
        public static float DEF_BLOCK_LOAD_MIRACLE_BOMB_REQ_COLOR_COUNT = 5f;
        public static float DEF_BLOCK_LOAD_LEGEND_BOMB_REQ_COLOR_COUNT = 6f;
        public static float DEF_BLOCK_LOAD_BOMB_LOAD_AMT = 3f;
        public static float DEF_BLOCK_LOAD_SUPER_BOMB_LOAD_AMT = 5f;
        public static float DEF_BLOCK_LOAD_ULTRA_BOMB_LOAD_AMT = 7f;
        public static float DEF_BLOCK_LOAD_MIRACLE_BOMB_LOAD_AMT = 9f;
        public static float DEF_BLOCK_LOAD_LEGEND_BOMB_LOAD_AMT = 11f;
        public static float DEF_FRIEND_RENTED_CLOSENESS_FIRST_REWARD_COIN_COUNT = 300f;
        public static float DEF_FRIEND_RENTED_FOLLOW_MAX_REWARD_COIN_COUNT = 100f;
        public static float DEF_COIN_ELIXIR_PERCENT_TO_COIN_MULTIPLIER = 6f;
        public static float DEF_PER_FRIEND_INVITE_COIN_REWARD_AMT = 300f;
        public static float DEF_PER_FRIEND_INVITE_ELIXIR_REWARD_AMT = 1f;
        public static float DEF_COIN_BIG_COIN_AMT = 3f;
        public static float DEF_COIN_BAG_COIN_AMT = 10f;
        public static float DEF_STAGE_BONUS_COIN_BIG_MAX_COUNT = 4f;
        public static float DEF_STAGE_BONUS_COIN_BAG_MAX_COUNT = 2f;
        public static float DEF_SHOP_MEDAL_DECO_MAX_VAR_COUNT = 10f;
        public static float DEF_BENTO_BOX_DECORATION_MAX_COUNT = 4f;
        public static float DEF_ELIXIR_BIG_ELIXIR_AMT = 3f;
        public static float DEF_ELIXIR_BAG_ELIXIR_AMT = 10f;
        public static float DEF_SHOP_MEDAL_DECO_VISUAL_RANK_01_PURCHASE_COUNT = 1f;
        public static float DEF_SHOP_MEDAL_DECO_VISUAL_RANK_02_PURCHASE_COUNT = 3f;
        public static float DEF_SHOP_MEDAL_DECO_VISUAL_RANK_03_PURCHASE_COUNT = 10f;
        public static float DEF_SHOP_MEDAL_DECO_VISUAL_RANK_04_PURCHASE_COUNT = 20f;
        public static float DEF_STAGE_LUCKY_BOMB_APPEAR_MAX = 3f;
        /// <summary>
        /// The four normal multipliers pair by suffix with the four percents below. The percents
        /// sum to 100 (60+20+15+5). The expected multiplier is 1×0.6 + 1.5×0.2 + 2×0.15 + 3×0.05 =
        /// 1.35.
        /// </summary>
        public static float DEF_ROULETTE_NORMAL_MULTIPLIER_00 = 1f;
        public static float DEF_ROULETTE_NORMAL_MULTIPLIER_01 = 1.5f;
        public static float DEF_ROULETTE_NORMAL_MULTIPLIER_02 = 2f;
        public static float DEF_ROULETTE_NORMAL_MULTIPLIER_03 = 3f;
        public static float DEF_ROULETTE_NORMAL_PERCENT_00 = 60f;
        public static float DEF_ROULETTE_NORMAL_PERCENT_01 = 20f;
        public static float DEF_ROULETTE_NORMAL_PERCENT_02 = 15f;
        public static float DEF_ROULETTE_NORMAL_PERCENT_03 = 5f;
        /// <summary>
        /// The five premium multipliers pair with percents that sum to 100 (40+25+20+12+3). The
        /// expected multiplier is 0.8 + 0.75 + 0.8 + 0.6 + 0.3 = 3.25.
        /// </summary>
        public static float DEF_ROULETTE_PREMIUM_MULTIPLIER_00 = 2f;
        public static float DEF_ROULETTE_PREMIUM_MULTIPLIER_01 = 3f;
        public static float DEF_ROULETTE_PREMIUM_MULTIPLIER_02 = 4f;
        public static float DEF_ROULETTE_PREMIUM_MULTIPLIER_03 = 5f;
        public static float DEF_ROULETTE_PREMIUM_MULTIPLIER_04 = 10f;
        public static float DEF_ROULETTE_PREMIUM_PERCENT_00 = 40f;
        public static float DEF_ROULETTE_PREMIUM_PERCENT_01 = 25f;
        public static float DEF_ROULETTE_PREMIUM_PERCENT_02 = 20f;
        public static float DEF_ROULETTE_PREMIUM_PERCENT_03 = 12f;
        public static float DEF_ROULETTE_PREMIUM_PERCENT_04 = 3f;
        /// <summary>
        /// The slice counts match the number of suffixed multiplier and percent fields, 4 and 5.
        /// Adding a slice means adding both fields and raising the matching count.
        /// </summary>
        public static float DEF_ROULETTE_NORMAL_SLICE_COUNT = 4f;
        public static float DEF_ROULETTE_PREMIUM_SLICE_COUNT = 5f;
        public static float DEF_STAGE_BONUS_COIN_BIG_DROP_PERCENT = 10f;
        public static float DEF_STAGE_BONUS_COIN_BAG_DROP_PERCENT = 5f;
        public static float DEF_STAGE_MULTIPLAYER_REQUIRE_LV = 1f;
        public static float DEF_SHOP_MEDAL_MP_LUCKY_BOMB_DEFAULT_PERCENT = 5f;
        public static float DEF_INBOX_REWARD_COIN_BONUS_TIME_LIMIT = 3600f;
        public static float DEF_INBOX_REWARD_COIN_BONUS_AMT = 300f;
        public static float DEF_STAGE_WARNING_ELIXIR_VERY_LOW_PERCENT = 10f;
        public static float DEF_SOCIAL_REVIEW_REWARD_COIN_AMT = 3000f;
        public static float DEF_SOCIAL_FB_LOGIN_DIAMOND_SHOP_FREE_AMT = 10f;
        public static float DEF_SOCIAL_LIKE_REWARD_ELIXIR_AMT = 1f;
        /// <summary>
        /// The five legendary states need 1, 3, 7, 12 and 18 eggs, rising at each step. The number
        /// of state fields matches the max state count of 5.
        /// </summary>
        public static float DEF_LEGENDARY_EGG_MAX_STATE_COUNT = 5f;
        public static float DEF_LEGENDARY_STATE_01_REQ_EGG_COUNT = 1f;
        public static float DEF_LEGENDARY_STATE_02_REQ_EGG_COUNT = 3f;
        public static float DEF_LEGENDARY_STATE_03_REQ_EGG_COUNT = 7f;
        public static float DEF_LEGENDARY_STATE_04_REQ_EGG_COUNT = 12f;
        public static float DEF_LEGENDARY_STATE_05_REQ_EGG_COUNT = 18f;
        public static float DEF_BLOCK_COIN_ELIXIR_REFILL_PERCENT = 2f;
        /// <summary>
        /// The minimum jet sizes rise by one per bomb kind, from 7 for a plain bomb to 11 for a
        /// legend bomb.
        /// </summary>
        public static float DEF_MIN_JET_SIZE_SPAWN_BOMB = 7f;
        public static float DEF_MIN_JET_SIZE_SPAWN_CROSS_BOMB = 8f;
        public static float DEF_MIN_JET_SIZE_SPAWN_SUPER_BOMB = 9f;
        public static float DEF_MIN_JET_SIZE_SPAWN_ULTRA_BOMB = 10f;
        public static float DEF_MIN_JET_SIZE_SPAWN_LEGEND_BOMB = 11f;
        public static float DEF_PER_FRIEND_INVITE_DIAMOND_REWARD_AMT = 5f;
        public static float DEF_MULTIPLAYER_COMBINATION_WAIT_DURATION = 10f;
        /// <summary>
        /// The four multiplayer percents sum to 100 (55+25+10+10).
        /// </summary>
        public static float DEF_MULTIPLAYER_BLOCK_COUNT_PERCENT = 55f;
        public static float DEF_MULTIPLAYER_DAMAGE_DONE_PERCENT = 25f;
        public static float DEF_MULTIPLAYER_ENEMY_TAP_COUNT_PERCENT = 10f;
        public static float DEF_MULTIPLAYER_FLAG_GET_COUNT_PERCENT = 10f;
        public static float DEF_MULTIPLAYER_MAX_BLOCK_COUNT_MULTIPLIER = 38f;
        public static float DEF_MULTIPLAYER_DAMAGE_DONE_MULTIPLIER = 1f;
        public static float DEF_MULTICOLOR_JET_BONUS_BASE_SCORE = 500f;
        public static float DEF_SNIPE_ATTACK_BONUS_BASE_SCORE = 100f;
        /// <summary>
        /// The mini slice counts follow the same suffix order as the roulette multipliers. They
        /// total 9 for normal (4+2+2+1) and 13 for premium (4+3+3+2+1).
        /// </summary>
        public static float DEF_ROULETTE_NORMAL_MINI_SLICE_COUNT_00 = 4f;
        public static float DEF_ROULETTE_NORMAL_MINI_SLICE_COUNT_01 = 2f;
        public static float DEF_ROULETTE_NORMAL_MINI_SLICE_COUNT_02 = 2f;
        public static float DEF_ROULETTE_NORMAL_MINI_SLICE_COUNT_03 = 1f;
        public static float DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_00 = 4f;
        public static float DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_01 = 3f;
        public static float DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_02 = 3f;
        public static float DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_03 = 2f;
        public static float DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_04 = 1f;
        public static float DEF_SHARE_RANK_OVERTAKE_COIN_REWARD_AMT = 200f;
        public static float DEF_SHARE_HIGH_SCORE_COIN_REWARD_AMT = 200f;
        public static float DEF_BEST_FRIEND_INVITE_ACCEPT_COIN_REWARD_AMT = 300f;
        /// <summary>
        /// The friend, follower, following and favorite caps are all 150.
        /// </summary>
        public static float DEF_FRIEND_MAX_COUNT = 150f;
        public static float DEF_FOLLOWER_MAX_COUNT = 150f;
        public static float DEF_FOLLOWING_MAX_COUNT = 150f;
        public static float DEF_FAVORITE_MAX_COUNT = 150f;
        public static float DEF_RANKING_MIN_PLAYER_COUNT = 3f;
        public static float DEF_RANKING_FAKE_PLAYER_PER_STAR_SCORE = 100f;
        public static float DEF_SNIPE_ATTACK_BONUS_BASE_COIN = 10f;
        public static float DEF_BEST_FRIEND_REWARD_MAX_COUNT = 3f;
        public static float DEF_BEST_FRIEND_REWARD_DIAMOND_AMT = 3f;
        public static float DEF_STAGE_FLAG_CHAR_XP_BONUS_AMT = 100f;
        public static float DEF_STAGE_MULTIPLAYER_SKILL_CHAIN_CHANCE_SECONDS_COUNT = 10f;
        public static float DEF_PER_FRIEND_RATE_COIN_REWARD_AMT = 50f;
        public static float DEF_CHARGED_ATTACK_MULTIPLIER = 1f;
        public static float DEF_SOCIAL_REVIEW_REWARD_DIAMOND_AMT = 3f;
        public static float DEF_SKILL_AUTO_CHARGE_DURATION = 45f;
        public static float DEF_HEALTH_AUTO_MAX_RECOVER_DURATION = 180f;
        public static float DEF_RENTAL_EGG_ATTACK_POWER = 4f;
        public static float DEF_RENTAL_EGG_SCORE = 10f;
        public static float DEF_MULTIPLAYER_FLAG_GET_SCORE = 100f;
        public static float DEF_MAX_COIN_SODA = 1000f;
        public static float DEF_MAX_STREAK_COUNT = 38f;
        /// <summary>
        /// The coins for a dead monster are 5 for a snipe, 3 for a tap and 30 for a KO.
        /// </summary>
        public static float DEF_COIN_ON_DEAD_MONSTER_SNIPE = 5f;
        public static float DEF_COIN_ON_DEAD_MONSTER_TAP = 3f;
        public static float DEF_COIN_ON_DEAD_MONSTER_KO = 30f;

        // Candy stats

        public static float DEF_CANDY_DROP_PROBABILITY = 50f;
        public static float DEF_CANDY_TICKET_GET_AMOUNT = 1f;
        /// <summary>
        /// Candy and candy tickets share the same conversion value, 100.
        /// </summary>
        public static float DEF_CANDY_TOCOIN_CONVERSION = 100f;
        public static float DEF_CANDY_TICKET_TOCOIN_CONVERSION = 100f;

    }
}
