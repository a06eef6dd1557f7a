/*
 * Defines a line movement that passes 1 and 0 to MonsterMovement_LineBase, which handles all the
 * motion.
 */
namespace TelreVo
{
	public class MonsterMovement_SPP_MOVE_HORIZONTAL_LINE : MonsterMovement_LineBase
	{
	    public MonsterMovement_SPP_MOVE_HORIZONTAL_LINE(StageMonster monster, global::TelreVo.Game.Shared.SkillProperties props, int level) : base(monster, props, level, 1, 0) {}
	}
}
