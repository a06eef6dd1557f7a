namespace TelreVo.Game.Shared
{
    /*  Inbox messages  */
    public enum eInboxMessageType
    {
	    /// <summary>
	    /// Kinds of inbox message, shared with the server; new kinds go before COUNT. NULL at 0 is an
	    /// unset message type.
	    /// </summary>
	    NULL = 0
	    ,TEXT = 1              	// plain message
	    ,CLAIM_ITEM = 2        	// item to claim
	    ,RANKING_REWARD = 3
	    ,INVITE_REWARD = 4
	    ,ADD_FRIEND_REQ = 5    	// friend request
	    ,ELIXIR_GIFT_REQ = 6   	// elixir request
	    ,GIFT_PROMO_ITEM = 7
	    ,COUNT = 8
    };
}
