namespace TelreVo.Game.Shared
{
    /*  속성  */
    public enum eElementTypeId
    {
	    /// <summary>
	    /// Ids 1 to 5 share numbers with the first five BlockId members, fire through light. Keep
	    /// both orders aligned and append before COUNT.
	    /// </summary>
	    NULL = 0
	    ,ETY_FIRE = 1    	// 불
	    ,ETY_TREE = 2    	// 나무
	    ,ETY_WATER = 3   	// 물
	    ,ETY_DARK = 4    	// 어둠
	    ,ETY_LIGHT = 5   	// 빛
	    ,COUNT = 6
    };
}
