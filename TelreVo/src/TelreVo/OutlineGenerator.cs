/*
 * Traces the outer borders of a set of hex cells. A Process method fills the caller-supplied
 * position and hex coordinate arrays from blocks, block infos or slots. It then emits one edge
 * segment for every cell side without a nearby neighbour, so sides shared by two cells vanish.
 * GenerateOutline chains segments whose endpoints lie within Tolerance into closed point loops and
 * hands each loop to outlineGenerated, stopping after MaxOutlines loops. The arrays are written in
 * place, so the caller can read the flattened positions afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class OutlineGenerator
    {
        private struct Segment
        {
            public Vector3 start;
            public Vector3 end;
        }

        private const float DirDeltaAngle = -Mathf.PI / 3f;

        private static int MaxSegments = HexUtils.MaxSlots * 5; // 5 edges per slot in the worst case

        private Segment[] segments = new Segment[MaxSegments];
        private int numSegments = 0;
        private List<Vector3> tmpPoints = new List<Vector3>(MaxSegments);
        private int MaxOutlines = 4;
        /// <summary>
        /// Compared against squared distance, so 0.1 lets endpoints up to about 0.32 units apart
        /// join.
        /// </summary>
        private float Tolerance = 0.1f;
        /// <summary>
        /// Caller-owned arrays filled by the Process methods; each must hold at least as many
        /// entries as the list processed.
        /// </summary>
        private Vector3[] blockPositions;
        private HexCoord[] blockHexCoords;

        public bool UseSpriteScale = false;
        public bool UseSameBlockScale = true;   // Use always the same block scale when calculate other block center and vertex position

        /// <summary>
        /// The list passed is reused for every loop, so a handler must copy what it keeps.
        /// </summary>
        public delegate void OnOutlineGenerated(int outline_idx, List<Vector3> pts);
        public OnOutlineGenerated outlineGenerated;
        public OutlineGenerator(int max_outline, float tolerance, Vector3[] block_positions, HexCoord[] hex_coords)
        {
            numOutlines = 0;
            numBlocks = 0;
            this.MaxOutlines = max_outline;
            this.Tolerance = tolerance;
            this.blockPositions = block_positions;
            this.blockHexCoords = hex_coords;
            AdditiveScale = 1;
        }
        public int numOutlines { get; private set; }
        public int numBlocks { get; private set; }
        public float AdditiveScale { get; set; }

        private void ProcessBlockPosition(Block block, int index)
        {
            if (block == null)
                return;

            Vector3 bp = block.Position;
            HexCoord hc = HexUtils.WorldToHex(bp);
            blockHexCoords[index] = hc;
            // Flattened to z 0 so later distance checks ignore depth.
            bp.z = 0;
            blockPositions[index] = bp;
        }

        private void ProcessSlotPosition(Slot slot, int index, float depth)
        {
            HexCoord hc = slot.hc;
            blockHexCoords[index] = hc;
            Vector3 bp = HexUtils.HexToWorld(hc.q, hc.r);
            bp.z = depth;
            blockPositions[index] = bp;
        }

        /// <summary>
        /// Falls back to 1 when the block, its transform or its sprite is missing; for example, a
        /// sprite x scale of 0.9 with AdditiveScale 1.1 gives 0.99.
        /// </summary>
        private float GetBlockScale(Block block)
        {
            if (block == null || block.cachedTransform == null || block.sprite == null)
                return 1.0f;
            return UseSpriteScale ? block.sprite.transform.localScale.x * AdditiveScale : block.cachedTransform.localScale.x * AdditiveScale;
        }

        /// <summary>
        /// Exactly one list is expected: blockInfos is read when it is not null, otherwise blocks.
        /// </summary>
        private void ProcessBlockSegment(List<BlockInfo> blockInfos, List<Block> blocks)
        {
            numSegments = 0;
            float scale = 1f;

            // Reads scale from element 0 when UseSameBlockScale is set and the list is not
            // empty.
            if (UseSameBlockScale && numBlocks > 0)
                scale = GetBlockScale(blockInfos != null ? blockInfos[0].block : blocks[0]);

            for (int i = 0; i < numBlocks; i++)
            {
                if (!UseSameBlockScale)
                    scale = GetBlockScale(blockInfos != null ? blockInfos[i].block : blocks[i]);

                ProcessSegment(i, scale);
            }
        }

        /// <summary>
        /// For each direction d with no neighbour, emits the edge from the vertex at angle
        /// −π/3·(d−1) to the one at −π/3·d, at radius scale·Size: d 0 runs from 60° to 0°, d 1 from
        /// 0° to −60°. Every endpoint gets the highlight depth, so bp.z, including a slot depth,
        /// does not reach the segments.
        /// </summary>
        private void ProcessSegment(int i, float scale)
        {
            HexCoord hc = blockHexCoords[i];
            Vector3 bp = blockPositions[i];

            for (int d = 0; d < HexUtils.MaxNeighbours; d++)
            {
                if (HasNeighbour(hc, bp, d))
                    continue;

                float angle = DirDeltaAngle * (d - 1);
                segments[numSegments].start.Set(bp.x + scale * HexUtils.Size * Mathf.Cos(angle),
                                                bp.y + scale * HexUtils.Size * Mathf.Sin(angle),
                                                UIDepthDefinition.BlockAnchorSelectedHighlight);
                angle = DirDeltaAngle * d;
                segments[numSegments].end.Set(bp.x + scale * HexUtils.Size * Mathf.Cos(angle),
                                              bp.y + scale * HexUtils.Size * Mathf.Sin(angle),
                                              UIDepthDefinition.BlockAnchorSelectedHighlight);
                numSegments++;
            }
        }

        public void ProcessBlocks(List<Block> blocks)
        {
            numBlocks = blocks.Count;

            for (int i = 0; i < numBlocks; i++)
                ProcessBlockPosition(blocks[i], i);

            ProcessBlockSegment(null, blocks);
        }

        public void ProcessBlocks(List<BlockInfo> blocks)
        {
            numBlocks = blocks.Count;
            for (int i = 0; i < numBlocks; i++)
            {
                // Entries without a block fall back to their slot's hex position.
                if (blocks[i].block != null)
                    ProcessBlockPosition(blocks[i].block, i);
                else
                    ProcessSlotPosition(blocks[i].slot, i, 0);
            }

            ProcessBlockSegment(blocks, null);
        }

        public void ProcessSlots(List<Slot> slots)
        {
            numBlocks = slots.Count;

            for (int i = 0; i < numBlocks; i++)
                ProcessSlotPosition(slots[i], i, 0);

            numSegments = 0;
            for (int i = 0; i < numBlocks; i++)
            {
                // Slots always use unit scale.
                ProcessSegment(i, 1f);
            }
        }

        /// <summary>
        /// Positions come from the slots at the given depth, but scales are still read from the
        /// blocks.
        /// </summary>
        public void ProcessSlots(List<BlockInfo> blocks, float depth)
        {
            numBlocks = blocks.Count;

            for (int i = 0; i < numBlocks; i++)
                ProcessSlotPosition(blocks[i].slot, i, depth);

            ProcessBlockSegment(blocks, null);
        }

        /// <summary>
        /// Consumes the segment array in place through the local count, so a Process call must
        /// rebuild it before each run; segments left when MaxOutlines is reached are dropped.
        /// </summary>
        public int GenerateOutline()
        {
            numOutlines = 0;
            int numSeg = numSegments;
            while (numSeg > 0)
            {
                if (numOutlines >= MaxOutlines)
                    break;

                Segment seg = segments[0];
                tmpPoints.Clear();
                tmpPoints.Add(seg.start);
                Vector3 end = seg.end;
                // Swap-removes the seed: the last live segment moves into slot 0.
                segments[0] = segments[--numSeg];
                bool found = true;
                while (found)
                {
                    found = false;
                    for (int i = 0; i < numSeg; i++)
                    {
                        Segment sg = segments[i];
                        if ((sg.start - end).sqrMagnitude < Tolerance)
                        {
                            found = true;
                            // The two endpoints only agree within Tolerance, so the joint is their
                            // midpoint.
                            Vector3 avg = (sg.start + end) * 0.5f;
                            tmpPoints.Add(avg);
                            end = sg.end;
                            segments[i] = segments[--numSeg];
                            // Rechecks this index, which now holds the segment swapped in from the
                            // end.
                            i--;
                        }
                        else if ((sg.end - end).sqrMagnitude < Tolerance)
                        {
                            // A segment matched by its end is walked backwards, continuing from
                            // its start.
                            found = true;
                            Vector3 avg = (sg.end + end) * 0.5f;
                            tmpPoints.Add(avg);
                            end = sg.start;
                            segments[i] = segments[--numSeg];
                            i--;
                        }
                    }
                }
                
                // Repeats the first point so the loop is closed.
                tmpPoints.Add(tmpPoints[0]);
                if (outlineGenerated != null)
                    outlineGenerated(numOutlines, tmpPoints);
                numOutlines++;
            }
            return numOutlines;
        }

        public int GenerateOutline(List<Block> blocks)
        {
            ProcessBlocks(blocks);
            return GenerateOutline();
        }

        public int GenerateOutline(List<BlockInfo> blocks)
        {
            ProcessBlocks(blocks);
            return GenerateOutline();
        }

        public int GenerateOutline(List<Slot> slots)
        {
            ProcessSlots(slots);
            return GenerateOutline();
        }

        private bool HasNeighbour(HexCoord blockHc, Vector3 blockPosition, int d)
        {
            HexCoord n = HexUtils.GetNeighbour(blockHc, d);

            for (int i = 0; i < numBlocks; i++)
            {
                HexCoord hc = blockHexCoords[i];
                if (n == hc && blockHc != n)
                {
                    // Found the neighbour, check if they are really close
                    float sqrDist = (blockPositions[i] - blockPosition).sqrMagnitude;
                    // A cell at the neighbouring hex only counts when it also sits at about
                    // neighbour distance in world space, so a displaced block still gets that edge
                    // drawn. Only the first entry with that hex is checked.
                    return sqrDist <= HexUtils.SqrWorldNeighbourDistance + 0.1f;
                }
            }

            return false;
        }
    }
}
