namespace TelreVo.Game.Shared
{
    /*  Monster skill triggers  */
    public enum eSkillTriggerType
    {
	    /// <summary>
	    /// When a monster skill fires; the trigger is built by name as SkillTrigger_ plus the member, and
	    /// NULL gives the trigger that never fires. Shared with the skill data; new triggers go before COUNT.
	    /// </summary>
	    NULL = 0
	    ,STT_ATTACK_END = 1
	    ,STT_ATTACK_START = 2
	    ,STT_BLOCK_MOVE_COUNT = 3
	    ,STT_BOMB_SPAWN_COUNT = 4
	    ,STT_ELIXIR_USE_START = 5
	    ,STT_HP_ZERO = 6
	    ,STT_PASSIVE = 7
	    ,STT_TIMER = 8
	    ,STT_TIMER_OR_ATTACK_END = 9
	    ,COUNT = 10
    };
}
