/*
 * Editor setting for a hidden floor: the number of bombs needed to break it.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class GimmickProps_GBS_HIDDEN_FLOOR_00 : GimmickProperties
	{
		public GimmickProps_GBS_HIDDEN_FLOOR_00()
		{
		}

		[EditorInt("Num bombs to break", 1)]
		public int Hp { get; set; }
	}
}
