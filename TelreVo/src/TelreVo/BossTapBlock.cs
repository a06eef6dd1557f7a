/*
 * Base for boss tap blocks. It holds the monster a tap targets and a static last-block monster
 * shared by every instance, which SetCriticalTap clears.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public class BossTapBlock : Block
	{
		public static StageMonster LastBlockMonster { get; set; }
		public StageMonster Monster { get; set; }
		public virtual void SetActive(bool active) { }
		public virtual void SetCriticalTap(StageMonster monster)
		{
			this.Monster = monster;
			LastBlockMonster = null;
		}

		public BossTapBlock(BlockType type) : base(type)
		{}

	} // class BossTapBlock


} // namespace TelreVo
