/*
 * Static helpers for drag hints on the hex board: snapping a touched block beside a group, locking
 * monsters under a drop, nudging a group toward a target, and a fixed pool of hint-line tracers.
 * Initialize fills the pool from BoardVfx and must run before Begin, End or ClearOutline. Each
 * frame Begin ticks the enabled tracers and resets PoolUseCount, and End then disables every
 * pooled tracer from that count upward. All state is static and shared by every caller.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoardHintHelper
{
    /// <summary>
    /// Scales the squared neighbour distance, so 0.2 lets a touch slot snap within about 0.45 (the
    /// square root of 0.2) of one neighbour step from the target.
    /// </summary>
    public static float SnapTolerance = 0.2f;

    public static bool EnableSnap = true;

    private const int HintOutlinePoolSize = 10;

    private static TelreVo.Tracer[] HintOutlinePool { get; set; }

    private static int PoolUseCount;

    /// <summary>
    /// Needs BoardVfx.Instance to exist. Calling it again replaces the pool with new tracers.
    /// </summary>
    public static void Initialize()
    {
        BoardHintHelper.HintOutlinePool = new TelreVo.Tracer[HintOutlinePoolSize];
        for (int i = 0; i < HintOutlinePoolSize; i++)
        {
            BoardHintHelper.HintOutlinePool[i] =
                new TelreVo.Tracer(TelreVo.BoardVfx.Instance.fxHintLine);
        }
    }

    public static void Destroy()
    {
        BoardHintHelper.HintOutlinePool = null;
    }

    /// <summary>
    /// Returns true once any group block sits on a hex neighbour of the touched block's slot, even
    /// when the drag is too far to snap. Returns false when snapping is off or no block is
    /// adjacent.
    /// </summary>
    public static bool HandleSnapPerGroup(
        TelreVo.Group group,
        int groupCount,
        TelreVo.Block touchBlock,
        TelreVo.BlocksOutline outline,
        Vector3 targetPosition)
    {
        if (!BoardHintHelper.EnableSnap)
        {
            return false;
        }

        TelreVo.BlockInfo snapInfo = null;
        // The first adjacent block found wins, and the inner break plus the check below leave both
        // loops.
        for (int i = 0; i < group.blocks.Count; i++)
        {
            TelreVo.BlockInfo blockInfo = group.blocks[i];
            for (int dir = 0; dir < TelreVo.HexUtils.MaxNeighbours; dir++)
            {
                if (TelreVo.HexUtils.GetNeighbour(touchBlock.Slot.hc, dir) ==
                    blockInfo.block.Slot.hc)
                {
                    snapInfo = blockInfo;
                    break;
                }
            }
            if (snapInfo != null)
                break;
        }

        if (snapInfo != null)
        {
            Vector3 deltaToTarget = targetPosition - snapInfo.slot.Position;
            Vector3 deltaToMove = targetPosition - touchBlock.Slot.Position;
            Vector3 deltaToNext = snapInfo.slot.Position - touchBlock.Slot.Position;
            // Both sides are squared, so the drag is compared with the squared neighbour distance
            // scaled by SnapTolerance.
            float neighbourRadius = TelreVo.HexUtils.SqrWorldNeighbourDistance *
                                    BoardHintHelper.SnapTolerance;
            if (deltaToMove.sqrMagnitude < neighbourRadius)
            {
                // deltaToTarget + deltaToNext reduces to target minus touch slot. For example,
                // target (3,1), snap slot (2,0) and touch slot (1,0) give (1,1) + (1,0) = (2,1).
                // Outline and anchor both get z = -2.
                Vector3 finalPosition = deltaToTarget + deltaToNext;
                finalPosition.z = -2f;
                outline.SetLocalTRS(finalPosition);
                group.SetAnchorLocalPosition(finalPosition, touchBlock);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Locks each uncollected monster standing on targetHc. A monster inside the group is also
    /// locked when the group itself covers targetHc.
    /// </summary>
    public static void HandleMonsterHintsPerGroup(
        List<TelreVo.StageMonster> monsters,
        TelreVo.Group group,
        TelreVo.Game.Shared.eElementTypeId selectedElement,
        TelreVo.HexCoord targetHc)
    {
        for (int i = 0; i < monsters.Count; i++)
        {
            TelreVo.StageMonster monster = TelreVo.Stage.Current.Monsters[i];
            if (monster.IsCollected) continue;
            TelreVo.HexCoord monsterHc = TelreVo.HexUtils.WorldToHex(monster.Position);
            if (monsterHc == targetHc)
            {
                monster.JetBlockLock();
                continue;
            }

            if (!group.Contains(monsterHc))
                continue;
            if (group.Contains(targetHc))
                monster.JetBlockLock();
        }
    }

    public static void Begin(float dt)
    {
        for (int i = 0; i < HintOutlinePoolSize; i++)
        {
            if (BoardHintHelper.HintOutlinePool == null ||
                BoardHintHelper.HintOutlinePool.Length < i ||
                BoardHintHelper.HintOutlinePool[i] == null ||
                !BoardHintHelper.HintOutlinePool[i].IsEnabled)
                continue;
            BoardHintHelper.HintOutlinePool[i].Tick(dt);
        }

        // End disables tracers from this index upward.
        BoardHintHelper.PoolUseCount = 0;
    }

    public static void End()
    {
        for (int i = PoolUseCount; i < HintOutlinePoolSize; i++)
        {
            if (BoardHintHelper.HintOutlinePool == null ||
                BoardHintHelper.HintOutlinePool.Length <= i)
                continue;
            if (BoardHintHelper.HintOutlinePool[i] == null)
                continue;
            BoardHintHelper.HintOutlinePool[i].Enable(false);
        }
    }

    /// <summary>
    /// Has no null check, so call it only between Initialize and Destroy.
    /// </summary>
    public static void ClearOutline()
    {
        for (int i = 0; i < HintOutlinePoolSize; i++)
            BoardHintHelper.HintOutlinePool[i].Enable(false);
    }

    /// <summary>
    /// Sets the group anchor to an offset, not an absolute position, along the direction from the
    /// group's world center to targetPosition. The length is 15 units times the blockSelectionShift
    /// curve at shiftHintTimer; a target due right with curve 0.5 gives (7.5,0,0). A zero delta
    /// normalizes to zero, leaving no offset.
    /// </summary>
    public static void AttractSameGroup(
        TelreVo.Group currentGroup,
        float shiftHintTimer,
        Vector3 targetPosition,
        TelreVo.Block touchBlock)
    {
        Vector3 startPosition = currentGroup.GetWorldCenter();
        Vector3 deltaToMove = targetPosition - startPosition;
        Vector3 dirToMove = deltaToMove.normalized;
        Vector3 posToMove = dirToMove * 15f *
                            TelreVo.BoardVfx.Instance.blockSelectionShift.Evaluate(shiftHintTimer);
        posToMove.z = 0f;
        currentGroup.SetAnchorLocalPosition(posToMove, touchBlock);
    }
}
