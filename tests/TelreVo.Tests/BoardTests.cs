using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    [Collection("Host")]
    public class BoardTests
    {
        static IEnumerable<HexCoord> GridCells()
        {
            for (int q = 0; q < HexUtils.Columns; ++q)
                for (int r = 0; r < HexUtils.NumRows(q); ++r)
                    yield return new HexCoord(q, r);
        }

        static void CentreBoardAt(Vector3 position, float scale)
        {
            Host.Reset();
            Transform anchor = new GameObject("BoardAnchor").transform;
            anchor.position = position;
            anchor.localScale = Vector3.one * scale;
            HexUtils.UpdateWorldTransform(anchor);
        }

        [Fact]
        public void SlotsAreStoredColumnMajorAndOnlyTheColumnsRowsAreOnTheGrid()
        {
            int cells = 0;
            foreach (HexCoord hc in GridCells())
            {
                int index = HexUtils.HexCoordToIndex(hc.q, hc.r);
                Assert.Equal(hc.q * HexUtils.MaxRows + hc.r, index);
                Assert.Equal(hc, HexUtils.HexCoordFromIndex(index));
                Assert.False(HexUtils.IsOutsideGrid(hc.q, hc.r));
                cells++;
            }
            Assert.True(cells < HexUtils.MaxSlots);
            for (int q = 0; q < HexUtils.Columns; ++q)
            {
                Assert.True(HexUtils.IsOutsideGrid(q, HexUtils.NumRows(q)));
                Assert.True(HexUtils.IsOutsideGrid(q, -1));
            }
            Assert.True(HexUtils.IsOutsideGrid(-1, 0));
            Assert.True(HexUtils.IsOutsideGrid(HexUtils.Columns, 0));

            HexCoord outside = new HexCoord(HexUtils.Columns + 2, 40);
            HexCoord clamped = HexUtils.ClampToEdge(ref outside);
            Assert.Equal(new HexCoord(HexUtils.Columns - 1, HexUtils.NumRows(HexUtils.Columns - 1) - 1), clamped);
        }

        [Fact]
        public void NeighboursAreMutualAndOneHexHeightApartInTheWorld()
        {
            CentreBoardAt(new Vector3(10f, -30f, 5f), 1f);
            foreach (HexCoord hc in GridCells())
            {
                Vector3 centre = HexUtils.HexToWorld(hc.q, hc.r);
                for (int d = 0; d < HexUtils.MaxNeighbours; ++d)
                {
                    HexCoord n = HexUtils.GetNeighbour(hc, d);
                    Assert.Equal(hc, HexUtils.GetNeighbour(n, (d + 3) % 6));
                    Assert.Equal(1, HexUtils.Distance(hc, n));
                    float dist = (HexUtils.HexToWorld(ref n) - centre).magnitude;
                    Assert.InRange(dist, HexUtils.Height - 0.01f, HexUtils.Height + 0.01f);
                }
                // Direction 5 is straight up the column, 2 straight down.
                Assert.Equal(new HexCoord(hc.q, hc.r + 1), HexUtils.GetNeighbour(hc, 5));
                Assert.Equal(new HexCoord(hc.q, hc.r - 1), HexUtils.GetNeighbour(hc, 2));
            }
        }

        [Fact]
        public void WorldToHexFindsTheCellUnderAPointOfItsHexOnAMovedAndScaledBoard()
        {
            CentreBoardAt(new Vector3(-120f, 250f, 0f), 0.8f);
            float reach = HexUtils.HalfHeight * 0.8f * 0.95f;
            foreach (HexCoord hc in GridCells())
            {
                Vector3 centre = HexUtils.HexToWorld(hc.q, hc.r);
                Assert.Equal(hc, HexUtils.WorldToHex(centre));
                for (int a = 0; a < 360; a += 45)
                {
                    Vector3 p = centre + Quaternion.Euler(0f, 0f, a) * Vector3.right * reach;
                    Assert.Equal(hc, HexUtils.WorldToHex(p));
                }
                for (int d = 0; d < HexUtils.MaxNeighbours; ++d)
                {
                    HexCoord n = HexUtils.GetNeighbour(hc, d);
                    Assert.Equal(d, HexUtils.WorldDirToHexDir(HexUtils.HexToWorld(ref n) - centre));
                }
            }
        }

        [Fact]
        public void RingWalkFromTheUpLeftCornerVisitsEachCellAtThatDistanceOnce()
        {
            HexCoord centre = new HexCoord(3, 4);
            for (int radius = 1; radius <= 3; ++radius)
            {
                List<HexCoord> ring = HexUtils.GetNeighbours(centre, radius, true);
                Assert.Equal(6 * radius, ring.Count);
                Assert.Equal(ring.Count, new HashSet<HexCoord>(ring).Count);
                Assert.All(ring, hc => Assert.Equal(radius, HexUtils.Distance(centre, hc)));
            }
            List<HexCoord> disc = HexUtils.GetNeighbours(centre, 2);
            Assert.Equal(19, disc.Count);
            Assert.Contains(centre, disc);

            // At a corner the cells off the grid are left out.
            List<HexCoord> corner = HexUtils.GetNeighbours(new HexCoord(0, 0), 1);
            Assert.All(corner, hc => Assert.False(HexUtils.IsOutsideGrid(hc.q, hc.r)));
            Assert.Equal(4, corner.Count);
        }

        [Fact]
        public void DiagonalLinesOfTheSkillsFollowTheDownRightAndUpLeftDirections()
        {
            // The diagonal skills walk columns left to right from the top even row and take one
            // row off after every odd column (j -= q & 1).
            int j = HexUtils.EvenRows - 1;
            HexCoord previous = new HexCoord(0, j);
            j -= 0 & 1;
            for (int q = 1; q < HexUtils.Columns; ++q)
            {
                HexCoord hc = new HexCoord(q, j);
                Assert.Equal(hc, HexUtils.GetNeighbour(previous, 1));
                Assert.Equal(previous, HexUtils.GetNeighbour(hc, 4));
                previous = hc;
                j -= q & 1;
            }

            // Cross arms are straight lines of the four diagonals.
            HexCoord c = new HexCoord(3, 4);
            foreach (int dir in HexUtils.CrossPatternDir)
                for (int step = 1; step < 4; ++step)
                    Assert.Equal(HexUtils.GetNeighbour(HexUtils.GetNeighbourRadius(c, dir, step - 1), dir), HexUtils.GetNeighbourRadius(c, dir, step));
        }
    }
}
