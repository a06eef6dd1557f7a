/*
 * Settings for secret stairs: target stage, block drop, and an unlock condition given as a type
 * plus json.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class GimmickProps_GBS_SECRET_STAIRS_00 : GimmickProperties
	{
		public GimmickProps_GBS_SECRET_STAIRS_00()
		{
		}

		public eStageId StageId { get; set; }

		public bool DropBlock { get; set; }

		public eUnlockRequireType UnlockType { get; set; }

		public string UnlockPropsJson { get; set; }
	}
}
