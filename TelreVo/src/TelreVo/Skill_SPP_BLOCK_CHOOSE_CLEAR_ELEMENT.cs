/*
 * Runs a multi-round tap skill. In each round the player taps blocks to pick distinct Id2 values,
 * and once enough are picked, matching blocks across the board are cleared. ActivateFunction reads
 * mode, picks per round and round count from the rank parameters. It then subscribes OnTouchSlot
 * and marks selectable, draggable blocks as unselectable through LockAllSlots. On the last pick of
 * a round, OnTouchSlot has ClearElements fill toClearBlocks and starts a one second timer, after
 * which TickFunction calls ClearCollectedBlocks. After the final round, delayExit starts counting
 * only once that clear is done, and Deactivate then unsubscribes and hides the countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using TelreVo.Game.Shared;


namespace TelreVo
{
	public class Skill_SPP_BLOCK_CHOOSE_CLEAR_ELEMENT : Skill
	{
		public Skill_SPP_BLOCK_CHOOSE_CLEAR_ELEMENT( SkillProperties props, int level ) : base(props, level)
		{
			// The prefab is loaded once per skill instance and spawned through ObjectPool for
			// every accepted pick in SelectSlot.
			blockMarkVfx = Resources.Load<GameObject>("Skills/Visual/SBS_SKILL00_CHAR_FOOD_HERO_052_BLOCK_RANK1");
		}

		/// <summary>
		/// A mode of 0 ends the skill during ActivateFunction; any other value runs it.
		/// </summary>
		private int mode = 0;
		/// <summary>
		/// Picks still needed in the current round; it counts down to zero and is then refilled
		/// from elementCountFixed.
		/// </summary>
		private int elementCount = 0;
		private int elementCountFixed = 0;
		/// <summary>
		/// Rounds left; this is the number shown on jetCountdown.
		/// </summary>
		private int count = 0;

		/// <summary>
		/// Exit delay, started after the last round; TickFunction only counts it down once
		/// delayTimer has run out.
		/// </summary>
		private float delayExit = 0f;
		/// <summary>
		/// Wait between finishing a round's picks and actually clearing the collected blocks.
		/// </summary>
		private float delayTimer = 0f;

		private UIGraphicNumber jetCountdown;
		private GameObject blockMarkVfx;
		private static readonly Color jetCountdownColor = new Color( 98 / 255f, 216 / 255f, 1f, 1f );

		/// <summary>
		/// Only slots whose CanSelect this skill turned off are kept here, so unlocking restores
		/// just those blocks.
		/// </summary>
		private List<Slot> affectedSlots = new List<Slot>();
		/// <summary>
		/// Id2 values picked this round; they reject repeat picks and are the set ClearElements
		/// matches against.
		/// </summary>
		private List<BlockId> excludedElements = new List<BlockId>();
		/// <summary>
		/// Non-empty from the end of a round until ClearCollectedBlocks runs; OnTouchSlot ignores
		/// taps while it holds blocks.
		/// </summary>
		private List<Block> toClearBlocks = new List<Block>();
		private List<GameObject> blockMarkVfxList = new List<GameObject>();

		protected override void ActivateFunction()
		{
			base.ActivateFunction();

			// Parameter 0 is mode, 1 is picks per round and 2 is round count.
			mode = GetParam( Rank, 0 ).GetInt();
			elementCount = GetParam( Rank, 1 ).GetInt();
			count = GetParam( Rank, 2 ).GetInt();
			elementCountFixed = elementCount;

			// Runs before the mode check because Deactivate hides jetCountdown, so the object must
			// exist even on the mode 0 path.
			InitialTextObjects();

			if ( mode == 0 )
			{
				Deactivate();
				return;
			}

			// A higher rank lights more screen edges: one at rank 1, two at rank 2 and four at
			// rank 3.
			if ( Rank == 1 )
				PlayScreenSideVisual( Rank, 30f, 0, Anchor.BotCenter );
			else if ( Rank == 2 )
				PlayScreenSideVisual( Rank, 30f, 0f, Anchor.BotCenter, Anchor.TopCenter );
			else if ( Rank == 3 )
				PlayScreenSideVisual( Rank, 30f, 0f, Anchor.BotCenter, Anchor.TopCenter, Anchor.MidLeft, Anchor.MidRight );

			excludedElements.Clear();

			// Input and matching are switched on and the dark field hidden, so taps reach the
			// board and raise TouchSlotEvent.
			Stage.Current.Board.InputEnabled = true;
			Stage.Current.Logic.IsBlockMatchingEnabled = true;
			Hud.Instance.darkField.gameObject.SetActive( false );
			Stage.Current.Logic.TouchSlotEvent += OnTouchSlot;
			delayExit = 0f;
			LockAllSlots( true );

			jetCountdown.gameObject.SetActive( true );
			jetCountdown.SetNumber( count );
		}

		protected override void Deactivate()
		{
			toClearBlocks.Clear();
			
			RemoveScreenBorderVisual();

			// Removing a handler that was never added does nothing in C# events, so the mode 0
			// path can share this method.
			Stage.Current.Logic.TouchSlotEvent -= OnTouchSlot;
			jetCountdown.gameObject.SetActive( false );
			base.Deactivate();
		}

		public override void TickFunction( float dt )
		{
			if ( !IsActive )
				return;

			base.TickFunction( dt );

			// This branch returns early, so delayExit cannot count down meanwhile. The final pick
			// sets delayTimer 1 and delayExit 0.5, so the skill ends about 1.5 seconds later,
			// after the clear.
			if ( delayTimer > 0f )
			{
				delayTimer -= dt;

				if ( delayTimer <= 0f )
				{
					ClearCollectedBlocks();
					// Rounds still to come need taps to pick colours again, not start drags.
					if ( count > 0 )
						LockAllSlots( true );
				}
				return;
			}

			if ( delayExit > 0 )
			{
				delayExit -= dt;

				if ( delayExit <= 0 )
					this.Deactivate();
			}
		}

		private void OnTouchSlot( Slot slot )
		{
			// Taps after the last round, or while a round is finished but not yet refilled, are
			// ignored.
			if ( elementCount <= 0 || count <= 0 )
				return;

			// A non-empty toClearBlocks means the 1 second delay before ClearCollectedBlocks is still
			// running, so no new picks are taken.
			if ( toClearBlocks.Count > 0 )
				return;

			var board = Stage.Current.Board;
			// Any drag in progress is ended for every tap that passes the guards above, even one
			// rejected just below.
			board.EndDragInput();

			if ( slot == null || slot.isLocked || slot.block == null )
				return;

			var block = slot.block;

			// Blocks that cannot detonate, locked blocks and an Id2 already picked this round are
			// not accepted.
			if ( block.CanDetonate == false ||
					block.IsLocked ||
					excludedElements.Contains( block.Id2 ) )
				return;

			SelectSlot( slot );

			excludedElements.Add( block.Id2 );
			elementCount--;

			// The round is complete: marks are released, CanSelect is restored, targets are
			// gathered and the clear timer starts.
			if ( elementCount <= 0 )
			{
				for ( int i = 0; i < blockMarkVfxList.Count; i++ )
					ObjectPool.Instance.ReleaseObject( blockMarkVfxList[i] );
				blockMarkVfxList.Clear();

				LockAllSlots( false );
				ClearElements();

				delayTimer = 1f;

				count--;
				if ( count <= 0 )
				{
					delayExit = 0.5f;
				}
				else
				{
					// For example, picks 2 and rounds 3 means two distinct picks per round, three
					// times, with the picked set emptied between rounds.
					elementCount = elementCountFixed;
					excludedElements.Clear();
				}
			}

			UpdateHint( Rank, mode, elementCount, count );

			jetCountdown.SetNumber( count );
		}

		private void LockAllSlots( bool isLock )
		{
			if ( isLock )
			{
				var slots = Stage.Current.Board.Slots;
				for ( int i = 0; i < slots.Length; i++ )
				{
					// Blocks that are already unselectable are skipped, so a repeat lock adds no
					// duplicates and an unlock never enables blocks this skill did not disable.
					if ( slots[i] == null ||
							slots[i].isLocked ||
							slots[i].block == null ||
							slots[i].block.CanSelect == false ||
							slots[i].block.CanDrag == false ||
							slots[i].block.IsLocked )
						continue;

					slots[i].block.CanSelect = false;
					affectedSlots.Add( slots[i] );
				}
			}
			else
			{
				for ( int i = 0; i < affectedSlots.Count; i++ )
					affectedSlots[i].block.CanSelect = true;
				affectedSlots.Clear();
			}
		}

		private void SelectSlot( Slot slot )
		{
			GameObject blockMarkVfxObj = ObjectPool.Instance.SpawnObject( blockMarkVfx, slot.Position, null, null );

			blockMarkVfxObj.particleSystem.Play();
			blockMarkVfxList.Add( blockMarkVfxObj );
		}

		private void ClearElements()
		{
			// Rebuilt from scratch each round, so only the current round's picks are collected.
			toClearBlocks.Clear();

			Slot[] slots = Stage.Current.Board.Slots;
			bool triggerSkill = false;

			for ( int i = 0; i < slots.Length; ++i )
			{
				Slot slot = slots[i];
				if ( slot == null || slot.block == null )
					continue;

				var block = slot.block;

				// Each block is checked against every picked Id2; break stops the search after the
				// first match, so a block is added at most once.
				for ( int j = 0; j < excludedElements.Count; j++ )
				{
					if ( block.Id2 == excludedElements[j] )
					{
						// Bombs, non-detonatable bombs, NULL-type and locked blocks are left on
						// the board even if their Id2 was picked.
						if ( BombHelper.IsBomb( block.Type ) ||
								BombHelper.IsNonDetonateableBomb( block.Type ) ||
								block.Type == BlockType.NULL ||
								block.IsLocked )
							continue;

						toClearBlocks.Add( block );
						PlayBlockVisual( Rank, block );
						triggerSkill = true;
						break;
					}
				}
			}

			if ( triggerSkill == true )
			{
				// Two sound events are fired at offsets of 0, 0.1, 0.2 and 0.4 seconds, only when
				// at least one block was collected.
				AudioUtils.FireCustomEvent( "SkillSlash01" );
				AudioUtils.FireCustomEvent( "CactusShoot00" );
				AudioUtils.FireCustomEvent( "SkillSlash01", 0.1f );
				AudioUtils.FireCustomEvent( "CactusShoot00", 0.1f );
				AudioUtils.FireCustomEvent( "SkillSlash01", 0.2f );
				AudioUtils.FireCustomEvent( "CactusShoot00", 0.2f );
				AudioUtils.FireCustomEvent( "SkillSlash01", 0.4f );
				AudioUtils.FireCustomEvent( "CactusShoot00", 0.4f );
			}
		}

		private void ClearCollectedBlocks()
		{
			// Hero blocks go into this single group and are removed by one BlockRemover; other
			// blocks are removed immediately below.
			Group overall = new Group();
			overall.id = BlockId.NULL;
			overall.blocks = new List<BlockInfo>(1);

			for ( int i = 0; i < toClearBlocks.Count; i++ )
			{
				Block block = toClearBlocks[i];

				if ( block.Type == BlockType.BTY_HERO )
				{
					Slot slot = block.Slot;

					if ( slot != null)
					{
						// A random clear priority is set and the slot locked while the hero block
						// waits for the remover.
						block.ClearPriority = Stage.Current.Rand.RangeInt( 2, 100000 );
						overall.blocks.Add( new BlockInfo( slot, 0f ) );
						slot.isLocked = true;
					}
				}
				else
				{
					Group group = new Group();

					// OnRemoved is called once, then once per streak bonus step. For example, a
					// MatchStreakBonus of 2 calls OnRemovedMatchStreak with streak 0 and 1 before
					// the block is freed.
					block.OnRemoved( group, 1, 0 );

					int streak = 0;
					while ( streak < block.MatchStreakBonus )
					{
						block.OnRemovedMatchStreak( group, 1, streak );
						streak++;
					}

					Stage.Current.Board.FreeBlock( block );
				}
			}

			// The remover is created and added even when no hero block was collected.
			BlockRemover remover = CreateRemover( overall );
			Stage.Current.Board.AddBlockRemover( remover );

			if ( toClearBlocks.Count > 0 )
			{
				AudioUtils.FireCustomEvent( "SuperBlockAttackHit" );
				AudioUtils.FireCustomEvent( "BlockChargeSnipe" );
			}

			toClearBlocks.Clear();
		}

		/// <summary>
		/// Wraps one group in a BlockRemover with the NO_SORT and NO_WAIT options.
		/// </summary>
		private BlockRemover CreateRemover( Group group )
		{
			List<Group> groups = new List<Group>();
			groups.Add( group );

			BlockRemover remover = new BlockRemover();
			remover.Initialize( groups, false, 0, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT );

			return remover;
		}
		
		private void InitialTextObjects()
		{
			// Built once per skill instance and reused by later activations.
			if( jetCountdown != null )
				return;
			
			jetCountdown = ((GameObject)UnityEngine.Object.Instantiate( Resources.Load<GameObject>( "UI/Stage/GraphicNumber" ) ) ).GetComponent< UIGraphicNumber >();
			jetCountdown.name = "jetCount";
			
			// The caption is parented to jetCountdown.
			CreateTextMeshShadow( "skillText", jetCountdown.transform, new Vector3( 110, -35, 0 ), TextAnchor.UpperRight, 30, (eLocalizationId)8047 );
			
			// The countdown is placed under the stage timer on the HUD.
			jetCountdown.transform.parent = Hud.Instance.stageTimer.transform;
			jetCountdown.transform.localPosition = new Vector3( 15, 10, UIDepthDefinition.SkillScreenVfx );
			jetCountdown.transform.localScale = new Vector3( 1, 1, 1 );
			
			jetCountdown.SetNumberType( UIGraphicNumber.NumberType.Load, false );
			jetCountdown._alignment = TextAlignment.Left;
			jetCountdown.SetNumber(count);
			jetCountdown.SetColor( jetCountdownColor );
			
			// The background is a copy of the HUD dark field, tinted with the HSL colour of the
			// owner hero's element type.
			StageHero hero = CharacterPool.Instance.GetHeroTemplate( SkillOwnerBlockId, CharacterRole.Main ); 
			ex3DSprite jetCountBg;
			jetCountBg = (ex3DSprite)UnityEngine.Object.Instantiate( Hud.Instance.darkField );
			jetCountBg.name = "skillTimerBg";
			jetCountBg.textureInfo = Hud.Instance.iconTreasureBox.atlas.GetTextureInfoByName( "ribbon_Gray" );
			jetCountBg.spriteType = exSpriteType.Sliced;
			jetCountBg.width = 300;
			jetCountBg.height = 170;
			jetCountBg.shader = Shader.Find( "ex2D/Alpha Blended HSL" );
			jetCountBg.color = ElementColor.GetHSLColor( hero.ElementType );
			jetCountBg.gameObject.SetActive( true );
			
			jetCountBg.transform.parent = jetCountdown.transform;
			jetCountBg.transform.localPosition = new Vector3( 50, -50, 2 );
			jetCountBg.transform.localScale = new Vector3( 1.2f, 1.2f, 1 );
			
			// Stays hidden until ActivateFunction shows it.
			jetCountdown.gameObject.SetActive( false );
		}
	}
}
