/*
 * Mini blocks with the same id merge into each other on the board and become a hero block once
 * four are gathered. Each tick, an enabled and settled mini block checks three neighbouring hexes.
 * It takes in any matching mini block whose combined count stays within four, locks that
 * neighbour's slot and reparents the absorbed blocks under its child anchors. TickChildBlocks then
 * slides the children toward those anchors and frees their slots on arrival. When the group holds
 * four blocks and every child has arrived, it replaces the parent with a hero block in the same
 * slot.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class MiniBlock : Block
    {
        /// <summary>
        /// Direction indices passed to HexUtils.GetNeighbour; only the neighbours in these three
        /// directions are considered for merging.
        /// </summary>
        static readonly int[] neighbourDirs = new int[] { 4, 5, 0 };
        /// <summary>
        /// Units per second for child and sprite movement, scaled by dt, so a 0.016 s frame moves
        /// at most 16 units.
        /// </summary>
        const float MergeMaxSpeed = 1000f;

        public Transform[] childAnchors;
        public Transform parentAnchor;

        /// <summary>
        /// Absorbed mini blocks, kept flat: a neighbour's own children are moved into this list
        /// too, so its count plus one is the whole merged group.
        /// </summary>
        public List<MiniBlock> children = new List<MiniBlock>();

        /// <summary>
        /// Latched flag: cleared while the stage spawns an enemy wave, set once it is in Play,
        /// otherwise left as it was, so a block stays idle from Initialize until the first Play
        /// state.
        /// </summary>
        bool isEnabled;
        
        public MiniBlock() : base( BlockType.BTY_MINI_BLOCK )
        {
        }
        
        public override void Initialize( BlockId id, BlockProperties props )
        {
            // Marked on the props before base.Initialize receives them.
            props.isGimmick = true;

            base.Initialize( id, props );

            // Mini blocks are excluded from matching and from monster capture; they combine
            // through the neighbour merge instead.
            IsMatchingEnabled = false;
            CanBeTakenByMonster = false;
            isEnabled = false;
        }

        public override void Tick( float dt )
        {
            // The clear runs before the set, so a Play state always re-enables the block and any
            // other state keeps the previous value.
            isEnabled &= Stage.Current.State != StageState.SpawnEnemyWave;
            isEnabled |= Stage.Current.State == StageState.Play;
            if( !isEnabled )
            {
                return;
            }

            base.Tick( dt );

            // Merging waits until this block has settled and is not part of the group the player
            // is dragging.
            if( !IsInPlace || Stage.Current.Board.dragGroup.ContainsBlock( this ) )
            {
                return;
            }
            
            TryAttachChildren();
            TickChildBlocks( dt );
        }

        public int GetBlockCount()
        {
            // The parent counts as one, so a lone block returns 1 and a full group returns 4.
            return 1 + children.Count;
        }

        public override void OnFree()
        {
            // Children are pooled blocks of their own and are released together with the parent,
            // so the list must be cleared before reuse.
            for( int i = 0; i < children.Count; i++ )
            {
                BlockPool.Instance.Free( children[ i ] );
            }
            children.Clear();

            base.OnFree();
        }

        void TryAttachChildren()
        {
            // Four is the full group size; a full group only waits in TickChildBlocks for the hero
            // switch.
            if ( GetBlockCount() >= 4 )
            {
                return;
            }

            bool attached = false;
            Board board = Stage.Current.Board;
            HexCoord hc = Slot.hc;

            for( int i = 0; i < neighbourDirs.Length; i++ )
            {
                HexCoord nhc = HexUtils.GetNeighbour( hc, neighbourDirs[ i ] );
                Slot n = board.GetSlot( nhc );

                // Only unlocked slots holding a settled mini block of the same id qualify.
                if ( n == null || n.isLocked || n.block == null || n.block.Id != Id ||
                    n.block.Type != BlockType.BTY_MINI_BLOCK || !n.block.IsInPlace )
                {
                    continue;
                }

                MiniBlock nblock = (MiniBlock)n.block;
                // Example: this group holds 2 and the neighbour holds 3, so 5 > 4 and the
                // neighbour is skipped; 2 and 2 make 4 and merge. GetBlockCount grows as children
                // are added, so later neighbours in the same pass are checked against the enlarged
                // group.
                if ( GetBlockCount() + nblock.GetBlockCount() > 4 )
                {
                    continue;
                }
                // The neighbour leaves its slot, which stays locked until TickChildBlocks sees the
                // block reach its anchor; the block keeps its Slot reference for that unlock.
                n.block = null;
                n.isLocked = true;

                for( int j = 0; j < nblock.children.Count; j++ )
                {
                    MiniBlock child = nblock.children[ j ];

                    child.joinHintFx.Show( 63 );
                    // Anchors are assigned by list position; three anchors cover at most three
                    // children, matching the i % 3 lookup in TickChildBlocks.
                    child.cachedTransform.parent = childAnchors[ children.Count % 3 ];
                    children.Add( child );
                }

                nblock.children.Clear();

                // Resets the neighbour's sprite to the block position before the block is
                // reparented.
                nblock.sprite.transform.position = nblock.Position;
                // The anchor is picked before the neighbour is added, so it takes the next index
                // after the children it brought along.
                nblock.cachedTransform.parent = childAnchors[ children.Count % 3 ];
                
                nblock.joinHintFx.Show( 63 );
                joinHintFx.Show( 63 );
                
                children.Add( nblock );
                attached = true;
            }

            if( attached )
            {
                // One sound per tick, however many neighbours merged.
                AudioUtils.FireCustomEvent( "MiniBlockJoin" );
            }
        }

        void TickChildBlocks( float dt )
        {
            bool done = true;
            // pos only serves as the spawn point of the arrival effect, placed at the stage
            // element depth.
            var pos = Position;
            pos.z = UIDepthDefinition.StageElements;

            for( int i = 0; i < children.Count; i++ )
            {
                MiniBlock child = children[ i ];
                var targetPos = childAnchors[ i % 3 ].position;

                child.Position = Vector3.MoveTowards( child.Position,
                    targetPos, MergeMaxSpeed * dt );

                float sqMagnitude = (child.Position - targetPos).sqrMagnitude;
                // The arrival threshold is a squared distance, so a child within about 0.32 units
                // counts as arrived.
                bool mergeCompleted = sqMagnitude < 0.1f;

                // The slot unlock and star burst happen once per block, because Slot is cleared
                // right after them.
                if ( null != child.Slot && mergeCompleted )
                {
                    child.Slot.isLocked = false;
                    child.Slot = null;
                    
                    ObjectPool.Instance.SpawnObject( BoardVfx.Instance.starBurstFx, pos );
                }

                // done stays true only if every child has arrived this tick; with no children it
                // is trivially true, but the count check below still needs four.
                done &= mergeCompleted;
            }

            if( children.Count > 0 )
            {
                // Once the block has a partner, its own sprite drifts to parentAnchor at the same
                // speed.
                sprite.transform.position = Vector3.MoveTowards( sprite.transform.position, parentAnchor.position,
                    MergeMaxSpeed * dt );
            }

            if( GetBlockCount() >= 4 && done )
            {
                this.SwitchToHeroBlock();
            }
        }

        void SwitchToHeroBlock()
        {
            var pos = Position;
            pos.z = UIDepthDefinition.StageElements;

            ObjectPool.Instance.SpawnObject( BoardVfx.Instance.bombAppear,
                pos );
            
            // The slot is read before this block is freed so the hero can be placed into it
            // afterwards; freeing also frees every child through OnFree.
            Slot slot = this.Slot;
            Block block = BlockPool.Instance.Allocate( BlockType.BTY_HERO, Id, Position, null, true );
            
            BlockPool.Instance.Free( this );
            
            block.Slot = slot;
            slot.block = block;
            // Unlocks the slot so the new hero block in it takes part in play.
            slot.isLocked = false;

            Stage.Current.AddGimmickScore( eGimmickId.BTY_GMK_MINI_BLOCK );
            AudioUtils.FireCustomEvent( "FriendBlockSelectionIce" );
        }
    }
}
