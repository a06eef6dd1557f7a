/*
 * Moves a monster one hex block at a time in a turning path: after every radius moves the heading
 * steps by deltaDir around the six hex directions. When the cell ahead is off-grid or not a valid
 * slot, UpdateMoveDirection reverses the heading and flips deltaDir, so later turns go the other
 * way. One constructor takes only a speed and uses radius 1. The other reads the radius from skill
 * parameters.
 */
using UnityEngine;

namespace TelreVo
{
	public class MonsterMovement_SPP_MOVE_CLOCKWISE_CIRCLE : MonsterMovement_BlockMovementBase
	{
		/// <summary>
		/// Passes null props and level 1 to the base. Radius 1 makes the heading turn after every
		/// single move.
		/// </summary>
		public MonsterMovement_SPP_MOVE_CLOCKWISE_CIRCLE (StageMonster monster, float speed) : base(monster, null, 1)
		{
			BlockMoveDist = 1;
			Speed = speed;
			IdleDuration = 0;

			movesLeft = BlockMoveDist;
			direction = 1;
			deltaDir = 1;
			radius = 1;
			changeDirectionCountdown = radius;
		}

		public MonsterMovement_SPP_MOVE_CLOCKWISE_CIRCLE(StageMonster monster, global::TelreVo.Game.Shared.SkillProperties props, int level) : base (monster, props, level)
		{
			direction = 1;
			deltaDir = 1;
			// With a radius of zero or less the countdown steps past zero without matching it, so
			// the heading never turns on its own.
			radius = props.LevelProps [level].Params [3].GetInt();
			changeDirectionCountdown = radius;
		}

		/// <summary>
		/// Hex neighbour index, kept in 0..5 by UpdateDirection.
		/// </summary>
		int direction;

		int deltaDir;
		int radius;
		int changeDirectionCountdown;

		public override void Reset ()
		{
			base.Reset ();
			direction = 1;
			deltaDir = 1;
			changeDirectionCountdown = radius;
		}

		protected override void UpdateMoveDirection ()
		{
			HexCoord hc = HexUtils.WorldToHex(Monster.Position);
			HexCoord hcAheadCW = HexUtils.GetNeighbour(hc, direction);
			
			if (HexUtils.IsOutsideGrid(ref hcAheadCW) || !IsValidSlot(hcAheadCW))
			{
				// Adding 3 points to the opposite neighbour, for example direction 1 becomes 4. If
				// no move has been made since the last turn, the heading is also backed off by one
				// deltaDir step.
				UpdateDirection(3);
				if (radius == changeDirectionCountdown) {
									UpdateDirection(-deltaDir);
				}
				deltaDir = -deltaDir;
			}
		}
		
		protected override Vector3 GetNewPosition()
		{
			Vector3 newWorldPos = HexUtils.SnapToHexToWorld(Monster.Position);
			HexCoord currHc = HexUtils.WorldToHex(newWorldPos);
			
			HexCoord hcAheadCW = HexUtils.GetNeighbour(currHc, direction);
			Slot slot;
			if (IsValidSlot(hcAheadCW, out slot))
			{
				newWorldPos = slot.Position;
			}

			// The countdown still drops when the slot ahead is invalid and the monster stays at
			// its snapped cell. For example, radius 2 turns the heading after every second move.
			changeDirectionCountdown--;
			if (changeDirectionCountdown == 0) {
				UpdateDirection(deltaDir);
				changeDirectionCountdown = radius;
			}

			return newWorldPos;
		}

		void UpdateDirection(int delta)
		{
			direction += delta;
			// Deltas used are -1, 1 or 3, so a single wrap suffices: 5 + 3 = 8 wraps to 2, and 0 -
			// 1 wraps to 5.
			if (direction >= 6)
				direction -= 6;
			else if (direction < 0)
				direction += 6;
		}
	}
}
