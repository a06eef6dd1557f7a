namespace TelreVo.Game.Shared
{
    /* 블록 */
    public enum BlockId
    {
	    /// <summary>
	    /// Values are exchanged between server and clients, so each member keeps its number for
	    /// good; a new kind goes just before COUNT, which moves up by one. Renumbering or
	    /// reordering an existing member makes the two sides read different blocks. NULL is 0, the
	    /// default of an unset field, so it stands for no block rather than a real kind. COUNT is
	    /// one past the last real member (87 here), which makes it a bound for arrays indexed by
	    /// block id and a range check: a received value v is a real kind only when 0 &lt; v &lt;
	    /// COUNT. The first five members, fire through light, use the same numbers 1 to 5 as
	    /// eElementTypeId, so casting between the two gives the matching element only while both
	    /// lists keep that order. Values from 56 on carry no description, and variants of one
	    /// family are not adjacent: for example cross, super, ultra and legend forms of roulette,
	    /// coin and elixir bombs are spread across the range. Code must compare members by name and
	    /// never assume a family lies in one contiguous span.
	    /// </summary>
	    NULL = 0
	    ,BBS_FIRE = 1                                	    // 불
	    ,BBS_TREE = 2                                	    // 나무
	    ,BBS_WATER = 3                              	    // 물
	    ,BBS_DARK = 4                                	    // 어둠
	    ,BBS_LIGHT = 5                               	    // 빛
	    ,BBS_COIN = 6                                	    // 코인
	    ,BBS_SCORE = 7                               	    // 점수
	    ,BBS_BOMB = 8                                	    // 폭탄
	    ,BBS_SUPER_BOMB = 9                          	    // 슈퍼폭탄
	    ,BBS_ULTRA_BOMB = 10                         	    // 울트라폭탄
	    ,BBS_LEGEND_BOMB = 11                        	    // 전설폭탄
	    ,BBS_ROULETTE_BOMB = 12                      	    // 폭탄 모드 변경 룰렛 폭탄
	    ,BBS_ROULETTE_SUPER_BOMB = 13                	    // 슈퍼폭탄 모드 변경 룰렛 폭탄
	    ,BBS_ROULETTE_ULTRA_BOMB = 14                	    // 울트라폭탄 모드 변경 룰렛 폭탄
	    ,BBS_ROULETTE_LEGEND_BOMB = 15               	    // 전설폭탄 모드 변경 룰렛 폭탄
	    ,BBS_VERTICAL_BOMB = 16                      	    // 세로 폭탄
	    ,BBS_TIME_STOP = 17                          	    // 타임스탑
	    ,BBS_COIN_BOMB = 18                          	    // 코인 폭탄
	    ,BBS_ELEMENT_SORT = 19                       	    // 다섯속성 블록 정렬
	    ,BBS_MYSKILL_BOMB = 20                       	    // 잠긴 내 스킬
	    ,BBS_CROSS_BOMB = 21                         	    // 십자 폭발
	    ,BBS_LOAD_BOMB = 22                          	    // 반응 블록
	    ,BBS_FEVER_TIME = 23                         	    // 피버 타임
	    ,BBS_MYBLOCK_BOMB = 24                       	    // 내 블록 폭발
	    ,BBS_CLEANER = 25                            	    // 정리
	    ,BBS_FRIEND_SKILL_ACTIVATE = 26              	    // 우정 스킬 습득
	    ,BBS_FRIEND = 27                             	    // 친구 하트 잠금
	    ,BBS_LOCK = 28                               	    // 잠금블록
	    ,BBS_COIN_CROSS_BOMB = 29                    	    // 코인 십자 폭탄
	    ,BBS_COIN_SUPER_BOMB = 30                    	    // 코인 슈퍼 폭탄
	    ,BBS_COIN_ULTRA_BOMB = 31                    	    // 코인 울트라 폭탄
	    ,BBS_LOAD_SUPER_BOMB = 32                    	    // 반응 슈퍼폭탄
	    ,BBS_LOAD_ULTRA_BOMB = 33                    	    // 반응 울트라폭탄
	    ,BBS_LOAD_MIRACLE_BOMB = 34                  	    // 반응 기적폭탄
	    ,BBS_LOAD_LEGEND_BOMB = 35                   	    // 반응 전설폭탄
	    ,BBS_ROULETTE_CROSS_BOMB = 36                	    // 십자폭탄 모드 변경 룰렛 폭탄
	    ,BBS_COIN_LEGEND_BOMB = 37                   	    // 코인 전설 폭탄
	    ,BBS_VERTICAL_SUPER_BOMB = 38                	    // 세로 슈퍼 폭탄
	    ,BBS_VERTICAL_ULTRA_BOMB = 39                	    // 세로 울트라 폭탄
	    ,BBS_VERTICAL_LEGEND_BOMB = 40               	    // 세로 전설 폭탄
	    ,BBS_RANDOM_BOMB = 41                        	    // 랜덤폭탄
	    ,BBS_MYBLOCK_CROSS_BOMB = 42                 	    // 엘릭서 폭탄 십자
	    ,BBS_MYBLOCK_SUPER_BOMB = 43                 	    // 엘릭서 폭탄 슈퍼
	    ,BBS_MYBLOCK_ULTRA_BOMB = 44                 	    // 엘릭서 폭탄 울트라
	    ,BBS_MYBLOCK_LEGEND_BOMB = 45                	    // 엘릭서 폭탄 전설
	    ,BBS_RESCUE_BOMB = 46                        	    // 프렌즈 스킬 폭탄
	    ,BBS_RESCUE_CROSS_BOMB = 47                  	    // 프렌즈 십자 스킬 폭탄
	    ,BBS_RESCUE_SUPER_BOMB = 48                  	    // 프렌즈 슈퍼 스킬 폭탄
	    ,BBS_RESCUE_ULTRA_BOMB = 49                  	    // 프렌즈 울트라 스킬 폭탄
	    ,BBS_RESCUE_LEGEND_BOMB = 50                 	    // 프렌즈 레전드 스킬 폭탄
	    ,BBS_COIN_ELIXIR_BOMB = 51                   	    // 코인 엘릭서
	    ,BBS_COIN_ELIXIR_CROSS_BOMB = 52             	    // 코인 엘릭서 폭탄
	    ,BBS_COIN_ELIXIR_SUPER_BOMB = 53             	    // 코인 엘릭서 슈퍼 폭탄
	    ,BBS_COIN_ELIXIR_ULTRA_BOMB = 54             	    // 코인 엘릭서 울트라 폭탄
	    ,BBS_COIN_ELIXIR_LEGEND_BOMB = 55            	    // 코인 엘릭서 레전드 폭탄
	    ,BBS_GUMMY_BLOCK = 56
	    ,BBS_CHAMPAGNE_BLOCK = 57
	    ,BBS_MISSILE_BLOCK = 58
	    ,BBS_SUPER_BLOCK = 59
	    ,BBS_ELIXIR_BLOCK = 60
	    ,BBS_BIG_BLOCK = 61
	    ,BBS_JET_LOCK_BLOCK = 62
	    ,BBS_MINI_BLOCK = 63
	    ,BBS_POISON_ELIXIR_BOMB = 64
	    ,BBS_POISON_ELIXIR_CROSS_BOMB = 65
	    ,BBS_POISON_ELIXIR_SUPER_BOMB = 66
	    ,BBS_POISON_ELIXIR_ULTRA_BOMB = 67
	    ,BBS_POISON_ELIXIR_LEGEND_BOMB = 68
	    ,BBS_COLORLESS_PRESENT_BLOCK = 69
	    ,BBS_PRESENT_BLOCK = 70
	    ,BBS_BLACK_HOLE = 71
	    ,BBS_SECRET_STAIRS_UP = 72
	    ,BBS_SECRET_STAIRS_DOWN = 73
	    ,BBS_ELIXIR_BOMB = 74
	    ,BBS_ELIXIR_CROSS_BOMB = 75
	    ,BBS_ELIXIR_SUPER_BOMB = 76
	    ,BBS_ELIXIR_ULTRA_BOMB = 77
	    ,BBS_ELIXIR_LEGEND_BOMB = 78
	    ,BBS_RANDOM = 79
	    ,BBS_MYBLOCK = 80
	    ,BBS_FIXED_RANDOM_1 = 81
	    ,BBS_FIXED_RANDOM_2 = 82
	    ,BBS_FIXED_RANDOM_3 = 83
	    ,BBS_FIXED_RANDOM_4 = 84
	    ,BBS_LOCK_TAP = 85
	    ,BBS_CORE_TAP = 86
	    ,COUNT = 87
    };

}
