/*
 * Lets the player fling a dragged block so it slides across the board, as many times as rank
 * parameter 0 allows. Each frame, TickFunction samples the drag position to estimate velocity and
 * to sum acceleration since OnBeginDragBlock reset them. If a drag ends with both non-negligible
 * and pointing the same way, OnEndDragBlock spends a charge and detaches the block. It then spawns
 * a sliding element toward the neighbouring hex in the acceleration direction and queues every
 * eligible block along that line for removal. With no charges left, TickFunction unsubscribes both
 * drag handlers and deactivates.
 */
using System.Collections.Generic;

using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_JET_ACTION_SLIDE : Skill
    {
        int count;

        /// <summary>
        /// Drag tracking, reset at drag start. Velocity is in world units per second, and
        /// acceleration is a running sum over the whole drag, not the latest frame's value.
        /// </summary>
        Vector3 prevPos;
        Vector3 velocity;
        Vector3 acceleration;

        public Skill_SPP_JET_ACTION_SLIDE(SkillProperties props, int level) : base (props, level)
        {
            count = 0;
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();
            
            count = GetParam(Rank, 0).GetInt();

            var logic = Stage.Current.Logic;
            logic.BeginDragBlockEvent += OnBeginDragBlock;
            logic.EndDragBlockEvent += OnEndDragBlock;

            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Logic.IsBlockMatchingEnabled = true;
            Stage.Current.Logic.SetPauseStageTimer(false);

            Hud.Instance.darkField.gameObject.SetActive(false);
        }

        public override void TickFunction(float dt)
        {
            var stage = Stage.Current;
            var input = stage.Board.dragGroup;
            if (input.IsActive)
            {
                var prevVelocity = velocity;

                // Position change over this tick divided by dt: moving 6 units in a 0.02 s tick
                // gives 300 units per second.
                velocity = (input.Position - prevPos) / dt;
                acceleration += (velocity - prevVelocity) / dt;

                prevPos = input.Position;
            }

            base.TickFunction(dt);

            if (count > 0)
                return;
            
            stage.Logic.BeginDragBlockEvent -= OnBeginDragBlock;
            stage.Logic.EndDragBlockEvent -= OnEndDragBlock;
            
            Deactivate();
        }

        void OnBeginDragBlock(Slot slot)
        {
            if (null == slot || null == slot.block)
                return;

            prevPos = slot.block.Position;
            velocity = Vector3.zero;
            acceleration = Vector3.zero;
        }

        void OnEndDragBlock(Slot slot)
        {
            if (null == slot || null == slot.block)
                return;



            // 끌리고 나서 가속이 붙어 있으면 가속 방향으로 미끌어지는 블럭을 만든다.
            var sqrMag = acceleration.sqrMagnitude;
            // Both squared magnitudes must reach 0.0001, which is a length of 0.01 each.
            if ( sqrMag < 0.0001f || velocity.sqrMagnitude < 0.0001f)
                return;

            if (Vector3.Dot(acceleration, velocity) <= 0f ) // 같은 방향이어야 한다.
                return;

            // 미끌어진다.
            --count; // Count this.

            // Create a new(sliding) block.
            var input = Stage.Current.Board.dragGroup;
            var dragInfo = input.dragInfos[0];
            
            // To hex.
            var dir = acceleration.normalized;
            // The acceleration direction is snapped to a hex direction, and the slide aims at the
            // center of that neighbour hex, so it follows a grid axis rather than the raw vector.
            var hexDir = HexUtils.WorldDirToHexDir(dir);
            var hc = dragInfo.fromSlot.hc;
            
            var nextHc = HexUtils.GetNeighbour(hc, hexDir);
            var nextDir = (HexUtils.HexToWorld(ref nextHc) - dragInfo.fromSlot.Position).normalized;

            // Detach from slot.
            var block = dragInfo.block;
            var prevSlot = dragInfo.fromSlot;
            // The origin slot is emptied and locked so nothing refills it while the block slides
            // away.
            prevSlot.isLocked = true;
            prevSlot.block = null;

            input.OnRelease();
            
            // Initialize the sliding block.
            var slide = Stage.Current.AddElement(BlockPool.Instance.stageJetSlideTemplate, block.Position) as StageJetSlideElement;
            slide.Initialize(block, nextDir);

            // 미끌어져서 파괴할 블럭을 생성한다.
            InitializeBlockRemover(nextHc, hexDir, slide.speed);
        }

        /// <summary>
        /// Collects hexes from startHc outward along dir until the grid edge. startHc is the
        /// dragged slot's neighbour, so the origin slot is not included, and if startHc is already
        /// outside the grid nothing is queued.
        /// </summary>
        void InitializeBlockRemover(HexCoord startHc, int dir, float detonationSpeed)
        {
            var hexCoords = new List<HexCoord>();

            for (var hc = startHc; false == HexUtils.IsOutsideGrid(ref hc); hc = HexUtils.GetNeighbour(hc, dir))
            {
                hexCoords.Add(hc);
            }

            if (hexCoords.Count == 0)
                return;

            // One delay serves the whole line: the time to cover one hex height at slide speed, so
            // a height of 100 at speed 500 gives 0.2 s.
            var clearDelaySeconds = HexUtils.Height / detonationSpeed;
            
            InitializeDetonator(hexCoords, clearDelaySeconds);
        }

        /// <summary>
        /// Gathers the line's blocks into one BlockRemover. It skips missing or locked slots and
        /// blocks that are absent, can't detonate, aren't in place or are locked. A block whose
        /// object is inactive goes back to the pool, and its slot is reset instead.
        /// </summary>
        void InitializeDetonator(List<HexCoord> hexCoords, float clearDelaySeconds)
        {
            var board = Stage.Current.Board;

            var groups = new List<Group>();
            var group = new Group();
            group.id = BlockId.NULL;
            group.blocks = new List<BlockInfo>(15);

            for (var i = 0; i < hexCoords.Count; i++)
            {
                var hc = hexCoords[i];
                var q = hc.q;
                var r = hc.r;

                var slot = board.GetSlot(q, r);
                
                if (null == slot || slot.isLocked)
                    continue;

                var block = slot.block;
                if (null == block)
                    continue;

                if (null != block && block.CanDetonate == false)
                    continue;

                if (block.IsInPlace == false || block.IsLocked == true)
                    continue;
                
                var slotVisual = slot.visual;
                slotVisual.Show(false, true);

                if (block.gameObject.activeSelf == false)
                {
                    BlockPool.Instance.Free(block);
                    slot.block = null;
                    slot.MatchStreakBonus = 0;
                    slot.isLocked = false;
                    continue;
                }

                // Each block's index along the line becomes its ClearPriority, and the slot is
                // locked so nothing else claims it before removal.
                slot.block.ClearPriority = i;
                group.blocks.Add(new BlockInfo(slot, clearDelaySeconds));

                // 블럭 제거 연출 VFX.
                var go = SpawnBlockVisual(Rank);
                go.transform.position = slot.block.Position;

                slot.isLocked = true;
            }

            // Runs after the loop, so only queued blocks get a bomb glow parented to their sprite
            // and start shaking.
            foreach (var info in group.blocks)
            {
                info.block.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, info.block.Position - Vector3.forward * 5, null, null);
                info.block.BombGlow.transform.parent = info.block.sprite.transform;
                info.block.EnableShake(true, 5f, -1f);
            }

            groups.Add(group);

            // With no eligible blocks, no remover is created.
            if (group.blocks.Count == 0)
                return;

            var detonator = new BlockRemover();
            detonator.Initialize(groups, true, 0f, BlockRemover.Options.NONE);
            board.AddBlockRemover(detonator);

           
        }
    }
}
