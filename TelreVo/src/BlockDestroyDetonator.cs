/*
 * Detonates a bomb by queuing the centre block and every block on the rings around it for removal,
 * then marks the hit blocks with glow and shake. It always walks rings with ClearRadius, whatever
 * pattern is set. Unlike the base bomb detonator, it neither checks nor locks the centre slot
 * before notifying the stage logic, and it also switches off attacks for any hero blocks caught in
 * the blast.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockDestroyDetonator : BombDetonator
{
    public BlockDestroyDetonator()
    {
        this.radius = 1;
    }
    
    /// <summary>
    /// Holds the group built by the latest OnDetonate call, so callers can read which blocks that
    /// detonation took.
    /// </summary>
    public TelreVo.Group detonateGroup { get; private set; }

    protected override void OnDetonate(TelreVo.Slot slot, List<TelreVo.Group> groupsToRemove, float initialDelaySeconds)
    {
        TelreVo.Board board = TelreVo.Stage.Current.Board;
        TelreVo.HexCoord hc = TelreVo.HexUtils.WorldToHex(slot.Position);
        TelreVo.Slot centerSlot = board.GetSlot(hc);
        TelreVo.Group detonatedBlockGroup = new TelreVo.Group();
        detonateGroup = detonatedBlockGroup;
        detonatedBlockGroup.id = TelreVo.Game.Shared.BlockId.NULL;
        detonatedBlockGroup.blocks = new List<TelreVo.BlockInfo>(64);
        detonatedBlockGroup.DetonatedSlots = new List<TelreVo.Slot>();
        TelreVo.BlockInfo detonationBlockInfo = null;
        if (centerSlot.block != null && centerSlot.block.CanDetonate)
        {
            detonationBlockInfo = new TelreVo.BlockInfo(centerSlot, 0.2f);
            detonatedBlockGroup.blocks.Add(detonationBlockInfo);
        }
        // The group is registered before the ring walk; ring blocks added afterwards still reach
        // the remover because the same list object is shared.
        groupsToRemove.Add(detonatedBlockGroup);
        TelreVo.Stage.Current.Logic.OnBombDetonate(centerSlot, this);

        for (int x = 1; x <= this.radius; ++x)
        {
            ClearRadius(ref hc, x, board, detonatedBlockGroup);
        }
        int blockCount = detonatedBlockGroup.blocks.Count;
        if (0 < blockCount)
        {
            if (detonationBlockInfo != null)
            {
                detonationBlockInfo.clearPriority = 0;
                detonationBlockInfo.clearDelaySeconds = initialDelaySeconds;
            }

            // When the centre block was added, blocks[0] is that same entry, so it keeps
            // the values just set for it.
            if (detonatedBlockGroup.blocks[0] != detonationBlockInfo)
            {
                detonatedBlockGroup.blocks[0].clearPriority = 1;
                detonatedBlockGroup.blocks[0].clearDelaySeconds = 0.8f;
            }
        }

        for (int i = 0; i < detonatedBlockGroup.blocks.Count; ++i)
        {
            // Hero blocks caught in the blast stop attacking while they wait to be cleared.
            TelreVo.HeroBlock hero = detonatedBlockGroup.blocks[i].block as TelreVo.HeroBlock;
            if (hero != null )
            {
                hero.EnableAttack = false;
            }
        }

        this.SpawnBombGlow(slot, detonatedBlockGroup);
    }
}
