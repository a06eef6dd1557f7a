/*
 * Moves a trail-rendered tracer around the border of a selected block group. SetPoints runs an
 * OutlineGenerator over the group, keeps the resulting loop of points and recolours the trail.
 * Tick must come after SetPoints, since it reads those points; it moves the tip along the loop at
 * a fixed speed and wraps at the end. Enable shows or hides the tracer object and clears
 * CurrentGroup when turned off.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class Tracer
    {
        private static int MaxOutlines = 4;

        private const float speed = 2000f;
        private bool isEnabled;
        private int numBlocks;
        private GameObject tracer;
        /// <summary>
        /// Shared with the generator, which writes the flattened block positions here;
        /// ContainsBlock reads them back.
        /// </summary>
        private Vector3[] blockPositions = new Vector3[HexUtils.Columns * HexUtils.MaxRows];
        private HexCoord[] blockHexCoords = new HexCoord[HexUtils.Columns * HexUtils.MaxRows];
        private DRTrailRenderer tracerTrail;
        private Vector3 traceTip;
        private Vector3 direction;
        private List<Vector3> tmpPoints = new List<Vector3>(HexUtils.MaxSlots * 5);
        private OutlineGenerator generator;
        private int traceIndex;
        private int maxIndex;

        public Tracer(GameObject tracerTemplate)
        {
            tracer = Object.Instantiate(tracerTemplate, Vector3.zero, Quaternion.identity) as GameObject;
            tracerTrail = tracer.GetComponent<DRTrailRenderer>();
            tracer.SetActive(false);

            Offset = Vector3.zero;
            // Tolerance 300 is a squared distance, so endpoints up to about 17.3 units apart are
            // joined.
            generator = new OutlineGenerator(MaxOutlines, 300f, blockPositions, blockHexCoords);
            generator.UseSpriteScale = true;
            generator.UseSameBlockScale = true;
            generator.outlineGenerated = OnOutlineGenerated;
        }

        public bool IsEnabled { get { return isEnabled; } }

        public Group CurrentGroup { get; set; }

        public Vector3 Offset { get; set; }

        /// <summary>
        /// Compares hex coordinates index by index, so the same blocks in another order count as
        /// different; with no current group, only a null group matches.
        /// </summary>
        public bool SameGroup(Group group)
        {
            if (CurrentGroup == null)
                return CurrentGroup == group;

            if (CurrentGroup.blocks.Count != group.blocks.Count)
                return false;

            for (int i = 0; i < CurrentGroup.blocks.Count; i++)
            {
                if (CurrentGroup.blocks[i].hc != group.blocks[i].hc)
                    return false;
            }

            return true;
        }

        public void Enable(bool enable)
        {
            if(tracer != null)
                tracer.SetActive(enable);
            isEnabled = enable;

            if (!isEnabled)
                CurrentGroup = null;
        }

        public void SetPoints(List<BlockInfo> blockInfos, Color leadColor)
        {
            // Groups of MaxSlots or more blocks turn the tracer off instead of being outlined.
            if (blockInfos.Count >= HexUtils.MaxSlots)
            {
                Enable(false);
                return;
            }
            // Skips regeneration when every block sits at a position stored by the last run,
            // keeping the tip where it is.
            if (IsEqualToBlocks(blockInfos))
                return;

            numBlocks = blockInfos.Count;
            generator.GenerateOutline(blockInfos);

            maxIndex = tmpPoints.Count;
            traceIndex = 0;
            traceTip = tmpPoints[0];
            direction = (tmpPoints[1] - tmpPoints[0]).normalized;

            if ((bool) (tracerTrail))
            {
                // The first two trail colours take the lead colour, and the third takes the same
                // colour at half alpha.
                tracerTrail.colors[0] = tracerTrail.colors[1] = leadColor;
                leadColor.a = 0.5f;
                tracerTrail.colors[2] = leadColor;
                tracerTrail.Flush();
            }
        }

        private bool IsEqualToBlocks(List<BlockInfo> blocks)
        {
            if (numBlocks != blocks.Count)
                return false;

            foreach (BlockInfo blockInfo in blocks)
            {
                if (!ContainsBlock(blockInfo.block))
                    return false;
            }

            return true;
        }

        private bool ContainsBlock(Block block)
        {
            Vector3 p = block.Position;
            // Matches the z 0 flattening the generator applies before storing positions.
            p.z = 0f;
            for (int i = 0; i < numBlocks; i++)
            {
                if (blockPositions[i] == p)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The tip moves 2000 units a second; once the next point is behind it, it snaps there and
        /// any overshoot is dropped.
        /// </summary>
        public void Tick(float dt)
        {
            traceTip += direction * speed * dt;
            Vector3 dir = tmpPoints[traceIndex + 1] - traceTip;
            if (Vector3.Dot(direction, dir) < 0)
            {
                traceTip = tmpPoints[traceIndex + 1];
                traceIndex++;
                // The closing point repeats the first, so with 7 points the index runs 0 to 5 and
                // 6 wraps to 0.
                traceIndex %= (maxIndex - 1);
                direction = (tmpPoints[traceIndex + 1] - tmpPoints[traceIndex]).normalized;
            }
            if (tracer != null)
            {
                tracer.transform.position = traceTip;
                if (direction != Vector3.zero)
                    tracer.transform.forward = direction;
            }

            if (tracerTrail != null)
                tracerTrail.SetMeshLocalPosition(Offset);
        }

        /// <summary>
        /// Each loop replaces the list, so only the last loop generated is traced.
        /// </summary>
        private void OnOutlineGenerated(int idx, List<Vector3> pts)
        {
            tmpPoints.Clear();
            tmpPoints.AddRange(pts);
        }
    }
}
