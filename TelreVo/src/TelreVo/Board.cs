/*
 * Runs a hex-grid match board: a fixed array of slots, each holding at most one block, advanced
 * once per frame by Tick in a set order (input, block removers, gravity and refill, matching, swap
 * animations, slot updates, auto-matches, the idle check, then visual hints and connections). A
 * finger-0 touch starts a drag group whose blocks swap with the slots they pass over. On release,
 * connected same-kind groups found by flood fill are handed to block removers, and emptied slots
 * are refilled by falling blocks and by new blocks from the AssignNewBlocksToSlots delegate.
 * Slot.isLocked is shared state with several meanings: a visited mark during flood fill, a mark on
 * the target of a falling block, and a hide marker that LockInputMatchedGroups toggles around
 * whole-board scans so dragged and input-matched slots read as empty. Initialize must run before
 * Tick, and Shutdown drops the board's collections.
 */
#region USINGS
using UnityEngine;
using System;
using System.Collections.Generic;
#endregion // USINGS

namespace TelreVo {
public class Board {
    /// <summary>
    /// Number of scratch groups preallocated in tmpGroupList by Initialize;
    /// GetAnyGroupWithMinBlockCount fills them in order, one per qualifying group.
    /// </summary>
    private const int GroupListCacheSize = 10;
    /// <summary>
    /// Seconds a drag must last before other same-kind groups are drawn toward the dragged block in
    /// RefreshHintGroups; also the delay passed to each BlockInfo built by a flood fill.
    /// </summary>
    private const float ShiftHintDelay = 0.2f;

    /// <summary>
    /// Downward acceleration for falling blocks, in world units per second squared;
    /// UpdateBlockPosition adds it times dt to the block speed every frame.
    /// </summary>
    public const float DefaultBlockDropVelocity = 5500f;
    /// <summary>
    /// Z offset added to the blocks anchor depth for dragged blocks, so they sit apart from the
    /// resting blocks on the z axis.
    /// </summary>
    private static float DragGroupDepthOffset = -5;
    /// <summary>
    /// Decides whether a flood-filled group becomes a match; it must be assigned before
    /// CheckMatches runs.
    /// </summary>
    public GroupEventHandler IsValidMatch;
    /// <summary>
    /// Creates blocks for the empty slots passed in by AddNewBlocks; slots it leaves with a null
    /// block are skipped when blocks are placed.
    /// </summary>
    public SlotListEventHandler AssignNewBlocksToSlots;
    /// <summary>
    /// Populates the board when FillRandomBoard is called; it must be assigned first.
    /// </summary>
    public BoardEventHandler FillBoard;

    public DragGroup dragGroup;
    public UnityEngine.Transform blocksAnchor;
    /// <summary>
    /// Active block removers. While this list is not empty, gravity is paused and the board does
    /// not report idle.
    /// </summary>
    public BlockRemoverList removerList = new BlockRemoverList();
    public List<BlockSwapAnimation> blockSwapAnimations = new List<BlockSwapAnimation>();
    /// <summary>
    /// Clear priority pushed to the drag group on every input tick. It grows by one after each
    /// released drag, so every later drag gets a higher value; Initialize and Shutdown set it back
    /// to 20.
    /// </summary>
    int dragBlockClearPriority = 20;
    /// <summary>
    /// Set by EndDragInput and consumed by the next TickDragInput, which fakes an ended touch so
    /// the drag finishes even without a release from the player.
    /// </summary>
    bool forceEndDragInput = false;
    /// <summary>
    /// Set whenever a remover is added or a swap happens; CheckIsIdle raises BoardIdleEvent once
    /// when the board next settles, then clears it.
    /// </summary>
    bool signalIdleEvent = false;

    /// <summary>
    /// Snapshot of in-place blocks, indexed like Slots, used by SaveUndoBlocks and
    /// RestoreUndoBlocks.
    /// </summary>
    UndoBlock[] undoBlocks;
    /// <summary>
    /// Scratch groups with preallocated block lists, reused by group searches so no new groups are
    /// allocated.
    /// </summary>
    List<Group> tmpGroupList = new List<Group>(GroupListCacheSize);
    /// <summary>
    /// Shared scratch group for flood fills. Every user clears its block list before use, so two
    /// searches must never run on it at the same time.
    /// </summary>
    Group tmpGroup;
    List<Slot> tmpSlots;
    /// <summary>
    /// Groups matched from the input snapshot while dragging. LockInputMatchedGroups hides their
    /// slots between board scans.
    /// </summary>
    List<Group> inputMatchedGroups;
    /// <summary>
    /// Slots that were unlocked, occupied and in place at the start of the drag tick; only the
    /// first numInputSlotsToMatch entries are valid.
    /// </summary>
    Slot[] inputSlotsToMatch;
    int numInputSlotsToMatch = 0;

    /// <summary>
    /// hintTimer counts down to the next hint search, hintFlashTimer spaces flashes 0.4 seconds
    /// apart, and hintFlashCount limits how many flashes are left.
    /// </summary>
    float hintTimer = 0;
    float hintFlashTimer = 0;
    int hintFlashCount = 0;
    List<Slot> hintSlots;

    /// <summary>
    /// Same countdown and flash scheme as the hint fields, used to flash blocks that can still join
    /// an active remover.
    /// </summary>
    float appendHintTimer = 0;
    float appendHintFlashTimer = 0;
    int appendHintFlashCount = 0;

    /// <summary>
    /// Phase for drawing other groups toward the dragged block. It advances at twice real time and
    /// wraps from 2 back to 0.7.
    /// </summary>
    float shiftHintTimer = 0;
    float shiftHintDelayTimer = ShiftHintDelay;

    Transform boardAnchor;
    Transform slotsAnchor;
    /// <summary>
    /// Outline drawn around the blocks that would join the drag group.
    /// </summary>
    BlocksOutline groupOutline;
    /// <summary>
    /// Element whose blocks are hinted instead of the regular hint; NULL means no override.
    /// </summary>
    TelreVo.Game.Shared.eElementTypeId HintHighlightOverride;
    /// <summary>
    /// Cleared by RefreshHintGroups; while it is false, UpdateDragGroupPosition scales the dragged
    /// blocks.
    /// </summary>
    bool dragSnapped;

    // Event handlers.
    public event SlotEventHandler BeginDragBlockEvent;
    public event EndDragEventHandler EndDragBlockEvent;
    public event BlockRemovedEventHandler BlockRemovedEvent;
    public event GroupBlocksRemovedEventHandler GroupBlocksRemovedEvent;
    public event GroupEventHandler GroupRemovedEvent;
    public event GroupEventHandler GroupMatchedEvent;
    public event GroupsEventHandler GroupPreMatchedEvent;
    public event GroupsEventHandler GroupOnCheckMatchesEvent;
    public event BoardEventHandler BoardIdleEvent;
    public event SlotEventHandler SwapBlocksEvent;
    public event SlotEventHandler TouchSlotEvent;
    public event GroupEventHandler BlockAppendedToGroupEvent;
    public event GroupsEventHandler PotentialMatchesEvent;
    public event GroupsEventHandler MatchGroupsJetEvent;
    public event DragGroupRefresh DragGroupRefreshEvent;

    // Public Properties.
    public BoardInputState PreviousInputState { get; set; }
    public BoardInputState InputState { get; set; }
    public bool InputEnabled { get; set; }
    /// <summary>
    /// Recomputed every Tick by CheckIsIdle.
    /// </summary>
    public bool IsIdle { get; private set; }
    /// <summary>
    /// True after RestoreUndoBlocks put back at least one block; ClearUndoBlocks resets it.
    /// </summary>
    public bool WasRestored { get; private set; }
    public bool BlockFallingEnabled { get; set; }
    public bool MatchingEnabled { get; set; }
    public TelreVo.Game.Shared.BlockId DragId { get { return dragGroup.Id; } }
    public bool IsDragging { get { return BoardInputState.Drag == InputState; } }
    public bool EnableCharge { get; set; }
    /// <summary>
    /// One slot for every column and every row index up to MaxRows, stored at index q * MaxRows +
    /// r.
    /// </summary>
    public Slot[] Slots { get; private set; }
    /// <summary>
    /// Filled by MarkValidColumns; null until that method is called.
    /// </summary>
    public bool[] ValidColumns { get; private set; }

    /// <summary>
    /// Rebuilt every Tick by UpdateBoardGroups with every connected component of same-Id,
    /// matching-enabled blocks, single blocks included.
    /// </summary>
    public List<Group> BoardGroups { get; private set; }
    /// <summary>
    /// Removers queued by the public AddBlockRemover. UpdateBlockRemovers moves them into
    /// removerList on the next Tick, unless removers are disabled.
    /// </summary>
    public List<BlockRemover> PendingBlockRemoversToAdd { get; private set; }
    /// <summary>
    /// Blocks are pooled at the end of UpdateSlots, not when FreeBlock is called; until then each
    /// stays in its locked slot.
    /// </summary>
    List<Block> PendingBlocksToFree { get; set; }
    /// <summary>
    /// Blocks currently scaled up as part of the selection hint; ClearBlockCountHint resets them.
    /// </summary>
    List<Block> MarkedAsScaleHighlighted { get; set; }
    List<Group> HintHighlightedGroups { get; set; }

    // Public Properties.
    public Block touchBlock { get; private set; }
    public Slot touchSlot { get; private set; }
    public Block lastTouchBlock { get; private set; }
    public float BlockDropVelocity { get; set; }
    /// <summary>
    /// Incremented when a detonator remover enters removerList and decremented in OnGroupRemoved.
    /// </summary>
    public int ActiveDetonators { get; private set; }
    /// <summary>
    /// Slots chosen by GameUtils.GetActiveSlots for the current stage setup, once, during
    /// initialization.
    /// </summary>
    public List<Slot> activeSlots { get; private set; }
    public bool EnableRemovers { get; set; }

    /// <summary>
    /// A device rotation while a block is touched requests the end of the drag.
    /// </summary>
    void onOrientationChange(DeviceOrientation orientation) {
        if (touchBlock != null) {
            EndDragInput();
        }
    }

    /// <summary>
    /// Must be called before Tick or any slot query. It allocates every scratch buffer sized
    /// Columns * MaxRows, creates the slots and subscribes to orientation changes. undoBlocks is
    /// allocated before InitializeSlots because that method fills it. The hint timers start at 2
    /// and 3 seconds.
    /// </summary>
    public void Initialize(Transform boardAnchor, Transform blocksAnchor, Transform slotsAnchor) {
        this.boardAnchor = boardAnchor;
        this.blocksAnchor = blocksAnchor;
        this.slotsAnchor = slotsAnchor;
        HexUtils.UpdateWorldTransform(boardAnchor);
        dragBlockClearPriority = 20;
        signalIdleEvent = false;
        InputEnabled = false;
        WasRestored = false;
        IsIdle = true;
        hintTimer = 2;
        appendHintTimer = 3;
        BlockFallingEnabled = true;
        MatchingEnabled = true;
        BlockDropVelocity = DefaultBlockDropVelocity;

        // Initialize cached variables.
        this.tmpGroup = new Group();
        this.tmpGroup.blocks = new List<BlockInfo>(HexUtils.Columns * HexUtils.MaxRows);
        this.tmpSlots = new List<Slot>(HexUtils.Columns * HexUtils.MaxRows);
        // Fills tmpGroupList up to its capacity of GroupListCacheSize, so
        // GetAnyGroupWithMinBlockCount can index into ready groups.
        for (int i = 0; i < this.tmpGroupList.Capacity; ++i)
            this.tmpGroupList.Add(new Group { blocks = new List<BlockInfo>(4) });
        this.inputMatchedGroups = new List<Group>();
        this.inputSlotsToMatch = new Slot[HexUtils.Columns * HexUtils.MaxRows];
        this.numInputSlotsToMatch = 0;
        this.undoBlocks = new UndoBlock[HexUtils.Columns * HexUtils.MaxRows];
        this.hintSlots = new List<Slot>(HexUtils.Columns * HexUtils.MaxRows);
        this.PendingBlocksToFree = new List<Block>();
        this.PendingBlockRemoversToAdd = new List<BlockRemover>();
        this.MarkedAsScaleHighlighted = new List<Block>();
        this.HintHighlightedGroups = new List<Group>();
        this.dragGroup = new DragGroup();
        this.groupOutline = new BlocksOutline();

        InitializeSlots();

        this.BoardGroups = new List<Group>();
        cancelSlotTouch = false;
        EnableRemovers = true;
        // Paired with the unsubscription in Shutdown.
        FluidUICamera.GetFluidUICamera().onOrientationChange += onOrientationChange;
    }

    public void Enable(bool enable) {
        boardAnchor.gameObject.SetActive(enable);
    }

    /// <summary>
    /// Releases every block and slot and drops the board's collections; methods that use them
    /// cannot run afterwards.
    /// </summary>
    public void Shutdown() {
        dragBlockClearPriority = 20;
        signalIdleEvent = false;
        InputEnabled = false;

        // ClearUndoBlocks and FreeAllSlots still read Slots and undoBlocks, so they run before
        // those fields are nulled.
        ClearUndoBlocks();
        hintSlots.Clear();
        FreeAllSlots();
        BoardGroups = null;
        blockSwapAnimations = null;

        undoBlocks = null;
        tmpGroupList = null;
        tmpSlots = null;
        inputMatchedGroups = null;
        inputSlotsToMatch = null;
        hintSlots = null;
        PendingBlockRemoversToAdd = null;
        PendingBlocksToFree = null;
        MarkedAsScaleHighlighted = null;
        HintHighlightedGroups = null;

        touchBlock = null;
        touchSlot = null;
        lastTouchBlock = null;

        activeSlots = null;
        removerList = null;
        FluidUICamera.GetFluidUICamera().onOrientationChange -= onOrientationChange;
    }

    bool cancelSlotTouch;

    /// <summary>
    /// Meant for TouchSlotEvent handlers: UpdateWaitForInput checks this flag right after raising
    /// that event and then ignores the touch.
    /// </summary>
    public void CancelSlotTouch() {
        cancelSlotTouch = true;
    }

    public void OnSwapStage() {
        ClearSelectionHint();
    }

    // Public Methods.
    public void Reset() {
        // Returns every block to the pool but keeps the slots. A pending forced end is dropped so
        // it does not hit the next drag.
        FreeAllBlocks();
        hintSlots.Clear();
        forceEndDragInput = false;
    }

    public void FillRandomBoard() {
        FillBoard();
        hintSlots.Clear();
        forceEndDragInput = false;
    }

    public void ShowActiveSlotsBg(bool show) {
        for (int i = 0; i < activeSlots.Count; ++i) {
            SlotVisual visual = activeSlots[i].visual;
            visual.Show(show, true);
            visual.ShowBg(show);
        }
    }

