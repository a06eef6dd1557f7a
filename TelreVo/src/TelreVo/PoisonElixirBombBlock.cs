/*
 * A poison bomb with two effects. When a monster steps on it, it deals a share of the monster's
 * health as bomb damage, plays swallow and burst effects and frees itself. When it is removed in a
 * group, it scores the gimmick and gives a time penalty to every hero block after the first group
 * entry, scaled by that block's match streak bonus. Missing props are filled with defaults chosen
 * from the block's sprite resource index.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_POISON_ELIXIR_BOMB : BlockProperties
    {
        [EditorFloat("Time Reduction", 0f, float.MaxValue)]
        public float TimeReduction { get; set; }

        [EditorPercent("Monster Damage Percent", 0f, 100f)]
        public float MonsterDamagePercent { get; set; }
    }

    public class PoisonElixirBombBlock : BombBlock
    {
        /// <summary>
        /// Default damage fractions by sprite resource index, used only when no props are given.
        /// </summary>
        public static float[] DamagePercents = new float[] { 0.15f, 0.2f, 0.25f, 0.35f, 0.5f };

        public PoisonElixirBombBlock() : base( BlockType.BTY_POISON_ELIXIR_BOMB )
        {
        }

        public override void Initialize( BlockId id, BlockProperties props )
        {
            BlockProps_BTY_POISON_ELIXIR_BOMB bombProps = (BlockProps_BTY_POISON_ELIXIR_BOMB)props;

            // Example: null props give a time reduction of 3, and a sprite index of 7 is clamped
            // to 4, giving 0.5.
            if ( bombProps == null )
            {
                bombProps = new BlockProps_BTY_POISON_ELIXIR_BOMB();
                bombProps.TimeReduction = 3f;
                bombProps.MonsterDamagePercent =
                    DamagePercents[Mathf.Clamp( GetSpriteResourceIndex( id ), 0, DamagePercents.Length - 1 )];
            }

            bombProps.isGimmick = true;

            base.Initialize( id, bombProps );

            CanBeTakenByMonster = false;
            IsMatchingEnabled = false;
        }

        public override void OnBelowMonster( StageMonster monster )
        {
            base.OnBelowMonster( monster );

            BlockProps_BTY_POISON_ELIXIR_BOMB props = (BlockProps_BTY_POISON_ELIXIR_BOMB)Props;

            // Damage is forced on for this one hit, and the monster's previous setting is restored
            // afterwards.
            bool originalEnabled = monster.TakeDamageEnabled;
            monster.TakeDamageEnabled = true;
            // Example: 0.25 with 400 health points deals 100.
            monster.OnDamage( null, props.MonsterDamagePercent * monster.LevelProps.healthPoints, Position, new DamageMetadata
            {
                Id = GetInstanceID().ToString(),
                Source = DamageSource.BOMB,
                BlockType = BlockType.BTY_POISON_ELIXIR_BOMB,
            } );
            monster.TakeDamageEnabled = originalEnabled;

            monster.PlaySwallowBombAnim();
            Transform transform = ObjectPool.Instance.SpawnObject( BoardVfx.Instance.bombSplode, Position ).transform;
            // The burst scale grows by 0.75 per radius step: radius 1 gives 1, radius 3 gives 2.5.
            transform.localScale = Vector3.one * ( 1f + ( this.Detonator.radius - 1 ) * 0.75f );

			ObjectPool.Instance.SpawnObject( BoardVfx.Instance.fxDeathDust, Position );
			AudioUtils.FireCustomEvent( "MPEnemySpawn01" );
            // The monster consumes the bomb, which is returned to the pool.
            BlockPool.Instance.Free( this );
        }

        public override void OnRemoved( Group group, int blockIndex, int subBlockIndex )
        {
            base.OnRemoved( group, blockIndex, subBlockIndex );

			Stage.Current.AddGimmickScore( eGimmickId.BTY_GMK_POISON_ELIXIR_BOMB );

            BlockProps_BTY_POISON_ELIXIR_BOMB props = (BlockProps_BTY_POISON_ELIXIR_BOMB)Props;
            float timeReduction = props.TimeReduction;
            // The loop starts at index 1, so the first entry of group.blocks is not tagged.
            for ( int i = 1; i < group.blocks.Count; i++ )
            {
                Block block = group.blocks[i].block;
                if ( block.Type == BlockType.BTY_HERO )
                {
                    // Example: a reduction of 3 with a streak bonus of 2 stores 9.
                    block.elixirPoisonOnRemoved = timeReduction * (block.MatchStreakBonus + 1);
                }
            }
            AudioUtils.FireCustomEvent( "PoisonBomb" );
        }
    }
}
