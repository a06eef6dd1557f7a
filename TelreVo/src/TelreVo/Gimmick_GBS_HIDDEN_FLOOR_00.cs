/*
 * On initialization, asks the stage logic to spawn a hidden floor at this gimmick's hex with the
 * configured hit count.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class Gimmick_GBS_HIDDEN_FLOOR_00 : Gimmick
	{
		public Gimmick_GBS_HIDDEN_FLOOR_00()
		{
		}

		public override void Initialize()
		{
			base.Initialize();

			var props = (GimmickProps_GBS_HIDDEN_FLOOR_00)Props;
			Stage.Current.Logic.SpawnHiddenFloor(props.Hp, this.Hc.q, this.Hc.r);
		}
	}
}
