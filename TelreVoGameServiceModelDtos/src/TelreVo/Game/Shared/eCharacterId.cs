namespace TelreVo.Game.Shared
{
    /*  마녀들  */
    public enum eCharacterId
    {
	    /// <summary>
	    /// The two runs are contiguous: heroes 1 to 64, monsters 65 to 153. Code that tests the
	    /// range instead of eCharacterTypeId depends on that split, so a new hero inserted inside
	    /// the hero run would shift every monster number and break saved and transmitted data. New
	    /// characters of either kind therefore go before COUNT, which rises by one, leaving all
	    /// existing values where they are. NULL at 0 is the default and means no character. COUNT
	    /// (154) is one past the last real id, so arrays sized by it hold every character and a
	    /// received value v is valid only when 0 &lt; v &lt; COUNT. The hero suffix matches its
	    /// value (HERO_010 is 10), but a monster's value is its suffix plus 64, for example
	    /// CANDY_MONSTER_001 = 65 and CANDY_MONSTER_089 = 153, so the suffix cannot be cast or used
	    /// as an index directly. The prefix and number of a name do not fix its category: several
	    /// final boss and hidden entries sit among CANDY_MONSTER names, and the category, including
	    /// boss and midboss, is a separate eCharacterTypeId value.
	    /// </summary>
	    NULL = 0
	    ,CBS_CHAR_FOOD_HERO_001 = 1         	//  강아지
	    ,CBS_CHAR_FOOD_HERO_002 = 2         	//  노을이
	    ,CBS_CHAR_FOOD_HERO_003 = 3         	//  산이
	    ,CBS_CHAR_FOOD_HERO_004 = 4         	//  감튀
	    ,CBS_CHAR_FOOD_HERO_005 = 5         	//  팝콘
	    ,CBS_CHAR_FOOD_HERO_006 = 6         	//  곰젤리
	    ,CBS_CHAR_FOOD_HERO_007 = 7         	//  문어살
	    ,CBS_CHAR_FOOD_HERO_008 = 8         	//  핫도그
	    ,CBS_CHAR_FOOD_HERO_009 = 9         	//  카미민
	    ,CBS_CHAR_FOOD_HERO_010 = 10        	//  굴굴
	    ,CBS_CHAR_FOOD_HERO_011 = 11        	//  크레토스
	    ,CBS_CHAR_FOOD_HERO_012 = 12        	//  망고
	    ,CBS_CHAR_FOOD_HERO_013 = 13        	//  나우
	    ,CBS_CHAR_FOOD_HERO_014 = 14        	//  제리
	    ,CBS_CHAR_FOOD_HERO_015 = 15        	//  만두
	    ,CBS_CHAR_FOOD_HERO_016 = 16        	//  슬라임
	    ,CBS_CHAR_FOOD_HERO_017 = 17        	//  피나
	    ,CBS_CHAR_FOOD_HERO_018 = 18        	//  버킹엄
	    ,CBS_CHAR_FOOD_HERO_019 = 19        	//  침침
	    ,CBS_CHAR_FOOD_HERO_020 = 20        	//  옥수수의 수호신
	    ,CBS_CHAR_FOOD_HERO_021 = 21        	//  머쉬
	    ,CBS_CHAR_FOOD_HERO_022 = 22        	//  할라
	    ,CBS_CHAR_FOOD_HERO_023 = 23        	//  피드랩
	    ,CBS_CHAR_FOOD_HERO_024 = 24        	//  가나디
	    ,CBS_CHAR_FOOD_HERO_025 = 25        	//  데니쉬
	    ,CBS_CHAR_FOOD_HERO_026 = 26        	//  디노
	    ,CBS_CHAR_FOOD_HERO_027 = 27        	//  아리스
	    ,CBS_CHAR_FOOD_HERO_028 = 28        	//  꼼지
	    ,CBS_CHAR_FOOD_HERO_029 = 29        	//  불도그
	    ,CBS_CHAR_FOOD_HERO_030 = 30        	//  로시니
	    ,CBS_CHAR_FOOD_HERO_031 = 31        	//  산타
	    ,CBS_CHAR_FOOD_HERO_032 = 32        	//  주디진
	    ,CBS_CHAR_FOOD_HERO_033 = 33        	//  봉츄르
	    ,CBS_CHAR_FOOD_HERO_034 = 34        	//  스노우볼
	    ,CBS_CHAR_FOOD_HERO_035 = 35        	//  모로
	    ,CBS_CHAR_FOOD_HERO_036 = 36        	//  소라
	    ,CBS_CHAR_FOOD_HERO_037 = 37        	//  닉스
	    ,CBS_CHAR_FOOD_HERO_038 = 38        	//  미키
	    ,CBS_CHAR_FOOD_HERO_039 = 39        	//  홍난
	    ,CBS_CHAR_FOOD_HERO_040 = 40        	//  큐브
	    ,CBS_CHAR_FOOD_HERO_041 = 41        	//  013
	    ,CBS_CHAR_FOOD_HERO_042 = 42        	//  하티
	    ,CBS_CHAR_FOOD_HERO_043 = 43        	//  툭툭아
	    ,CBS_CHAR_FOOD_HERO_044 = 44        	//  캔디
	    ,CBS_CHAR_FOOD_HERO_045 = 45        	//  룬 (히든)
	    ,CBS_CHAR_FOOD_HERO_046 = 46        	//  타로 (히든)
	    ,CBS_CHAR_FOOD_HERO_047 = 47        	//  보라타르트 (히든)
	    ,CBS_CHAR_FOOD_HERO_048 = 48        	//  딸기팽 (히든)
	    ,CBS_CHAR_FOOD_HERO_049 = 49        	//  파이린 (히든)
	    ,CBS_CHAR_FOOD_HERO_050 = 50        	//  사포 (히든)
	    ,CBS_CHAR_FOOD_HERO_051 = 51        	//  유니콘
	    ,CBS_CHAR_FOOD_HERO_052 = 52        	//  공룡이
	    ,CBS_CHAR_FOOD_HERO_053 = 53        	//  오구기
	    ,CBS_CHAR_FOOD_HERO_054 = 54        	//  왕자
	    ,CBS_CHAR_FOOD_HERO_055 = 55        	//  콤비
	    ,CBS_CHAR_FOOD_HERO_056 = 56        	//  장미
	    ,CBS_CHAR_FOOD_HERO_057 = 57        	//  아타
	    ,CBS_CHAR_FOOD_HERO_058 = 58        	//  겔리
	    ,CBS_CHAR_FOOD_HERO_059 = 59
	    ,CBS_CHAR_FOOD_HERO_060 = 60        	//  돼

	    ,CBS_CHAR_FOOD_HERO_061 = 61        	//  씨앗
	    ,CBS_CHAR_FOOD_HERO_062 = 62        	//  새싹
	    ,CBS_CHAR_FOOD_HERO_063 = 63        	//  나무
	    ,CBS_CHAR_FOOD_HERO_064 = 64        	//  열매

	    ,CBS_CHAR_CANDY_MONSTER_001 = 65        	//  뚱팬더
	    ,CBS_CHAR_CANDY_MONSTER_002 = 66        	//  우갈지
	    ,CBS_CHAR_CANDY_MONSTER_003 = 67        	//  무라님
	    ,CBS_CHAR_CANDY_MONSTER_004 = 68        	//  쌍무지
	    ,CBS_CHAR_CANDY_MONSTER_005 = 69        	//  단단
	    ,CBS_CHAR_CANDY_MONSTER_006 = 70        	//  크록스
	    ,CBS_CHAR_CANDY_MONSTER_007 = 71        	//  쌍무지1
	    ,CBS_CHAR_CANDY_MONSTER_008 = 72        	//  쌍무지2
	    ,CBS_CHAR_CANDY_MONSTER_009 = 73        	//  해리소다
	    ,CBS_CHAR_CANDY_MONSTER_010 = 74        	//  똑쟁이
	    ,CBS_CHAR_CANDY_MONSTER_011 = 75        	//  지니
	    ,CBS_CHAR_CANDY_MONSTER_012 = 76        	//  콜롭
	    ,CBS_CHAR_CANDY_MONSTER_013 = 77        	//  킹콤
	    ,CBS_CHAR_CANDY_MONSTER_014 = 78        	//  다이아를 탐내는 자
	    ,CBS_CHAR_CANDY_MONSTER_015 = 79        	//  달콤한 셰프
	    ,CBS_CHAR_CANDY_MONSTER_016 = 80        	//  달콤우갈지
	    ,CBS_CHAR_CANDY_MONSTER_017 = 81        	//  잠깐인형
	    ,CBS_CHAR_CANDY_MONSTER_018 = 82        	//  시럽요정
	    ,CBS_CHAR_CANDY_MONSTER_019 = 83        	//  달고나요정
	    ,CBS_CHAR_CANDY_MONSTER_020 = 84        	//  유령 킹콤
	    ,CBS_CHAR_CANDY_MONSTER_021 = 85        	//  사탕수수 지니
	    ,CBS_CHAR_CANDY_MONSTER_022 = 86        	//  곤약모독
	    ,CBS_CHAR_CANDY_MONSTER_023 = 87        	//  뒤돜아바켠
	    ,CBS_CHAR_CANDY_MONSTER_024 = 88        	//  시명이
	    ,CBS_CHAR_CANDY_MONSTER_025 = 89        	//  다이아를 탐내는 자님
	    ,CBS_CHAR_CANDY_MONSTER_026 = 90        	//  달콤한 셰프님
	    ,CBS_CHAR_CANDY_MONSTER_027 = 91        	//  달콤왕자님
	    ,CBS_CHAR_CANDY_MONSTER_028 = 92        	//  잠깐갑옷인형
	    ,CBS_CHAR_CANDY_MONSTER_029 = 93        	//  시럽요정퀸
	    ,CBS_CHAR_CANDY_MONSTER_030 = 94        	//  달고나요정퀸
	    ,CBS_CHAR_CANDY_MONSTER_031 = 95        	//  곤약모독님
	    ,CBS_CHAR_CANDY_MONSTER_032 = 96        	//  뒤돜아바켠님
	    ,CBS_CHAR_CANDY_MONSTER_033 = 97        	//  시명이님
	    ,CBS_CHAR_CANDY_MONSTER_034 = 98        	//  유령 킹콤님
	    ,CBS_CHAR_CANDY_MONSTER_035 = 99        	//  지니님
	    ,CBS_CHAR_CANDY_MONSTER_036 = 100        	//  똑쟁이님

	    ,CBS_CHAR_CANDY_MONSTER_037 = 101        	//  최종보스 지니
	    ,CBS_CHAR_CANDY_MONSTER_038 = 102        	//  최종보스 콜롭
	    ,CBS_CHAR_CANDY_MONSTER_039 = 103        	//  최종보스 우갈지
	    ,CBS_CHAR_CANDY_MONSTER_040 = 104        	//  최종보스 무라님
	    ,CBS_CHAR_CANDY_MONSTER_041 = 105        	//  최종보스 뚱팬더
	    ,CBS_CHAR_CANDY_MONSTER_042 = 106        	//  최종보스 킹콤
	    ,CBS_CHAR_CANDY_MONSTER_043 = 107        	//  최종보스 크록스
	    ,CBS_CHAR_CANDY_MONSTER_044 = 108        	//  최종보스 다이아탐내는자
	    ,CBS_CHAR_CANDY_MONSTER_045 = 109        	//  최종보스 달콤한셰프
	    ,CBS_CHAR_CANDY_MONSTER_046 = 110        	//  스켈톤 해리 (히든)
	    ,CBS_CHAR_CANDY_MONSTER_047 = 111        	//  스켈톤 곰젤라 (히든)
	    ,CBS_CHAR_CANDY_MONSTER_048 = 112        	//  스켈톤 아이린 (히든)
	    ,CBS_CHAR_CANDY_MONSTER_049 = 113        	//  스켈톤 보라타 (히든)
	    ,CBS_CHAR_CANDY_MONSTER_050 = 114        	//  버섯나방
	    ,CBS_CHAR_CANDY_MONSTER_051 = 115        	//  1세대 자동차
	    ,CBS_CHAR_CANDY_MONSTER_052 = 116        	//  젤리 구조대원 1
	    ,CBS_CHAR_CANDY_MONSTER_053 = 117        	//  젤리 구조대원 2
	    ,CBS_CHAR_CANDY_MONSTER_054 = 118        	//  젤리 구조대원 3
	    ,CBS_CHAR_CANDY_MONSTER_055 = 119        	//  젤리 구조대원 4
	    ,CBS_CHAR_CANDY_MONSTER_056 = 120        	//  쌍둥이붕어
	    ,CBS_CHAR_CANDY_MONSTER_057 = 121        	//  대빵님
	    ,CBS_CHAR_CANDY_MONSTER_058 = 122        	//  2세대 자동차
	    ,CBS_CHAR_CANDY_MONSTER_059 = 123        	//  뿅이님
	    ,CBS_CHAR_CANDY_MONSTER_060 = 124        	//  클럽 자동차
	    ,CBS_CHAR_CANDY_MONSTER_061 = 125        	//  헬멧
	    ,CBS_CHAR_CANDY_MONSTER_062 = 126        	//  최종보스님
	    ,CBS_CHAR_CANDY_MONSTER_063 = 127        	//  구구
	    ,CBS_CHAR_CANDY_MONSTER_064 = 128        	//  콜롬비아합주단
	    ,CBS_CHAR_CANDY_MONSTER_065 = 129        	//  버블버블
	    ,CBS_CHAR_CANDY_MONSTER_066 = 130        	//  명랑
	    ,CBS_CHAR_CANDY_MONSTER_067 = 131        	//  동물특공대 1
	    ,CBS_CHAR_CANDY_MONSTER_068 = 132        	//  행운의님프
	    ,CBS_CHAR_CANDY_MONSTER_069 = 133        	//  동물특공대 2
	    ,CBS_CHAR_CANDY_MONSTER_070 = 134        	//  동물특공대 3
	    ,CBS_CHAR_CANDY_MONSTER_071 = 135        	//  콜록
	    ,CBS_CHAR_CANDY_MONSTER_072 = 136        	//  로이
	    ,CBS_CHAR_CANDY_MONSTER_073 = 137        	//  동물특공대 4
	    ,CBS_CHAR_CANDY_MONSTER_074 = 138        	//  A5버스
	    ,CBS_CHAR_CANDY_MONSTER_075 = 139        	//  광물탱이
	    ,CBS_CHAR_CANDY_MONSTER_076 = 140        	//  I5 택시
	    ,CBS_CHAR_CANDY_MONSTER_077 = 141        	//  하모바
	    ,CBS_CHAR_CANDY_MONSTER_078 = 142        	//  드림
	    ,CBS_CHAR_CANDY_MONSTER_079 = 143        	//  쫑이
	    ,CBS_CHAR_CANDY_MONSTER_080 = 144        	//  키즈 택시
	    ,CBS_CHAR_CANDY_MONSTER_081 = 145        	//  홍연대원 1
	    ,CBS_CHAR_CANDY_MONSTER_082 = 146        	//  홍연대원 2
	    ,CBS_CHAR_CANDY_MONSTER_083 = 147        	//  홍연대원 3
	    ,CBS_CHAR_CANDY_MONSTER_084 = 148        	//  홍연대원 4
	    ,CBS_CHAR_CANDY_MONSTER_085 = 149        	//  사봉이
	    ,CBS_CHAR_CANDY_MONSTER_086 = 150        	//  사탕 버스
	    ,CBS_CHAR_CANDY_MONSTER_087 = 151        	//  소다 3세대
	    ,CBS_CHAR_CANDY_MONSTER_088 = 152        	//  달콤진 왕자님
	    ,CBS_CHAR_CANDY_MONSTER_089 = 153        	//  리니러
	    ,COUNT = 154
    };
}
