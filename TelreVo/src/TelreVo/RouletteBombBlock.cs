/*
 * Roulette bomb that cycles through the stage's drop block colors and then detonates on the chosen
 * one. Initialize picks a random starting color. Tick counts down a six-second spin, calling
 * UpdateRoulette to change color at gaps that keep growing, then flashes the matching board blocks
 * and, after 0.75 s more, releases itself. Dragging the bomb into a swap stops the countdown and
 * lets each swap advance the color instead. When it is freed during play, SpawnBombs turns
 * matching blocks into ordinary bombs and removes them as one group.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class RouletteBombBlock : BombBlockBase
	{
		/// <summary>
		/// Length in seconds of the automatic spin before the final flash.
		/// </summary>
		static float SpinDuration = 6f;

		[Serializable]
		public class RouletteBeltSprite
		{
			public SpriteRenderer belt;
			public Sprite[] beltSprites;
		}
        public RouletteBeltSprite[] belts;
        /// <summary>
        /// The drop block id the bomb currently targets. Each color change updates it, and OnFree
        /// uses it.
        /// </summary>
        public BlockId DetonationBlockId{ get; set; }
        public SpriteRenderer ring;
        public Sprite[] ringSprites;
        public RouletteBeltSprite selectedBelt;

        

        /// <summary>
        /// Gap until the next automatic color change. It grows as the spin runs down.
        /// </summary>
        float timeBetweenSwaps;
		float swapTimer;
		float detonationTimer;
        int currentIndex;
        bool finalFlash;
        /// <summary>
        /// Set by the first OnSwap of a drag. While set, Tick stops counting down.
        /// </summary>
        bool isSwap;

        //BLOCK INTERFACE======================================================================BLOCK INTERFACE===
        public RouletteBombBlock() : base(BlockType.BTY_ROULETTE_BOMB) { }

		protected override void Awake()
		{
			base.Awake ();

            Detonator = new RouletteBombDetonator();
        }

		public override void Initialize( BlockId id, BlockProperties prop )
		{
			base.Initialize (id, prop);

            InitializeBombVisual(id);

            IsMatchingEnabled = true;
			// The detonation pattern comes from the bomb's id, so each roulette tier keeps its own
			// shape.
			Detonator.pattern = BombHelper.GetPattern( id );

			swapTimer = 0f;
			detonationTimer = SpinDuration;

            Stage stage = Stage.Current;
            StageLogic logic = stage.Logic;
            // The starting color is a random index into the stage's drop blocks, and ChangeColor
            // advances from that index.
            currentIndex = stage.Rand.RangeInt(0, logic.DropBlocks.Count);
            DetonationBlockId = logic.DropBlocks[ currentIndex ].Id;
            sprite.color = GameConfig.Instance.GetBlockIdColor(DetonationBlockId);
            

            finalFlash = false;
            isSwap = false;
            ring.gameObject.SetActive(false);
		}

		protected void InitializeBombVisual( BlockId id )
		{
			int spriteIndex = GetSpriteResourceIndex (id);
            
			if (spriteIndex >= 0) 
			{
				sprite.gameObject.SetActive (false);
				// The old sprite is hidden before the field is switched to the tier's sprite, so
				// only one bomb sprite stays visible.
				sprite = bombs[spriteIndex];
				sprite.gameObject.SetActive (true);
                  // The belt is chosen by the same index as the bomb sprite.
                  selectedBelt = belts[spriteIndex];
			}
		}
        //for presents that have a roulette bomb.  
        public void SetSprites(BlockId id)
        {
            // Unlike InitializeBombVisual, this only swaps the references and does not turn sprite
            // objects on or off.
            int spriteIndex = GetSpriteResourceIndex(id);

            if (spriteIndex >= 0)
            {
                sprite = bombs[spriteIndex];
                selectedBelt = belts[spriteIndex];
            }
        }

        public int GetSpriteResourceIndex( BlockId id )
		{
			switch( id )
            {
				case BlockId.BBS_ROULETTE_BOMB: return 0;
				case BlockId.BBS_ROULETTE_CROSS_BOMB: return 1;
				case BlockId.BBS_ROULETTE_SUPER_BOMB: return 2;
				case BlockId.BBS_ROULETTE_ULTRA_BOMB: return 3;
				case BlockId.BBS_ROULETTE_LEGEND_BOMB: return 4;
			}
			// Ids that are not roulette tiers return -1, which makes both sprite setters leave
			// things unchanged.
			return -1;
		}

        public override void OnRelease ()
        {
            // Detonation goes through the detonator with the pattern set in Initialize.
            Detonator.Detonate( Slot, 1.5f );
            AudioUtils.FireCustomEvent( "BombBuildup" );
            BoardVfx.Instance.cameraShake.Shake( 20f, 1f );
        }

		public override void Tick( float dt )
		{
			base.Tick ( dt );

            // Once the timer has reached zero and the release step has run, later ticks do
            // nothing.
            if ( detonationTimer <= 0 ) 
				return;
            
            if ( isSwap )
                return;

			if (Stage.Current.PlayTimer.IsPaused) 
				return;


			detonationTimer -= dt;

			if ( detonationTimer <= 0 ) 
			{
				detonationTimer = 0f;

                // The first time the timer runs out, matching blocks flash three times and a 0.75
                // s grace period starts. The second time, the bomb releases.
                if (!finalFlash)
                {
                    finalFlash = true;
                    HighlightBoard(DetonationBlockId, 3);

                    detonationTimer = 0.75f;
                    return;
                }
				
                Board board = Stage.Current.Board;
				// If the bomb is being dragged, ending the drag is used instead of releasing it
				// directly.
				if ( board.IsDragBlock( this ) ) 
				{
					board.EndDragInput ();
				} 
                else 
				{
					OnRelease ();
				}
            }
            else if(!finalFlash)
            {
                UpdateRoulette(dt);
            }
        }

        void UpdateRoulette(float dt)
        {
            swapTimer -= dt;

            if ( swapTimer > 0 ) 
				return;

			// The gap grows with spin progress. At a 6 s timer, t is 0 and the gap is 0.1 s. At 3
			// s, t is 0.5 and the gap is 0.6 s. Near 0, the gap reaches 2.1 s.
			float t = 1f - (detonationTimer / SpinDuration);
			t = Mathf.Clamp01( t );
			timeBetweenSwaps = t * t * 2f + 0.1f;
			// The gap is added rather than assigned, so any overshoot from a long frame carries
			// into the next gap.
			swapTimer += timeBetweenSwaps;

			ChangeColor();
		}

        public override void OnSwap()
        {
            // Only swaps made while this bomb is in the board's drag group change its color.
            if ( !Stage.Current.Board.dragGroup.ContainsBlock( this ) )
                return;

			if (!isSwap) 
			{
				isSwap = true;
                ring.gameObject.SetActive(true);
			} 

			ChangeColor ();
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
			// The loop starting at index 1 relies on the bomb being the group's first entry.
			base.OnRemoved (group, blockIndex, subBlockIndex);

            //bomb glow effect on all blocks that aren't this bomb. 
            for (int i = 1; i < group.blocks.Count; i++)
            {
                // Only live, unlocked blocks in the blast group get the glow and shake.
                if (group.blocks[i].block != null && group.blocks[i].block.gameObject != null && !group.blocks[i].block.IsLocked )
                {
                    group.blocks[i].block.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, group.blocks[i].block.Position + Vector3.forward * UIDepthDefinition.BombGlow);
                    group.blocks[i].block.BombGlow.transform.parent = group.blocks[i].block.sprite.transform;
                    group.blocks[i].block.EnableShake(true, 5f, -1f);
                }
            }

            Transform splode = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, Position).transform;
            // The explosion effect scales with the blast radius: radius 1 gives scale 1, and
            // radius 3 gives 1 + 2 × 0.75 = 2.5.
            splode.localScale = Vector3.one * ( 1 + ( Detonator.radius - 1 ) * .75f);
        }

        public override void OnFree()
        {
            base.OnFree ();

            // Follow-up bombs are spawned only while the stage is in play.
            if ( Stage.Current.State == StageState.Play )
            {
                SpawnBombs(DetonationBlockId);
            }
        }
        
	    //ROULETTE INTERFACE================================================================================
        void ChangeColor()
        {
            List<BlockDesc> blocks = Stage.Current.Logic.DropBlocks;
            
			// The index wraps to 0 after the last drop block.
			if( ++currentIndex >= blocks.Count )
				currentIndex = 0;
			
			DetonationBlockId = blocks[ currentIndex ].Id;
            
			// The belt and ring sprites are picked with the same index, taken from the target
			// color.
			selectedBelt.belt.sprite = selectedBelt.beltSprites[BlockIdToBeltIndex(DetonationBlockId)];
            ring.sprite = ringSprites[BlockIdToBeltIndex(DetonationBlockId)];
			HighlightBoard(DetonationBlockId);
        }

        void HighlightBoard(BlockId id, int count = 1)
        {
            Board board = Stage.Current.Board;
			for (int i=0; i<board.activeSlots.Count; ++i)
			{
				Slot slot = board.activeSlots[i];
				if (slot.block != null && slot.block.Id == id)
				{
					slot.block.AdditiveFlash( Color.white, 0.25f, true, count );
                    slot.block.EnableShake( true, 2, 0.25f );
				}
			}
        }

		int BlockIdToBeltIndex( BlockId id )
		{
			switch( id )
            {
				case BlockId.BBS_FIRE: return 0;
				case BlockId.BBS_TREE: return 1;
				case BlockId.BBS_WATER: return 2;
				case BlockId.BBS_DARK: return 3;
				case BlockId.BBS_LIGHT: return 4;
								
				case BlockId.BBS_LOCK: return 5;

			}
			// Ids without a case, including any other drop block color, fall back to index 0, the
			// fire sprite.
			return 0;
		}
        

		void SpawnBombs( BlockId detonationId )
		{
            List<Group> groups = new List<Group>();
            Group group = new Group();
            group.id = 0;
            group.blocks = new List<BlockInfo>(15);

			Board board = Stage.Current.Board;
            StageLogic logic = Stage.Current.Logic;
			Slot[] slots = board.Slots;
            BlockId regularBombId = GetRegularBombId( Id );

            for (int i = 0; i < slots.Length; ++i)
            {
				Slot slot = slots[i];
                // A slot qualifies only if it is locked and holds an unlocked block whose id
                // matches the detonation color.
                if (slot == null || !slot.isLocked || slot.block == null || slot.block.Id != detonationId || slot.block.IsLocked )
                    continue;

                logic.SpawnBomb(BlockType.BTY_BOMB, regularBombId, slot);
				// After a bomb spawns in a slot, the slot is locked and its block is blocked from
				// selecting, dragging, dropping and swapping until it is removed.
				slot.isLocked = true;
				slot.block.CanSelect = false;
                slot.block.CanDrag = false;
                slot.block.CanDrop = false;
                slot.block.CanSwap = false;

                // Every qualifying slot goes into one group with zero delay, so all of them are
                // removed in the same pass.
                group.blocks.Add(new BlockInfo(slot, 0f));
			}
			groups.Add( group );
			// With no matching blocks, no remover is added.
			if (group.blocks.Count == 0)
				return;
            BlockRemover blockRemover = new BlockRemover();
            blockRemover.Initialize(groups, true, 1f, BlockRemover.Options.NONE);
            board.AddBlockRemover( blockRemover );
		}

        BlockId GetRegularBombId( BlockId rouletteId )
        {
			switch( rouletteId )
            {
				case BlockId.BBS_ROULETTE_BOMB: return BlockId.BBS_BOMB;
				case BlockId.BBS_ROULETTE_CROSS_BOMB: return BlockId.BBS_CROSS_BOMB;
				case BlockId.BBS_ROULETTE_SUPER_BOMB: return BlockId.BBS_SUPER_BOMB;
				case BlockId.BBS_ROULETTE_ULTRA_BOMB: return BlockId.BBS_ULTRA_BOMB;
				case BlockId.BBS_ROULETTE_LEGEND_BOMB: return BlockId.BBS_LEGEND_BOMB;
			}
            // Ids that are not roulette tiers map to the basic bomb.
            return BlockId.BBS_BOMB;
        }
	}
}
