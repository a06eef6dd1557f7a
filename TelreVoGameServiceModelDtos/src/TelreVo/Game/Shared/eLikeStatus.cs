namespace TelreVo.Game.Shared
{
    /*  Lunch box likes  */
    public enum eLikeStatus
    {
	    /// <summary>
	    /// State of a like between the player and a friend, as the server reports it; NULL at 0 means no
	    /// status arrived, and new states go before COUNT.
	    /// </summary>
	    NULL = 0
	    ,NotSent = 1     	// not liked yet
	    ,Liking = 2      	// liked
	    ,Give_Like = 3   	// liked back, reward to claim
	    ,COUNT = 4
    };
}
