/*
 * Provides the default bomb detonation: it gathers the centre block and the blocks hit by one of
 * three shapes, ring by ring out to radius, into one removal group, and it sets the order and
 * delays in which they clear. SpawnBombGlow then adds glow and shake to the hit blocks and a blast
 * effect sized by radius. The ring helpers lock each slot they take, so later rings or columns
 * skip those slots.
 */
using UnityEngine;
using System.Collections.Generic;

public class BombDetonator : TelreVo.BlockDetonator
{
    public BombDetonator()
    {
        radius = 1;
    }

    protected void SpawnBombGlow(TelreVo.Slot slot, TelreVo.Group group)
    {
        if (group != null && group.blocks != null)
        {
            // Starts at index 1, so the first entry gets no glow; that entry is the centre block
            // when one was added.
            for (int i = 1; i < group.blocks.Count; i++)
            {
                if (group.blocks[i].block == null)
                {
                    continue;
                }

                if (group.blocks[i].block.gameObject == null)
                {
                    continue;
                }

                group.blocks[i].block.BombGlow =
                    ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.bombGlow,
                        group.blocks[i].block.Position +
                        Vector3.forward * UIDepthDefinition.BombGlow);
                group.blocks[i].block.BombGlow.transform.parent = group.blocks[i].block.sprite.transform;

                group.blocks[i].block.EnableShake(true, 5f, -1);
            }
        }

        Transform tr = ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.bombSplode,
            slot.Position + Vector3.forward * UIDepthDefinition.BombGlow).transform;

        // The blast effect grows by 0.75 for each extra ring: radius 1 gives scale 1, and radius 3
        // gives 1 + 2 * 0.75 = 2.5.
        tr.localScale = Vector3.one * (1 + (radius - 1) * 0.75f);
    }

    protected override void OnDetonate(TelreVo.Slot slot, List<TelreVo.Group> groupsToRemove, float initialDelaySeconds)
    {
        if (null == slot.block) return;

        TelreVo.Board board = TelreVo.Stage.Current.Board;
        TelreVo.HexCoord hc = TelreVo.HexUtils.WorldToHex(slot.Position);
        TelreVo.Slot centerSlot = board.GetSlot(hc);
        TelreVo.Group detonatedBlockGroup = new TelreVo.Group();
        detonatedBlockGroup.id = TelreVo.Game.Shared.BlockId.NULL;
        detonatedBlockGroup.blocks = new List<TelreVo.BlockInfo>(64);
        detonatedBlockGroup.DetonatedSlots = new List<TelreVo.Slot>();
        detonatedBlockGroup.DetonaterId = slot.block.Id;
        TelreVo.BlockInfo detonationBlockInfo = null;
        if (centerSlot.block != null && centerSlot.block.CanDetonate)
        {
            detonationBlockInfo = new TelreVo.BlockInfo(centerSlot, 0.2f);
            detonatedBlockGroup.blocks.Add(detonationBlockInfo);
        }
               
        // The group is added before the centre lock check, so an early return below still hands
        // it, with any centre entry, to the remover.
        groupsToRemove.Add(detonatedBlockGroup);

        if (!this.IgnoreCenterSlot)
        {
            if (centerSlot.isLocked)
            {
                return;
            }
            TelreVo.Stage.Current.Logic.OnBombDetonate(centerSlot, this);
            // Locking the centre makes the ring helpers skip it; ClearVertical visits the centre
            // row of its own column, which would otherwise add the centre block a second time.
            centerSlot.isLocked = true;
        }

        for (int x = 1; x <= this.radius; ++x)
        {
            switch (this.pattern)
            {
                case Pattern.Circle:
                    ClearRadius(ref hc, x, board, detonatedBlockGroup);
                    break;
                case Pattern.Cross:
                    ClearCross(ref hc, x, board, detonatedBlockGroup);
                    break;
                case Pattern.Vertical:
                    ClearVertical(ref hc, x, board, detonatedBlockGroup);
                    break;
            }

        }

        if (detonationBlockInfo != null)
        {
            detonationBlockInfo.clearPriority = 0;
            detonationBlockInfo.clearDelaySeconds = initialDelaySeconds;
        }

        var blockCount = detonatedBlockGroup.blocks.Count;
        if (1 < blockCount)
        {

            // Index 1 is the first ring block when the centre entry was added. It clears right
            // after the centre with a fixed 0.8 second delay, while the other ring blocks keep the
            // random priorities given by DetonateSlot.
            detonatedBlockGroup.blocks[1].clearPriority = 1;
            detonatedBlockGroup.blocks[1].clearDelaySeconds = 0.8f;
        }

        this.SpawnBombGlow(slot, detonatedBlockGroup);
    }
}
