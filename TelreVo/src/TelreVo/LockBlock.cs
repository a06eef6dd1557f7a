/*
 * A lock that wraps a held block in a slot and is cleared either by matches or by a countdown. Its
 * Id is replaced by the held block's Id, so groups of that Id (or BlockId.NULL) that contain the
 * lock each use up one jet; at zero jets the lock sprite flies off, state becomes DestroyLock, and
 * once that same group is removed DestroyLock frees the lock and returns the held block to the
 * slot. If the countdown runs out first, a projectile flies to the stage timer and subtracts
 * TimeReduction unless the stage disables it. Chain sprites show the jets still needed, and a
 * decaying shake drives the lock, held block and chains.
 */
using TelreVo.Game;
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
	public class LockBlock : Block
	{
		public enum State
		{
			Countdown,
			DestroyLock,
		};
		
		private static readonly Vector3 GooScale 	= new Vector3( 0.75f, 0.75f, 1f );
		private const float MaxShakeSpeed 			= 20f;
		private const float ShakeAmplitudeDelta		= 2.5f;
		private const float MinShakeAmplitude		= 0.2f;
		private const float MaxShakeScale			= 0.4f;
		private const float MaxShakePosOffset		= 60f;
		
		public int JetsLeft { get; private set; }
		public int MaxRequiredJetCount { get; private set; }
		
		public SpriteRenderer[] chains;
		public State state 					= State.Countdown;
		
		private float timer;
		private Group unlockGroup;
		private bool triggerDestroy;
		private float shakeAmplitudeT;
		private float minShakeAmplitudeT;
		private float shakeT;
		private Vector3 shakeDir;
		private float shakeSpeed;
		private Transform cachedLockTransform;
		private Vector3 lockOffset;
		private Timer scaleTimer;
		
		private static List<Slot> flashSlots 		= new List<Slot>(32);
		private Block LockedBlock { get; set; }
		
		public LockBlock( ) : base( BlockType.BTY_LOCK )
		{
		}

		protected override void Awake ()
		{
			base.Awake ();
		}

		/// <summary>
		/// Sets LockedBlock before calling the other Initialize so InitializeLockedBlock reuses
		/// this block instead of allocating one from props; MaxRequiredJetCount is set after that
		/// call because the call overwrites it with ReqJetCount.
		/// </summary>
		public void Initialize(Block block, int reqJetCount, int maxRequiredJetCount, Vector3 fromPos)
		{
			LockedBlock = block;
			LockedBlock.Position = Position;
			LockedBlock.SetConnections(0);
			
			Initialize( BlockId.BBS_LOCK, new BlockProps_BTY_LOCK
			           {
				ReqJetCount = reqJetCount,
				TimeReduction = 3f,
				AutoClearDuration = 10f,
				isGimmick = false
			});
			
			MaxRequiredJetCount = maxRequiredJetCount;
			StartShake(fromPos);
		}
		
		public override void Initialize( BlockId id, BlockProperties props )
		{
			props.isGimmick = true; // jet lock does not accompany with block connection.
			BlockProps_BTY_LOCK lockProps = (BlockProps_BTY_LOCK)props;
			JetsLeft = lockProps.ReqJetCount;
			MaxRequiredJetCount = JetsLeft;
			timer = lockProps.AutoClearDuration;
			// The base always gets BBS_LOCK; the Id is then overwritten with the held block's Id
			// so OnGroupMatched can compare group ids against it.
			base.Initialize( BlockId.BBS_LOCK, props );

			LockedBlock = InitializeLockedBlock( );
			Id = LockedBlock.Id;
			
			InitializeConnectors();
			InitializeChains();
			
			IsMatchingEnabled = null != LockedBlock ? LockedBlock.IsMatchingEnabled : true; // isLocked value does not describe matchable state.
			CanSwap = false;
			CanDetonate = true;
			CanDrag = false;
			CanDrop = false;
			CanSelect = false;
			CanBeTakenByMonster = false;
			AllowFallThrough = true;
			IsLocked = true;
			
			state = State.Countdown;
			
			cachedLockTransform = sprite.transform;
			
			lockOffset = cachedLockTransform.localPosition;
			lockOffset.z = 0f;
			
			UpdateVisualState();
			
			// Removing each handler before adding it keeps one subscription each when a pooled
			// lock is initialized again.
			Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
			Stage.Current.Logic.OnBlockAppendedToGroupEvent -= OnGroupMatched;
			Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
			Stage.Current.Logic.GroupMatchedEvent += OnGroupMatched;
			Stage.Current.Logic.OnBlockAppendedToGroupEvent += OnGroupMatched;
			Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
			
			shakeDir = Vector3.zero;
			shakeT = 0f;
			shakeAmplitudeT = 0f;
			triggerDestroy = false;
			
			scaleTimer.Set( 0f );
			scaleTimer.IsEnabled = false;
		}

		/// <summary>
		/// Adds jets (capped at 3, e.g. 2 + 2 gives 3), restarts the countdown from
		/// AutoClearDuration and shakes away from fromPos; ignored once the lock is inactive or
		/// already in DestroyLock.
		/// </summary>
		public void IncreaseJetCount( int count, Vector3 fromPos )
		{
			if( null == this || null == gameObject || !gameObject.activeSelf ) return;
			
			if ( state != State.Countdown) return;
			
			JetsLeft = Mathf.Min(JetsLeft + count, 3 );
			InitializeChains();
			
			BlockProps_BTY_LOCK lockProps = (BlockProps_BTY_LOCK)this.Props;
			timer = lockProps.AutoClearDuration;
			
			flashTimer.Reset();
			
			color = Color.white;
			EnableShake( false,0f );
			UpdateVisualState();
			
			StartShake(fromPos);
			
			state = State.Countdown;
		}

		/// <summary>
		/// Shake direction points from fromPos to this block in the XY plane, or is zero when both
		/// positions coincide; amplitude restarts at 1 and speed at MaxShakeSpeed.
		/// </summary>
		private void StartShake(Vector3 fromPos)
		{
			Vector3 diff = Position - fromPos;
			float length = Vector3.SqrMagnitude(diff);
			
			shakeDir = Vector3.zero;
			if( length != 0f ) 
			{
				shakeDir = diff.normalized;
				shakeDir.z = 0f;
			}
			
			shakeT = 0f;
			shakeAmplitudeT = 1f;
			minShakeAmplitudeT = 0f;
			shakeSpeed = MaxShakeSpeed;
			
			AudioUtils.FireCustomEvent( "LockBlockShake" );
		}
		
		private bool OnGroupMatched( Group group )
		{
			// Returns true in all paths. Groups of another id are ignored, but BlockId.NULL groups
			// still count.
			if( group.id != this.Id && group.id != BlockId.NULL ) return true;
			if( !group.Contains( this ) ) return true;
			
			// Remembered so OnRemoved and OnGroupRemoved act only for the group that used the last
			// jet.
			unlockGroup = group;
			
			if( --JetsLeft > 0 ){
			// ok. this is prepatory for nth jet lock. 아직 제거 시키지 않는다.
				UpdateVisualState();
				return true;
			}
			
			IsMatchingEnabled = false;
			
			SimulationRandom random = Stage.Current.Rand;
			float xRange = random.RangeFloat( 300f, 600f ) * ( random.RangeInt( 0, 2 ) * 2 - 1 );
			
			if (sprite != null && sprite.gameObject != null) {
				sprite.gameObject.SetActive( false );
				
				SpawnSpinningSprite( sprite, Position, xRange );
			}
			
			AudioUtils.FireCustomEvent( "LockBlockSpawn2" );
			
			state = State.DestroyLock;
			
			// Only the match handlers are removed here; GroupRemovedEvent stays so OnGroupRemoved
			// can still finish the unlock.
			Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
			Stage.Current.Logic.OnBlockAppendedToGroupEvent -= OnGroupMatched;

			AudioUtils.FireCustomEvent( "Bubble00" );
			
			return true;
		}
		
		/// <summary>
		/// When the unlocking group removes this block, the lock puts itself back in the slot and
		/// clears DestroyOnFree so it stays until DestroyLock runs.
		/// </summary>
		public override void OnRemoved (Group group, int blockIndex, int subBlockIndex)
		{
			base.OnRemoved (group, blockIndex, subBlockIndex);
			
			AudioUtils.FireCustomEvent( "Bubble01" );
		
			if( null != Slot && unlockGroup == group ) {
				EnableShake(false, 0f);
				DestroyOnFree = false;
				Slot.block = this;
			}
		}

		private bool OnGroupRemoved( Group group )
		{
			if( null == this ) return true;
			
			// Acts only after all jets are used and only for the group that used the last one;
			// setting triggerDestroy lets TickDestroyLock free the lock on the next Tick.
			if( JetsLeft > 0 || group != unlockGroup )
				return true;
			
			unlockGroup = null;
			triggerDestroy = true;
			Stage.Current.Logic.OnBlockUnlocked( null, this );
			
			Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
			Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatched;
			Stage.Current.Logic.OnBlockAppendedToGroupEvent -= OnGroupMatched;
			
			return true;
		}

		public override void Tick( float dt )
		{			
			// Skips ticking outside Play, or when there is no held block or the block is not in
			// place, except in DestroyLock state where StayActive keeps ticking.
			if(	Stage.Current.State != StageState.Play || 
			   ( ( null == LockedBlock || !IsInPlace ) && !StayActive() ) )
			{
				// In practice reached for DestroyLock only when the stage is not in Play, so the
				// lock is still freed there.
				if( state == State.DestroyLock && null == LockedBlock )
				{
					DestroyLock( );
				}
				
				return;
			}

			base.Tick( dt );

			switch( state )
			{
			case State.Countdown:
				TickCountdown( dt );
				break;
			case State.DestroyLock:
				TickDestroyLock( dt );
				break;
			}
			
			if( state == State.Countdown )
			{
				UpdateOutline( );
			}
				
			UpdateConnections( );
			UpdateShake( dt );
			
			flashSlots.Clear();
		}

		private bool StayActive()
		{
			return state == State.DestroyLock;
		}

		private void TickCountdown( float dt )
		{
			// Below 3 seconds left, scaleTimer runs; each time it finishes it is reset to 1 and a
			// shake starts toward the HUD stage timer, since fromPos is mirrored through Position.
			timer -= dt;
			
			if (timer < 3f) {
				if (!scaleTimer.IsEnabled) {
					scaleTimer.IsEnabled = true;
				}
				
				scaleTimer.Update(dt);
				
				if (scaleTimer.IsFinished) {
					scaleTimer.Set(1f);
					
					StartShake(Position + (Position - Hud.Instance.stageTimer.transform.position));
				}
			}
			
			if( timer > 0f ){
				return;
			}
			
			// Countdown expired: the lock is destroyed on this same tick while the projectile
			// finishes on its own.
			cachedLockTransform.localScale = GooScale;
			
			if (!Stage.Current.Logic.DisableTimeReductionByGimmick) {
				BlockProps_BTY_LOCK props = (BlockProps_BTY_LOCK)Props;

				StageProjectile.Create( sprite, Position, Hud.Instance.stageTimer.transform.position, 2200f, 0.3f, delegate( StageProjectile proj )
				                       {
					if( proj.timer.CurrentTime <= dt ){
						AudioUtils.FireCustomEvent( "LockBlockShake" );
					}
					
					if( proj.timer.IsFinished )
					{
						proj.CachedTransform.localScale = Vector3.one;
						Stage.Current.Logic.AddTime( - props.TimeReduction );
						
						if( props.TimeReduction != 0f )
						{
							Hud.Instance.SpawnFloatingText( "-" + props.TimeReduction.ToString(), proj.toPos, Color.red, 1f );
						}
						
						AudioUtils.FireCustomEvent( "LockBlockSplode" );
						Transform cachedTransform =
							ObjectPool.Instance.SpawnObject(
								BoardVfx.Instance.bombSplode,
								proj.toPos).transform;
						cachedTransform.localScale = Vector3.one;
						
						BoardVfx.Instance.cameraShake.Shake( 4f, MaxShakeScale );
						Hud.Instance.ScreenFlash( new Color( 1f, 0f, 0f, 0.6f ), 0.5f );
					}
					else{
						// Scale follows 1.4 * 4 * (n - n²): 0 at both ends and 1.4 at n = 0.5, so
						// the projectile swells mid-flight.
						float normalized = proj.timer.Normalized( );
						Vector3 localScale = Vector3.one * 1.4f * 4f * ( -normalized * normalized + normalized );
						localScale.z = 1f;
						
						proj.CachedTransform.localScale = localScale;
					}
				});
			}	
			
			// Runs whether or not the time penalty was applied.
			DestroyLock( );
		}

		private void TickDestroyLock( float dt )
		{
			if( !triggerDestroy ) return;
			
			DestroyLock( );
		}

		private void DestroyLock( )
		{
			// Read before freeing because the lock's Slot is needed to place the held block.
			Vector3 pos = Slot.Position;
			
			DestroyOnFree = true;
			// The held block is detached before Free so OnFree does not free it.
			Block heldBlock = LockedBlock;
			LockedBlock = null;
			BlockPool.Instance.Free( this );
			
			SpawnBlock( heldBlock, pos );
			
			// With JetsLeft at 0, BreakChains tests i >= -1, so every chain still shown flies off.
			JetsLeft = 0;
			
			BreakChains();
		}
		
		/// <summary>
		/// Parents the held block to the lock so they move together until SpawnBlock parents it to
		/// the lock's own parent.
		/// </summary>
		private Block InitializeLockedBlock()
		{
			if (Props == null || null != LockedBlock) {
				LockedBlock.transform.parent = cachedTransform;
				return LockedBlock;
			}
			BlockProps_BTY_LOCK props = (BlockProps_BTY_LOCK)Props;
			Block block = null;
			
			block = BlockPool.Instance.Allocate(props.Block.Type
			                                             , props.Block.Id
			                                             , Position
			                                             , BlockProperties.Create( props.Block.Type, props.Block.PropsJson ) );
			block.transform.parent = cachedTransform;
			
			return block;
		}
		
		/// <summary>
		/// A held block still attached when the lock is freed is freed with it; DestroyLock
		/// detaches it first to keep it.
		/// </summary>
		public override void OnFree ()
		{
			if( null != LockedBlock )
			{
				BlockPool.Instance.Free( LockedBlock );
				LockedBlock = null;
			}
			
			base.OnFree();
			flashSlots.Clear();
		}
		
		/// <summary>
		/// Places the held block in the slot under position, unlocks that slot and adds lock
		/// gimmick score; with no block or no slot nothing happens.
		/// </summary>
		private void SpawnBlock( Block block, Vector3 position )
		{
			if( null == block ) return;
			
			Slot targetSlot = Stage.Current.Board.GetSlot( HexUtils.WorldToHex( position ) );
			if( null == targetSlot ) return;
			
			block.SetConnections(0);
			block.ClearAdditiveColor(true);

			block.Slot = targetSlot;
			block.transform.parent = base.transform.parent;
			
			targetSlot.block = block;
			targetSlot.isLocked = false;
			
			block.EnableShake(true, 5f, 1f);
			
			Stage.Current.AddGimmickScore(eGimmickId.BTY_GMK_LOCK);
		}
		
		#region Lock Visual
		
		private void UpdateVisualState()
		{
			cachedLockTransform.localScale = GooScale;
			
			BreakChains();
		}
		
		private void UpdateShake( float dt )
		{
			if( null == LockedBlock )
				return;
			
			// shakeT is a phase kept within 0 to 2π.
			shakeT += dt * shakeSpeed;
			if( shakeT > Mathf.PI * 2f )
			{
				shakeT -= Mathf.PI * 2f;
			}
			
			// Amplitude drops 2.5 per second, so from 1 it reaches 0 in 0.4 s; then it holds at
			// MinShakeAmplitude with slow speed 2 and zero direction, leaving only the scale
			// pulse.
			shakeAmplitudeT -= ShakeAmplitudeDelta * dt;
			
			if( shakeAmplitudeT <= minShakeAmplitudeT )
			{
				minShakeAmplitudeT = MinShakeAmplitude;
				shakeSpeed 		= 2f;
				shakeAmplitudeT = minShakeAmplitudeT;
				
				shakeDir = Vector3.zero;
			}
			
			UpdateScale();
			
			// Offset slides 0 to 60 units along shakeDir at full amplitude, biased to one side by
			// 0.5·sin + 0.5.
			Vector3 shakePosOffset = ( 0.5f * Mathf.Sin( shakeT ) + 0.5f ) * shakeDir * shakeAmplitudeT * MaxShakePosOffset;
			Vector3 lockPos = Slot.Position + shakePosOffset;
			lockPos.z = cachedLockTransform.position.z;
			cachedLockTransform.position = lockPos + lockOffset;
			
			if( state == State.Countdown )
			{
				float lockedBlockZ = LockedBlock.Position.z;

				float rotationAngle = 2f;
				float liftSpeed = 2.1f;
				// During countdown the held block moves 30% as far as the lock, plus a small
				// circular sway of 2 in x and 2.1 in y.
				shakePosOffset = 0.3f * ( 0.5f * Mathf.Sin( shakeT ) + 0.5f ) * shakeDir * shakeAmplitudeT * MaxShakePosOffset;
				shakePosOffset.x += rotationAngle * Mathf.Sin( shakeT );
				shakePosOffset.y += liftSpeed * Mathf.Cos( shakeT );

				shakePosOffset.z = 0f;
				
				Vector3 blockPos = Slot.Position + shakePosOffset;
				blockPos.z = lockedBlockZ;
				LockedBlock.Position = blockPos;
				
				UpdateChains( shakePosOffset, shakeT );
			}
		}
		
		private void UpdateScale()
		{
			float shakeScaleX = ( ( 0.5f * Mathf.Sin( shakeT ) + 0.5f ) * shakeAmplitudeT ) * MaxShakeScale;
			float shakeScaleY = ( ( 0.5f * Mathf.Cos( shakeT ) + 0.5f ) * shakeAmplitudeT ) * MaxShakeScale * 1.05f;
			
			float timerScale = 1f;
			if( scaleTimer.IsEnabled ){
				// As scaleTimer.Normalized() * 3 goes 0 to 1, range goes 1 to 0 and 2(r³ - r²) + 1
				// dips from 1 to about 0.70 at r = 2/3 and back to 1.
				float range = 1f - Mathf.Clamp( scaleTimer.Normalized() * 3f, 0f, 1f );
				timerScale = 2f * ( range * range * range - range * range ) + 1f;
			}
			
			Vector3 localScale = timerScale * ( GooScale + new Vector3( shakeScaleX, shakeScaleY, 0f ) );
			localScale.z = 1f;
			cachedLockTransform.localScale = localScale;
		}
		
		private void UpdateConnections( )
		{
			if( null == LockedBlock ) return;
			
			// Mirrors this lock's edge flags onto the held block so its connection visuals match.
			LockedBlock.SetConnections( currentEdgeFlag );
		}
		
		private void UpdateOutline( )
		{
			// Flood-fills and flashes the matching region around the lock; isRecursiveLocked is
			// only a visited mark and is cleared afterwards.
			flashSlots.Clear();
			
			FlashMatches( Slot, flashSlots );
			
			for(int i = 0; i < flashSlots.Count; ++i )
			{
				flashSlots[i].isRecursiveLocked = false;
			}
			flashSlots.Clear();
		}
		
		private void FlashMatches( Slot slot, List<Slot> slots )
		{
			if( null == slot ) return;
			
			slot.visual.FlashOverlay( );
			slot.isRecursiveLocked = true;
			
			HexCoord hc = slot.hc;
			
			slots.Add( slot );
			
			// A slot with no block is flashed and listed but not expanded.
			if( null == slot.block ) 
				return;
			
			Board board = Stage.Current.Board;
			
			for( int i = 0; i < 6; ++i )
			{
				HexCoord nhc = HexUtils.GetNeighbour( hc.q, hc.r, i );
				Slot nslot = board.GetSlot( nhc );
				
				// Recurses into unvisited neighbours whose blocks match this slot's block.
				if( null != nslot && !nslot.isRecursiveLocked && null != nslot.block && nslot.block.IsMatch( slot.block ) )
				{
					FlashMatches( nslot, slots );
				}
			}
		}

		private void InitializeChains()
		{
			for( int i = 0; i < chains.Length; ++i )
			{
				// Shows one chain fewer than JetsLeft, e.g. 3 jets show chains 0 and 1.
				chains[i].gameObject.SetActive( i < JetsLeft - 1 );
			}
		}
		
		private void SpawnSpinningSprite( SpriteRenderer spriteRenderer, Vector3 position, float xRange )
		{
			float offsetY = Stage.Current.Rand.RangeFloat( 800f, 1000f );
			float duration = Stage.Current.Rand.RangeFloat( 1.5f, 2f );
			float scale = Stage.Current.Rand.RangeFloat( 0.7f, 0.85f );
			
			StageLockClear.Create( spriteRenderer,
			                       position,
			                       xRange,
			                       offsetY,
			                       -300f,
			                       duration * 360f * 3f, // rotation speed
			                       duration,
			                       scale );
		}
		
		private void BreakChains()
		{
			SimulationRandom random = Stage.Current.Rand;
			
			for( int i = 0; i < chains.Length; ++i )
			{
				// Flings off each shown chain at or past JetsLeft - 1, e.g. going from 3 to 2 jets
				// removes chain 1.
				if( chains[i].gameObject.activeSelf &&
				   i >= JetsLeft - 1 )
				{
					chains[i].gameObject.SetActive( false );
					
					float xRange = random.RangeFloat( 300f, 600f ) * ( random.RangeInt( 0, 2 ) * 2 - 1 );
					float offsetY = random.RangeFloat( 1200f, 1800f );
					float duration = random.RangeFloat( 0.5f, 0.8f );
					
					StageLockClear.CreateFlyOffscreen( chains[i], Position, xRange, offsetY, 360f, duration );
				}
			}
		}
		
		private void UpdateChains( Vector3 posOffset, float angle )
		{
			for( int i = 0; i < chains.Length; ++i )
			{
				if( !chains[i].gameObject.activeSelf )
					continue;
				
				Transform chainTransform = chains[i].transform;
	
				float z = chainTransform.localPosition.z;
				// Chains keep their own z and sit at (1,1) plus the offset, rotating up to 3
				// degrees at a rate that grows with the chain index.
				Vector3 pos = Vector3.one + posOffset;
				pos.z = z;
				chainTransform.localPosition = pos;
				
				chainTransform.localRotation = 
					Quaternion.Euler( 0f, 
					                 0f, 
					                 3f * ( 0.5f * Mathf.Sin( angle * ( i + 1 ) * 0.5f  ) + 0.5f ) );
			}
		}
		#endregion
	}
}
