/*
 * Configures MonsterMovement_LineBase with the fixed arguments 0 and 1 and adds no behaviour of
 * its own.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// Monster moves up/down 1 hex.
	/// </summary>
	public class MonsterMovement_SPP_MOVE_VERTICAL_LINE : MonsterMovement_LineBase
	{
		public MonsterMovement_SPP_MOVE_VERTICAL_LINE(StageMonster monster, SkillProperties props, int level) : base(monster, props, level, 0, 1)
		{
		}
	}
}
