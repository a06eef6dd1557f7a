/*
 * A matchable gimmick block that launches a missile carrying its sprite when it is removed in a
 * group. It prefers a random non-boss monster that is alive or waiting to be collected, and hits
 * it with the configured radius. With no such monster, the missile flies to the first active slot
 * holding a coin bag. A trail effect is spawned under the block in Initialize and released on
 * removal.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_MISSILE_BLOCK : BlockProperties
    {
        public int Radius { get; set; }
    }

    public class MissileBlock : Block
    {
        /// <summary>
        /// Scratch buffer for the shuffled monster order, passed by ref to GetShuffledIndices and
        /// reused by every missile block; sized for 32 monsters.
        /// </summary>
        static int[] monsterIndices = new int[32];
        
        public SpriteRenderer missile;
        
        GameObject trail;
        
        public MissileBlock() : base( BlockType.BTY_MISSILE_BLOCK )
        {
        }

        public override void Initialize( BlockId id, BlockProperties props )
        {
            props.isGimmick = true;

            base.Initialize( id, props );

            IsMatchingEnabled = true;
            CanBeTakenByMonster = false;

            var missilePos = Position;
            // The trail is offset 0.1 on z from the block and parented to its transform so it
            // follows the block.
            missilePos.z -= 0.1f;

            trail = ObjectPool.Instance.SpawnObject( BoardVfx.Instance.fxMissileTail,
                missilePos, cachedTransform );
        }

        public override void OnRemoved( Group group, int blockIndex, int subBlockIndex )
        {
            Stage.Current.AddGimmickScore( eGimmickId.BTY_GMK_MISSILE_BLOCK );

            base.OnRemoved( group, blockIndex, subBlockIndex );

            ObjectPool.Instance.ReleaseObject( trail );
            trail = null;
            

            // Props must be the missile props type; the cast throws otherwise.
            int radius = ( (BlockProps_BTY_MISSILE_BLOCK)Props ).Radius;
            StageMonster target = FindTargetMonster();

            if( target != null )
            {
                // The monster variant carries the blast radius; the slot variant flies to a
                // position with no arrival callback.
                StageMissile.Create( Position, target, radius, missile.sprite );
            } else
            {
                Slot slot = FindTargetSlot();
                if ( slot != null )
                {
                    StageMissile.Create( Position, slot.Position, missile.sprite, null );                    
                }
            }

        }

        StageMonster FindTargetMonster()
        {
            List<StageMonster> monsters = Stage.Current.Monsters;

            // Indices 0 to Count-1 are shuffled, so the first acceptable monster in the loop is a
            // random one.
            StageUtils.GetShuffledIndices( Stage.Current, 0, monsters.Count, ref monsterIndices );
            for( int i = 0; i < monsters.Count; i++ )
            {
                StageMonster monster = monsters[ monsterIndices[ i ] ];

                if ( monster.isBoss )
                {
                    continue;
                }

                // Accepts monsters that are alive, plus dead ones still in the DeadToCollect
                // state.
                if( ! monster.IsDead || monster.state == StageMonster.State.DeadToCollect )
                {
                    return monster;
                }
            }
            
            return null;
        }

        Slot FindTargetSlot()
        {
            // The scan follows activeSlots order, so the first coin bag found is the target.
            List<Slot> activeSlots = Stage.Current.Board.activeSlots;
            for( int i = 0; i < activeSlots.Count; i++ )
            {
                Slot slot = activeSlots[ i ];

                if( null == slot ||
                    null == slot.block ||
                    slot.block.Type != BlockType.BTY_COIN_BAG )
                {
                    continue;
                }

                return slot;
            }

            StageUtils.ProcessRandomBlocks(
                delegate (Block block)
                {
                    if( block.Type != BlockType.BTY_HERO )
                    {
                        return false;
                    }

                    return (bool)block.Slot;
                });

            return null;
        }
    }
}
