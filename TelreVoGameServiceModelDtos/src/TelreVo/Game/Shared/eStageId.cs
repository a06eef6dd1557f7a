namespace TelreVo.Game.Shared
{
    /*  Stages  */
    public enum eStageId
    {
	    /// <summary>
	    /// Numbers are shared with the server and the game data, so existing values stay fixed and new
	    /// stages go before COUNT. Areas 01 to 03 hold twelve stages each (1 to 36: nine normal, a
	    /// mid-boss, a boss and a bonus stage), the three multiplayer stages follow at 37 to 39, then the
	    /// event, tutorial and later area stages. Names carry AREA plus two digits where a stage belongs
	    /// to an area, because the area is read from the name.
	    /// </summary>
	    NULL = 0
	    ,SBS_AREA01_NORMAL_STAGE01 = 1
	    ,SBS_AREA01_NORMAL_STAGE02 = 2
	    ,SBS_AREA01_NORMAL_STAGE03 = 3
	    ,SBS_AREA01_NORMAL_STAGE04 = 4
	    ,SBS_AREA01_NORMAL_STAGE05 = 5
	    ,SBS_AREA01_NORMAL_STAGE06 = 6
	    ,SBS_AREA01_NORMAL_STAGE07 = 7
	    ,SBS_AREA01_NORMAL_STAGE08 = 8
	    ,SBS_AREA01_NORMAL_STAGE09 = 9
	    ,SBS_AREA01_MIDBOSS_STAGE01 = 10
	    ,SBS_AREA01_BOSS_STAGE01 = 11
	    ,SBS_AREA01_BONUS_STAGE01 = 12
	    ,SBS_AREA02_NORMAL_STAGE01 = 13
	    ,SBS_AREA02_NORMAL_STAGE02 = 14
	    ,SBS_AREA02_NORMAL_STAGE03 = 15
	    ,SBS_AREA02_NORMAL_STAGE04 = 16
	    ,SBS_AREA02_NORMAL_STAGE05 = 17
	    ,SBS_AREA02_NORMAL_STAGE06 = 18
	    ,SBS_AREA02_NORMAL_STAGE07 = 19
	    ,SBS_AREA02_NORMAL_STAGE08 = 20
	    ,SBS_AREA02_NORMAL_STAGE09 = 21
	    ,SBS_AREA02_MIDBOSS_STAGE01 = 22
	    ,SBS_AREA02_BOSS_STAGE01 = 23
	    ,SBS_AREA02_BONUS_STAGE01 = 24
	    ,SBS_AREA03_NORMAL_STAGE01 = 25
	    ,SBS_AREA03_NORMAL_STAGE02 = 26
	    ,SBS_AREA03_NORMAL_STAGE03 = 27
	    ,SBS_AREA03_NORMAL_STAGE04 = 28
	    ,SBS_AREA03_NORMAL_STAGE05 = 29
	    ,SBS_AREA03_NORMAL_STAGE06 = 30
	    ,SBS_AREA03_NORMAL_STAGE07 = 31
	    ,SBS_AREA03_NORMAL_STAGE08 = 32
	    ,SBS_AREA03_NORMAL_STAGE09 = 33
	    ,SBS_AREA03_MIDBOSS_STAGE01 = 34
	    ,SBS_AREA03_BOSS_STAGE01 = 35
	    ,SBS_AREA03_BONUS_STAGE01 = 36
	    ,SBS_MULTIPLAYER_STAGE01 = 37
	    ,SBS_MULTIPLAYER_STAGE02 = 38
	    ,SBS_MULTIPLAYER_STAGE03 = 39
	    ,SBS_EVENT01_STAGE01 = 40
	    ,SBS_AREA01_TUTORIAL_STAGE01 = 41
	    ,SBS_AREA04_NORMAL_STAGE01 = 42
	    ,SBS_AREA05_NORMAL_STAGE01 = 43
	    ,SBS_AREA06_NORMAL_STAGE01 = 44
	    ,SBS_AREA07_NORMAL_STAGE01 = 45
	    ,SBS_AREA08_NORMAL_STAGE01 = 46
	    ,SBS_AREA09_NORMAL_STAGE01 = 47
	    ,SBS_AREA10_NORMAL_STAGE01 = 48
	    ,SBS_TEST_BOSS_STAGE01 = 49         	// test colosseum, no rental eggs
	    ,COUNT = 50
    };
}
