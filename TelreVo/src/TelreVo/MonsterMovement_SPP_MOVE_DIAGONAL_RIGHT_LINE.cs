/*
 * Moves a monster block by block along hex direction 0 and reverses to the opposite direction
 * whenever the cell ahead is off-grid or not a valid slot. The result is a back-and-forth path
 * along one line.
 */
using UnityEngine;

namespace TelreVo
{
	public class MonsterMovement_SPP_MOVE_DIAGONAL_RIGHT_LINE : MonsterMovement_BlockMovementBase
	{
		public MonsterMovement_SPP_MOVE_DIAGONAL_RIGHT_LINE(StageMonster monster, global::TelreVo.Game.Shared.SkillProperties props, int level) : base (monster, props, level)
		{
			direction = 0;
		}

		int direction;
		
		protected override void UpdateMoveDirection ()
		{
			HexCoord hc = HexUtils.WorldToHex(Monster.Position);
			HexCoord hcAheadNeighbour = HexUtils.GetNeighbour(hc, direction);
			
			if (HexUtils.IsOutsideGrid(ref hcAheadNeighbour) || !IsValidSlot(hcAheadNeighbour))
			{
				// Flips between opposite neighbours, so the direction alternates 0, 3, 0 with each
				// block.
				direction = (direction + 3) % 6;
			}
		}
		
		protected override Vector3 GetNewPosition()
		{
			Vector3 newWorldPos = HexUtils.SnapToHexToWorld(Monster.Position);
			HexCoord currHc = HexUtils.WorldToHex(newWorldPos);
			HexCoord hcAheadNeighbour = HexUtils.GetNeighbour(currHc, direction);
			
			Slot slot;
			// If the slot ahead is not valid, the snapped current cell is returned and the monster
			// stays put.
			if (IsValidSlot(hcAheadNeighbour, out slot))
			{
				newWorldPos = slot.Position;
			}
			
			return newWorldPos;
		}
	}
}
