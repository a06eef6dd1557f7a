/*
 * A present box that pulses gently and opens when it is released or removed in a group. Initialize
 * picks its look from SpriteIndex and hides the present. Each tick advances a sine wave that
 * scales the sprite. Open spawns the opening effect, calls SpawnPresent from the base and plays a
 * sound; on release the block also frees itself right after opening.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_PRESENT_BLOCK : PresentBoxBlockPropertiesBase
    {
        /// <summary>
        /// Index into sprites; the editor limits it to 0 to 2, so sprites needs at least three
        /// entries.
        /// </summary>
        [EditorInt( "Visual", 0, 2 )]
        public int SpriteIndex { get; set; }
    }

    public class PresentBlock : PresentBoxBase
    {
        /// <summary>
        /// Peak deviation of the pulse: 5% of the base scale.
        /// </summary>
        const float MaxScale = 0.05f;
        static readonly float ScaleSpeed = 2f;
        public Sprite[] sprites;

        float scaleT;

        public PresentBlock() : base( BlockType.BTY_PRESENT_BLOCK, eGimmickId.BTY_GMK_PRESENT_BLOCK )
        {
            scaleT = 0f;
        }

        public override void Initialize( BlockId id, BlockProperties props )
        {
            base.Initialize( id, props );

            IsMatchingEnabled = false;

            BlockProps_BTY_PRESENT_BLOCK presentBlockProps = (BlockProps_BTY_PRESENT_BLOCK)props;
            // A null props skips the sprite change and keeps the prefab's sprite.
            if ( presentBlockProps != null )
            {
                sprite.sprite = sprites[presentBlockProps.SpriteIndex];
            }

            HidePresent( true );
        }

        public override void Tick( float dt )
        {
            base.Tick( dt );

            TickAnimation( dt );
        }

        public override void OnRelease()
        {
            base.OnRelease();

            Open();

            BlockPool.Instance.Free( this );
        }

        public override void OnRemoved( Group group, int blockIndex, int subBlockIndex )
        {
            base.OnRemoved( group, blockIndex, subBlockIndex );

            Open();
        }

        private void Open()
        {
            var pos = Position;
            pos.z = UIDepthDefinition.StageElements;
            ObjectPool.Instance.SpawnObject( BoardVfx.Instance.fxOpenPresentBox,
                pos );
            this.SpawnPresent();

            AudioUtils.FireCustomEvent( "StageGiftBoxOpen" );
        }

        private void TickAnimation( float dt )
        {
            scaleT += dt * ScaleSpeed;
            // Wrapping by 2π keeps scaleT small without changing the sine value; at 2 radians per
            // second one full pulse takes about 3.14 s.
            if ( scaleT > Mathf.PI * 2f )
            {
                scaleT -= Mathf.PI * 2f;
            }

            float scale = Mathf.Sin( scaleT ) * MaxScale;
            float inverse = scale;

            // x and y get the same offset: scaleT at π/2 gives 1.05 on both axes, and z stays 1.
            sprite.transform.localScale = Vector3.one + new Vector3( scale, inverse, 0f );
        }
    }
}
