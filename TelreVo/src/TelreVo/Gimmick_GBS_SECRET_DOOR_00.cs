/*
 * On initialization, spawns a hidden door at this gimmick's hex using the configured key flag,
 * drop flag and target stage.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class Gimmick_GBS_SECRET_DOOR_00 : Gimmick
	{
		public Gimmick_GBS_SECRET_DOOR_00()
		{
		}

		public override void Initialize()
		{
			base.Initialize();

			var props = (GimmickProps_GBS_SECRET_DOOR_00)Props;
			Stage.Current.Logic.SpawnHiddenDoor(props.IsKey, props.DropBlock, props.StageId, this.Hc.q, this.Hc.r);
		}
	}
}
