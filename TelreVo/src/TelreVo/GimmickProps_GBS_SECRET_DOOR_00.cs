/*
 * Settings for a secret door: target stage, whether it is a key, and block drop.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class GimmickProps_GBS_SECRET_DOOR_00 : GimmickProperties
	{
		public GimmickProps_GBS_SECRET_DOOR_00()
		{
		}

		public eStageId StageId { get; set; }

		public bool IsKey { get; set; }

		public bool DropBlock { get; set; }
	}
}