    /// <summary>
    /// Shows the background of every unlocked slot that holds a block.
    /// </summary>
    public void RefreshSlotBG() {
        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || slot.isLocked || null == slot.block)
                continue;
            slot.visual.ShowBg(true);
        }
    }

    // Update the board and all other dependent parts.
    public void Tick(float dt) {
        // Order matters here. Clear priorities and board groups are rebuilt before input, so the
        // drag code sees this frame's layout. Removers run before gravity, so
        // AssignExistingBlocksToEmptySlots knows whether any are still active. Input matches are
        // recomputed only while a drag is in progress.
        HexUtils.UpdateWorldTransform(boardAnchor);
        ResetBlocksClearPriority();
        UpdateBoardGroups();
        // Saved before TickInput so that a drag ending this frame can be detected below by
        // comparing it with InputState.
        PreviousInputState = InputState;
        TickInput(dt);
        UpdateBlockRemovers(dt);

        // True when new blocks were spawned this frame; CheckIsIdle receives it, so a refill keeps
        // the board from reporting idle.
        var assignedNewBlocks = AssignExistingBlocksToEmptySlots(dt);

        // With Matching (even for blocked blocks).
        if (InputState == BoardInputState.Drag) {
            // Only the slots captured by InitializeInputSlotsToMatch this tick are checked, so
            // groups the drag has formed are tracked while the finger is still down.
            inputMatchedGroups = CheckMatches(inputSlotsToMatch, numInputSlotsToMatch, false);
            UpdatePotentialMatches(dt);
        } else {
            // Outside a drag, all drag state is dropped every frame. The selection hint is cleared
            // only on the frame the drag ended.
            dragGroup.OnRelease();
            if (inputMatchedGroups != null) {
                inputMatchedGroups.Clear();
                inputMatchedGroups = null;
            }
            numInputSlotsToMatch = 0;
            touchBlock = null;
            if (PreviousInputState == BoardInputState.Drag) {
                ClearSelectionHint();
            }
            ClearMonsterMark();
        }
        UpdateBlockSwapAnimations(dt);
        UpdateSlots(dt);

        // We can have auto-matches even if we didn't have any swap so we need to check it outside the IF.
        UpdateAutoMatchedBlocks();

        CheckIsIdle(assignedNewBlocks);

        // UI Elements.
        HighlightJoinToDragGroupBlocks(dt, inputMatchedGroups);
        UpdateBlockConnections();
        UpdateMonsterMark();
    }

    /// <summary>
    /// Slots are stored column by column. For example, with MaxRows of 8, coordinate (2, 3) is
    /// index 2 * 8 + 3 = 19. Coordinates outside the grid give null.
    /// </summary>
    public Slot GetSlot(int q, int r) {
        if (HexUtils.IsOutsideGrid(q, r)) return null;
        return Slots[(q * HexUtils.MaxRows) + r];
    }

    public Slot GetSlot(HexCoord hc) {
        return GetSlot(hc.q, hc.r);
    }

    /// <summary>
    /// Only requests the end; TickDragInput carries it out. While input is awaited, the request
    /// flag is cleared instead.
    /// </summary>
    public void EndDragInput() {
        forceEndDragInput = InputState != BoardInputState.WaitForInput;
    }

    public bool IsDragBlock(Block block) {
        return dragGroup.ContainsBlock(block);
    }

    /// <summary>
    /// Used for removers created from matches, which enter removerList at once. Adding any remover
    /// empties the undo snapshot.
    /// </summary>
    void AddBlockRemover(BlockRemover remover, DragGroup dragGroup) {
        signalIdleEvent = true;
        ClearUndoBlocks();
        removerList.Add(remover, dragGroup);
        if (remover.IsDetonator)
            ActiveDetonators++;
    }

    /// <summary>
    /// The remover is only queued. It reaches removerList in the next UpdateBlockRemovers, which is
    /// also when its detonator count is added.
    /// </summary>
    public void AddBlockRemover(BlockRemover remover) {
        signalIdleEvent = true;
        ClearUndoBlocks();
        PendingBlockRemoversToAdd.Add(remover);
    }

    public void SetBlockRemoverTimeScale(float timeScale) {
        removerList.TimeScale = timeScale;
    }

    // Share this value across all removers in the list
    // This is mostly for the purpose of the tutorial, so when blockremovers reaches the last one: need to wait to update to idle state
    public void SetLastGroupClearedWaitTime(float duration, bool clearIdle = false) {
        removerList.SetLastGroupClearedWaitTime(duration, clearIdle);
    }

    /// <summary>
    /// NO_WAIT is applied as an override to every remover in the list; disabling clears any
    /// override.
    /// </summary>
    public void SetRemoverNoWait(bool enable) {
        if (enable) {
            removerList.SetOptionOverride(BlockRemover.Options.NO_WAIT);
        } else
            removerList.ClearOptionOverride();
    }

    public void EnableOverrideTimeBetweenBlocks(bool enable, float timeBetweenBlocks = -1.0f) {
        removerList.EnableOverrideTimeBetweenBlocks(enable, timeBetweenBlocks);
    }

    public TelreVo.Game.Shared.BlockId GetActiveRemoverBlockId() {
        return removerList.GetActiveId();
    }

    public void ClearRemoverIdle() {
        removerList.ClearIdle();
    }

    /// <summary>
    /// Freezes the board: gravity, matching and input stop, a drag in progress is asked to end, and
    /// all active and pending removers are discarded.
    /// </summary>
    public void OnGameOver() {
        BlockFallingEnabled = false;
        MatchingEnabled = false;
        removerList.removers.Clear();
        removerList.dragGroupRemover = null;
        PendingBlockRemoversToAdd.Clear();
        InputEnabled = false;
        EndDragInput();
    }

    // Public Methods.
    public List<Group> CheckMatches(bool isAutoCheck) {
        // Scans every slot of the board.
        return CheckMatches(Slots, Slots.Length, isAutoCheck);
    }

    /// <summary>
    /// Counts unlocked slots whose block has the given Id. Locked slots, such as falling targets
    /// and hidden drag slots, are not counted.
    /// </summary>
    public int GetBlockCount(TelreVo.Game.Shared.BlockId id) {
        int matches = 0;
        for (int i = 0; i < this.Slots.Length; ++i) {
            Slot slot = this.Slots[i];
            if (null == slot || slot.isLocked || null == slot.block || slot.block.Id != id)
                continue;
            ++matches;
        }
        return matches;
    }

    /// <summary>
    /// Sorts the board's element blocks into one list per element, skipping locked slots and
    /// NULL-typed blocks. The returned list holds exactly the blocks that went into one of the six
    /// lists; other Ids reach the default branch, whose continue also skips the shared list.
    /// </summary>
    public List<Block> GetElementBlocks(out List<Block> fireBlocks, out List<Block> waterBlocks, out List<Block> treeBlocks, out List<Block> darkBlocks, out List<Block> lightBlocks, out List<Block> friendBlocks) {
        fireBlocks = new List<Block>();
        waterBlocks = new List<Block>();
        treeBlocks = new List<Block>();
        darkBlocks = new List<Block>();
        lightBlocks = new List<Block>();
        friendBlocks = new List<Block>();
        List<Block> blocks = new List<Block>(Slots.Length);
        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || slot.isLocked || null == slot.block || slot.block.Type == TelreVo.Game.Shared.BlockType.NULL)
                continue;
            switch (slot.block.Id) {
            case TelreVo.Game.Shared.BlockId.BBS_FIRE:
                fireBlocks.Add(slot.block);
                break;
            case TelreVo.Game.Shared.BlockId.BBS_WATER:
                waterBlocks.Add(slot.block);
                break;
            case TelreVo.Game.Shared.BlockId.BBS_TREE:
                treeBlocks.Add(slot.block);
                break;
            case TelreVo.Game.Shared.BlockId.BBS_DARK:
                darkBlocks.Add(slot.block);
                break;
            case TelreVo.Game.Shared.BlockId.BBS_LIGHT:
                lightBlocks.Add(slot.block);
                break;
            case TelreVo.Game.Shared.BlockId.BBS_FRIEND:
                friendBlocks.Add(slot.block);
                break;
            default:
                continue;
            }
            blocks.Add(slot.block);
        }
        blocks.TrimExcess();
        return blocks;
    }

    // Find slot based on the block reference.
    public Slot FindSlot(Block block) {
        // Linear search by reference. It returns null for a null block, an empty board, or a block
        // that is in no slot.
        if (block == null) return null;
        if (Slots == null || Slots.Length == 0) return null;
        foreach (var slot in Slots) {
            if (null == slot ||
                null == slot.block)
                continue;
            if (object.ReferenceEquals(slot.block, block))
                return slot;
        }
        return null;
    }

    /// <summary>
    /// Returns the first active slot, in activeSlots order, whose block has the given type.
    /// </summary>
    public Slot FindSlotByBlockType(TelreVo.Game.Shared.BlockType type) {
        for (int i = 0; i < activeSlots.Count; ++i) {
            var slot = activeSlots[i];
            if (slot != null && slot.block != null && slot.block.Type == type)
                return slot;
        }
        return null;
    }

    // Find slot based on world position.
    public Slot FindSlot(Vector2 position) {
        // The position is converted to a hex coordinate and the slots are scanned for that
        // coordinate, so a position off the grid gives null.
        if (Slots == null || Slots.Length == 0) return null;

        HexCoord hc = HexUtils.WorldToHex(position);
        foreach (var slot in Slots) {
            if (null == slot)
                continue;
            if (slot.hc == hc)
                return slot;
        }
        return null;
    }

    /// <summary>
    /// The block is pooled at the end of the next UpdateSlots. Locking its slot in the meantime
    /// keeps matching, gravity and refill from using it.
    /// </summary>
    public void FreeBlock(Block block) {
        if (block == null) return;

        PendingBlocksToFree.Add(block);
        // Lock the current slot if the block is still connected.
        if (block.Slot != null)
            block.Slot.isLocked = true;
    }

    // Private Methods.
    void TickInput(float dt) {
        // The priority is pushed on every tick, even while input is disabled.
        dragGroup.SetClearPriority(dragBlockClearPriority);

        // With input disabled, a drag in progress is still ended in this same tick through a
        // forced release; otherwise nothing happens.
        if (!InputEnabled) {
            if (InputState != BoardInputState.Drag) return;
            EndDragInput();
        }

        switch (InputState) {
        case BoardInputState.WaitForInput:
            TickWaitForInput(dt);
            break;
        case BoardInputState.Drag:
            TickDragInput(dt);
            break;
        }
    }

    void TickWaitForInput(float dt) {
        // Only finger id 0 drives the board.
        for (int i = 0; i < InputManager.Instance.Touches.Count; ++i) {
            DrTouch touch = InputManager.Instance.Touches[i];
            if (touch.fingerId != 0)
                // Ignore all other fingers.
                continue;
            UpdateWaitForInput(touch);
        }
    }

    void TickDragInput(float dt) {
        // Restores the slots hidden on the previous tick before anything reads the board, then
        // takes this tick's snapshot of slots to match.
        InitializeInputSlotsToMatch();

        // A forced end is handled as a finger release, and the queued touches are dropped so this
        // frame does not process them again.
        if (forceEndDragInput) {
            DrTouch forcedTouch = new DrTouch() { phase = TouchPhase.Ended };
            CheckExitDragInput(forcedTouch);
            forceEndDragInput = false;
            InputManager.Instance.Touches.Clear();
        }

        for (int i = 0; i < InputManager.Instance.Touches.Count; ++i) {
            DrTouch touch = InputManager.Instance.Touches[i];
            if (touch.fingerId != 0)
                // Ignore all other fingers.
                continue;
            UpdateDragInput(touch);
        }
        // Everything below runs once, on the tick the drag ended.
        if (InputState == BoardInputState.Drag) return;

        // Make sure the block is at the slot.
        if (touchBlock != null && touchBlock.Slot != null)
            touchBlock.Position = HexUtils.HexToWorld(ref touchBlock.Slot.hc);

        // Don't need to check for auto match first because fire resets charge meter.
        bool didAppend = false;
        bool didMatch = false;
        // didAppend records whether TryAppendBlocksInBoard added anything for the drag group; it
        // reaches EndDragBlockEvent as its third argument.
        if (MatchingEnabled)
            didAppend = removerList.TryAppendBlocksInBoard(this, dragGroup);

        // Check matches.
        List<Group> groups = CheckMatches(/*isAutoCheck*/false);
        // Raised with the raw result, which is null when no group matched.
        if (GroupOnCheckMatchesEvent != null)
            GroupOnCheckMatchesEvent(groups);

        if (groups != null && MatchingEnabled) {
            if (GroupPreMatchedEvent != null)
                GroupPreMatchedEvent(groups);

            // Since we can't track individual dragInfo-to-slot easily
            // It will cause the monsters to take damage doubled based on how many block is on the dragGroup,
            // When we support group of multiple block, this will break because each block can target a different monster.
            // Transfer charge including fever
            for (int i = 0; i < groups.Count; ++i) {
                // Each matched group gets its own remover, bound to the drag group, so groups
                // clear independently.
                Group group = groups[i];
                BlockRemover remover = new BlockRemover();
                var fromGroups = new List<Group>();
                group.TransferCharge(dragGroup); //Do this before BlockRemover.Update() checks detonate speed.
                fromGroups.Add(group);
                remover.Initialize(fromGroups, /*detonateOnly*/false, 0.25f, BlockRemover.Options.NONE);
                AddBlockRemover(remover, dragGroup);
                didMatch = true;
            }
        }

        // End Drag.
        if (dragGroup.IsActive) {
            // Only the first drag info is reported to listeners and checked for a tap.
            DragInfo info = dragGroup.dragInfos[0];
            if (info.fromSlot != null)
                OnEndDragBlock(info.fromSlot, didMatch, didAppend);

            bool validDragBlock = info.fromSlot != null && info.block != null;
            // A tap is a release within 0.25 seconds of the touch start. The flag is cleared after
            // OnTap so it cannot fire twice.
            if (validDragBlock && dragGroup.WasTapped) {
                info.block.OnTap();
                dragGroup.WasTapped = false;
            }

            dragGroup.OnRelease();
        }

        if (groups != null && MatchGroupsJetEvent != null)
            MatchGroupsJetEvent(groups);

        // Raised so that the next drag gets a higher clear priority.
        dragBlockClearPriority++;
    }

    /// <summary>
    /// Puts newBlock where oldBlock was and rewires every input reference to it; a drag info that
    /// pointed at the old block releases the drag charge. The slot is read from oldBlock and
    /// FreeBlock is called on it, so oldBlock must be in a slot.
    /// </summary>
    public void ReplaceBlock(Block oldBlock, Block newBlock) {
        var slot = oldBlock.Slot;
        for (int i = 0; i < dragGroup.dragInfos.Count; ++i) {
            if (dragGroup.dragInfos[i].block == oldBlock) {
                dragGroup.dragInfos[i].block = newBlock;
                dragGroup.ReleaseCharge();
            }
        }
        if (lastTouchBlock == oldBlock)
            lastTouchBlock = newBlock;
        if (touchBlock == oldBlock)
            touchBlock = newBlock;

        slot.FreeBlock();
        slot.block = newBlock;
        newBlock.Slot = slot;
    }

    /// <summary>
    /// Starts a drag on a touch that began this frame on an unlocked, not tutorial-locked slot
    /// whose block is in place and draggable. TouchSlotEvent is raised before these checks, even
    /// for an empty slot, so handlers can cancel the touch with CancelSlotTouch.
    /// </summary>
    void UpdateWaitForInput(DrTouch touch) {
        if (touch.phase != TouchPhase.Began)
            return;

        Vector2 touchPos = touch.worldPosition;

        // Check if input is on board.
        HexCoord hc = HexUtils.WorldToHex(touchPos);
        Slot slot = GetSlot(hc);
        OnTouchSlot(slot);
        if (cancelSlotTouch) {
            cancelSlotTouch = false;
            return;
        }

        if (null == slot || null == slot.block || slot.isLocked || !slot.block.IsInPlace)
            return;

        if (slot.isTutorialLocked)
            return;
        // A block that cannot be dragged still gets its touch reaction, but no drag starts.
        if (!slot.block.CanDrag) {
            slot.block.OnTouch();
            InputState = BoardInputState.WaitForInput;
            return;
        }

        // Start drag new block.
        Slot beginSlot = slot;
        Block block = beginSlot.block;
        if (block != null) {
            // The touched block gets a clear priority of 9999, well above the q + r values given
            // to resting blocks.
            block.ClearPriority = 9999;
            block.OnTouch();
        }
        dragGroup.Add(beginSlot);
        // A group with no moves left follows the finger but can no longer swap. Only multi-block
        // groups spend this move, once all of their blocks swap in one update.
        dragGroup.MovesLeft = 1;

        // Input changed to BoardInputState.Drag when dragging a new block.
        if (InputState == BoardInputState.Drag)
            OnBeginDragBlock(beginSlot);
        UpdateMonsterMark();
    }

    void UpdateDragInput(DrTouch touch) {
        // Dragged blocks are placed DragGroupDepthOffset off the blocks plane. The offset from the
        // first block's home slot moves every block of the group by the same amount.
        Vector3 pos = touch.worldPosition;
        pos.z = blocksAnchor.position.z + DragGroupDepthOffset;

        // Use touch offset from original drag position to move drag block with finger continuously.
        Vector3 posOffset = pos - dragGroup.dragInfos[0].fromSlot.Position;

        // Update dragging the stationary or not dragging the block at all.
        if (dragGroup.MovesLeft == 0) {
            dragGroup.UpdatePosition(pos);
            CheckExitDragInput(touch);
            return;
        }

        // Checks run in a fixed order. An auto-connect swaps the whole group and ends the drag. A
        // move onto an invalid slot snaps the group home. A target that cannot be swapped lets the
        // group follow the finger without swapping. Only after these are swaps made. Every path
        // ends in CheckExitDragInput, so a release on any frame is handled.
        List<Slot> toSlots = new List<Slot>();
        // Determine dragging from slot to a matching neighbor.
        if (CanAutoConnectGroup(posOffset, toSlots)) {
            // Move each of the drag groups to their respective matching block.
            for (int i = 0; i < toSlots.Count; i++) {
                SwapBlocks(dragGroup.dragInfos[i], toSlots[i]);
            }

            OnSwapBlocks(dragGroup.dragInfos[0].fromSlot, toSlots[0]);
            EndDragInput();
            CheckExitDragInput(touch);
            return;
        }

        // Determine if to snap back to calculated drag pos (eg. too far away).
        if (!CanMoveGroup(posOffset)) {
            dragGroup.SnapToFromSlot();
            CheckExitDragInput(touch);
            return;
        }

        if (!CanSwapGroup(posOffset)) {
            dragGroup.UpdatePosition(pos);
            CheckExitDragInput(touch);
            return;
        }

        UpdateDragGroupPosition(posOffset);

        CheckExitDragInput(touch);
    }

    /// <summary>
    /// Rounds the finger position to the nearest hex centre, clamped to the board edge, and tries
    /// to move every drag block by the same offset. While not snapped, blocks swell between slots.
    /// lerp is the squared offset over the squared neighbour distance, and the scale is 1.8 * (lerp
    /// - lerp²) + 1. At lerp 0.5 the scale is 1.45; at 0 or 1 it is 1.
    /// </summary>
    void UpdateDragGroupPosition(Vector3 posOffset) {
        Vector3 baseSlotPos = dragGroup.dragInfos[0].fromSlot.Position;
        Vector3 desiredPos = baseSlotPos + posOffset;
        HexCoord hcNeighbour = HexUtils.WorldToHex(desiredPos);
        hcNeighbour = HexUtils.ClampToEdge(ref hcNeighbour);
        Vector3 baseTouchPos = HexUtils.HexToWorld(ref hcNeighbour);

        // Begin Scaling up the dragged tile.
        Vector3 scale = Vector3.one;
        if (!dragSnapped) {
            float lerpDistance = Mathf.Clamp(posOffset.sqrMagnitude / HexUtils.SqrWorldNeighbourDistance, 0, 1);
            float scaleFactor = Mathf.Max(1.8f * (-lerpDistance * lerpDistance + lerpDistance) + 1, 1);
            scale = new Vector3(scaleFactor, scaleFactor, 1);
        }

        bool swapped = false;
        bool wasSwapped = false;
        // Blocks are processed from last to first. The pass repeats while any block swapped,
        // because a target that belonged to the group, and was skipped, may be free after another
        // block moved. Each block's wasSwapped flag stops it from swapping twice in one update.
        do {
            wasSwapped = false;
            for (int i = dragGroup.dragInfos.Count - 1; i >= 0; --i) {
                DragInfo dragInfo = dragGroup.dragInfos[i];
                bool internalSwapped = false;
                swapped = UpdateSlotDragInput(dragInfo, baseSlotPos, baseTouchPos, posOffset, ref internalSwapped);
                if (!swapped) break;
                dragInfo.block.cachedTransform.localScale = scale;
                wasSwapped |= internalSwapped;
            }
        } while (wasSwapped);

        // If any block found no slot, the whole group returns home. Otherwise a multi-block group
        // spends a move once all of its blocks have swapped.
        if (!swapped) {
            dragGroup.SnapToFromSlot();
        } else {
            if (dragGroup.dragInfos.Count > 1 && dragGroup.MovesLeft > 0
                && dragGroup.dragInfos.TrueForAll(i => i.wasSwapped)) {
                dragGroup.MovesLeft--;
            }
        }
        // Per-update swap flags are cleared for the next call.
        dragGroup.ForEach(dragInfo => dragInfo.wasSwapped = false);
    }

    /// <summary>
    /// Returns false only when the block's target slot is off the grid. Otherwise it moves the
    /// block with the finger and swaps it into the target, unless the target is its own slot or
    /// belongs to the drag group. Only the first drag info raises the swap event, so a group swap
    /// is reported once.
    /// </summary>
    bool UpdateSlotDragInput(DragInfo dragInfo, Vector3 baseSlotPos, Vector3 baseTouchPos, Vector3 posOffset, ref bool wasSwapped) {
        if (dragInfo.wasSwapped) return true;
        wasSwapped = false;
        Slot fromSlot = dragInfo.fromSlot;
        Vector3 slotPositionOffset = fromSlot.Position - baseSlotPos;
        Vector3 desiredPos = baseTouchPos + slotPositionOffset;
        HexCoord hc = HexUtils.WorldToHex(desiredPos);

        Slot toSlot = GetSlot(hc);
        if (null == toSlot)
            return false;

        Vector3 pos = fromSlot.Position + posOffset;
        pos.z = blocksAnchor.position.z + DragGroupDepthOffset;
        if (dragInfo.block != null)
            dragInfo.block.Position = pos;

        Slot pushSlot = null;
        CanPushSlot(fromSlot, posOffset, ref pushSlot);
        bool swapSlots = !object.ReferenceEquals(toSlot, fromSlot);
        if (!swapSlots)
            return true;

        // Ignore swap on a slot from the current group.
        if (dragGroup.ContainsSlot(toSlot))
            return true;

        SwapBlocks(dragInfo, toSlot);
        // Use the first dragInfo.block, just report a single OnSwap.
        if (dragGroup.dragInfos[0] == dragInfo)
            OnSwapBlocks(fromSlot, toSlot);
        wasSwapped = true;
        dragInfo.wasSwapped = true;
        return true;
    }

    /// <summary>
    /// Exchanges the two slots' blocks. The dragged block moves into toSlot and the drag info
    /// follows it. The displaced block goes to the old slot with clear priority q + r, and that
    /// slot stays locked until the block is in place. The swap animation starts on the old slot,
    /// which now holds the displaced block. Nothing happens if either slot or the drag info lacks a
    /// block.
    /// </summary>
    void SwapBlocks(DragInfo dragInfo, Slot toSlot) {
        if (dragInfo.block == null || dragInfo.fromSlot.block == null || toSlot.block == null)
            return;

        Slot fromSlot = dragInfo.fromSlot;
        Slot prevSlot = fromSlot;

        // Move second drag to first slot and first drag to second slot.
        Block tempBlock = toSlot.block;
        toSlot.block = fromSlot.block;
        fromSlot.block = tempBlock;

        // Modify the touch arrays: fromSlot and block.
        // Do not modify otherTouchSlot because it is a reference to the touched block.
        toSlot.block.Slot = toSlot;
        dragInfo.fromSlot = toSlot;
        dragInfo.block = dragInfo.fromSlot.block;
        dragInfo.block.Slot = toSlot;

        fromSlot.block.ClearPriority = fromSlot.hc.q + fromSlot.hc.r; // Set the new clear priority to match the position.
        fromSlot.isLocked = !fromSlot.block.IsInPlace;
        fromSlot.block.Slot = fromSlot;

        InitializeBlockSwapAnimation(prevSlot);
    }

    // Pushing slots is not supported.
    bool CanPushSlot(Slot fromSlot, Vector3 posOffset, ref Slot pushSlot) {
        return false;
    }

    /// <summary>
    /// Acts only on a release. The group drops where it is only if every dragged block is over an
    /// unlocked, empty slot and has a Detonator. If any block fails, all blocks go back to their
    /// home slots. Either way, input returns to WaitForInput.
    /// </summary>
    void CheckExitDragInput(DrTouch touch) {
        if (touch.phase != TouchPhase.Ended)
            return;

        // A short touch counts as a tap.
        float deltaTime = Time.time - touch.beganTime;
        // For example, a release 0.2 seconds after the touch began counts as a tap; a release
        // after 0.3 seconds does not.
        dragGroup.WasTapped = deltaTime < 0.25f;

        bool isValidDropPosition = true;
        // First Pass: Change the slot state to null but keep a reference.
        dragGroup.ForEach(dragInfo => {
            Block block = dragInfo.block;
            if (block != null) {
                Slot toSlot = GetSlot(HexUtils.WorldToHex(block.Position));
                if (null == toSlot || toSlot.isLocked || block.Detonator == null || null != toSlot.block)
                    // Don't allow to drop at non BlockDetonators.
                    isValidDropPosition = false;

                dragInfo.block.OnEndDrag(toSlot);
            }
        });

        if (isValidDropPosition) {
            // Second Pass: Move the stored slot to the drop position.
            dragGroup.ForEach(dragInfo => {
                if (dragInfo.block != null) {
                    Slot dropSlot = GetSlot(HexUtils.WorldToHex(dragInfo.block.Position));
                    dropSlot.block = dragInfo.block;
                    dropSlot.block.Position = dropSlot.Position;
                }
            });
        } else {
            // Second Pass: Drop at original drop point.
            dragGroup.ForEach(dragInfo => {
                if (dragInfo.block != null) {
                    dragInfo.block.Position = dragInfo.fromSlot.Position;
                    dragInfo.fromSlot.block = dragInfo.block;
                }
            });
        }

        InputState = BoardInputState.WaitForInput;
    }

    /// <summary>
    /// A group counts as skill-modified if any of its blocks was; this is used only for
    /// auto-checks.
    /// </summary>
    void UpdateSkillModified(Group group) {
        group.wasSkillModified = false;
        for (int i = 0; i < group.blocks.Count; ++i) {
            if (group.blocks[i].block != null && group.blocks[i].block.wasSkillModified) {
                group.wasSkillModified = true;
                break;
            }
        }
    }

    /// Method <c>CheckMatches</c> returns list of matches for given slots and number of slots.
    List<Group> CheckMatches(Slot[] slots, int numSlots, bool isAutoCheck) {
        List<Group> eliminationGroups = null;
        for (int i = 0; i < numSlots; ++i) {
            Slot currSlot = slots[i];
            if (null == currSlot || currSlot.isLocked || null == currSlot.block || !currSlot.block.IsMatchingEnabled)
                continue;

            tmpGroup.blocks.Clear();
            tmpGroup.id = currSlot.block.Id;
            FindMatches(currSlot.block, currSlot, tmpGroup.blocks);
            if (isAutoCheck)
                UpdateSkillModified(tmpGroup);
            // The seed block's skill flag is consumed by this check whether or not the group
            // matches.
            currSlot.block.wasSkillModified = false;
            if (!IsValidMatch(tmpGroup)) {
                for (int j = 0; j < tmpGroup.blocks.Count; ++j) {
                    BlockInfo bi = tmpGroup.blocks[j];
                    bi.slot.isLocked = false;
                }
                tmpGroup.blocks.Clear();
                continue;
            }

            var group = new Group();
            group.id = tmpGroup.id;
            group.blocks = new List<BlockInfo>(tmpGroup.blocks);
            group.isAutoMatch = isAutoCheck;
            group.wasSkillModified = tmpGroup.wasSkillModified;
            if (group.blocks.Count > 0) {
                // The first block of a group clears without delay; the rest keep the delay
                // FindMatches gave them.
                group.blocks[0].clearDelaySeconds = 0;
            }

            tmpGroup.blocks.Clear();
            if (null == eliminationGroups)
                eliminationGroups = new List<Group>();
            eliminationGroups.Add(group);
        }
        return eliminationGroups;
    }

    /// <summary>
    /// Depth-first flood fill over the hex neighbours. A slot joins when its block IsMatch the seed
    /// block, and it is locked as the visited mark. Callers must undo those locks. Neighbours that
    /// are already locked, including falling targets and hidden drag slots, are never entered.
    /// </summary>
    void FindMatches(Block block, Slot slot, List<BlockInfo> blockInfos) {
        if (null == slot || null == slot.block || null == block || null == blockInfos)
            return;
        if (!slot.block.IsMatch(block))
            return;

        slot.isLocked = true;

        HexCoord hc = slot.hc;
        blockInfos.Add(new BlockInfo(slot, ShiftHintDelay));

        for (int i = 0; i < HexUtils.MaxNeighbours; ++i) {
            HexCoord direction = HexUtils.GetNeighbour(hc.q, hc.r, i);
            Slot next = GetSlot(direction);
            if (next != null && !next.isLocked)
                FindMatches(block, next, blockInfos);
        }
    }

    /// <summary>
    /// Same flood fill as FindMatches, but it matches by exact Id among matching-enabled blocks. It
    /// marks slots with isRecursiveLocked, so the isLocked state used by matching and gravity is
    /// left alone. Locked slots are still visited.
    /// </summary>
    void FindGroups(Block block, Slot slot, List<BlockInfo> blockInfos) {
        if (null == block || null == slot || null == slot.block || null == blockInfos)
            return;
        if (!slot.block.IsMatchingEnabled || slot.block.Id != block.Id)
            return;

        slot.isRecursiveLocked = true;

        HexCoord hc = slot.hc;
        blockInfos.Add(new BlockInfo(slot, ShiftHintDelay));

        for (int i = 0; i < HexUtils.MaxNeighbours; ++i) {
            HexCoord direction = HexUtils.GetNeighbour(hc.q, hc.r, i);
            Slot next = GetSlot(direction);
            if (next != null && !next.isRecursiveLocked)
                FindGroups(block, next, blockInfos);
        }
    }

    // Implementation Methods.
    void InitializeSlots() {
        // Creates a slot for every column and row index up to MaxRows. Rows at or past the
        // column's NumRows are hidden and locked for good, so the array stays rectangular while
        // columns differ in height.
        Slots = new Slot[HexUtils.Columns * HexUtils.MaxRows];
        Slot slotTemplate = BoardConfig.Instance.slotTemplate;
        for (int q = 0; q < HexUtils.Columns; ++q) {
            int numRows = HexUtils.NumRows(q);
            for (int r = 0; r < HexUtils.MaxRows; ++r) {
                Slot slot = Slot.Create(slotTemplate, slotsAnchor, q, r);
                Slots[slot.index] = slot;
                slot.visual.gameObject.SetActive(r < numRows);
                slot.isLocked = r >= numRows;
                // Don't show slot by default.
                slot.visual.Show(false, true);
            }
        }

        // Each undo entry records its slot's position so RestoreUndoBlocks can put blocks back
        // there.
        for (int i = 0; i < Slots.Length; ++i) {
            UndoBlock undoBlock = new UndoBlock();
            undoBlock.block = null;
            undoBlock.position = Slots[i].Position;
            undoBlocks[i] = undoBlock;
        }

        activeSlots = GameUtils.GetActiveSlots(this, Stage.Current.Setup);

    }

    /// <summary>
    /// Frees each slot's block, destroys the slot, and leaves Slots null.
    /// </summary>
    void FreeAllSlots() {
        foreach (var slot in Slots) {
            if (null == slot)
                continue;
            BlockPool.Instance.Free(slot.block);
            GameObject.Destroy(slot);
        }
        Slots = null;
    }

    /// <summary>
    /// Keeps the slots but returns every block to the pool.
    /// </summary>
    void FreeAllBlocks() {
        foreach (var slot in Slots) {
            if (null == slot ||
                null == slot.block)
                continue;
            BlockPool.Instance.Free(slot.block);
            slot.block = null;
        }
    }

    /// <summary>
    /// Records only blocks that are in place; entries for falling or empty slots are cleared.
    /// </summary>
    void SaveUndoBlocks() {
        for (int i = 0; i < Slots.Length; ++i) {
            undoBlocks[i].block = null;
            Block block = Slots[i].block;
            if (block != null && block.IsInPlace)
                undoBlocks[i].block = Slots[i].block;
        }
    }

    /// <summary>
    /// Puts back saved blocks that are still in place and empties the snapshot, so one save allows
    /// at most one restore.
    /// </summary>
    void RestoreUndoBlocks() {
        for (int i = 0; i < Slots.Length; ++i) {
            UndoBlock undoBlock = undoBlocks[i];
            Block savedBlock = undoBlock.block;
            if (savedBlock != null && savedBlock.IsInPlace) {
                savedBlock.Position = undoBlock.position;
                Slots[i].block = savedBlock;
                WasRestored = true;
            }
            undoBlock.block = null;
        }
    }

    /// <summary>
    /// Empties the snapshot and clears WasRestored; every AddBlockRemover call runs this.
    /// </summary>
    void ClearUndoBlocks() {
        WasRestored = false;
        for (int i = 0; i < Slots.Length; ++i) {
            UndoBlock undoBlock = undoBlocks[i];
            if (undoBlock.block != null)
                undoBlock.block = null;
        }
    }

    public void CancelBlockSwapAnimation(Block block) {
        blockSwapAnimations.RemoveAll(a => a.swapBlock == block);
    }

    /// <summary>
    /// Called with the slot that received the displaced block.
    /// </summary>
    void InitializeBlockSwapAnimation(Slot toSlot) {
        BlockSwapAnimation animation = new BlockSwapAnimation();
        animation.Initialize(toSlot);
        blockSwapAnimations.Add(animation);
    }

    /// <summary>
    /// Finished animations are removed after all have been updated, not during the loop.
    /// </summary>
    void UpdateBlockSwapAnimations(float dt) {
        foreach (var blockSwapAnimation in blockSwapAnimations) {
            blockSwapAnimation.Update(dt);
        }

        blockSwapAnimations.RemoveAll((BlockSwapAnimation a) => a.IsDone);
    }

    /// <summary>
    /// Walks each column from the bottom row up, ticking slots and blocks. A block above its slot
    /// falls under gravity; when it reaches or passes the slot, it snaps there, stops, unlocks the
    /// slot and plays its landing. A block with a running swap animation counts as in place even
    /// while it is off its slot. Pending frees and input-group references are handled after the
    /// walk.
    /// </summary>
    void UpdateSlots(float dt) {
        dragGroup.Update(dt);
        if (inputMatchedGroups != null)
            inputMatchedGroups.ForEach(g => {
                if (g.blocks != null)
                    g.blocks.ForEach(b => {
                        if (b != null && b.block != null)
                            b.block.Tick(dt);
                    });
            });
        // Calculation in columns and start from the bottom first when moving blocks.
        for (int q = 0; q < HexUtils.Columns; ++q) {
            int numRows = HexUtils.NumRows(q);
            for (int r = 0; r < numRows; ++r) {
                Slot slot = Slots[(q * HexUtils.MaxRows) + r];
                Block block = slot.block;
                slot.Tick(dt);
                if (null == block)
                    continue;

                block.Slot = slot;
                block.Tick(dt);
                bool hasBeenSwapped = null != blockSwapAnimations.Find(b => b.swapBlock == block);

                block.IsInPlace = hasBeenSwapped || block.Position.y <= slot.Position.y;
                if (!hasBeenSwapped && block.Position.y > slot.Position.y) {
                    UpdateBlockPosition(block, dt);
                    slot.visual.ClearOverlay();
                    if (block.Position.y <= slot.Position.y) {
                        slot.isLocked = false;
                        // The block will trigger show at the right time, just remove it just in case!
                        slot.visual.Show(false, false);
                        slot.visual.ShowBg(true);
                        block.Speed = 0;
                        block.Position = slot.Position;
                        block.AnimDropLand();
                    }
                    continue;
                }

                if (block.IsInPlace) {
                    slot.visual.Show(false, false);
                }
            }
        }
        UpdatePendingBlocksToFree();
        UpdateInputMatchedGroups();
    }

    /// <summary>
    /// Semi-implicit integration: the speed grows first, then the position uses the new speed. With
    /// the default 5500 and dt 0.016, the first frame gives a speed of 88 and a drop of about 1.41
    /// units.
    /// </summary>
    void UpdateBlockPosition(Block block, float dt) {
        if (null == block) return;

        block.Speed += BlockDropVelocity * dt;
        Vector3 pos = block.Position;
        pos.y -= block.Speed * dt;
        block.Position = pos;
    }

    /// <summary>
    /// True when the drag reaches a same-Id block at least one hex width away and the whole group
    /// can swap into slots next to that block's group. The target slots are returned in toSlots,
    /// one per drag info.
    /// </summary>
    bool CanAutoConnectGroup(Vector3 posOffset, List<Slot> toSlots) {
        Slot touchedSlot = TryGetTouchedAutoConnectSlot(posOffset);
        if (null == touchedSlot)
            return false;
        return TryAutoConnectSlotToGroup(touchedSlot, toSlots);
    }

    /// <summary>
    /// A slot is tested only if it lies at least one Width from the home slot (squared distance
    /// against Width squared), both slots hold blocks, and the target is swappable and has the same
    /// Id.
    /// </summary>
    Slot TryGetTouchedAutoConnectSlot(Vector3 posOffset) {

        // be sure we will use the correct slot to test, a group of two or more.
        foreach (var dragInfo in dragGroup.dragInfos) {
            Vector3 desiredPos = dragInfo.fromSlot.Position + posOffset;
            HexCoord hc = HexUtils.WorldToHex(desiredPos);
            Slot toSlot = GetSlot(hc);

            if (null == toSlot)
                continue;

            Slot fromSlot = dragInfo.fromSlot;
            float dist;
            dist = (toSlot.Position - fromSlot.Position).sqrMagnitude;
            // Only test with neighbor.
            if (dist < HexUtils.Width * HexUtils.Width)
                continue;
            if (null == fromSlot.block || null == toSlot.block || !toSlot.block.CanSwap)
                continue;

            if (fromSlot.block.Id == toSlot.block.Id) {
                return toSlot;
            }
        }
        return null;
    }

    /// <summary>
    /// The flood fill is used only to list the touched block's group, so its locks are undone at
    /// once.
    /// </summary>
    bool TryAutoConnectSlotToGroup(Slot touchedSlot, List<Slot> toSlots) {
        tmpGroup.blocks.Clear();
        tmpGroup.id = touchedSlot.block.Id;
        FindMatches(touchedSlot.block, touchedSlot, tmpGroup.blocks);
        foreach (var blockInfo in tmpGroup.blocks)
            blockInfo.slot.isLocked = false;

        return FindAutoConnectSlots(tmpGroup.blocks, toSlots);
    }

    /// <summary>
    /// For each block of the target group, with each drag block taken as the base, tries every
    /// unlocked, non-tutorial neighbour holding a swappable block of another Id. The other drag
    /// blocks' offsets from the base are added to that neighbour, and each resulting slot must pass
    /// the same tests. The first placement that fills toSlots with one slot per drag info wins.
    /// </summary>
    bool FindAutoConnectSlots(List<BlockInfo> blockInfos, List<Slot> toSlots) {
        if (blockInfos.Count == 0 || null == blockInfos[0].block)
            return false;

        TelreVo.Game.Shared.BlockId focusId = blockInfos[0].block.Id;
        int numGroups = dragGroup.dragInfos.Count;
        toSlots.Clear();

        // Assume bi.slot represents the base slot position.
        foreach (var bi in blockInfos) {
            Slot slotBI = bi.slot;
            HexCoord hc = slotBI.hc;

            // This is to test the current slot group only.
            foreach (var dragInfo in dragGroup.dragInfos) {
                toSlots.Clear();
                Vector3 fromBasePos = dragInfo.fromSlot.Position;
                // each slot will have its unique fromBasePos, we need to be sure we use the correct one.

                // Calculate neighbors with candidate match.
                for (int i = 0; i < HexUtils.MaxNeighbours; ++i) {
                    HexCoord n = HexUtils.GetNeighbour(hc.q, hc.r, i);
                    Slot s = GetSlot(n);
                    if (null == s || s.isLocked || null == s.block || s.block.Id == focusId || !s.block.CanSwap || s.isTutorialLocked)
                        continue; // Can not include the same block color or non swappable block.

                    // Check to make sure also other dragGroup slots are free.
                    foreach (var dragInfo2 in dragGroup.dragInfos) {
                        // Save the desiredSlot as a potential match, there is no need to test with myself
                        if (object.ReferenceEquals(dragInfo2, dragInfo)) {
                            if (toSlots.Count == 0)
                                toSlots.Add(s);
                            continue;
                        }

                        Vector3 pos = dragInfo2.fromSlot.Position - fromBasePos;
                        HexCoord hc2 = HexUtils.WorldToHex(s.Position + pos);

                        Slot toSlot = GetSlot(hc2);
                        if (null == toSlot || toSlot.isLocked || null == toSlot.block || toSlot.block.Id == focusId || !toSlot.block.CanSwap || s.isTutorialLocked) {
                            toSlots.Clear();
                            break; // Can not include the same block color or non swappable block.
                        }
                        // Store new potential match
                        toSlots.Add(toSlot);
                    }
                    if (toSlots.Count == numGroups) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Every drag block must have a valid target.
    /// </summary>
    bool CanMoveGroup(Vector3 posOffset) {
        foreach (var dragInfo in dragGroup.dragInfos) {     // test every block/tile in the drop group.
            if (!CanMoveToSlot(dragInfo, posOffset))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Rounds the drag to the nearest hex centre, clamped to the edge, then applies each block's
    /// offset from the first block. Every resulting slot must exist and pass CanSwapSlot.
    /// </summary>
    bool CanSwapGroup(Vector3 posOffset) {
        Vector3 fromSlotPos = dragGroup.dragInfos[0].fromSlot.Position;
        Vector3 desiredPos = fromSlotPos + posOffset;
        HexCoord hc = HexUtils.WorldToHex(desiredPos);
        hc = HexUtils.ClampToEdge(ref hc);
        Vector3 desiredTouchPos = HexUtils.HexToWorld(ref hc);

        foreach (var dragInfo in dragGroup.dragInfos) {
            Vector3 diff = dragInfo.fromSlot.Position - fromSlotPos;
            Vector3 desiredTouchPosDiff = desiredTouchPos + diff;

            hc = HexUtils.WorldToHex(desiredTouchPosDiff);
            Slot slot = GetSlot(hc);
            if (null == slot)
                return false;

            if (!CanSwapSlot(slot))
                return false;

        }

        return true;
    }

    /// <summary>
    /// Fails when the clamped target is missing or tutorial-locked. Staying on the home slot,
    /// leaving the grid, or landing on any existing slot is allowed.
    /// </summary>
    bool CanMoveToSlot(DragInfo dragInfo, Vector3 posOffset) {
        Slot fromSlot = dragInfo.fromSlot;
        Vector3 pos = fromSlot.Position + posOffset;
        pos.z = fromSlot.Position.z;

        HexCoord hc = HexUtils.WorldToHex(pos);
        hc = HexUtils.ClampToEdge(ref hc);
        Slot toSlot = GetSlot(hc);
        if (null == toSlot || toSlot.isTutorialLocked)
            return false;

        bool swapSlots = !object.ReferenceEquals(toSlot, fromSlot);
        if (!swapSlots)
            return true;

        HexCoord hcPos = HexUtils.WorldToHex(pos);
        if (HexUtils.IsOutsideGrid(ref hcPos))  // out of screen is allowed
            return true;

        Slot pushSlot = GetSlot(hcPos); // Use raw position.
        if (null == pushSlot)
            return false;

        return true;
    }

    /// <summary>
    /// A swap target must be unlocked, not tutorial-locked, and hold an in-place, swappable block.
    /// </summary>
    bool CanSwapSlot(Slot slot) {
        if (null == slot || slot.isLocked || slot.isTutorialLocked)
            return false;
        Block block = slot.block;
        if (null == block || !block.IsInPlace || !block.CanSwap)
            return false;

        return true;
    }

    bool IsMoveConstrainedByInputLock(DragInfo dragInfo, Vector3 posOffset) {
        Slot dragSlot = dragInfo.fromSlot;
        Vector3 dragPos = dragSlot.Position + posOffset;
        dragPos.z = dragSlot.Position.z;
        Vector3 dragDir = dragPos - dragSlot.Position;
        if (dragDir.sqrMagnitude < 0.0001f)
            return false;

        dragDir.Normalize();

        Vector3 pos = dragSlot.Position + dragDir * HexUtils.Width;
        HexCoord hc = HexUtils.WorldToHex(pos);
        hc = HexUtils.ClampToEdge(ref hc);
        Slot slot = GetSlot(hc);
        if (null == slot)
            return false;
        return false;
    }

    /// <summary>
    /// Every occupied slot's block gets priority q + r each Tick, replacing values set during the
    /// previous frame. For example, (0,1) and (1,0) both get 1.
    /// </summary>
    void ResetBlocksClearPriority() {
        foreach (var slot in Slots) {
            if (slot != null && slot.block != null) {
                HexCoord hc = slot.hc;
                // Clear in column first before moving to the next column,
                // from bottom to up. So we will clear the blocks below first.
                slot.block.ClearPriority = hc.q + hc.r;
            }
        }
    }

    void UpdateBlockRemovers(float dt) {
        // Stage manager could have disabled removals at a time period.
        if (!EnableRemovers)
            return;

        // Add block removers.
        for (int i = 0; i < PendingBlockRemoversToAdd.Count; ++i)
            AddBlockRemover(PendingBlockRemoversToAdd[i], null);
        // Queued removers enter without a drag group.
        PendingBlockRemoversToAdd.Clear();

        if (removerList.IsEmpty)
            return;

        // Eliminate blocks.
        bool wasDragging = InputState == BoardInputState.Drag;
        // While removers run during a drag, the drag group is locked for the duration of their
        // update.
        if (wasDragging)
            dragGroup.Lock(true);

        removerList.Update(dt);

        if (wasDragging) {
            dragGroup.Lock(false);
        }
    }

    /// <summary>
    /// Finds board-wide matches that formed without a swap, such as after blocks land. A single
    /// group gets one remover; several groups get one remover each. Each remover waits an extra 0.4
    /// seconds, set after it is added.
    /// </summary>
    void UpdateAutoMatchedBlocks() {
        if (!MatchingEnabled)
            return;

        removerList.TryAppendBlocksInBoard(this, null);

        var groups = CheckMatches(true);
        if (groups == null)
            return;

        if (GroupPreMatchedEvent != null)
            GroupPreMatchedEvent(groups);

        // Organize the groups correctly
        if (groups.Count <= 1) {
            BlockRemover remover = new BlockRemover();
            remover.Initialize(groups, /*detonateOnly*/false, 0.25f, BlockRemover.Options.NONE);
            AddBlockRemover(remover, null);
            remover.extraTimer = 0.4f;
        } else {
            for (int i = 0; i < groups.Count; ++i) {
                BlockRemover remover = new BlockRemover();
                List<Group> fromGroups = new List<Group>();
                fromGroups.Add(groups[i]);
                remover.Initialize(fromGroups, /*detonateOnly*/false, 0.25f, BlockRemover.Options.NONE);
                AddBlockRemover(remover, null);
                remover.extraTimer = 0.4f;
            }
        }

        if (MatchGroupsJetEvent != null)
            MatchGroupsJetEvent(groups);
    }

    /// <summary>
    /// Queues a detonation of the given coordinates as one group with Id NULL. Locked, empty,
    /// non-detonatable and still-falling blocks are skipped, and inactive blocks are freed on the
    /// spot. The list order sets the clear order through ClearPriority. The remover goes through
    /// the pending queue, so it starts on the next Tick.
    /// </summary>
    public void detonateSlots(List<HexCoord> hexCoords, float clearDelaySeconds, bool bHeroEnableAttack = false) {
        Board board = this;
        List<Group> groups = new List<Group>();
        Group group = new Group();
        group.id = TelreVo.Game.Shared.BlockId.NULL;
        group.blocks = new List<BlockInfo>(15);   // Maximum clear diameter = 5, 2*5*5/2-5

        for (int i = 0; i < hexCoords.Count; ++i) {
            HexCoord hc = hexCoords[i];
            int q = hc.q;
            int r = hc.r;

            Slot slot = board.GetSlot(q, r);
            if (null == slot || slot.isLocked)
                continue;

            Block block = slot.block;
            if (null == block)
                continue;
            if (null != block && !block.CanDetonate)
                continue;

            if (!block.IsInPlace)
                continue;

            if (block.Type == TelreVo.Game.Shared.BlockType.BTY_HERO) {
                HeroBlock heroBlock = (HeroBlock)block;
                heroBlock.EnableAttack = bHeroEnableAttack;
            }

            SlotVisual visual = slot.visual;
            visual.Show(false, true);

            // An inactive block is pooled and its slot reset at once, with its streak bonus and
            // lock cleared.
            if (!block.gameObject.activeSelf) {
                BlockPool.Instance.Free(block);
                slot.block = null;
                slot.MatchStreakBonus = 0;
                slot.isLocked = false;
                continue;
            }

            slot.block.ClearPriority = i;

            group.blocks.Add(new BlockInfo(slot, clearDelaySeconds));
            slot.isLocked = true;
        }

        for (int i = 0; i < group.blocks.Count; ++i) {
            BlockInfo blockInfo = group.blocks[i];
            if (blockInfo.block == null)
                continue;
            // The glow spawns 5 units toward negative z from the block and is parented to its
            // sprite, so it follows the shake.
            blockInfo.block.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, blockInfo.block.Position - Vector3.forward * 5f, null, null);
            blockInfo.block.BombGlow.transform.parent = blockInfo.block.sprite.transform;
            blockInfo.block.EnableShake(true, 5.0f, -1.0f);
        }

        groups.Add(group);

        if (group.blocks.Count == 0) {
            return;
        }
        BlockRemover remover = new BlockRemover();
        remover.Initialize(groups, true, 0.0f, BlockRemover.Options.NONE);
        board.AddBlockRemover(remover);
    }

    /// <summary>
    /// Restores the slots hidden on the previous tick before the snapshot; otherwise the drag's
    /// home slots and matched groups would be left out.
    /// </summary>
    void InitializeInputSlotsToMatch() {
        LockInputMatchedGroups(inputMatchedGroups, false);

        numInputSlotsToMatch = 0;
        // Initialize to check matches for input changes.
        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || slot.isLocked || null == slot.block || !slot.block.IsInPlace)
                continue;
            inputSlotsToMatch[numInputSlotsToMatch++] = slot;
        }
    }

    /// <summary>
    /// Swaps can move a different block into a slot that the drag or a matched group points at. The
    /// stored references are refreshed from the slots, so the next LockInputMatchedGroups(false)
    /// writes back the right block.
    /// </summary>
    void UpdateInputMatchedGroups() {
        for (int i = 0; i < dragGroup.dragInfos.Count; ++i) {
            DragInfo dragInfo = dragGroup.dragInfos[i];
            if (dragInfo.fromSlot != null && dragInfo.fromSlot.block != null && dragInfo.fromSlot.block != dragInfo.block)
                dragInfo.block = dragInfo.fromSlot.block;
        }

        if (inputMatchedGroups == null)
            return;

        for (int i = 0; i < inputMatchedGroups.Count; ++i) {
            Group group = inputMatchedGroups[i];
            for (int j = 0; j < group.blocks.Count; ++j) {
                BlockInfo bi = group.blocks[j];
                Slot slot = Slots[bi.slot.index];
                if (slot.block != null && slot.block != bi.block)
                    bi.block = slot.block;
            }
        }
    }

    /// <summary>
    /// Locking hides the drag's home slots and every slot of the given groups by locking and
    /// emptying them, so scans and gravity treat them as unavailable. Unlocking writes the stored
    /// blocks back. Calls come in pairs around code that must see the real board.
    /// </summary>
    void LockInputMatchedGroups(List<Group> groups, bool setLock) {
        for (int i = 0; i < dragGroup.dragInfos.Count; ++i) {
            DragInfo dragInfo = dragGroup.dragInfos[i];
            if (dragInfo.fromSlot != null) {
                dragInfo.fromSlot.isLocked = setLock;   // Lock the slot to prevent other blocks from moving to there.
                dragInfo.fromSlot.block = setLock ? null : dragInfo.block;
            }
        }

        if (groups == null)
            return;

        for (int i = 0; i < groups.Count; ++i) {
            Group group = groups[i];
            for (int j = 0; j < group.blocks.Count; ++j) {
                BlockInfo bi = group.blocks[j];
                Slot slot = Slots[bi.slot.index];
                slot.isLocked = setLock;
                slot.block = setLock ? null : bi.block;
            }
        }
    }

    // Move blocks from the top to the empty slots below, respectively. And add new blocks to the empty slots.
    bool AssignExistingBlocksToEmptySlots(float dt) {
        // Gravity step, skipped while removers run, while dragging, or when falling is disabled.
        // Rows are walked bottom up, so a lower block has already moved and freed its old slot
        // before a higher block counts holes. A moving block targets the slot numHoles plus
        // addDragBlock below it, steps back up past fixed blocks, and locks the target until it
        // lands. Returns true only when new blocks were spawned.
        if (!IsBlockFallingEnabled())
            return false;

        tmpSlots.Clear();

        for (int q = 0; q < HexUtils.Columns; ++q) {
            int numRows = HexUtils.NumRows(q);
            bool haveEmptySlots = false;
            for (int r = 0; r < numRows; ++r) {
                Slot slot = Slots[(q * HexUtils.MaxRows) + r];
                Block block = slot.block;
                
                if (null == block) {
                    // NOTE: Look for empty slots. They can be locked already. This happens in 2 cases:
                    // 1) block was already programmed to drop but hasn't spawned yet (slot must be locked).
                    // 2) block was exploded or never had a block on that slot (slot must not be locked).
                    haveEmptySlots = true;
                    continue;
                }
                if (!block.CanDrop)
                    continue;
                if (dragGroup.ContainsBlock(block))
                    continue;
                
                // Find out the number of holes and number of extra drag blocks in the row.
                int numHoles;
                int addDragBlock;
                GetNumHolesInSlotRow(slot, out numHoles, out addDragBlock);

                if (numHoles == 0)
                    continue; // Save calculation time here if numHoles is zero.

                // Move block to the slot below the number of consecutive holes.
                slot.block = null;
                slot.isLocked = false;

                // For example, if two holes are counted but the slot two rows down holds a fixed
                // block, numHoles drops to 1 and the block stops one row down instead.
                Slot neighbor = Slots[(q * HexUtils.MaxRows) + r - numHoles - addDragBlock];
                while (neighbor.block != null && !neighbor.block.CanDrop) {
                    --numHoles;
                    neighbor = Slots[(q * HexUtils.MaxRows) + r - numHoles - addDragBlock];
                }
                neighbor.block = block;
                neighbor.isLocked = true;
                neighbor.visual.Show(false, false);
                block.IsInPlace = false;

                addDragBlock = 0;
                // A streak bonus stored on the target slot passes to the block that will land
                // there.
                int matchStreakBonus = neighbor.MatchStreakBonus;
                if (matchStreakBonus > 0) {
                    neighbor.block.AddMatchStreakBonus(matchStreakBonus, true, false);
                    neighbor.MatchStreakBonus = 0;
                }
            }

            if (haveEmptySlots) {
                // Find slots to fill starting from the bottom.
                GetEmptySlots(q, tmpSlots);
            }
        }

        if (tmpSlots.Count == 0) {
            return false;
        }

        bool newBlocksAdded = false;
        newBlocksAdded = AddNewBlocks(tmpSlots);
        // Clear slots.
        tmpSlots.Clear();

        return newBlocksAdded;
    }

    /// <summary>
    /// Counts empty slots below testSlot in its column. Leading locked slots are skipped until the
    /// first hole is found. A column blocked by locked empty or fixed slots yields zero. A fixed
    /// block resets the count, unless it lets blocks fall through and holes were already found.
    /// Dragged blocks above a hole are counted in addDragBlock. Example, all unlocked and no drag:
    /// row 0 empty, A at row 1, B at row 2. A moves to row 0 and locks it; B then skips row 0,
    /// counts the emptied row 1 and moves there.
    /// </summary>
    public void GetNumHolesInSlotRow(Slot testSlot, out int numHoles, out int addDragBlock ,bool checkStuckBlock = true) {
        addDragBlock = 0;
        numHoles = 0;
        int q = testSlot.hc.q;
        int numRows = testSlot.hc.r;
        
        // Count the number of consecutive empty slots in the column.
        for (int r = 0; r < numRows; ++r) {
            Slot slot = Slots[(q * HexUtils.MaxRows) + r];
            Block block = slot.block;
            if (slot.isLocked && numHoles == 0)
                continue;

            if (null == block) {
                if (IsColumnLockedWithNullBlocks(q, r, numRows)) {
                    // NOTE: that condition is true also for the case a block is falling through a columns that
                    // has a hole like [block, null and null]. I decided to keep it because it looks to work as designed.
                    numHoles = 0;
                    break;
                }
                ++numHoles;
            } else if (!block.CanDrop) {
                // Reset number of holes if there is a non-draggable block before the hole.
                if (numHoles != 0 && block.AllowFallThrough)
                    ++numHoles;
                else
                    numHoles = 0;
            } else {
                if (numHoles == 0)
                    // We found a draggable block,
                    // but we need to wait for the first loop to find holes.
                    continue;

                if (dragGroup.ContainsBlock(block)) {
                    ++addDragBlock;
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// A column is valid if any row within its height is unlocked or holds a block.
    /// </summary>
    public void MarkValidColumns() {
        ValidColumns = new bool[HexUtils.Columns];
        for (int q = 0; q < HexUtils.Columns; ++q) {
            int numRows = HexUtils.NumRows(q);
            ValidColumns[q] = false;
            for (int r = 0; r < numRows; ++r) {
                Slot slot = Slots[(q * HexUtils.MaxRows) + r];
                if (!slot.isLocked || null != slot.block) {
                    ValidColumns[q] = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Collects refill slots from the top row down, stopping at the first fixed block that does not
    /// let blocks fall through. Occupied slots, locked slots (already a fall target) and drag slots
    /// are skipped.
    /// </summary>
    void GetEmptySlots(int q, List<Slot> slots) {
        int numRows = HexUtils.NumRows(q);
        for (int r = numRows - 1; r >= 0; --r) {
            Slot slot = Slots[(q * HexUtils.MaxRows) + r];
            Block block = slot.block;
            if (null != block && !block.CanDrop && !block.AllowFallThrough)
                break;
            if (null != block)
                continue;

            if (slot.isLocked)
                continue; // Slot is already assigned to fill.
            if (dragGroup.ContainsSlot(slot))
                continue;
            slots.Add(slot);
        }
    }

    /// <summary>
    /// After the delegate fills the slots, new blocks are placed above their column in ascending
    /// row order, each one Height above the previous. The lowest slot therefore gets the lowest
    /// block, and blocks fall without overlapping. Each target slot is locked until its block
    /// lands.
    /// </summary>
    bool AddNewBlocks(List<Slot> slots) {
        if (tmpSlots.Count == 0) {
            return false;
        }

        Vector3[] dropPositions = new Vector3[HexUtils.Columns];
        float[] columnOffset = new float[HexUtils.Columns];
        for (int i = 0; i < HexUtils.Columns; ++i) {
            dropPositions[i] = GetColumnDropPosition(i);
            columnOffset[i] = 0;
        }

        // Generate new blocks.
        AssignNewBlocksToSlots(slots); // delegate method

        // Assign blocks to slots.

        // Sort updated slot list by ascending row index to ensure blocks are properly moved and don't overlap
        slots.Sort((l, r) => l.hc.r - r.hc.r);

        bool newBlocksAdded = false;
        float offset = HexUtils.Height;
        for (int i = 0; i < slots.Count; ++i) {
            Slot slot = slots[i];
            int col = slot.hc.q;

            Block block = slot.block;
            if (null == block)
                continue;
            block.Position = dropPositions[col];
            block.IsInPlace = false;
            block.ClearPriority = slot.hc.q + slot.hc.r; // Assign int as legacy from previous implementation
            slot.isLocked = true;
            slot.visual.Show(false, false);
            dropPositions[col].y += offset + columnOffset[col];
            newBlocksAdded = true;
        }
        return newBlocksAdded;
    }

    /// <summary>
    /// Starts at the centre of the first row above the column. If the block in the highest occupied
    /// slot is still above that point, the spawn point moves to one Height above that block, so new
    /// blocks spawn behind falling ones.
    /// </summary>
    Vector3 GetColumnDropPosition(int q) {
        int numRows = HexUtils.NumRows(q);
        Vector3 dropPos = HexUtils.HexToWorld(q, numRows);
        int slotIndexOffset = q * HexUtils.MaxRows;
        int start = slotIndexOffset + numRows - 1;
        int end = slotIndexOffset;
        for (int r = start; r >= end; --r) {
            Block block = Slots[r].block;
            if (block != null) {
                if (dropPos.y < block.Position.y)
                    dropPos.y = block.Position.y + HexUtils.Height;
                return dropPos;
            }
        }
        return dropPos;
    }

    /// <summary>
    /// Checks rows from fromR up to, but not including, endR.
    /// </summary>
    public bool IsColumnLockedWithNullBlocks(int q, int fromR, int endR) {
        int fromIndex = (q * HexUtils.MaxRows) + fromR;
        int endIndex = (q * HexUtils.MaxRows) + endR;
        for (int i = fromIndex; i < endIndex; ++i) {
            Slot slot = Slots[i];
            Block block = slot.block;
            if (null == block && !slot.allowFallThrough && slot.isLocked)
                return true;
            // Any block that is not draggable will lock the column.
            if (null != block && !block.AllowFallThrough && slot.isLocked)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Gravity runs only when no remover is active, no drag is in progress and falling is enabled.
    /// </summary>
    bool IsBlockFallingEnabled() {
        return removerList.IsEmpty && InputState != BoardInputState.Drag && BlockFallingEnabled;
    }

    /// <summary>
    /// Uses the shared scratch group and leaves it empty.
    /// </summary>
    bool HasGroupWithMinBlockCount(int minCount, TelreVo.Game.Shared.BlockId id) {
        bool hasGroup = GetGroupWithMinBlockCount(minCount, id, this.tmpGroup);
        this.tmpGroup.blocks.Clear();
        return hasGroup;
    }

    /// <summary>
    /// Returns true on the first unlocked component of the given Id with at least minCount blocks;
    /// its blocks stay in group, with their locks undone.
    /// </summary>
    bool GetGroupWithMinBlockCount(int minCount, TelreVo.Game.Shared.BlockId id, Group group) {
        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || slot.isLocked || null == slot.block || slot.block.Id != id)
                continue;

            group.blocks.Clear();
            group.id = slot.block.Id;
            FindMatches(slot.block, slot, group.blocks);

            int count = group.blocks.Count;
            foreach (var bi in group.blocks) {
                bi.slot.isLocked = false;
            }

            if (count >= minCount) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Collects every distinct unlocked component of the Id with at least minCount blocks into
    /// tmpGroupList, using tmpSlots as the set of slots already claimed. It returns one of them at
    /// random, or null when none qualify. Random.Range with int bounds excludes the upper bound, so
    /// only filled groups can be picked.
    /// </summary>
    Group GetAnyGroupWithMinBlockCount(int minCount, TelreVo.Game.Shared.BlockId id) {
        int groupCounter = 0;
        Group group = tmpGroupList[groupCounter];
        tmpSlots.Clear();

        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || slot.isLocked || null == slot.block || id != slot.block.Id)
                continue;
            if (tmpSlots.Contains(slot))
                continue;

            group.blocks.Clear();
            group.id = slot.block.Id;
            FindMatches(slot.block, slot, group.blocks);

            int count = group.blocks.Count;
            foreach (var bi in group.blocks) {
                bi.slot.isLocked = false;
            }

            if (count >= minCount) {
                foreach (var bi in group.blocks) {
                    if (bi.block != null)
                        tmpSlots.Add(bi.block.Slot);
                }
                group = tmpGroupList[++groupCounter];
            }
        }

        // Select a random group from all groups found.
        if (groupCounter > 0)
            return tmpGroupList[UnityEngine.Random.Range(0, groupCounter)];
        else
            return null;
    }

    /// <summary>
    /// Appends a copy of each unlocked matching component seeded by a block of the Id. Slots stay
    /// locked during the scan, so each component is found once; all are unlocked at the end.
    /// </summary>
    void GetMatchingGroups(TelreVo.Game.Shared.BlockId id, List<Group> groups) {
        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || slot.isLocked || null == slot.block || slot.block.Id != id)
                continue;

            tmpGroup.blocks.Clear();
            tmpGroup.id = slot.block.Id;
            FindMatches(slot.block, slot, tmpGroup.blocks);

            int count = tmpGroup.blocks.Count;
            if (count == 0) {
                for (int j = 0; j < tmpGroup.blocks.Count; ++j) {
                    BlockInfo bi = tmpGroup.blocks[j];
                    bi.slot.isLocked = false;
                }
                continue;
            }

            Group group = new Group();
            group.id = tmpGroup.id;
            group.blocks = new List<BlockInfo>(tmpGroup.blocks);
            groups.Add(group);
        }

        for (int i = 0; i < groups.Count; ++i) {
            Group group = groups[i];
            for (int j = 0; j < group.blocks.Count; ++j) {
                BlockInfo bi = group.blocks[j];
                bi.slot.isLocked = false;
            }
        }
    }

    /// <summary>
    /// The board is idle when no drag is active, no input slot waits to be matched, no remover
    /// runs, no block was spawned this frame, and every block is in place. The idle event and
    /// streak bonus handoff happen once per signalled change.
    /// </summary>
    void CheckIsIdle(bool wasNewBlocksAdded) {
        IsIdle = numInputSlotsToMatch == 0 && removerList.IsEmpty && !wasNewBlocksAdded && !dragGroup.IsActive && AreAllBlocksInPlace();
        if (signalIdleEvent && IsIdle) {
            signalIdleEvent = false;
            OnBoardIdle();
            UpdateBlocksMatchStreakBonus();
        }
    }

    /// <summary>
    /// Bonuses still stored on occupied slots after the board settles are handed to a suitable
    /// block, searching outward from that slot, and the slot's bonus is zeroed.
    /// </summary>
    void UpdateBlocksMatchStreakBonus() {
        for (int q = 0; q < HexUtils.Columns; ++q) {
            int numRows = HexUtils.NumRows(q);
            for (int r = 0; r < numRows; ++r) {
                Slot slot = Slots[(q * HexUtils.MaxRows) + r];
                if (null == slot || null == slot.block || slot.MatchStreakBonus == 0)
                    continue;

                AddMatchStreakBonusToAvailableSlot(slot.MatchStreakBonus, q, r);
                slot.MatchStreakBonus = 0;
            }
        }
    }

    /// <summary>
    /// Searches columns and rows with wrap-around, starting at (startQ, startR). The bonus goes to
    /// the first matching-enabled hero, elixir or friend-skill block without a detonator; if there
    /// is none, no block receives it.
    /// </summary>
    void AddMatchStreakBonusToAvailableSlot(int bonus, int startQ, int startR) {
        for (int q = 0; q < HexUtils.Columns; ++q) {
            int numRows = HexUtils.NumRows(q);
            for (int r = 0; r < numRows; ++r) {
                Slot slot = Slots[((startQ + q) % HexUtils.Columns * HexUtils.MaxRows) + ((startR + r) % numRows)];
                if (null == slot || null == slot.block || slot.block.Detonator != null || !slot.block.IsMatchingEnabled)
                    continue;

                if (slot.block.Type != TelreVo.Game.Shared.BlockType.BTY_HERO && slot.block.Type != TelreVo.Game.Shared.BlockType.BTY_ELIXIR_BLOCK
                    && slot.block.Type != TelreVo.Game.Shared.BlockType.BTY_FRIEND_SKILL_ACTIVATE)
                    continue;
                slot.block.AddMatchStreakBonus(bonus, true, false /*for tutorial only*/);

                return;
            }
        }
    }

    /// <summary>
    /// Only occupied rows within each column's height are checked.
    /// </summary>
    public bool AreAllBlocksInPlace() {
        for (int q = 0; q < HexUtils.Columns; ++q) {
            int numRows = HexUtils.NumRows(q);
            for (int r = 0; r < numRows; ++r) {
                Slot slot = Slots[(q * HexUtils.MaxRows) + r];
                Block block = slot.block;
                if (null == block)
                    continue;
                if (!block.IsInPlace) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// NULL zeroes the hint timer, so regular hints are searched on the next UpdateHint. Any other
    /// element fills hintSlots with every matching-enabled block of that element.
    /// </summary>
    public void SetHintOverride(TelreVo.Game.Shared.eElementTypeId element) {
        hintSlots.Clear();
        HintHighlightOverride = element;
        if (element == TelreVo.Game.Shared.eElementTypeId.NULL) {
            // Show regular hints.
            hintTimer = 0;
            return;
        }

        // Find blocks that match the pattern.
        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || null == slot.block || !slot.block.IsMatchingEnabled)
                continue;

            Block block = slot.block;
            if (block.ElementType() != element)
                continue;
            hintSlots.Add(slot);
        }
    }

    /// <summary>
    /// While the board is busy, a drag is in progress, or an override is set, the timer is held at
    /// 2, so regular hints appear only after 2 idle seconds. An override keeps its flash count at
    /// 3, so those slots keep flashing.
    /// </summary>
    void UpdateHint(float dt) {
        if (!IsIdle || InputState == BoardInputState.Drag || HintHighlightOverride != TelreVo.Game.Shared.eElementTypeId.NULL)
            hintTimer = 2;
        // Keeps showing the gold hint
        if (HintHighlightOverride != TelreVo.Game.Shared.eElementTypeId.NULL) {
            hintFlashCount = 3;
        }

        hintTimer -= dt;
        if (hintTimer <= 0f) {
            FindHintSlots();
            hintTimer = 2;
        }

        UpdateHintSlots(dt);
    }

    /// <summary>
    /// Picks the first drop Id that has at least its valid match count on the board and at least
    /// one block with characters. It hints every block of that Id and shows a help bubble over one
    /// of them at random; hintSlots is not empty then, because the characters check found such a
    /// block.
    /// </summary>
    void FindHintSlots() {
        hintSlots.Clear();
        if (InputState == BoardInputState.Drag)
            return;

        StageLogic stageLogic = Stage.Current.Logic;
        foreach (var blockDesc in stageLogic.DropBlocks) {
            TelreVo.Game.Shared.BlockId id = blockDesc.Id;
            int minMatchBlockCount = stageLogic.ValidMatchCountForId(id);

            // Skip ids that have too few blocks on the board.
            if (GetBlockCount(id) < minMatchBlockCount)
                continue;

            bool hasCharacter = false;
            for (int i = 0; i < Slots.Length; ++i) {
                Slot slot = Slots[i];
                if (null == slot || null == slot.block || !slot.block.IsMatchingEnabled)
                    continue;
                Block block = slot.block;
                if (block.Id != id)
                    continue;
                if (slot.block.Characters != null && slot.block.Characters.Count > 0) {
                    hasCharacter = true;
                    break;
                }
            }
            if (!hasCharacter)
                continue;

            for (int i = 0; i < Slots.Length; ++i) {
                Slot slot = Slots[i];
                if (null == slot || null == slot.block || !slot.block.IsMatchingEnabled)
                    continue;
                Block block = slot.block;
                if (block.Id != id)
                    continue;
                hintSlots.Add(slot);
            }
            Slot randomSlot = hintSlots[UnityEngine.Random.Range(0, hintSlots.Count)];
            if (randomSlot.block != null) {
                Hud.Instance.RequestHelpBubble(randomSlot.block.Position);
            }
            hintFlashCount = 3;
            hintFlashTimer = 0;
            break;
        }
    }

    /// <summary>
    /// Flashes every 0.4 seconds. Starting from a count of 3, flashes happen at counts 2, 1 and 0,
    /// and the list is cleared when the count reaches -1. A hinted slot that lost its block or
    /// became locked cancels the hint.
    /// </summary>
    void UpdateHintSlots(float dt) {
        if (hintSlots.Count == 0)
            return;

        hintFlashTimer -= dt;
        if (hintFlashTimer > 0)
            return;

        hintFlashTimer += 0.4f;
        hintFlashCount -= 1;
        if (hintFlashCount < 0) {
            hintSlots.Clear();
            return;
        }

        foreach (var slot in hintSlots) {
            Block block = slot.block;
            if (null == block || slot.isLocked) {     // Invalidate if block is moved already.
                hintSlots.Clear();
                return;
            }
            block.AdditiveFlash(Color.gray, 0.3f, false);
        }
    }

    /// <summary>
    /// While removers run, every 3 seconds it flashes, three times, the blocks whose Id matches an
    /// enabled group in an active remover. The timer is zero while no remover runs, so the first
    /// round starts at once.
    /// </summary>
    void UpdateAppendBlockHint(float dt) {
        if (removerList.IsEmpty) {
            appendHintTimer = 0;
            return;
        }

        appendHintTimer -= dt;
        if (appendHintTimer <= 0f) {
            appendHintTimer += 3f;          // Show after 3s.
            appendHintFlashCount = 3;
            appendHintFlashTimer = 0;
        }

        UpdateAppendBlockHintFlash(dt);
    }

    /// <summary>
    /// Same 0.4 second cadence as UpdateHintSlots; once the count drops below zero nothing flashes
    /// until UpdateAppendBlockHint starts a new round.
    /// </summary>
    void UpdateAppendBlockHintFlash(float dt) {
        appendHintFlashTimer -= dt;
        if (appendHintFlashTimer > 0)
            return;

        appendHintFlashTimer += 0.4f;
        appendHintFlashCount -= 1;
        if (appendHintFlashCount < 0)
            return;

        // Flags indexed by block Id; the NULL Id is never flashed.
        bool[] enableFlash = new bool[87];
        removerList.ForEach(remover => {
            if (remover == null) return;
            for (int i = 0; i < remover.groups.Count; ++i) {
                var group = remover.groups[i];
                if (!group.isEnabled)
                    continue;
                enableFlash[(int)group.id] = true;
            }
        });
        enableFlash[(int)TelreVo.Game.Shared.BlockId.NULL] = false;

        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || null == slot.block)
                continue;
            Block block = slot.block;
            if (enableFlash[(int)block.Id])
                block.AdditiveFlash(Color.grey, 0.3f, false);
        }
    }

    /// <summary>
    /// Recomputes the connection mask of each resting, unlocked element block. Bit i is set when
    /// the neighbour in direction i is active, in place, matching-enabled, on the same connection
    /// layer, and shares the Id or either Id2; neighbours in directions 0 and 2 give mask 5.
    /// Input-matched groups are shown for the scan, drag blocks away from home vacate their slots,
    /// and everything is hidden again at the end.
    /// </summary>
    void UpdateBlockConnections() {
        dragGroup.UpdateBlockConnections();

        LockInputMatchedGroups(inputMatchedGroups, false);    // For performance, only update blocks in the input board.
        dragGroup.ForEach(b => {
            if (b.block != null && b.fromSlot.Position != b.block.Position) {
                b.fromSlot.block = null;
                b.fromSlot.isLocked = true;
            }
        });

        // Update inside/out to compute the connection layer correctly.
        for (int q = 0; q < HexUtils.Columns; ++q) {
            int numRows = HexUtils.NumRows(q);
            for (int r = numRows - 1; r >= 0; --r) {

                Slot slot = Slots[(q * HexUtils.MaxRows) + r];
                if (null == slot || null == slot.block || !slot.block.IsInPlace || !slot.block.IsMatchingEnabled)
                    continue;

                if (dragGroup.ContainsBlock(slot.block))
                    continue; // Don't update blocks that are being dragged.

                if (!slot.block.IsInPlace) {
                    slot.block.SetConnections(0);
                    continue;
                }

                TelreVo.Game.Shared.BlockId id = slot.block.Id;
                if (!StageLogic.IsElementBlockId(id)) {
                    continue;
                }

                if (slot.isLocked)      // Don't update locked slots.
                    continue;

                HexCoord hc = slot.hc;
                int connectionMask = 0;
                // Update neighbor connections.
                for (int i = 0; i < HexUtils.MaxNeighbours; ++i) {
                    HexCoord nhc = HexUtils.GetNeighbour(hc, i);
                    Slot neighbor = GetSlot(nhc);
                    if (null == neighbor || null == neighbor.block || !neighbor.block.gameObject.activeSelf || !neighbor.block.IsInPlace || !neighbor.block.IsMatchingEnabled)
                        continue;

                    if (id != neighbor.block.Id && id != neighbor.block.Id2 && slot.block.Id2 != neighbor.block.Id)
                        continue;

                    // Share the same layer.
                    if (neighbor.block.ConnectionLayer != slot.block.ConnectionLayer)
                        continue;
                    connectionMask += 1 << (i & 31);
                }
                slot.block.SetConnections(connectionMask);
            }
        }
        LockInputMatchedGroups(inputMatchedGroups, true);
    }

    /// <summary>
    /// Runs a full-board match check with input groups visible. The result goes to the drag group's
    /// charge effects and to listeners, and every block not already flashing starts a repeating
    /// flash.
    /// </summary>
    void UpdatePotentialMatches(float dt) {
        LockInputMatchedGroups(inputMatchedGroups, false);
        // Identify all candidate groups that could be triggered if swapping for a special ability effect
        List<Group> groups = CheckMatches(/*isAutoCheck*/false);
        if (groups != null && groups.Count != 0) {
            if (dragGroup != null) {
                dragGroup.SetupChargeFx(groups);
            }
            if (PotentialMatchesEvent != null)
                PotentialMatchesEvent(groups);
            for (int i = 0; i < groups.Count; ++i) {
                for (int j = 0; j < groups[i].blocks.Count; ++j) {
                    BlockInfo bi = groups[i].blocks[j];
                    if (bi.block != null && !bi.block.IsFlashing())
                        bi.block.AdditiveFlash(Color.gray, 1f, /*repeat*/true);
                }
            }
        }
        LockInputMatchedGroups(inputMatchedGroups, true);
    }

    /// <summary>
    /// Clears snipe marks on every monster, each frame while no drag is in progress.
    /// </summary>
    void ClearMonsterMark() {
        // Remove existing marks
        Stage stage = Stage.Current;
        stage.Monsters.ForEach(m => {
            m.ClearMarkSnipe();
        });
    }

    /// <summary>
    /// During a drag, marks every monster without a snipe mark whose hex is the dragged block's
    /// hex, or whose hex is an active slot holding a block of the dragged Id.
    /// </summary>
    void UpdateMonsterMark() {
        if (!dragGroup.IsActive)
            return;
        if (touchBlock == null)
            return;

        Stage stage = Stage.Current;

        // Add markings on the active slot with no block.
        // Show the next safe slot below, the one with an exsiting block.
        for (int j = 0; j < stage.Board.activeSlots.Count; ++j) {
            // Get the combination group.
            Slot slot = stage.Board.activeSlots[j];
            for (int i = 0; i < stage.Monsters.Count; ++i) {

                // For each monster, mark it for snipe.
                StageMonster monster = stage.Monsters[i];
                HexCoord monsterPos = HexUtils.WorldToHex(monster.Position);

                // Only care about that slot if user is in mid-drag select
                if (monster.SnipeMarkVfx != null)
                    continue;

                // Find the position of the block being dragged
                HexCoord blockSelected = HexUtils.WorldToHex(touchBlock.Position);

                // The block selected is in the same column as the monster, so show attack icon
                if (blockSelected == monsterPos) {
                    monster.MarkSnipe();
                } else if (monsterPos == slot.hc && slot.block != null && slot.block.Id == touchBlock.Id) {
                    monster.MarkSnipe();
                }
            }
        }

    }

    // To show the blocks below the current slot awaiting to be attacking typing with the tile selected
    // Typing effect when mid-drag and own
    void HighlightJoinToDragGroupBlocks(float dt, List<Group> potentialMatches) {
        // Outlines the blocks that would join the drag: groups of the drag Id touching a drag
        // block's home slot, plus such groups in active removers next to the drag. When their
        // count reaches the valid match count, the blocks show cracks. Charging advances only when
        // the outline is unchanged, charging is enabled, and the total reaches the minimum match
        // count.
        groupOutline.Enable(false);
        ClearPossibleDragGroupConnections();
        if (!dragGroup.IsActive) {
            groupOutline.Clear();
            return;
        }

        List<Block> blocks = new List<Block>();
        List<Block> allBlocks = new List<Block>();

        List<Group> sources = new List<Group>();
        Color dragColor = BoardConfig.Instance.JoinToDragGroupHighlightColor;
        float flashDuration = 0.3f;
        dragGroup.Flash(dragColor, flashDuration);
        GetBlocksMatchingDragGroup(blocks, sources);
        GetRemovedBlocksMatchingDragGroup(allBlocks, sources);
        allBlocks.AddRange(blocks);
        if (allBlocks.Count == 0) {
            dragGroup.EnableOutline(true);
            dragGroup.DrawOutline();
            return;
        }

        // Mark only the blocks that have found the right predecessors
        if ((dragGroup.dragInfos[0].block != null) && allBlocks.Count >= Stage.Current.Logic.ValidMatchCountForId(dragGroup.dragInfos[0].block.Id)) {
            for (int i = 0; i < allBlocks.Count; i++) {
                if (allBlocks[i] != null) {
                    allBlocks[i].ShowCrack(true);
                }
            }
        }

        // Drag blocks away from their home slots are outlined by the drag group itself, so they
        // leave allBlocks and are counted in numInDragGroup, as swap-animating blocks are below.
        bool enable = false;
        int numInDragGroup = 0;
        for (int i = 0; i < dragGroup.dragInfos.Count; ++i) {
            DragInfo dragInfo = dragGroup.dragInfos[i];
            // Ignore the snapped blocks as they dont't have highlighting outline.
            if (dragInfo.block != null && dragInfo.fromSlot.Position != dragInfo.block.Position) {
                allBlocks.Remove(dragInfo.block);
                enable = true;
                ++numInDragGroup;
            }
        }
        dragGroup.EnableOutline(enable);
        ConnectPossibleDragGroupEdges();
        if (dragGroup.dragInfos[0].block != null) {
            Color color = dragGroup.dragInfos[0].block.GetColor();
            color.a = 1;
            //Remove the invalid blocks using blockSwapAnimation
            for (int i = allBlocks.Count - 1; i >= 0; --i) {
                if (null != blockSwapAnimations.Find(b => b.swapBlock == allBlocks[i])) {
                    allBlocks.RemoveAt(i);
                    ++numInDragGroup;
                }
            }

            if (DragGroupRefreshEvent != null)
                DragGroupRefreshEvent(allBlocks);
            groupOutline.Enable(true);

            // Compared with the outline's current points before SetPoints replaces them.
            bool isEqual = groupOutline.IsEqualToBlocks(allBlocks, color);
            groupOutline.SetPoints(allBlocks, color);
            
            StageLogic stageLogic = Stage.Current.Logic;
            bool canCharge = isEqual && allBlocks.Count + numInDragGroup >= stageLogic.MinMatchBlockCount && EnableCharge;
            
            if (canCharge) {
                bool allowComplete = dragGroup.UpdateCharge(dt, blocks, allBlocks, potentialMatches);
                if (allowComplete) {
                    stageLogic.OnChargeComplete();
                }
            }

            groupOutline.Draw();
            dragGroup.DrawOutline();
        }
    }

    /// <summary>
    /// NULL turns off the glow on all blocks; any other Id turns it on for that Id only and leaves
    /// other blocks as they are.
    /// </summary>
    void HighlightSameBlockType(TelreVo.Game.Shared.BlockId element) {
        if (element == TelreVo.Game.Shared.BlockId.NULL) {
            for (int i = 0; i < this.Slots.Length; ++i) {
                if (Slots[i].block == null) continue;
                Slots[i].block.EnableGlow(false);
            }
        } else {
            for (int i = 0; i < this.Slots.Length; ++i) {
                if (Slots[i].block == null || Slots[i].block.Id != element) continue;
                Slots[i].block.EnableGlow(true);
            }
        }
    }

    /// <summary>
    /// Updates every non-boss monster for player input.
    /// </summary>
    void RefreshMonsterAlpha() {
        for (int j = 0; j < Stage.Current.Monsters.Count; ++j) {
            StageMonster monster = Stage.Current.Monsters[j];
            if (monster.isBoss) continue;
            monster.SetOnPlayerInput();
        }
    }

    void RefreshHintGroups(float dt, List<Block> candidateBlocks) {
        // Clear and refresh on candidateBlocks, add or delete as groups are matched differently (e.g. other elements added)
        BoardHintHelper.Begin(dt);
        LockInputMatchedGroups(inputMatchedGroups, false);    // Make sure that input matched groups are not highlighted.

        // Groups of the touched block's Id drive these hints. Its own group snaps toward the
        // finger while the block is near its slot. Other groups are drawn toward it once the shift
        // delay has run out, unless they already contain a candidate block.
        Block touchedBlock = touchBlock;
        if (touchedBlock == null)
            return; // No block touched.

        TelreVo.Game.Shared.eElementTypeId targetElement = touchedBlock.ElementType();

        HintHighlightedGroups.Clear();
        GetMatchingGroups(touchedBlock.Id, HintHighlightedGroups);

         Vector3 pos = touchedBlock.Position;
         HexCoord hc = HexUtils.WorldToHex(touchedBlock.Position);

         shiftHintTimer += dt * 2f;
         shiftHintDelayTimer -= dt;
         dragSnapped = false;
         bool enableShift = true;

        // Snapping is allowed while the squared distance from the touched slot is under the
        // squared neighbour distance times SnapTolerance.
        enableShift = (touchedBlock.Position - touchSlot.Position).sqrMagnitude < HexUtils.SqrWorldNeighbourDistance * BoardHintHelper.SnapTolerance;

         for (int i = 0; i < HintHighlightedGroups.Count; ++i) {
             BoardHintHelper.HandleMonsterHintsPerGroup(Stage.Current.Monsters, HintHighlightedGroups[i], targetElement, hc);
             bool contains = HintHighlightedGroups[i].Contains(touchedBlock);
             if (contains) {
                 if (enableShift) {
                     BoardHintHelper.HandleSnapPerGroup(HintHighlightedGroups[i], HintHighlightedGroups.Count, touchedBlock, groupOutline, pos);
                 } else {
                     HintHighlightedGroups[i].SetAnchorLocalPosition(Vector3.zero, touchBlock);
                     groupOutline.SetLocalTRS(Vector3.zero);
                     BoardHintHelper.EnableSnap = false;
                 }
                 continue;
             }

             if (HintHighlightedGroups[i].Contains(candidateBlocks))
                 continue; // Skip over if a candidate has been found.

             if (shiftHintDelayTimer > 0f)
                 continue;

             BoardHintHelper.AttractSameGroup(HintHighlightedGroups[i], shiftHintTimer, pos, touchedBlock);
         }
        // The attraction phase loops between 0.7 and 2.
        if (shiftHintTimer >= 2f)
            shiftHintTimer = 0.7f;
        LockInputMatchedGroups(inputMatchedGroups, true);    // Reset.

        BoardHintHelper.End();
    }

    /// <summary>
    /// Ends any drag and stops input, but leaves falling enabled so the board can settle.
    /// </summary>
    public void OnStageDone() {
        EndDragInput();
        InputEnabled = false;
        BlockFallingEnabled = true;
    }

    float highlightDelayTimer;
    float HighlightDelay;

    /// <summary>
    /// Before the first swap, highlighting is throttled by highlightDelayTimer. The touched block
    /// is highlighted first. After that, blocks join the highlight one per call when HighlightDelay
    /// is positive, or all at once when it is zero. Highlighted blocks that left the group and are
    /// not being dragged are reset, which also clears the drag hints.
    /// </summary>
    void RefreshSelectionHintHighlight(List<Block> blocks, float dt) {
        if (highlightDelayTimer > 0 && Stage.Current.Logic.BlockSwapCount == 0) {
            highlightDelayTimer -= dt;
            return;
        }
        if (touchBlock != null && !MarkedAsScaleHighlighted.Contains(touchBlock)) {
            MarkedAsScaleHighlighted.Add(touchBlock);
            Hud.Instance.dragHint.AssignTouchBlock(touchBlock);
            Hud.Instance.stageTimer.OnBlockSelect();
            touchBlock.OnSelectScale();
        } else {
            for (int i = 0; i < blocks.Count; ++i) {
                if (MarkedAsScaleHighlighted.Contains(blocks[i]))
                    continue;
                if (blocks[i] != null) {
                    blocks[i].OnSelectScale();
                    MarkedAsScaleHighlighted.Add(blocks[i]);
                }
                if (HighlightDelay > 0) break;
            }
        }
        highlightDelayTimer = HighlightDelay;

        bool needUpdate = false;
        int total = 0;
        // Remove blocks for highlight that are not part of the new group.
        for (int i = MarkedAsScaleHighlighted.Count - 1; i >= 0; --i) {
            if (dragGroup.ContainsBlock(MarkedAsScaleHighlighted[i]))
                total += MarkedAsScaleHighlighted[i].MatchStreakBonus;
            else if (!blocks.Contains(MarkedAsScaleHighlighted[i])) {
                MarkedAsScaleHighlighted[i].ResetSelectScale();
                MarkedAsScaleHighlighted.RemoveAt(i);
                needUpdate = true;
            } else
                total += MarkedAsScaleHighlighted[i].MatchStreakBonus;
        }

        if (HighlightDelay == 0) {
            Hud.Instance.dragHint.AssignBlock(touchBlock);
        } else {
            if (MarkedAsScaleHighlighted.Count > 0)
                Hud.Instance.dragHint.AssignBlock(MarkedAsScaleHighlighted[MarkedAsScaleHighlighted.Count - 1]);
        }

        if (needUpdate)
            Hud.Instance.dragHint.ClearAllHints();
    }

    /// <summary>
    /// Undoes all selection hints: group anchors, the outline, monster hint scales and timers, then
    /// the block count hints.
    /// </summary>
    void ClearSelectionHint() {
        for (int i = 0; i < HintHighlightedGroups.Count; ++i)
            HintHighlightedGroups[i].SetAnchorLocalPosition(Vector3.zero, null);
        BoardHintHelper.ClearOutline();


        // Remove existing marks
        Stage stage = Stage.Current;
        for (int i = 0; i < stage.Monsters.Count; ++i) {
            StageMonster monster = stage.Monsters[i];
            monster.SetHintScale(false, false, true);
        }

        HintHighlightedGroups.Clear();

        shiftHintTimer = 0f;
        highlightDelayTimer = 0;
        shiftHintDelayTimer = ShiftHintDelay;

        ClearBlockCountHint();
    }

    /// <summary>
    /// With nothing highlighted it returns early, so the override, the snap flag and the cracks are
    /// reset only when some block was highlighted.
    /// </summary>
    void ClearBlockCountHint() {
        if (MarkedAsScaleHighlighted.Count == 0)
            return;

        for (int i = MarkedAsScaleHighlighted.Count - 1; i >= 0; --i) {
            MarkedAsScaleHighlighted[i].ResetSelectScale();
            MarkedAsScaleHighlighted[i].EnableGlow(false);
        }

        Hud.Instance.dragHint.Release(Hud.Instance.transform);
        MarkedAsScaleHighlighted.Clear();
        Hud.Instance.ReleaseFingerHint();
        SetHintOverride(TelreVo.Game.Shared.eElementTypeId.NULL);
        BoardHintHelper.EnableSnap = true;

        for (int i = 0; i < Stage.Current.Board.Slots.Length; ++i) {
            Slot s = Stage.Current.Board.Slots[i];
            if (s.block != null) {
                s.block.ShowCrack(false);
            }
        }
    }

    // Determine if block at toSlot will be part of anymach.
    void ConnectPossibleDragGroupEdges() {
        // Hides the drag's home slots. For each drag block away from home, it sets a
        // possible-connection bit toward every neighbour of the drag Id around the home slot, and
        // the opposite bit ((j + 3) % 6) on that neighbour; direction 1 gives the neighbour bit 4,
        // value 16.
        LockInputMatchedGroups(inputMatchedGroups, false);

        dragGroup.ForEach(b => {
            if (b != null) {
                b.fromSlot.block = null;
                b.fromSlot.isLocked = true;
            }
        });
        TelreVo.Game.Shared.BlockId id = dragGroup.Id;
        for (int i = 0; i < dragGroup.dragInfos.Count; ++i) {
            DragInfo dragInfo = dragGroup.dragInfos[i];
            if (null == dragInfo.block)
                continue;
            Slot fromSlot = dragInfo.fromSlot;
            if (dragInfo.block.Position == fromSlot.Position)
                continue;

            // Calculate the from drop group connection.
            HexCoord hc = fromSlot.hc;
            int fromGroupConnections = 0;
            // Check each neighbour block if the dude is same as the group.
            for (int j = 0; j < HexUtils.MaxNeighbours; ++j) {
                HexCoord nhc = HexUtils.GetNeighbour(hc, j);
                Slot neighbor = GetSlot(nhc);
                if (null == neighbor || null == neighbor.block || neighbor.block.Id != id)
                    continue;
                fromGroupConnections += 1 << (j & 31);
                int connectionTarget = 1 << ((j + 3) % 6);
                neighbor.block.SetPossibleConnections(connectionTarget);
            }
            dragInfo.block.SetPossibleConnections(fromGroupConnections);
        }
        LockInputMatchedGroups(inputMatchedGroups, true);
    }

    /// <summary>
    /// Clears the possible connections drawn on the current input-matched groups.
    /// </summary>
    void ClearPossibleDragGroupConnections() {
        if (inputMatchedGroups == null)
            return;
        for (int i = 0; i < inputMatchedGroups.Count; ++i) {
            inputMatchedGroups[i].ClearPossibleConnections();
        }
    }

    // Gather all blocks IDs that will be part of any given match, including those involving element drags of adjacent blocks.
    bool GetBlocksMatchingDragGroup(List<Block> blocks, List<Group> sources) {
        // With input groups visible, finds every component of the drag Id that contains a drag
        // block's home slot, and appends its blocks and the group to the output lists.
        LockInputMatchedGroups(inputMatchedGroups, false);

        TelreVo.Game.Shared.BlockId id = dragGroup.Id;
        List<Group> outGroups = new List<Group>();
        GetMatchingGroups(id, outGroups);
        if (outGroups.Count == 0) {
            LockInputMatchedGroups(inputMatchedGroups, true);
            return false;
        }
        bool foundSelfGroup = false;
        for (int i = 0; i < outGroups.Count; ++i) {
            Group g = outGroups[i];
            for (int j = 0; j < dragGroup.dragInfos.Count; ++j) {
                DragInfo dragInfo = dragGroup.dragInfos[j];
                if (g.GetBlockInfo(dragInfo.fromSlot.hc) != null) {
                    sources.Add(g);
                    g.blocks.ForEach(bi => blocks.Add(bi.block));
                    break;
                }
            }
        }

        LockInputMatchedGroups(inputMatchedGroups, true);
        return foundSelfGroup;
    }

    // Call this after GetBlocksMatchingDragGroup() so we can avoid recalculation.
    void GetRemovedBlocksMatchingDragGroup(List<Block> blocks, List<Group> sources) {
        // Adds enabled remover groups of the drag Id that have a block next to the drag group, so
        // blocks already being cleared can still be joined.
        TelreVo.Game.Shared.BlockId dragGroupId = dragGroup.Id;
        removerList.ForEach(remover => {
            for (int i = 0; i < remover.groups.Count; ++i) {
                Group g = remover.groups[i];
                if (!g.isEnabled)
                    continue;
                if (g.id != dragGroupId)
                    continue;
                for (int j = 0; j < g.blocks.Count; ++j) {
                    BlockInfo bi = g.blocks[j];
                    if (dragGroup.IsSlotNeighbour(bi.slot)) {
                        sources.Add(g);
                        g.blocks.ForEach(gbi => blocks.Add(gbi.block));
                        break;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Runs once per Tick at the end of UpdateSlots. A freed block in a drag slot ends the drag
    /// first. Its swap animations are dropped before pooling, so none keeps driving a pooled block,
    /// and the slot is emptied and unlocked for refill.
    /// </summary>
    void UpdatePendingBlocksToFree() {
        foreach (var b in PendingBlocksToFree) {
            Block block = b;
            if (null == block)
                continue;
            Slot slot = block.Slot;
            if (slot != null && dragGroup.ContainsSlot(slot)) {
                dragGroup.OnFree();
                EndDragInput();
            }
            // We need to remove the entry from blockSwapAnimations when a block is freed.
            blockSwapAnimations.RemoveAll(b0 => b0.swapBlock == block);
            BlockPool.Instance.Free(block);
            if (slot != null) {
                slot.block = null;
                slot.isLocked = false;
            }
        }
        PendingBlocksToFree.Clear();
    }

    /// <summary>
    /// Rebuilds BoardGroups with input-matched groups visible. Flags set by FindGroups stay on
    /// during the scan so each component is found once, and are cleared afterwards.
    /// </summary>
    void UpdateBoardGroups() {
        BoardGroups.Clear();
        LockInputMatchedGroups(inputMatchedGroups, false);

        for (int i = 0; i < Slots.Length; ++i) {
            Slot slot = Slots[i];
            if (null == slot || slot.isRecursiveLocked || null == slot.block)
                continue;

            tmpGroup.blocks.Clear();
            tmpGroup.id = slot.block.Id;
            FindGroups(slot.block, slot, tmpGroup.blocks);

            int count = tmpGroup.blocks.Count;
            if (count == 0) {
                tmpGroup.blocks.ForEach(bi => bi.slot.isRecursiveLocked = false);
                continue;
            }

            Group group = new Group();
            group.id = tmpGroup.id;
            group.blocks = new List<BlockInfo>(tmpGroup.blocks);
            BoardGroups.Add(group);
        }

        for (int i = 0; i < BoardGroups.Count; ++i) {
            Group group = BoardGroups[i];
            for (int j = 0; j < group.blocks.Count; ++j) {
                BlockInfo bi = group.blocks[j];
                bi.slot.isRecursiveLocked = false;
            }
        }

        LockInputMatchedGroups(inputMatchedGroups, true);
    }

    // Event handlers.
    public void OnBlockRemoved(Group group, Block block, DamageMetadata meta) {
        if (BlockRemovedEvent != null)
            BlockRemovedEvent(group, block, meta);
    }

    public void OnBlockAppendedToGroup(Group group) {
        if (BlockAppendedToGroupEvent != null)
            BlockAppendedToGroupEvent(group);
    }

    public void OnGroupMatched(Group group) {
        if (GroupMatchedEvent != null)
            GroupMatchedEvent(group);
    }

    /// <summary>
    /// Detonator removals play the bomb sound and shake the camera before listeners are told.
    /// </summary>
    public void OnGroupBlocksRemoved(Group group, bool isDetonator,int removeCount) {
        if (isDetonator) {
            AudioUtils.FireCustomEvent("BombSFX");
            BoardVfx.Instance.cameraShake.Shake(10f, 0.5f);
        }

        if (GroupBlocksRemovedEvent != null)
            GroupBlocksRemovedEvent(group, removeCount);
    }

    /// <summary>
    /// Balances the increment made when a detonator remover was added.
    /// </summary>
    public void OnGroupRemoved(Group group, bool isDetonator) {
        if (isDetonator)
            ActiveDetonators--;
        if (GroupRemovedEvent != null)
            GroupRemovedEvent(group);
    }

    void OnBeginDragBlock(Slot slot) {
        if (BeginDragBlockEvent != null)
            BeginDragBlockEvent(slot);
    }

    void OnEndDragBlock(Slot slot, bool didMatch, bool didDragMatch) {
        if (EndDragBlockEvent != null)
            EndDragBlockEvent(slot, didMatch, didDragMatch);
    }

    /// <summary>
    /// Listeners get only the from slot. The drag group, the removers and the moved block are
    /// notified, and the board is marked to signal the next idle.
    /// </summary>
    void OnSwapBlocks(Slot fromSlot, Slot toSlot) {
        if (SwapBlocksEvent != null)
            SwapBlocksEvent(fromSlot);
        dragGroup.OnSwap();
        removerList.OnSwap();
        if (fromSlot.block != null)
            fromSlot.block.OnSwap();
        signalIdleEvent = true;
    }

    /// <summary>
    /// touchBlock is the block of the latest touched slot and may be null; lastTouchBlock keeps it
    /// after Tick clears touchBlock at the end of a drag.
    /// </summary>
    void OnTouchSlot(Slot slot) {
        if (null == slot)
            return;

        lastTouchBlock = touchBlock = slot.block;
        touchSlot = slot;

        if (TouchSlotEvent != null)
            TouchSlotEvent(slot);
    }

    void OnBoardIdle() {
        if (BoardIdleEvent != null)
            BoardIdleEvent();
    }
}
}
