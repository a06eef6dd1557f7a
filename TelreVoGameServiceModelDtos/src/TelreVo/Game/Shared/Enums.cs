namespace TelreVo.Game.Shared {
    /// <summary>
    /// Stage type ids run without gaps from NULL = 0 to 7, and COUNT = 8 is one past the last id.
    /// That makes COUNT equal to the number of members before it, so it can size an array indexed
    /// by the enum's int value. Each member has an explicit number, so reordering the lines keeps
    /// every value. Adding a type means giving it 8 and raising COUNT to 9.
    /// </summary>
    public enum eStageTypeId : int {
        /// <summary>
        /// NULL is 0, the default value of an unassigned field of this enum type, so a zero read
        /// from data maps here and not onto a real stage type.
        /// </summary>
        NULL = 0,
        STY_NORMAL = 1,
        STY_BOSS = 2,
        STY_BONUS = 3,
        STY_RACE = 4,
        STY_MULTIPLAYER = 5,
        STY_BATTLE = 6,
        STY_CANDY_EVENT = 7,
        /// <summary>
        /// COUNT has to stay last and one above the highest id. Casting an int such as 9 to this
        /// enum does not reject it, so values at or past COUNT must be caught by a comparison.
        /// </summary>
        COUNT = 8,
    }

    /// <summary>
    /// The layout matches the stage types: ids 1 to 4, NULL = 0 as the default, and COUNT = 5 for
    /// sizing arrays or range checks.
    /// </summary>
    public enum eUFOTriggerTypeId : int {
        NULL = 0,
        TRIGGER_TIME = 1,
        TRIGGER_MONSTER_DEFEAT = 2,
        TRIGGER_UFO_DEFEAT = 3,
        TRIGGER_JET_COUNT = 4,
        COUNT = 5,
    }

    /// <summary>
    /// Requirement ids run from 1 to 88 with no gaps, so COUNT = 89. A check 0 &lt; id &lt; COUNT
    /// accepts exactly the named ids: 88 passes and 89 fails.
    /// </summary>
    public enum eUnlockRequireType : int {
        NULL = 0,
        URT_STAGE_SCORE = 1,
        URT_STARSTICK_COUNT = 2,
        URT_TREASUREBOX_COUNT = 3,
        URT_SCORE = 4,
        URT_AREA_KILL_CHAR_COUNT = 5,
        URT_STAGE_CLEAR_ID = 6,
        URT_SEALED_CHAR_REQ_COUNT = 7,
        URT_STAGE_CLEAR_COUNT = 8,
        URT_STAGE_KILL_CHAR_COUNT = 9,
        URT_SEALED_EVENT_AREA_CLEAR_ID = 10,
        URT_STAGE_ENTER_ID = 11,
        URT_GIMMICK_UFO_FLYER_COUNT = 12,
        URT_JET_WEAK_ENEMY_COUNT = 13,
        URT_MYSKILL_USE_COUNT = 14,
        URT_JET_LOAD_BLOCK_COUNT = 15,
        URT_JET_CLEAR_LOCK = 16,
        URT_CHAR_HP_ELIXIR_PERCENT = 17,
        URT_LOAD_BLOCK_COUNT = 18,
        URT_JET_CONNECT_COUNT = 19,
        URT_JET_ELEMENT_BLOCK_COUNT = 20,
        URT_JET_COUNT = 21,
        URT_JET_SIZE_COUNT = 22,
        URT_ALL_CLEAR_COUNT = 23,
        URT_COIN_COUNT = 24,
        URT_BOMB_FORM_SPECIFIC_COUNT = 25,
        URT_BOMB_FORM_COUNT = 26,
        URT_DAMAGE_DONE = 27,
        URT_FEVER_TIME_COUNT = 28,
        URT_KILL_CHAR_COUNT = 29,
        URT_COMBO_COUNT = 30,
        URT_MYSKILL_NORANK_USE_COUNT = 31,
        URT_GIMMICK_HIDDEN_FLOOR_COUNT = 32,
        URT_CHAR_MOVE_BOTTOM_COUNT = 33,
        URT_KILL_WEAK_ENEMY_COUNT = 34,
        URT_JET_BOTTOM_LINE_COUNT = 35,
        URT_JET_LEFT_LINE_VERTICAL_BLOCK_COUNT = 36,
        URT_GIMMICK_BOMB_WALL_BOTTOM_UP_COUNT = 37,
        URT_GIMMICK_HIDDEN_FLOOR_BEFORE_WALL_COUNT = 38,
        URT_SKILL_KILL_ENEMY_COUNT = 39,
        URT_KILL_ENEMY_SAME_TIME_COUNT = 40,
        URT_GIMMICK_SWITCH_FLOOR_ON_COUNT = 41,
        URT_KILL_ENEMY_ELEMENT_ORDER = 42,
        URT_GIMMICK_MAGIC_CIRCLE_NO_LOCK_BLOCK_COUNT = 43,
        URT_GIMMICK_MAGIC_CIRCLE_DESTROY_COUNTER = 44,
        URT_GIMMICK_NO_MAGIC_CIRCLE_KILL_ENEMY_COUNT = 45,
        URT_GIMMICK_TOMBSTONE_COUNT_BLOCK_COUNT = 46,
        URT_GIMMICK_TOMBSTONE_COUNT_BLOCK_ORDER = 47,
        URT_GIMMICK_TOMBSTONE_COUNT_BLOCK_COUNTDOWN_COUNT = 48,
        URT_GIMMICK_ALL_CLEAR_COUNTER = 49,
        URT_BLOCK_BELOW_ENEMY_CLEAR_COUNTER = 50,
        URT_ENEMY_ALL_RESURRECT_WAVE = 51,
        URT_GIMMICK_TOMBSTONE_COUNT_BLOCK_VALUE_TOTAL = 52,
        URT_GIMMICK_FROM_BOTTOM_INDEX = 53,
        URT_ATTACK_WEAK_ENEMY_COUNT = 54,
        URT_WAVE_MYSKILL_NORANK_USE_COUNT = 55,
        URT_GIMMICK_PRESENT_BOX_SAME_TIME_COUNT = 56,
        URT_GIMMICK_POISON_ELIXIR_NO_CLEAR_SNIPE_COUNT = 57,
        URT_GIMMICK_POISON_ELIXIR_SNIPE_COUNT = 58,
        URT_GIMMICK_BIG_BLOCK_SAME_TIME_COUNT = 59,
        URT_SNIPE_SAME_TIME_COUNT = 60,
        URT_ATTACK_ENEMY_SAME_TIME_COUNT = 61,
        URT_SUB_KILL_ENEMY_COUNT = 62,
        URT_SNIPE_CHAIN_COUNT = 63,
        URT_MULTICOLOR_JET_COUNT = 64,
        /// <summary>
        /// Ids 65 through 82 form one unbroken block sharing the URT_CHK_AVG_ prefix. As numbered
        /// now, the test 65 &lt;= id &lt;= 82 selects exactly these members.
        /// </summary>
        URT_CHK_AVG_STARSTICK_COUNT = 65,
        URT_CHK_AVG_TREASUREBOX_COUNT = 66,
        URT_CHK_AVG_STAGE_SCORE = 67,
        URT_CHK_AVG_AREA_KILL_CHAR_COUNT = 68,
        URT_CHK_AVG_DAILY_STAGE_CLEAR_COUNT = 69,
        URT_CHK_AVG_COMBO_COUNT = 70,
        URT_CHK_AVG_STAGE_JET_SIZE = 71,
        URT_CHK_AVG_JET_COUNT = 72,
        URT_CHK_AVG_STAGE_LOAD_COUNT = 73,
        URT_CHK_AVG_STAGE_LOAD_BLOCK_COUNT = 74,
        URT_CHK_AVG_JET_CONNECT_COUNT = 75,
        URT_CHK_AVG_ELEMENT_BLOCK_COUNT = 76,
        URT_CHK_AVG_ALLCLEAR_COUNT = 77,
        URT_CHK_AVG_COIN_COUNT = 78,
        URT_CHK_AVG_BOMB_FORM_SPECIFIC_COUNT = 79,
        URT_CHK_AVG_DAMAGE_DONE = 80,
        URT_CHK_AVG_FEVER_TIME_COUNT = 81,
        URT_CHK_AVG_SKILL_RANK_USE_COUNT = 82,
        /// <summary>
        /// Ids 83 to 86 share the URT_CHK_HIGHEST_ prefix. The next two ids, 87 and 88, carry
        /// neither prefix, so a member appended at the end would fall outside both prefix ranges.
        /// </summary>
        URT_CHK_HIGHEST_STAGE_ENTER_ID = 83,
        URT_CHK_HIGHEST_AREA_ENTER_ID = 84,
        URT_CHK_HIGHEST_AVG_ELEMENT_TYPE_ID = 85,
        URT_CHK_HIGHEST_AVG_BOMB_FORM_BASE_ID = 86,
        URT_PLAYER_LEVEL = 87,
        URT_JET_BLOCK_ID_COUNT = 88,
        /// <summary>
        /// COUNT has to be raised whenever a member is appended above 88. If it is not, the newest
        /// id equals COUNT and fails a below-COUNT check.
        /// </summary>
        COUNT = 89,
    }
}
