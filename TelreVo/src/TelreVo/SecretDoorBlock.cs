/*
 * Secret door gimmick that opens a transition to another stage when it is removed. A door with
 * properties plays a sound, spawns a property-less copy that explodes after half a second, and
 * sets up the transition to the stage in its properties. Explode removes a door through a
 * one-entry BlockRemover, and a door without properties only shows a disappear effect when it is
 * removed. The static TriggerExplode flag makes a door that is in place explode during its Tick.
 * OpenDoor slides the two door panels apart in a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class BlockProps_BTY_SECRET_DOOR : BlockProperties
	{
		public eStageId StageId { get; set; }
	}

	public class SecretDoorBlock : Block
	{
        public SpriteRenderer doorLeft, doorRight;

        bool shouldExplode;

        /// <summary>
        /// Static flag on the class. Explode clears it, so one trigger makes at most the first
        /// in-place door with a slot explode.
        /// </summary>
        public static bool TriggerExplode { get; set; }

        public SecretDoorBlock( ) : base( BlockType.BTY_SECRET_DOOR ) { }

		protected override void Awake ()
        {
			base.Awake ();
		}

		public override void Initialize( BlockId id, BlockProperties props )
        {
            if( props != null )
            {
                props.isGimmick = true;
            }

            base.Initialize( id, props );

            CanBeTakenByMonster = false;

            IsMatchingEnabled = false;
            CanDrop = true;
            // The door can fall, but it cannot be matched, swapped, dragged, detonated or
            // selected.
            CanSwap = false;
            CanDrag = false;
            CanDetonate = false;
            CanSelect = false;
			AllowFallThrough = false;
		}

        public override void Tick( float dt ) 
		{
			base.Tick(dt);

            if ( TriggerExplode && IsInPlace )
            {
                Explode();
            }
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved (group, blockIndex, subBlockIndex);

            // A missing Props marks the door as the copy made by SpawnDummyDoor or one that
            // Explode has already run on, so no stage transition happens.
            if( Props == null )
            {
                Vector3 pos = Position;
                pos.z = UIDepthDefinition.IceBreakParticle; 
                ObjectPool.Instance.SpawnObject(BoardVfx.Instance.secretDoorDisappear, pos);
            }
            else
            {
                AudioUtils.FireCustomEvent( "SecretStageUnlock" );
                // The copy is spawned before opening, so a door explodes in this one's place while
                // the transition starts.
                SpawnDummyDoor();

                var props = ( BlockProps_BTY_SECRET_DOOR )Props;
                eStageId toStageId = props.StageId;
                Open( toStageId );
                
            }
        }

        public void Open( eStageId toStageId )
        {
            // With no target stage, the sound and the copy still happen, but no transition or
            // score does.
            if( toStageId == eStageId.NULL )
                return;

            var transition = ( StageTransitionElement )Stage.Current.AddElement( BlockPool.Instance.stageTransitionTemplate, Vector3.zero );
            transition.Setup( toStageId, cachedTransform.localPosition, true );
			Stage.Current.AddGimmickScore( eGimmickId.GBS_SECRET_DOOR_00 );
		}

        public void OpenDoor()
        {
            CanDrop = false;
            StartCoroutine( CoOpenDoor() );
        }

        public void Explode(float delay = 0)
        {
            HexCoord hc = HexUtils.WorldToHex( Position );
            Slot slot = Stage.Current.Board.GetSlot( hc );
            if( null == slot )
                return;

            TriggerExplode = false;
            // Props is cleared so that the removal this starts goes down the no-properties branch
            // of OnRemoved.
            Props = null;
            // The slot and the door are linked again and the slot is locked before removal is
            // scheduled.
            slot.block = this;
            Slot = slot;
            slot.isLocked = true;

            List<Group> groups = new List<Group>();
            Group group = new Group();
            group.id = 0;
            group.blocks = new System.Collections.Generic.List<BlockInfo>(1);
			// The delay is applied to the one entry, so the copy explodes 0.5 s after it spawns.
			BlockInfo info = new BlockInfo(slot, delay);
			group.blocks.Add( info );
            groups.Add( group );

            Board board = Stage.Current.Board;
            BlockRemover blockRemover = new BlockRemover();
            blockRemover.Initialize(groups, true, 0.25f, BlockRemover.Options.NONE);
            board.AddBlockRemover( blockRemover );
        }

        IEnumerator CoOpenDoor()
        {
            float time = 0;
            float duration = 0.5f;
            Vector3 leftStart = doorLeft.transform.localPosition, rightStart = doorRight.transform.localPosition;
            // First phase: in 0.5 s each panel moves 10 units outward with a random horizontal
            // jitter from -10 to 9 each frame.
            Vector3 leftEnd = leftStart, rightEnd = rightStart;
            leftEnd.x -= 10;
            rightEnd.x += 10;
            while( time < duration )
            {
                float pos = time / duration;
                doorLeft.transform.localPosition = Vector3.Lerp( leftStart, leftEnd, pos ) + new Vector3( Random.Range( -10, 10 ), 0, 0 );
                doorRight.transform.localPosition = Vector3.Lerp( rightStart, rightEnd, pos ) + new Vector3( Random.Range( -10, 10 ), 0, 0 );

                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }

            time = 0;
            leftStart = leftEnd;
            rightStart = rightEnd;
            // Second phase, with no jitter: in another 0.5 s the left panel moves 20 further and
            // the right panel 30 further.
            leftEnd.x -= 20;
            rightEnd.x += 30;
            while( time < duration )
            {
                float pos = time / duration;
                doorLeft.transform.localPosition = Vector3.Lerp( leftStart, leftEnd, pos );
                doorRight.transform.localPosition = Vector3.Lerp( rightStart, rightEnd, pos );

                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }
        }

        public override void OnTouch()
        {

        }

        void SpawnDummyDoor()
        {
            HexCoord hc = HexUtils.WorldToHex( Position );
            Slot slot = Stage.Current.Board.GetSlot( hc );
            if( null == slot )
                return;

            // The copy gets the current panel positions so its explosion starts from how far this
            // door has opened.
            var block = ( SecretDoorBlock )BlockPool.Instance.Allocate(BlockType.BTY_SECRET_DOOR, BlockId.NULL, slot.Position);
            block.doorLeft.transform.localPosition = doorLeft.transform.localPosition;
            block.doorRight.transform.localPosition = doorRight.transform.localPosition;
            block.Explode(0.5f);
        }
    }
}
