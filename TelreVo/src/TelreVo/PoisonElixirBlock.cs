/*
 * A matchable gimmick that costs the player stage time when it is removed in a group. If no
 * monster stands on one of the group's hexes, removal scores the gimmick, plays a sound and flies
 * the elixir sprite to the stage timer. When the missile arrives, its callback subtracts
 * TimeReduction, shows it as red floating text, and shakes and flashes the screen.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_POISON_ELIXIR_BLOCK : BlockProperties
    {
        /// <summary>
        /// The editor allows 0 to float.MaxValue; the value is subtracted from the stage time as it
        /// stands.
        /// </summary>
        [EditorFloat("Time Reduction", 0f, float.MaxValue)]
        public float TimeReduction { get; set; }
    }

    public class PoisonElixirBlock : Block
    {
        public SpriteRenderer elixir;
        
        public PoisonElixirBlock() : base( BlockType.BTY_POISON_ELIXIR_BLOCK )
        {
        }

        public override void Initialize( BlockId id, BlockProperties props )
        {
            props.isGimmick = true;

            base.Initialize( id, props );

            IsMatchingEnabled = true;
            CanBeTakenByMonster = false;
        }

        public override void OnRemoved( Group group, int blockIndex, int subBlockIndex )
        {
            base.OnRemoved( group, blockIndex, subBlockIndex );

            // A monster on the group cancels the whole effect, score included.
            if ( MonsterOnGroup(group) )
            {
                return;
            }

            Stage.Current.AddGimmickScore( eGimmickId.BTY_GMK_POISON_ELIXIR_BLOCK );
            StageMissile.Create( Position, Hud.Instance.stageTimer.transform.position, elixir.sprite,
                delegate ( StageMissile missile )
                {
                    // Props are read when the missile arrives, not when it is launched.
                    BlockProps_BTY_POISON_ELIXIR_BLOCK props = (BlockProps_BTY_POISON_ELIXIR_BLOCK)Props;
                    Stage.Current.Logic.AddTime( -props.TimeReduction );
                   
                    // Example: a TimeReduction of 5 subtracts 5 and shows "-5".
                    Hud.Instance.SpawnFloatingText( "-" + props.TimeReduction.ToString(), Hud.Instance.stageTimer.transform.position, Color.red );

                    BoardVfx.Instance.cameraShake.Shake( 4f, 0.4f );
                    Hud.Instance.ScreenFlash( new Color( 1f, 0f, 0f, 0.6f ), 0.5f );
                });

            AudioUtils.FireCustomEvent( "PoisonElixir" );
        }

        bool MonsterOnGroup( Group group )
        {
            var monsters = Stage.Current.Monsters;
            for ( int i = 0; i < monsters.Count; i++ )
            {
                // Each monster's world position is mapped to a hex and tested against the group.
                if ( group.Contains( HexUtils.WorldToHex( monsters[i].Position ) ) )
                {
                    return true;
                }
            }
            return false;
        }
    }
}
