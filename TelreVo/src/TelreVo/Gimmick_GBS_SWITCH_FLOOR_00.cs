/*
 * On initialization, spawns a switch floor at this gimmick's hex with the configured toggle flag
 * and starting state.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class Gimmick_GBS_SWITCH_FLOOR_00 : Gimmick
	{
		public Gimmick_GBS_SWITCH_FLOOR_00()
		{
		}

		public override void Initialize()
		{
			base.Initialize();

			var props = (GimmickProps_GBS_SWITCH_FLOOR_00)Props;
			Stage.Current.Logic.SpawnSwitchFloor(Hc.q, Hc.r, props.Toggle, props.State);
		}
	}
}
