namespace TelreVo.Game.Shared
{
    /*  Items and currencies  */
    public enum eItemTypeId
    {
	    /// <summary>
	    /// Kinds of reward, price and inventory entry. Values are shared with the server and the game
	    /// data, so they stay fixed and new kinds go before COUNT. Each currency has a paid and a free
	    /// pool (Coin and CoinFree, ...); InventoryHelper spends the free pool first. Texts are looked
	    /// up as MSG_NAME_ plus the name.
	    /// </summary>
	    NULL = 0
	    ,Coin = 1                 	// paid coins
	    ,CoinFree = 2             	// free coins
	    ,Diamond = 3
	    ,DiamondFree = 4
	    ,Elixir = 5
	    ,ElixirFree = 6
	    ,Medal = 7
	    ,Candy = 8                	// candy event
	    ,CandyTicket = 9
	    ,HeroGachaTicket = 10
	    ,MonsterGachaTicket = 11
	    ,Character = 12
	    ,CharacterXp = 13
	    ,Skill = 14               	// skill or spell, named by an eSkillId
	    ,SkillBoost = 15
	    ,IAP = 16                 	// real money
	    ,AreaBadge = 17
	    ,InvitationAddon = 18
	    ,COUNT = 19
    };
}
