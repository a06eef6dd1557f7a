/*
 * Picks one block, preferring the skill owner's hero blocks, grows its hero and has it break the
 * surrounding blocks step by step while absorbing their attack power. ActivateFunction stops block
 * falling and chooses the block. It then builds pendingRemove with the chosen slot first and one
 * group per neighbour step up to radius, locking those slots and raising their blocks, and scales
 * the hero's extra attack power by multiplier. The BeginBreakSequence coroutine hands the groups
 * to the board one at a time as BlockRemovers, with a squash animation and a growing face, and
 * sets done at the end. TickFunction sees done and calls Deactivate, which unlocks any groups
 * still pending and turns falling back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TelreVo.Game.Shared;


namespace TelreVo 
{
	public class Skill_SPP_BLOCK_GROW : Skill
	{
		public Skill_SPP_BLOCK_GROW( SkillProperties props, int level ) : base(props, level) 
		{
			// Overwritten from the rank parameters in ActivateFunction.
			radius = 1;

			pendingRemove = new List<Group>();
			done = false;
		}
		
		public override void TickFunction( float dt )
		{
			base.TickFunction( dt );

			if( done )
			{
				Deactivate();
			}
		}

		private System.Collections.IEnumerator BeginBreakSequence()
		{
			selectedHero.face.color = Color.gray;

			float scale = 1.0f;
			// Groups are taken first-in first-out, so the chosen block's own slot is removed
			// before any neighbours.
			while( pendingRemove.Count > 0 )
			{
				// If the skill is deactivated mid-sequence, the loop stops and the untaken groups
				// stay in pendingRemove for Deactivate to unlock.
				if ( SkillState == Skill.State.Deactivate )
					break;

				AudioUtils.FireCustomEvent( "SuperBlockBreak" );

				Group group = pendingRemove[ 0 ];
				pendingRemove.RemoveAt( 0 );
				
				BlockRemover remover = CreateRemover( group );
				Stage.Current.Board.AddBlockRemover( remover );
				
				BoardVfx.Instance.cameraShake.Shake( 5, 0.5f );

				GameObject vfx = PlaySourceVisual( Rank, selectedHero );
				// scale grows by 1.8 per group, so the face goes 1, 2.8, 4.6 and the visual 0.2,
				// 0.56, 0.92.
				vfx.transform.localScale = Vector3.one * scale * 0.2f;
				selectedHero.face.transform.localScale = Vector3.one * scale;
				selectedHero.face.color = Color.gray;

				float time = 0f;
				float duration = 0.3f;
				Vector3 startScale = selectedHero.face.transform.localScale;
				// Squash to 1.2 times as wide and 0.8 times as tall, then Lerp eases back to
				// startScale over 0.3 seconds.
				Vector3 endScale = new Vector3( startScale.x * 1.2f, startScale.y * 0.8f, 1.0f );

				while( time < duration )
				{
					if ( SkillState == Skill.State.Deactivate )
						break;
					selectedHero.face.transform.localScale = Vector3.Lerp( endScale, startScale, time / duration );

					yield return new WaitForEndOfFrame();

					time += Time.deltaTime;
				}

				selectedHero.face.transform.localScale = startScale;

				scale += 1.8f;

				if ( SkillState != Skill.State.Deactivate )
					yield return new WaitForSeconds( 0.8f );
			}

			// Once every group is removed, the hero stops waiting to grow and gains knockback;
			// done is set half a second later.
			selectedHero.PreserveScale = true;

			selectedHero.GrowWait = false;
			selectedHero.HasKnockback = true;

			yield return new WaitForSeconds( 0.5f );

			done = true;
		}

		protected override void Deactivate()
		{
			// Only groups still pending are touched; groups already handed to a remover were taken
			// out of the list.
			for( int i = 0; i < pendingRemove.Count; ++i )
			{
				for ( int j = 0; j < pendingRemove[ i ].blocks.Count; j++ )
				{
					BlockInfo info = pendingRemove[ i ].blocks[ j ];

					info.slot.isLocked = false;

					if ( info.slot.block != null )
					{
						Vector3 position = info.slot.block.Position;
						// Setting z to 0 undoes the forward raise applied in ActivateFunction.
						position.z = 0;
						info.slot.block.Position = position;
					}
				}
			}

			base.Deactivate();
			Stage.Current.Board.BlockFallingEnabled = true;

		}

		protected override void ActivateFunction()
		{
			done = false;

			base.ActivateFunction();

			radius = GetParam( Rank, 0 ).GetInt();
			multiplier = GetParam( Rank, 1 ).GetInt();

			// Falling stays off until Deactivate turns it back on.
			Stage.Current.Board.BlockFallingEnabled = false;

			List<Block> blockHeros = new List<Block>();
			List<Block> blockNormal = new List<Block>();
			List<Block> others = new List<Block>();

			// Usable blocks are sorted into the owner's hero blocks, the owner's other blocks, and
			// everything else.
			for (int q = 0; q < HexUtils.Columns; q++)
			for (int r = 0; r < HexUtils.NumRows(q); r++)
			{
				if (isUsable(q, r))
				{
					Slot slot = Stage.Current.Board.GetSlot(q, r);
					if (SkillOwnerBlockId == slot.block.Id)
					{
						if (slot.block.Type == BlockType.BTY_HERO)
						{
							blockHeros.Add(slot.block);
						}
						else
						{
							blockNormal.Add(slot.block);
						}
					}
					else
					{
						others.Add(slot.block);
					}
				}
			}

			// The candidate list falls back in that order; with no usable block at all the skill
			// ends at once.
			if (blockHeros.Count == 0)
			{
				if (blockNormal.Count == 0)
				{
					if (others.Count == 0)
					{
						Deactivate();
						return;
					}
					else
					{
						blockHeros = others;
					}
				}
				else
				{
					blockHeros = blockNormal;
				}
			}

			System.Random random = new System.Random();
			int index = random.Next(0, blockHeros.Count);

			selectedBlock = blockHeros[index];

			if (selectedBlock.Type == BlockType.BTY_HERO)
			{
				selectedHero = (selectedBlock as HeroBlock).Hero;
			}
			else
			{
				// A non-hero block gets a newly allocated hero, placed 10 units in front of the
				// block and tied to it through ParentBlock.
				selectedHero = CharacterPool.Instance.AllocateHero(selectedBlock.Id, CharacterRole.Main);
				selectedHero.Position = selectedBlock.Position - Vector3.forward * 10;
				selectedHero.ParentBlock = selectedBlock;
			}

			neighbours.Clear();

			// neighbours[i - 1] holds the coordinates GetNeighbours returns for step i, filtered
			// by isUsable at this moment.
			for (int i = 1; i <= radius; i++)
			{
				toCleanup = HexUtils.GetNeighbours(selectedHero.ParentBlock.Slot.hc, i, true);
				toCleanup.RemoveAll(hc => { return !isUsable(hc.q, hc.r); });
				neighbours.Add(toCleanup);
			}

			selectedHero.GrowWait = true;
			
			selectedHero.ParentBlock.Position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
			selectedHero.ParentBlock.SetConnections( 0 );
			
			groups.Clear();
			pendingRemove.Clear ();

			group = new Group ();
			group.id = BlockId.NULL;
			group.blocks = new List<BlockInfo> (1);
			
			// The chosen block's slot is grouped first, so its ChooseTargets result is the target
			// list every neighbour group shares.
			AddToGroup( group, selectedHero.ParentBlock.Slot.hc );
			pendingRemove.Add ( group );

			group.ChooseTargets ();

			List<StageCharacter> targets = group.Targets;
			// Only a newly allocated hero is sent to attack and added to the stage heroes.
			if (selectedBlock.Type != BlockType.BTY_HERO)
			{
				selectedHero.Attack ( targets, group, false );
				Stage.Current.Heroes.Add ( selectedHero );
			}

			for (int i = 0; i < radius; i++)
			{
				group = new Group ();
				group.id = BlockId.NULL;
				group.blocks = new List<BlockInfo> (neighbours [i].Count);
				group.Targets = targets;

				neighbours [i].ForEach (n => {

					// AddToGroup locks and adds usable slots; if it fails, the coordinate adds no
					// power and is not raised.
					if (!AddToGroup (group, n)) 
					{
						return;
					}

					var block = Stage.Current.Board.GetSlot(n).block;
					var heroBlock = block as HeroBlock;

					if (null != block)
					{
						if (null != heroBlock)
						{
							// Add attack power of source, to selected hero
							if (null != group.Targets && group.Targets.Count > 0)
							{
								StageCharacter target = group.Targets[0];

								if (null != selectedHero &&
									null != heroBlock &&
									null != heroBlock.Hero &&
									null != target)
								{
									// Each neighbouring hero block adds its own attack power
									// against the first target.
									selectedHero.AdditionalAttackPower += heroBlock.Hero.CalculateAttackPower( target );
								}
							}
						
							// Calculate addition attack power of the blocks
							if ( block.MatchStreakBonus > 0 && group.Targets.Count > 0 )
							{
								var target = group.Targets[0];

								if ( null != selectedHero && null != block && null != target )
								{
									StageHero templateBlock = CharacterPool.Instance.GetHeroTemplate( block.Id, CharacterRole.Sub );
									if (null != templateBlock && null != heroBlock)
									{
										// The streak bonus is added too. For example, a template
										// power of 50 with a streak of 2 adds 100, and the streak
										// is then cleared so it is not counted again.
										selectedHero.AdditionalAttackPower += templateBlock.CalculateAttackPower( target ) * heroBlock.MatchStreakBonus;
										heroBlock.ClearMatchStreakBonus();
									}
								}
							}
							// End of Calculating addition attack power of the blocks
						}
						
						if (null != heroBlock)
						{
							// Absorbed hero blocks are kept from attacking themselves.
							heroBlock.EnableAttack = false;
						}
						
						if (null != block)
						{
							block.Position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
							block.SetConnections( 0 );
						}
					}
				}
				);
				
				pendingRemove.Add ( group );
			}

			// The whole accumulated extra power is scaled. For example, 200 with multiplier 3
			// becomes 600.
			selectedHero.AdditionalAttackPower *= multiplier;
			selectedHero.additionalAttackAudio = "SuperBlockAttackHit";

			// The removal sequence runs as a coroutine while TickFunction polls done.
			JobManager.CreateAndStart (BeginBreakSequence ());

		}


		private BlockRemover CreateRemover( Group group )
		{
			List<Group> groups = new List<Group>();
			groups.Add( group );

			BlockRemover remover = new BlockRemover();
			remover.Initialize( groups, false, 0, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT );

			return remover;
		}

		/// <summary>
		/// Same block checks as AddToGroup, without any side effects.
		/// </summary>
		private bool isUsable( int q, int r )
		{
			var board = Stage.Current.Board;

			Slot slot = board.GetSlot( q, r );
			if ( null == slot || slot.isLocked )
				return false;
			
			Block block = slot.block;
			
			if ( null == block )
				return false;
			
			if ( block.CanDetonate == false )
				return false;

			if ( block.IsLocked )
				return false;

			if ( block.IsInPlace == false )
				return false;

			return true;
		}
		
		private bool AddToGroup( Group group, HexCoord hc )
		{
			int q = hc.q;
			int r = hc.r;
			Slot slot = Stage.Current.Board.GetSlot( q, r );
			if ( null == slot || slot.isLocked )
				return false;
			
			Block block = slot.block;
			
			if ( null == block )
				return false;
			
			if ( block.CanDetonate == false )
				return false;
			
			if ( block.IsLocked )
				return false;
			
			if ( block.IsInPlace == false )
				return false;

			SlotVisual slotVisual = slot.visual;
			// The slot visual is changed before the inactive-block check, so it also happens for
			// slots that end up rejected.
			slotVisual.Show( false, true );
			
			// A block whose game object is inactive is freed, and the slot is reset to empty and
			// unlocked instead of being grouped.
			if ( block.gameObject.activeSelf == false )
			{
				BlockPool.Instance.Free( block );
				slot.block = null;
				slot.MatchStreakBonus = 0;
				slot.isLocked = false;
				return false;
			}

			// A random clear priority is set, and the locked slot then waits for its group's
			// remover.
			slot.block.ClearPriority = Stage.Current.Rand.RangeInt( 2, 100000 );
			group.blocks.Add( new BlockInfo( slot, 0 ) );
			slot.isLocked = true;
			
			return true;
		}
		
		public AnimationCurve growthRate = CurveHelper.Instance.UIBounceBack;
		private StageHero selectedHero;
		private Block selectedBlock;
		
		private float growthCurrent;
		private Vector3 tmpScale;
		private int radius;
		private int multiplier;
		private List<HexCoord> toCleanup;
		/// <summary>
		/// One coordinate list per neighbour step; it is rebuilt on each activation.
		/// </summary>
		private List< List< HexCoord > > neighbours = new List< List< HexCoord > >();
		private List<Group> pendingRemove;
		private bool done;
		
		private Group group = new Group();
		private List<Group> groups = new List<Group> ();
	}
}
