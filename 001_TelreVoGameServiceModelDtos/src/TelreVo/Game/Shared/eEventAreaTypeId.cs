namespace TelreVo.Game.Shared
{
    /*  Map event area kinds  */
    public enum eEventAreaTypeId
    {
	    /// <summary>
	    /// What an event area unlocks: a stage, a sealed character or a reward pack. NULL at 0 means no
	    /// kind; new kinds go before COUNT.
	    /// </summary>
	    NULL = 0
	    ,EAT_STAGE = 1
	    ,EAT_SEALED_CHARACTER = 2
	    ,EAT_REWARD = 3
	    ,COUNT = 4
    };
}
