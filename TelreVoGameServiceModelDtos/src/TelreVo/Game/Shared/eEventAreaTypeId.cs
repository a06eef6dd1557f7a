namespace TelreVo.Game.Shared
{
    /*  Map event area kinds  */
    public enum eEventAreaTypeId
    {
	    /// <summary>
	    /// What an event area unlocks: a stage, a sealed character or a reward pack. NA at 0 means no
	    /// kind; new kinds go before COUNT.
	    /// </summary>
	    NA = 0
	    ,Stage = 1
	    ,SealedCharacter = 2
	    ,Reward = 3
	    ,COUNT = 4
    };
}
