/*
 * Builds a small board scene by hand and drives it frame by frame to check matching, falling and
 * dragging. The scene has a camera with input, pools, a board config with inactive slot and block
 * templates, and a stage with no cast and a fixed seed. BuildBoard resets Host first, so every
 * test starts from an empty scene. Place then drops pooled transformation blocks straight into
 * chosen slots. Each test alternates board.Tick with Host.Frame until the board settles or a frame
 * limit runs out, and then checks what each slot holds and which blocks are destroyed.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another rather than in parallel, which
    /// these need because they all reset and share the one static Host.
    /// </summary>
    [Collection("Host")]
    public class BoardStageTests
    {
        /// <summary>
        /// The parent is set before the component is added, so the component starts out under its
        /// parent; the new component is returned rather than its GameObject.
        /// </summary>
        static T Make<T>(string name, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            if (parent != null)
                go.transform.parent = parent;
            return go.AddComponent<T>();
        }

        internal static Board BuildBoard()
        {
            Host.Reset();
            GameObject camera = new GameObject("Camera");
            Camera cam = camera.AddComponent<Camera>();
            // An orthographic camera shows twice its orthographicSize in height, so half the
            // screen height maps one world unit to one screen pixel vertically; Touch relies on
            // this mapping when it projects slot positions to the screen.
            cam.orthographicSize = Screen.height * 0.5f;
            // At z = -1000 the camera sits in front of the board, which lies at z = 0.
            camera.transform.position = new Vector3(0f, 0f, -1000f);
            InputManager input = Make<InputManager>("InputManager");
            input.uiCamera = cam;
            input.Enabled = true;
            camera.AddComponent<ex2DRenderer>();
            camera.AddComponent<FluidUICamera>();
            Make<ObjectPool>("ObjectPool");
            GameConfig config = Make<GameConfig>("GameConfig");

            BoardVfx vfx = Make<BoardVfx>("BoardVfx");
            vfx.fxCharging = new GameObject("fxCharging");
            vfx.fxChargeBar = new GameObject("fxChargeBar");
            vfx.fxHintLine = new GameObject("fxHintLine");
            vfx.fxHintLine.AddComponent<DRTrailRenderer>();
            BoardHintHelper.Initialize();
            vfx.fxBreakBlock = new GameObject("fxBreakBlock");
            IceBreak ice = vfx.fxBreakBlock.AddComponent<IceBreak>();
            // The break effect gets empty part arrays rather than null ones.
            ice.rigidbodies = new Rigidbody2D[0];
            ice.sprites = new SpriteRenderer[0];
            ice.ps = new ParticleSystem[0];
            ChargeBar chargeBar = vfx.fxChargeBar.AddComponent<ChargeBar>();
            chargeBar.gauge = Make<HealthBar>("Gauge", vfx.fxChargeBar.transform);
            chargeBar.gauge.bar = Make<ex3DSprite>("Bar", chargeBar.gauge.transform);
            chargeBar.gauge.barOutline = Make<ex3DSprite>("BarOutline", chargeBar.gauge.transform);
            chargeBar.gauge.outline = Make<ex3DSprite>("Outline", chargeBar.gauge.transform);
            chargeBar.gauge.background = Make<ex3DSprite>("Background", chargeBar.gauge.transform);

            BoardConfig boardConfig = Make<BoardConfig>("BoardConfig");
            boardConfig.boardAnchor = new GameObject("BoardAnchor").transform;
            boardConfig.blocksAnchor = new GameObject("Blocks").transform;
            boardConfig.blocksAnchor.parent = boardConfig.boardAnchor;
            boardConfig.slotsAnchor = new GameObject("Slots").transform;
            boardConfig.slotsAnchor.parent = boardConfig.boardAnchor;

            GameObject slotGo = new GameObject("SlotTemplate");
            // The slot template is kept inactive so that only the copies made from it take part.
            slotGo.SetActive(false);
            Slot slot = slotGo.AddComponent<Slot>();
            slot.visual = Make<SlotVisual>("Visual", slotGo.transform);
            slot.visual.bg = Make<SpriteRenderer>("Bg", slot.visual.transform);
            boardConfig.slotTemplate = slot;

            BlockPool pool = Make<BlockPool>("BlockPool");
            pool.blocksParentTransform = boardConfig.blocksAnchor;
            GameObject blockGo = new GameObject("TransformationBlock");
            blockGo.SetActive(false);
            Transform anchor = new GameObject("Anchor").transform;
            anchor.parent = blockGo.transform;
            TransformationBlock template = blockGo.AddComponent<TransformationBlock>();
            template.anchor = anchor;
            template.sprite = Make<SpriteRenderer>("Sprite", anchor);
            pool.blockTemplates.Add(template);

            // Stage.Current is rebuilt on every call, with empty monster, hero and element lists
            // and a seed of 1, so no earlier test's stage carries over.
            Stage.Current = new Stage();
            Stage.Current.Setup = new StageSetupResource();
            Stage.Current.Monsters = new List<StageMonster>();
            Stage.Current.Heroes = new List<StageHero>();
            Stage.Current.Elements = new List<StageElement>();
            Stage.Current.Rand = new SimulationRandom(1);
            Board board = new Board();
            Stage.Current.Board = board;
            board.Initialize(boardConfig.boardAnchor, boardConfig.blocksAnchor, boardConfig.slotsAnchor);
            // StageLogic's part: four of a kind make a match (its MinMatchBlockCount); the test's
            // stage drops no new blocks.
            Stage.Current.Logic = new StageLogic();
            // Any connected group of at least four blocks matches; in the drag test the three fire
            // blocks only clear once the dragged block turns fire and makes four.
            board.IsValidMatch = g => g.blocks.Count >= 4;
            // Emptied slots are never refilled, so after a clear only the blocks already on the
            // board move; this lets the fall test expect rows 2 and 3 of column 2 to stay empty.
            board.AssignNewBlocksToSlots = slots => { };
            return board;
        }

        /// <summary>
        /// Places a block by hand: it is allocated at the slot's position, flagged as already in
        /// place and written into the slot, so from the first tick the board treats it as resting
        /// there.
        /// </summary>
        internal static Block Place(Board board, int q, int r, BlockId id)
        {
            Slot slot = board.GetSlot(q, r);
            Block block = BlockPool.Instance.Allocate(BlockType.BTY_TRANSFORMATION, id, slot.Position, null, true, slot);
            block.IsInPlace = true;
            slot.block = block;
            return block;
        }

        /// <summary>
        /// Column 2 holds fire in rows 0 to 3, water in row 4 and tree in row 5. The four fire
        /// blocks clear, the water block falls four rows to row 0 and the tree falls to row 1.
        /// </summary>
        [Fact]
        public void AMatchedGroupIsClearedAndTheBlocksAboveFallIntoItsSlots()
        {
            Board board = BuildBoard();
            Block[] fire = { Place(board, 2, 0, BlockId.BBS_FIRE), Place(board, 2, 1, BlockId.BBS_FIRE),
                Place(board, 2, 2, BlockId.BBS_FIRE), Place(board, 2, 3, BlockId.BBS_FIRE) };
            Block low = Place(board, 2, 4, BlockId.BBS_WATER);
            Block high = Place(board, 2, 5, BlockId.BBS_TREE);

            // Stops early once the tree rests in (2,1) and the board is idle; 600 frames at 1/60 s
            // give the board at most ten seconds.
            for (int i = 0; i < 600 && !(board.GetSlot(2, 1).block == high && board.IsIdle); ++i)
            {
                board.Tick(1f / 60f);
                Host.Frame();
            }

            Assert.All(fire, block => Assert.True(block.IsDestroyed));
            Assert.Same(low, board.GetSlot(2, 0).block);
            Assert.Same(high, board.GetSlot(2, 1).block);
            Assert.Null(board.GetSlot(2, 2).block);
            Assert.Null(board.GetSlot(2, 3).block);
            // The y position must match the slot's to three decimals, so the block has finished
            // moving and has not just been reassigned to the slot.
            Assert.Equal(board.GetSlot(2, 0).Position.y, low.Position.y, 3);
        }

        /// <summary>
        /// Four joined fire blocks at (2,2), (2,3), (3,3) and (3,4) must come back as the single
        /// group. The fire pair at (5,5) and (5,6) and the scattered water blocks must form none.
        /// </summary>
        [Fact]
        public void ConnectedBlocksOfOneIdFormTheOnlyGroup()
        {
            Board board = BuildBoard();
            Place(board, 2, 2, BlockId.BBS_FIRE);
            Place(board, 2, 3, BlockId.BBS_FIRE);
            Place(board, 3, 3, BlockId.BBS_FIRE);
            Place(board, 3, 4, BlockId.BBS_FIRE);
            Place(board, 3, 2, BlockId.BBS_WATER);
            Place(board, 1, 2, BlockId.BBS_WATER);
            Place(board, 5, 5, BlockId.BBS_FIRE);
            Place(board, 5, 6, BlockId.BBS_FIRE);
            Place(board, 0, 0, BlockId.BBS_WATER);

            List<Group> groups = board.CheckMatches(true);

            Assert.NotNull(groups);
            Group group = Assert.Single(groups);
            Assert.Equal(BlockId.BBS_FIRE, group.id);
            // Comparing coordinate sets makes the check independent of the order of group.blocks.
            var cells = new HashSet<HexCoord>();
            foreach (BlockInfo bi in group.blocks)
                cells.Add(bi.hc);
            Assert.Equal(new HashSet<HexCoord> { new HexCoord(2, 2), new HexCoord(2, 3), new HexCoord(3, 3), new HexCoord(3, 4) }, cells);
        }

        /// <summary>
        /// Projects the slot's world position to the screen and sends it as touch 0 with no
        /// movement delta. Host.Frame runs before the board ticks, so each tick follows the frame
        /// that carried the touch.
        /// </summary>
        static void Touch(Camera cam, Slot slot, TouchPhase phase)
        {
            Vector3 screen = cam.WorldToScreenPoint(slot.Position);
            Host.AddTouch(0, new Vector2(screen.x, screen.y), phase, Vector2.zero);
            Host.Frame();
            Stage.Current.Board.Tick(1f / 60f);
        }

        [Fact]
        public void DraggedTransformationBlockTakesTheNextDropIdAndCompletesTheLine()
        {
            Board board = BuildBoard();
            Camera cam = InputManager.Instance.uiCamera;
            // The drop list is emptied and refilled with water first and fire second; after the
            // release, the dragged block is expected to have taken fire.
            Stage.Current.Logic.DropBlocks = new List<BlockDesc>();
            Stage.Current.Logic.AddDropBlock(BlockType.BTY_TRANSFORMATION, BlockId.BBS_WATER);
            Stage.Current.Logic.AddDropBlock(BlockType.BTY_TRANSFORMATION, BlockId.BBS_FIRE);
            Block f0 = Place(board, 2, 1, BlockId.BBS_FIRE);
            Block f1 = Place(board, 2, 2, BlockId.BBS_FIRE);
            Block f2 = Place(board, 2, 3, BlockId.BBS_FIRE);
            Block tree = Place(board, 2, 4, BlockId.BBS_TREE);
            Block dragged = Place(board, 3, 4, BlockId.BBS_WATER);
            board.InputEnabled = true;

            Touch(cam, board.GetSlot(3, 4), TouchPhase.Began);
            Assert.True(board.IsDragging);
            // The touch is held over (2,4) for ten frames before it is released there.
            for (int i = 0; i < 10; ++i)
                Touch(cam, board.GetSlot(2, 4), TouchPhase.Moved);
            Touch(cam, board.GetSlot(2, 4), TouchPhase.Ended);
            Assert.Equal(BlockId.BBS_FIRE, dragged.Id);
            // 300 frames at 1/60 s give five seconds for the swap, the clear and the fall.
            for (int i = 0; i < 300; ++i)
            {
                Host.Frame();
                board.Tick(1f / 60f);
            }

            Assert.True(f0.IsDestroyed && f1.IsDestroyed && f2.IsDestroyed && dragged.IsDestroyed);
            Assert.False(tree.IsDestroyed);
            // The tree block took the dragged block's place and fell to the bottom of its empty column.
            Assert.Same(tree, board.GetSlot(3, 0).block);
        }
    }
}
