/*
 * Block that turns into a random bomb when released. On the first release it hides itself, locks
 * its slot and creates a bomb picked from a fixed table. Tick keeps the block pulsing in scale.
 * Half a second after the bomb is created, Tick frees this block, places the bomb in the slot,
 * unlocks the slot and releases the bomb. The bombBlock field holds the waiting bomb and blocks a
 * second release while it exists.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class RandomBombBlock: Block 
	{
        class BombDef
        {
            public BlockType type;
            public BlockId id;

            public BombDef(BlockType type, BlockId id)
            {
                this.type = type;
                this.id = id;
            }
        }
        
        /// <summary>
        /// Table of bomb types and ids to pick from. The last entry is left out of the pick outside
        /// multiplayer.
        /// </summary>
        static BombDef[] bombDefs = new BombDef[]{
		    new BombDef(BlockType.BTY_BOMB, BlockId.BBS_BOMB),
		    new BombDef(BlockType.BTY_ROULETTE_BOMB, BlockId.BBS_ROULETTE_BOMB),
		    new BombDef(BlockType.BTY_VERTICAL_BOMB, BlockId.BBS_VERTICAL_BOMB),
		    new BombDef(BlockType.BTY_COIN_BOMB, BlockId.BBS_COIN_BOMB),
		    new BombDef(BlockType.BTY_LOAD_BOMB, BlockId.BBS_LOAD_BOMB),
		    new BombDef(BlockType.BTY_CROSS_BOMB, BlockId.BBS_CROSS_BOMB),
		    new BombDef(BlockType.BTY_ELIXIR_BOMB, BlockId.BBS_ELIXIR_BOMB),
		    new BombDef(BlockType.BTY_MYBLOCK_BOMB, BlockId.BBS_MYBLOCK_BOMB),
		    new BombDef(BlockType.BTY_RESCUE_BOMB, BlockId.BBS_RESCUE_BOMB),
		};

        static readonly Vector3 idleMinScale = new Vector3(0.85f, 0.85f, 1.0f);
        float idleTime;
		/// <summary>
		/// Time for one half of the idle pulse, from the smallest scale to full size.
		/// </summary>
		float idleDuration = 0.5f;
        /// <summary>
        /// Gives the pulse direction: 1 while growing, -1 while shrinking.
        /// </summary>
        int scaleDir = 1;
		
        Block bombBlock;
        float detonateTimer;


        public RandomBombBlock() : base(BlockType.BTY_RANDOM_BOMB)
		{
		}

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            IsMatchingEnabled = false;

            gameObject.SetActive(true);

            bombBlock = null;
            // Delay in seconds between spawning the bomb and handing it the slot.
            detonateTimer = 0.5f;
        }

        public override void OnRelease()
        {
            // Once a bomb is waiting, further releases are ignored so only one bomb is created.
            if (bombBlock != null) return;
            base.OnRelease();
            SpawnRandomBomb();
        }

		public override void Tick(float dt) 
		{
            base.Tick(dt);

            // Ping-pong timer: idleTime climbs to 0.5, turns back down to 0 and climbs again,
            // moving the scale between 0.85 and 1.
            idleTime += (dt * scaleDir);
            if (idleTime >= idleDuration) scaleDir = -1;
            if (idleTime <= 0) scaleDir = 1;

            transform.localScale = Vector3.Lerp(idleMinScale, Vector3.one, Mathf.Clamp01(idleTime / idleDuration));

            if (null == bombBlock)
                return;

            detonateTimer -= dt;
            if (detonateTimer > 0) return;

            // The slot is read into a local before this block frees itself, so the bomb can still
            // be placed into it.
            Slot slot = Slot;
            BlockPool.Instance.Free(this);
            slot.block = bombBlock;
            slot.block.Slot = slot;
            slot.isLocked = false;

            // Releasing the bomb right after placing it makes it go off in this block's place.
            bombBlock.OnRelease();
        }

        void SpawnRandomBomb()
        {
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDustGeneric, Position, null);
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombAppear, Position, null);

            Stage stage = Stage.Current;
            // Outside multiplayer the upper bound is one lower, which removes the last table
            // entry, the rescue bomb, from the pick.
            int defSize = stage.IsMultiplayer ? bombDefs.Length : bombDefs.Length - 1;
            int rndIndex = stage.Rand.RangeInt(0, defSize);
            BombDef def = bombDefs[rndIndex];

            gameObject.SetActive(false);
            // The slot stays locked while the bomb waits, and Tick unlocks it once the bomb is
            // placed.
            Slot.isLocked = true;
            
            bombBlock = stage.Logic.CreateBomb(def.type, def.id);
            bombBlock.Position = Position;
            // The new bomb cannot be selected during its wait.
            bombBlock.CanSelect = false;            
        }
	}
}
