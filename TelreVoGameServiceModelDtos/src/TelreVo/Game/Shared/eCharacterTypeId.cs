namespace TelreVo.Game.Shared
{
    /*  캐릭터 타입  */
    public enum eCharacterTypeId
    {
	    /// <summary>
	    /// Fixed numbers shared between server and clients; append before COUNT (6), never
	    /// renumber. NULL at 0 means no category.
	    /// </summary>
	    NULL = 0
	    ,CTY_CHAR_FOOD_HERO = 1           	//  푸드 마녀
	    ,CTY_CHAR_CANDY_MONSTER = 2       	//  캔디 몬스터
	    ,CTY_CHAR_SEALED_HERO = 3         	//  봉인된 푸드 마녀
	    ,CTY_CHAR_BOSS_MONSTER = 4        	//  보스 몬스터
	    ,CTY_CHAR_MIDBOSS_MONSTER = 5     	//  중간보스 몬스터
	    ,COUNT = 6
    };
}
