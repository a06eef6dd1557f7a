/*
 * On initialization, registers the configured unlock condition with the stage gimmick manager,
 * then creates hidden stairs at this hex tied to that condition, the target stage and the drop
 * setting.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class Gimmick_GBS_SECRET_STAIRS_00 : Gimmick
	{
		public Gimmick_GBS_SECRET_STAIRS_00()
		{
		}

		public override void Initialize()
		{
			base.Initialize();

			var props = (GimmickProps_GBS_SECRET_STAIRS_00)Props;
			var condition = Stage.Current.GimmickManager.AddConditionWithProps(props.UnlockType, props.UnlockPropsJson);
			StageHiddenStairs.Create(this.Hc.q, this.Hc.r, props.StageId, props.DropBlock, condition);
		}
	}
}
