namespace TelreVo.Game.Shared
{
    /*  Gimmicks  */
    public enum eGimmickId
    {
	    /// <summary>
	    /// Stage gimmicks, shared with the server and the stage data; new ids go before COUNT. A board
	    /// gimmick (GBS_) is built as the class Gimmick_ plus its name, with GimmickProps_ plus its name
	    /// for its properties (GimmickProps_NULL when there is none). The BTY_GMK_ ids score the block
	    /// gimmick of the block type of the same suffix.
	    /// </summary>
	    NULL = 0
	    ,GBS_HIDDEN_FLOOR_00 = 1
	    ,GBS_SECRET_DOOR_00 = 2
	    ,GBS_SECRET_STAIRS_00 = 3
	    ,GBS_SECRET_WAVE_00 = 4
	    ,GBS_SWITCH_FLOOR_00 = 5
	    ,GBS_UFO_FLYER_00 = 6
	    ,BTY_GMK_BIG_BLOCK = 7
	    ,BTY_GMK_BLACK_HOLE = 8
	    ,BTY_GMK_CHAMPAGNE_BLOCK = 9
	    ,BTY_GMK_COLORLESS_PRESENT_BLOCK = 10
	    ,BTY_GMK_ELIXIR_BLOCK = 11
	    ,BTY_GMK_EMPTY_PRESENT_BLOCK = 12
	    ,BTY_GMK_GUMMY_BLOCK = 13
	    ,BTY_GMK_LOCK = 14
	    ,BTY_GMK_LOCK_TAP = 15
	    ,BTY_GMK_MINI_BLOCK = 16
	    ,BTY_GMK_MISSILE_BLOCK = 17
	    ,BTY_GMK_POISON_ELIXIR_BLOCK = 18
	    ,BTY_GMK_POISON_ELIXIR_BOMB = 19
	    ,BTY_GMK_PRESENT_BLOCK = 20
	    ,BTY_GMK_SUPER_BLOCK = 21
	    ,COUNT = 22
    };
}
