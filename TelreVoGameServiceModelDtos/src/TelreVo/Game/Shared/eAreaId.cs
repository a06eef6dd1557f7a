namespace TelreVo.Game.Shared
{
    /*  영역/지역  */
    public enum eAreaId
    {
	    /// <summary>
	    /// Fixed numbers shared over the wire; append before COUNT (13) and never renumber. NULL at
	    /// 0 is the default, meaning no area, and valid areas run 1 to 12.
	    /// </summary>
	    NULL = 0
	    ,ABS_AREA01_00 = 1         	//  시작
	    ,ABS_AREA02_00 = 2         	//  로로엉덩삼림
	    ,ABS_AREA03_00 = 3         	//  호숫가 
	    ,ABS_AREA04_00 = 4         	//  돌산
	    ,ABS_AREA05_00 = 5         	//  지하동굴
	    ,ABS_AREA06_00 = 6         	//  사막
	    ,ABS_AREA07_00 = 7         	//  빙판
	    ,ABS_AREA08_00 = 8         	//  고성 
	    ,ABS_AREA09_00 = 9         	//  월드
	    ,ABS_AREA10_00 = 10        	//  비밀던전
	    ,ABS_MULTIPLAYER_AREA01_00 = 11 //  콘텐츠 던전 
	    ,ABS_EVENT01_AREA01_00 = 12//  이벤트 던전
	    ,COUNT = 13
    };
}
