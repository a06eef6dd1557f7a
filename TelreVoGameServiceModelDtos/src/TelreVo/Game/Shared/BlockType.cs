namespace TelreVo.Game.Shared
{
    /* 블록 타입 */
    public enum BlockType
    {
	    /// <summary>
	    /// Shared by server and clients, so existing numbers must stay fixed; new categories go
	    /// before COUNT, which is raised to match. NULL at 0 is the default and means no category.
	    /// COUNT (52) is one past the last member and bounds arrays and range checks, with valid
	    /// values 1 to 51. Several categories, for example BTY_LOCK_TAP_MAGNET, BTY_LOCK_TAP_SLIDE
	    /// and BTY_EMPTY_PRESENT_BLOCK, have no BlockId of the same name, and the numbers of the
	    /// two lists differ, so neither enum may be cast to the other.
	    /// </summary>
	    NULL = 0
	    ,BTY_HERO = 1                 	// 히어로
	    ,BTY_MONSTER = 2              	// 몬스터
	    ,BTY_BOMB = 3                 	// 폭탄
	    ,BTY_ROULETTE_BOMB = 4        	// 룰렛 폭탄
	    ,BTY_TRANSFORMATION = 5       	// 변신
	    ,BTY_LUCKY = 6                	// 럭키
	    ,BTY_LOCK = 7                 	// 잠금블록
	    ,BTY_COIN = 8                 	// 코인
	    ,BTY_SCORE = 9                	// 점수
	    ,BTY_TIME = 10                	// 시간
	    ,BTY_RANDOM_BOMB = 11         	// 랜덤폭탄
	    ,BTY_RESCUE_BOMB = 12         	// 구조 폭탄
	    ,BTY_VERTICAL_BOMB = 13       	// 세로 폭탄
	    ,BTY_TIME_STOP = 14           	// 타임 스탑
	    ,BTY_COIN_BAG = 15            	// 코인 보따리
	    ,BTY_ELEMENT_SORT = 16        	// 다섯 속성 블록 모으기
	    ,BTY_CHANGE_TO_MYBLOCK = 17   	//  내블록으로 변경 - 엘릭서
	    ,BTY_MYSKILL = 18             	//  폭발 - 엘릭서
	    ,BTY_CROSS_BOMB = 19          	//  십자 폭탄
	    ,BTY_LOAD_BOMB = 20           	//  반응 폭탄
	    ,BTY_FEVER_TIME = 21          	//  피버타임
	    ,BTY_MYBLOCK_BOMB = 22        	//  내블록 폭발
	    ,BTY_JET_PAINT = 23           	//  젯으로 칠하기
	    ,BTY_CLEANER = 24             	//  정리
	    ,BTY_RAINBOW = 25
	    ,BTY_STRAIGHT_CROSS_BOMB = 26 	//  직선 십자 폭탄
	    ,BTY_FRIEND_SKILL_ACTIVATE = 27//  우정 스킬 습득
	    ,BTY_SECRET_DOOR = 28
	    ,BTY_KEY = 29
	    ,BTY_COIN_BOMB = 30
	    ,BTY_ELIXIR_BOMB = 31
	    ,BTY_GUMMY_BLOCK = 32
	    ,BTY_CHAMPAGNE_BLOCK = 33
	    ,BTY_MISSILE_BLOCK = 34
	    ,BTY_SUPER_BLOCK = 35
	    ,BTY_ELIXIR_BLOCK = 36
	    ,BTY_BIG_BLOCK = 37
	    ,BTY_JET_LOCK_BLOCK = 38
	    ,BTY_POISON_ELIXIR_BLOCK = 39
	    ,BTY_MINI_BLOCK = 40
	    ,BTY_POISON_ELIXIR_BOMB = 41
	    ,BTY_COLORLESS_PRESENT_BLOCK = 42
	    ,BTY_PRESENT_BLOCK = 43
	    ,BTY_BLACK_HOLE = 44
	    ,BTY_EMPTY_PRESENT_BLOCK = 45
	    ,BTY_SECRET_STAIRS = 46
	    ,BTY_COIN_ELIXIR_BOMB = 47
	    ,BTY_LOCK_TAP = 48
	    ,BTY_LOCK_TAP_MAGNET = 49
	    ,BTY_LOCK_TAP_SLIDE = 50
	    ,BTY_CORE_TAP_BLOCK = 51
	    ,COUNT = 52
	};
}
