/*
 * Unlock properties for the clear-count rule: the target stage and the required count.
 */
using TelreVo.Game.Shared;
using TelreVo;

namespace TelreVo
{
	public class UnlockProps_URT_ALL_CLEAR_COUNT:UnlockProperties
	{
		public eStageId Stage
		{
			get;
			set;
		}
				
		public int Count
		{
			get;
			set;
		}
		
		public UnlockProps_URT_ALL_CLEAR_COUNT():base()
		{
		}
	}
}
