/*
 * Turns up to a rank-set number of random board blocks into hero blocks with the skill owner's id,
 * one at a time over about three seconds. ActivateFunction gathers eligible blocks, turns off
 * board matching and removers, raises the chosen blocks forward and fills toConvert. TickFunction
 * walks toConvert with completeCount, giving each block a character fall visual first and, after
 * DelayForVfx, replacing or reloading it as the owner's hero. When every entry has been handled,
 * delayToExit waits half a second, releases the marks and calls Deactivate. Deactivate switches
 * matching and removers back on and lowers the raised blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using TelreVo.Game.Shared;


namespace TelreVo
{
	public class Skill_SPP_BLOCK_CHOOSE_MYBLOCK : Skill
	{
		public Skill_SPP_BLOCK_CHOOSE_MYBLOCK( SkillProperties props, int level ) : base(props, level)
		{
			blockMarkVfx = Resources.Load<GameObject>("Skills/Visual/SBS_SKILL00_CHAR_FOOD_HERO_052_BLOCK_RANK1");
		}

		private int count = 0;

		/// <summary>
		/// Index into toConvert of the next block to handle.
		/// </summary>
		private int completeCount;
		private float delayTimer;
		private float delayToExit;
		
		/// <summary>
		/// Both delays are overwritten in ActivateFunction from the number of chosen blocks.
		/// </summary>
		private float DelayBetweenBlocks = 0.5f;
		private float DelayForVfx = 0.3f;
		
		private bool begin;
		/// <summary>
		/// Alternates per valid block: the first tick plays the fall visual, the next one converts
		/// the block.
		/// </summary>
		private bool waitForVfx;

		private GameObject blockMarkVfx;
		private List<Block> toConvert = new List<Block>();
		/// <summary>
		/// Hero blocks allocated in place of freed ones, kept so Deactivate can lower them as well.
		/// </summary>
		private List<Block> newBlocks = new List<Block>();
		private List<GameObject> blockMarkVfxList = new List<GameObject>();

		public override void TickFunction( float dt )
		{
			base.TickFunction( dt );
			
			// The exit phase is checked first, so no further block is indexed once the last one is
			// done.
			if( delayToExit > 0f )
			{
				delayToExit -= dt;
				
				if( delayToExit <= 0f )
				{
					for ( int i = 0; i < blockMarkVfxList.Count; i++ )
						ObjectPool.Instance.ReleaseObject( blockMarkVfxList[i] );
					blockMarkVfxList.Clear();

					Deactivate();
				}
				
				return;
			}
			
			if( delayTimer > 0f )
			{
				delayTimer -= dt;
				return;
			}
			
			if( toConvert.Count == 0 )     
			{
				this.Deactivate();         //  We're finished.
				return;
			}
			
			// This is set before the branch; the fall-visual step overwrites it with DelayForVfx,
			// and the conversion step keeps it.
			delayTimer = DelayBetweenBlocks;
			
			Block block = toConvert[completeCount];
			
			// CanChange is re-checked because the board may have changed since activation. A
			// skipped block costs no delay, so the next tick moves straight on.
			if( block == null ||  CanChange( block ) == false )
			{
				completeCount++;
				delayTimer = 0f;

				if( toConvert.Count <= completeCount )
					delayToExit = 0.5f;
				
				return;
			}
			
			// The owner's first hero template supplies both the fall visual and the data reloaded
			// into existing hero blocks.
			StageCharacter hero = CharacterPool.Instance.heroTemplates[ SkillOwnerBlockId ][0];
			
			if ( waitForVfx == false )
			{
				waitForVfx = true;
				
				PlayCharFallVisual( hero, block.Position, Rank );
				delayTimer = DelayForVfx;
			}
			else
			{
                AudioUtils.FireCustomEvent("BlockCombo");
				waitForVfx = false;
				GameObject blockMarkVfxObj = ObjectPool.Instance.SpawnObject( blockMarkVfx, block.Position, null, null );
				blockMarkVfxObj.transform.parent = block.transform;
				blockMarkVfxObj.particleSystem.Play();
				blockMarkVfxList.Add( blockMarkVfxObj );
							
				HeroBlock heroBlock = block as HeroBlock; 
				if ( heroBlock == null )
				{
					Slot slot = block.Slot;
					Vector3 position = block.Position;
					
					BlockPool.Instance.Free( block );
					
					// The stored position still has the forward offset from activation, so the new
					// hero block also appears raised.
					var newBlock = BlockPool.Instance.Allocate( BlockType.BTY_HERO, SkillOwnerBlockId, position, null, true, slot );
					slot.block = newBlock;
					newBlock.ConnectionLayer = (int)ConnectionLayer.Above;
                    newBlock.wasSkillModified = true;

					newBlocks.Add( newBlock );
				}
				else
				{
					// An existing hero block keeps its object but is reloaded with the owner's
					// character data and switched to the owner's id.
					heroBlock.Hero.Load( hero.characterId, hero.level, hero.skillLevel, hero.isBoss, hero.role, SkillOwnerBlockId );
					heroBlock.ChangeTo( SkillOwnerBlockId, heroBlock.Props );
                    heroBlock.wasSkillModified = true;
                }
				
				completeCount++;

				if( toConvert.Count <= completeCount )
					delayToExit = 0.5f;
			}
		}
		
		private bool CanChange( Block block )
		{
			if ( null == block )
				return false;
			
			if ( block.CanDetonate == false )
				return false;
		
			if ( block.IsMatchingEnabled == false )
				return false;
			
			if ( block.IsLocked )
				return false;
			
			if ( block.IsInPlace == false )
				return false;
			
			// Bomb blocks are never converted.
			BombBlockBase bombBlock = block as BombBlockBase; 

			if ( bombBlock != null )
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Linear scan; a slot with a stage element on its coordinate is not a candidate.
		/// </summary>
		private bool ContainsStageElement( HexCoord hc )
		{
			for( int i = 0; i < Stage.Current.Elements.Count; ++i )
			{
				StageElement element = Stage.Current.Elements[i];
				if( element.Hc == hc )
					return true;
			}
			
			return false;
		}
		
		private BlockRemover CreateRemover( Group group )
		{
			List<Group> groups = new List<Group>();
			groups.Add( group );

			BlockRemover remover = new BlockRemover();
			remover.Initialize( groups, false, 0, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT );

			return remover;
		}

		
		protected override void ActivateFunction()
		{
			toConvert.Clear();
			blockMarkVfxList.Clear();

			base.ActivateFunction();
			// Only parameter 1, the number of blocks to convert, is read.
			count = GetParam( Rank, 1 ).GetInt();
			
			List<Block> blocks = new List<Block>();
			
			for( int i = 0; i < Stage.Current.Board.Slots.Length; ++i )
			{
				Slot slot = Stage.Current.Board.Slots[i];
				if ( null == slot || slot.isLocked )
					continue;
				
				if( ContainsStageElement( slot.hc ) )
					continue;
				
				Block block = slot.block;
				if( CanChange( block ) == false )
					continue;
				
				// Blocks that already carry the owner's id are not candidates.
				if( block.Id == SkillOwnerBlockId )
					continue;
				
				blocks.Add( block );
			}
			
			// Matching and removers stay off until Deactivate turns them back on.
			Stage.Current.Board.MatchingEnabled = false;
			Stage.Current.Board.EnableRemovers = false;
			
			// Draws candidates at random without replacement until count is reached. For example,
			// 10 candidates and count 3 give 3 distinct blocks; at least one is taken whenever any
			// candidate exists.
			for( int i = blocks.Count - 1; i >= 0; --i )
			{
				int index = UnityEngine.Random.Range( 0, blocks.Count );
				
				Block block = blocks[ index ];
				blocks.RemoveAt( index );
				
				block.Position += Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				block.ConnectionLayer = (int)ConnectionLayer.Above;
				toConvert.Add( block );
				
				if( toConvert.Count >= count )
					break;
			}
			
			completeCount = 0;
			delayToExit = 0f;
			waitForVfx = false;
			
			// Spreads the work over about 3 seconds. With 4 blocks both delays are 0.375, so each
			// block takes 0.75 seconds across its two ticks, 3 in total.
			DelayBetweenBlocks = ( toConvert.Count == 0 ? 0f : 3f / toConvert.Count ) / 2f;
			DelayForVfx = DelayBetweenBlocks;
			
			delayTimer = DelayBetweenBlocks;
		}
		
		protected override void Deactivate()
		{
			Stage.Current.Board.MatchingEnabled = true;
			Stage.Current.Board.EnableRemovers = true;
			
			for( int i = 0; i < toConvert.Count; ++i )
			{
				Block block = toConvert[i];
				if( block == null )
					continue;
				
				// Undoes the forward offset and layer change made at activation.
				block.Position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				block.ConnectionLayer = (int)ConnectionLayer.Below;
			}
			
			toConvert.Clear();
			
			for( int i = 0; i < newBlocks.Count; ++i )
			{
				Block block = newBlocks[i];
				if( block == null )
					continue;
				
				// New hero blocks were allocated at the raised position, so the same offset is
				// removed here.
				block.Position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				block.ConnectionLayer = (int)ConnectionLayer.Below;
			}
			
			newBlocks.Clear();
			
			base.Deactivate();
		}
	}
}
