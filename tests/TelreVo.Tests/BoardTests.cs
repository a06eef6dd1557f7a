/*
 * Tests for the hex board. The geometry tests place the board through an anchor's position and
 * scale, then check hex-to-world and world-to-hex conversion, neighbour offsets and the diagonal
 * walk the skills use against that placement. The last test builds pool templates by hand, puts a
 * secret door beside a key and a hidden door elsewhere, and releases the key. It then runs host
 * frames and checks the hidden door is still there.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    [Collection("Host")]
    public class BoardTests
    {
        /// <summary>
        /// Columns can differ in height, since each column's row count comes from NumRows(q).
        /// </summary>
        static IEnumerable<HexCoord> GridCells()
        {
            for (int q = 0; q < HexUtils.Columns; ++q)
                for (int r = 0; r < HexUtils.NumRows(q); ++r)
                    yield return new HexCoord(q, r);
        }

        /// <summary>
        /// The host is reset first, then HexUtils takes the anchor's position and uniform scale for
        /// every later conversion.
        /// </summary>
        static void CentreBoardAt(Vector3 position, float scale)
        {
            Host.Reset();
            Transform anchor = new GameObject("BoardAnchor").transform;
            anchor.position = position;
            anchor.localScale = Vector3.one * scale;
            HexUtils.UpdateWorldTransform(anchor);
        }

        [Fact]
        public void EachDirectionIsOneHexAwayAtItsAngleAndAPointOfAHexFindsItsCell()
        {
            CentreBoardAt(new Vector3(-120f, 250f, 0f), 0.8f);
            // With half height H, probes sit 0.76H from the centre (scale 0.8, times 0.95), so all
            // eight points at 45° steps should land in the same cell.
            float reach = HexUtils.HalfHeight * 0.8f * 0.95f;
            foreach (HexCoord hc in GridCells())
            {
                Vector3 centre = HexUtils.HexToWorld(hc.q, hc.r);
                for (int a = 0; a < 360; a += 45)
                    Assert.Equal(hc, HexUtils.WorldToHex(centre + Quaternion.Euler(0f, 0f, a) * Vector3.right * reach));
                // Clockwise from up-right: 0 up-right, 1 down-right, 2 down, 3 down-left, 4 up-left, 5 up.
                for (int d = 0; d < HexUtils.MaxNeighbours; ++d)
                {
                    HexCoord n = HexUtils.GetNeighbour(hc, d);
                    // Neighbour d lies one scaled full height away at 30 − 60d degrees. For
                    // example, d=0 gives 30° (up-right), d=2 gives −90° (down) and d=5 gives
                    // −270°, which is up.
                    Vector3 step = Quaternion.Euler(0f, 0f, 30f - 60f * d) * Vector3.right * (HexUtils.Height * 0.8f);
                    // The offset may miss by at most 0.01 world units.
                    Assert.InRange((HexUtils.HexToWorld(ref n) - centre - step).magnitude, 0f, 0.01f);
                }
            }
        }

        [Fact]
        public void DiagonalLinesOfTheSkillsFollowTheDownRightAndUpLeftDirections()
        {
            // The diagonal skills walk columns left to right from the top even row and take one
            // row off after every odd column (j -= q & 1).
            int j = HexUtils.EvenRows - 1;
            HexCoord previous = new HexCoord(0, j);
            // This is zero; it repeats the loop's step for column 0. Starting at row EvenRows−1,
            // column 1 keeps that row, column 2 is one row lower, and so on.
            j -= 0 & 1;
            for (int q = 1; q < HexUtils.Columns; ++q)
            {
                HexCoord hc = new HexCoord(q, j);
                // Each cell must be direction 1 of the one before it, and the one before must be
                // its direction 4.
                Assert.Equal(hc, HexUtils.GetNeighbour(previous, 1));
                Assert.Equal(previous, HexUtils.GetNeighbour(hc, 4));
                previous = hc;
                j -= q & 1;
            }
        }

        [Fact]
        public void TheFixedUpgradeTableKeepsABaseCrossBombInTheBaseFamily()
        {
            // The fixed mapping is bomb to super, cross to ultra, and super to legend.
            Assert.Equal(BlockId.BBS_SUPER_BOMB, BombHelper.UpgradeSuperSeven(BlockId.BBS_BOMB));
            Assert.Equal(BlockId.BBS_ULTRA_BOMB, BombHelper.UpgradeSuperSeven(BlockId.BBS_CROSS_BOMB));
            Assert.Equal(BlockId.BBS_LEGEND_BOMB, BombHelper.UpgradeSuperSeven(BlockId.BBS_SUPER_BOMB));
        }

        /// <summary>
        /// The template object is left inactive, with the sprite under an anchor child, and is
        /// added to the pool's template list.
        /// </summary>
        static T Template<T>(string name) where T : Block
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            T block = go.AddComponent<T>();
            block.anchor = new GameObject("Anchor").transform;
            block.anchor.parent = go.transform;
            block.sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
            block.sprite.transform.parent = block.anchor;
            BlockPool.Instance.blockTemplates.Add(block);
            return block;
        }

        [Fact]
        public void AKeyThatOpensTheDoorBesideItLeavesTheStagesHiddenDoorAlone()
        {
            using (var play = new StagePlayTests())
            {
                play.StartStage1();
                Board board = Stage.Current.Board;
                Template<KeyBlock>("KeyBlock");
                SecretDoorBlock doorTemplate = Template<SecretDoorBlock>("SecretDoorBlock");
                doorTemplate.doorLeft = new GameObject("DoorLeft").AddComponent<SpriteRenderer>();
                doorTemplate.doorRight = new GameObject("DoorRight").AddComponent<SpriteRenderer>();
                Slot doorSlot = board.GetSlot(2, 0), keySlot = board.GetSlot(2, 1);
                // The door slot's current block is freed before the secret door is allocated into
                // it.
                BlockPool.Instance.Free(doorSlot.block);
                Block door = BlockPool.Instance.Allocate(BlockType.BTY_SECRET_DOOR, BlockId.NULL, doorSlot.Position, new BlockProps_BTY_SECRET_DOOR(), true, doorSlot);
                doorSlot.block = door;
                Stage.Current.Logic.SpawnBomb(BlockType.BTY_KEY, BlockId.NULL, keySlot);
                Block key = keySlot.block;
                // Both blocks are marked in place before the release.
                door.IsInPlace = key.IsInPlace = true;
                // A second door of the stage, still hidden under a block across the board.
                GameObject hidden = new GameObject("HiddenDoor");
                hidden.SetActive(false);
                StageHiddenDoor hiddenTemplate = hidden.AddComponent<StageHiddenDoor>();
                hiddenTemplate.doorVisual = new GameObject("Door").AddComponent<SpriteRenderer>();
                hiddenTemplate.keyVisual = new GameObject("Key").AddComponent<SpriteRenderer>();
                BlockPool.Instance.hiddenDoorTemplate = hidden;
                // The hidden door is spawned at (6,0), away from the key, and is taken as the last
                // element added.
                Stage.Current.Logic.SpawnHiddenDoor(false, false, eStageId.NULL, 6, 0);
                StageElement secondDoor = Stage.Current.Elements[Stage.Current.Elements.Count - 1];

                key.OnRelease();
                Assert.True(Host.RunUntil(() => key.IsDestroyed && door.IsDestroyed, 600));
                // Sixty more frames give anything that follows the opening time to run before the
                // checks.
                Host.Run(60);
                // The door opened; no failed unlock follows to blow up the hidden one.
                Assert.Contains(secondDoor, Stage.Current.Elements);
                Assert.Empty(Host.Exceptions);
            }
        }
    }
}
