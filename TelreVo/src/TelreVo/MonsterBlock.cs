/*
 * A non-matching, non-draggable block that hosts a StageMonster on the board. SetMonster reparents
 * the monster under the block's anchor, initializes it with the block's slot and spawns it. After
 * that, Update tints the monster's face with the block's flash timer, and touch input is forwarded
 * to the monster. OnFree shuts the monster down and drops the reference.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class BlockProps_BTY_MONSTER : BlockProperties
    {
        public int Radius { get; set; }
        public bool IsBoss { get; set; }
        public int Level { get; set; }
        public int SkillLevel { get; set; }
    }

    public class MonsterBlock_old : Block
    {
        /// <summary>
        /// Hosted monsters are drawn at twice their size in x and y.
        /// </summary>
        static readonly Vector3 CharacterLocalScale = new Vector3( 2f, 2f, 1f ); 

        public StageMonster Monster { get; set; }
        
        public MonsterBlock_old() : base( BlockType.BTY_MONSTER )
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Initialize( BlockId id, BlockProperties props )
        {
            base.Initialize( id, props );

            IsMatchingEnabled = false;
            CanDetonate = false;
            CanDrag = false;

            Color color = sprite.color;
            // The block's own sprite is faded to 30% alpha, leaving the monster as the visible
            // figure.
            color.a = 0.3f;
            sprite.color = color;
        }

        public void SetMonster( StageMonster monster )
        {
            Monster = monster;

            // The local position is kept across the reparent, so the monster sits at the same
            // offset under the anchor.
            var localPosition = monster.transform.localPosition;
            Monster.transform.parent = anchor;
            Monster.transform.localPosition = localPosition;
            Monster.transform.localScale = CharacterLocalScale;

            Monster.Initialize( Slot );
            monster.SetActive( true );
            // Spawn receives the number of monsters currently on the stage.
            monster.Spawn( Stage.Current.Monsters.Count );
        }

        public override void Update()
        {
            base.Update();

            if( Monster != null && Monster.IsIdle )
            {
                // While idle, the face fades from flashColor back to white as flashTimer runs:
                // halfway through it is the midpoint of the two colours, and once finished it is
                // white.
                Monster.face.color = flashTimer.IsFinished ? 
                    Color.white : Color.Lerp( flashColor, Color.white, flashTimer.Normalized() );
            }
        }

        public override void OnTouch()
        {
            if( Monster != null )
            {
                Monster.OnTouch();
            }
        }

        public override void OnRelease()
        {
            Monster.PlayIdleAnim( false );
        }

        public override void OnFree()
        {
            base.OnFree();

            // Base cleanup runs first, then the monster is shut down and released so a pooled
            // reuse starts without one.
            if( Monster != null )
            {
                Monster.Shutdown();
                Monster = null;
            }
        }
    }
}
