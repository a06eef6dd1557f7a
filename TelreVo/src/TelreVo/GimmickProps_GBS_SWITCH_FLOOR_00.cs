/*
 * Settings for a switch floor: an integer state and a toggle flag.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class GimmickProps_GBS_SWITCH_FLOOR_00 : GimmickProperties
	{
		public GimmickProps_GBS_SWITCH_FLOOR_00()
		{
		}

		public int State{ get; set; }

		public bool Toggle{ get; set; }
	}
}
