/*
 * Runs a boss core tile that rings itself with lock tiles ("goo") and ends either as a
 * critical-tap block or as a failed monster skill. Initialize checks the ring slots and reserves
 * them. SetActive then places the lock tiles. Tick drives a state machine: WaitForGoo lasts until
 * any goo starts counting down, Appear lasts one tick, and Idle follows. In Idle, a goo that
 * auto-clears fails the skill and the core frees itself, while a goo that goes missing makes the
 * core detonatable. Once the core is removed, it swaps itself for a bandaid LockTapBlock and
 * destroys the remaining goo. GooBlocks is shared by all these steps and is emptied on both ends.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class CoreTapBlock : BossTapBlock
    {
        enum State
        {
            WaitForGoo,
            Appear,
            Idle,
            Disappear
        }

        /// <summary>
        /// Changed only by the Tick* handlers; Initialize resets it to WaitForGoo.
        /// </summary>
        State state;
        /// <summary>
        /// Set by OnRemoved; TickIdle acts on it only after CanDetonate has become true.
        /// </summary>
        bool showBandaid = false;
        float autoClearDuration;
        int reqJetCount;

        /// <summary>
        /// Lock tiles placed around the core. Entries can become null or lose their LockedBlock or
        /// gameObject, and each scan either skips such entries or counts them as holes.
        /// </summary>
        List<LockTapBlock> GooBlocks { get; set; }

        public CoreTapBlock() : base(BlockType.BTY_CORE_TAP_BLOCK)
        {
        }

        /// <summary>
        /// Requires Slot to be set, because AllocateGoo reads Slot.hc. On a false return the locked
        /// block is not freed and the sprite stays visible. On success the locked block goes back
        /// to the pool, and the core becomes a hidden, non-interactive tile that still lets blocks
        /// fall through.
        /// </summary>
        public bool Initialize(Block lockedBlock, float autoClearDuration, int reqJetCount, StageMonster monster)
        {
            state = State.WaitForGoo;
            showBandaid = false;
            Monster = monster;
            this.autoClearDuration = autoClearDuration;
            this.reqJetCount = reqJetCount;

            // base
            base.Initialize(BlockId.BBS_CORE_TAP, new BlockProps_BTY_CORE_TAP_BLOCK());

            // Goo 할당
            if (AllocateGoo() == false)
            {
                return false;
            }

            // Lock block 정리
            BlockPool.Instance.Free(lockedBlock);

            // Sprite 안보이게하기
            sprite.gameObject.SetActive(false);

            // Data 정리
            IsMatchingEnabled = false;

            CanSwap = false;
            CanDetonate = false;
            CanDrag = false;
            CanDrop = false;
            CanSelect = false;
            CanBeTakenByMonster = false;

            AllowFallThrough = true;

            this.IsLocked = true;

            AudioUtils.FireCustomEvent("EnemySpawn01");
            AudioUtils.FireCustomEvent("LockBlockSpawn1");
            return true;
        }

        /// <summary>
        /// Passes the flag to the current goo before rebuilding it, so deactivating the core also
        /// deactivates its lock tiles.
        /// </summary>
        public override void SetActive(bool active)
        {
            base.SetActive(active);

            for (int i = 0; i < GooBlocks.Count; i++)
            {
                var block = GooBlocks[i];
                block.SetActive(active);
            }

            if (active)
            {
                GooBlocks.Clear();
                InitializeGoo(autoClearDuration, reqJetCount);
            }
        }

        /// <summary>
        /// Runs base logic first, then exactly one state handler per tick.
        /// </summary>
        public override void Tick(float dt)
        {
            base.Tick(dt);

            switch (state)
            {
                case State.WaitForGoo: TickWaitForGoo(dt); break;
                case State.Appear: TickAppear(dt); break;
                case State.Idle: TickIdle(dt); break;
                case State.Disappear: TickDisappear(dt); break;
                default: break;
            }
        }

        /// <summary>
        /// Checks the radius-1 ring around the core, then marks each of its slots isLocked to
        /// reserve it for InitializeGoo. If any slot fails IsValidSlot, nothing is locked and
        /// GooBlocks is left unchanged.
        /// </summary>
        bool AllocateGoo()
        {
            var centerHc = this.Slot.hc;

            // Goo Slot이 조건을 만족하지 못할 경우 생성 불가능
            if (CheckValidGooSlots(centerHc, 1) == false)
            {
                return false;
            }

            // Goo Container 할당
            GooBlocks = new List<LockTapBlock>();

            // Goo Slot 성격 초기화
            var hc = HexUtils.GetNeighbourRadius(centerHc, 4, 1);
            var board = Stage.Current.Board;

            // Same walk as CheckValidGooSlots: start at the direction-4 neighbour, touch the slot,
            // then take one step in each direction index in turn.
            for (int i = 0; i < HexUtils.MaxNeighbours; ++i)
            {
                for (int k = 0; k < 1; ++k)
                {
                    var slot = board.GetSlot(hc);
                    slot.isLocked = true;
                    hc = HexUtils.GetNeighbour(hc, i);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on every SetActive(true), which empties GooBlocks first, so each call replaces the
        /// old entries with the newly placed lock tiles.
        /// </summary>
        bool InitializeGoo(float autoClearDuration, int reqJetCount)
        {
            var centerHc = this.Slot.hc;

            var board = Stage.Current.Board;
            var hc = HexUtils.GetNeighbourRadius(centerHc, 4, 1);
            var position = this.Slot.Position;

            for (int i = 0; i < HexUtils.MaxNeighbours; ++i)
            {
                // The step to the next cell sits in the for header, so the continue below still
                // advances hc. A slot skipped that way stays locked from AllocateGoo.
                for (int k = 0; k < 1; ++k, hc = HexUtils.GetNeighbour(hc, i))
                {
                    // Goo slot에 random 블록 배치
                    var slot = board.GetSlot(hc);

                    bool repeatedPowerBlock = false;
                    // The random block is handed to the lock tile below; null means nothing was
                    // generated for this slot.
                    var presentBlock = Stage.Current.Logic.AllocateRandomBlock(slot.Position, 0, ref repeatedPowerBlock);
                    if (null == presentBlock)
                    {
                        continue;
                    }

                    slot.isLocked = false;

                    // 새로운 Block 할당 // Gimmick slot 할당
                    BlockPool.Instance.Free(slot.block);

                    var lockTapBlock = (LockTapBlock)BlockPool.Instance.Allocate(BlockType.BTY_LOCK_TAP, BlockId.BBS_LOCK, slot.Position);
                    lockTapBlock.IsInPlace = true;
                    // Passes the core's position (read before the loop), plus the jet count and
                    // auto-clear duration stored by Initialize.
                    lockTapBlock.InitializeMoveToPosition(presentBlock, reqJetCount, autoClearDuration, position, true);
                    lockTapBlock.SetActive(true);

                    slot.block = lockTapBlock;
                    lockTapBlock.Slot = slot;

                    GooBlocks.Add(lockTapBlock);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false at the first slot that fails IsValidSlot. With radius 1 the walk visits
        /// the same cells that AllocateGoo and InitializeGoo use.
        /// </summary>
        bool CheckValidGooSlots(HexCoord centerHc, int radius)
        {
            var board = Stage.Current.Board;

            var hc = HexUtils.GetNeighbourRadius(centerHc, 4, radius);

            for (int i = 0; i < HexUtils.MaxNeighbours; ++i)
            {
                for (int k = 0; k < radius; ++k)
                {
                    var slot = board.GetSlot(hc);

                    if (IsValidSlot(slot) == false)
                    {
                        return false;
                    }

                    hc = HexUtils.GetNeighbour(hc, i);
                }
            }

            return true;
        }

        bool IsValidSlot(Slot slot)
        {
            // A goo slot must exist, be unreserved, and hold a settled, detonatable block with an
            // element id.
            return 
                slot != null && 
                slot.isLocked == false &&
                slot.block != null &&
                slot.block.IsInPlace &&
                slot.block.CanDetonate &&
                StageLogic.IsElementBlockId(slot.block.Id);
        }

        /// <summary>
        /// The core stays hidden until the first live goo reaches LockTapBlock.State.Countdown.
        /// Null or detached entries are skipped.
        /// </summary>
        public void TickWaitForGoo(float dt)
        {
            for (int i = 0; i < GooBlocks.Count; i++)
            {
                var block = GooBlocks[i];
                if (null == block || null == block.LockedBlock || null == block.gameObject)
                {
                    continue;
                }
                if (block.state == LockTapBlock.State.Countdown)
                {
                    // appear로 넘어감
                    sprite.gameObject.SetActive(true);
                    state = State.Appear;
                    break;
                }
            }
        }

        /// <summary>
        /// Appear lasts a single tick.
        /// </summary>
        public void TickAppear(float dt)
        {
            // idle로 넘어감
            state = State.Idle;
        }

        /// <summary>
        /// While CanDetonate is false, auto-clear is checked before holes, so if both happen in one
        /// tick the skill fails. After CanDetonate turns true, nothing happens until OnRemoved sets
        /// showBandaid.
        /// </summary>
        public void TickIdle(float dt)
        {
            if (CanDetonate)
            {
                if (showBandaid)
                {
                    ShowBandaid();

                    DestroyRemainingGoo();
                }
            }
            else
            {
                if (WallOfGooCountdownFinished())    // Count down 끝
                {
                    // Reports failure to the monster's skill and empties the list; the Disappear
                    // state then frees the core on the next tick.
                    Monster.Skill.OnFail();
                    GooBlocks.Clear();

                    // disappear로 넘어감
                    state = State.Disappear;
                }
                else if (WallOfGooHasAHole())        // goo가 자동제거로 개수 줄은 경우
                {
                    // The core becomes detonatable once any goo is gone.
                    CanDetonate = true;
                }
            }
        }

        /// <summary>
        /// Reached only from the countdown-failure branch of TickIdle.
        /// </summary>
        public void TickDisappear(float dt)
        {
            // Destroy
            BlockPool.Instance.Free(this);
        }

        /// <summary>
        /// Keeps the core alive after removal: DestroyOnFree is cleared and the slot is reclaimed,
        /// so the next Idle tick can replace the core with the bandaid block.
        /// </summary>
        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);
            DestroyOnFree = false;

            // Slot 점유
            if (this.Slot != null)
            {
                this.Slot.block = this;
            }

            showBandaid = true;
        }

        /// <summary>
        /// True as soon as any non-null goo reports IsAutoCleared; an empty list gives false.
        /// </summary>
        bool WallOfGooCountdownFinished()
        {
            for (int i = 0; i < GooBlocks.Count; i++)
            {
                var block = GooBlocks[i];

                if (null == block)
                {
                    continue;
                }

                if (block.IsAutoCleared)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the other scans, this one counts a null or detached entry as a hole instead of
        /// skipping it.
        /// </summary>
        bool WallOfGooHasAHole()
        {
            for (int i = 0; i < GooBlocks.Count; i++)
            {
                var block = GooBlocks[i];
                if (null == block || null == block.LockedBlock || null == block.gameObject)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the slot before this block returns to the pool. The new BBS_LOCK_TAP block goes
        /// into that slot and is set up as a critical tap for Monster before the monster's skill is
        /// told about it.
        /// </summary>
        void ShowBandaid()
        {
            var slot = this.Slot;
            BlockPool.Instance.Free(this);

            var bandaidBlock = (LockTapBlock)BlockPool.Instance.Allocate(BlockType.BTY_LOCK_TAP, BlockId.BBS_LOCK_TAP, slot.Position, null, true);

            bandaidBlock.Slot = slot;
            bandaidBlock.SetCriticalTap(Monster);
            bandaidBlock.StartCriticalTap();
            bandaidBlock.IsInPlace = true;

            slot.block = bandaidBlock;

            Monster.Skill.OnBossTapBlockAllocated(bandaidBlock);
        }

        /// <summary>
        /// Each live goo spawns its spinning-lock effect and destroys its lock. Null or detached
        /// entries are skipped, and the list is emptied afterwards.
        /// </summary>
        void DestroyRemainingGoo()
        {
            for (int i = 0; i < GooBlocks.Count; i++)
            {
                var block = GooBlocks[i];
                if (null == block || null == block.LockedBlock || null == block.gameObject)
                {
                    continue;
                }

                // Good to go
                var lockBlock = block;

                lockBlock.SpawnSpinningLock();
                lockBlock.DestroyLock();
            }

            GooBlocks.Clear();
        }
    }
}
