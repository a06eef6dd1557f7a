/*
 * A load bomb that does not blast its area but, when removed, gives each qualifying neighbour a
 * match-streak bonus, then plays a buildup sound and shakes; on release it detonates only at its
 * own slot. Initialize zeroes the detonator radius and turns matching off, and the bonus size
 * comes from GetLoadAmount by block Id.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class LoadBombBlock : BombBlock
	{
		public LoadBombBlock() : base(BlockType.BTY_LOAD_BOMB) { }
		
		public override void Initialize(BlockId id, BlockProperties props)
		{
			base.Initialize (id, props);
			
			Detonator.radius = 0;
			IsMatchingEnabled = false;
		}

		public override void OnRemoved (Group group, int blockIndex, int subBlockIndex)
		{
			AddBonusToSlots ();
			
			AudioUtils.FireCustomEvent("BombBuildup");
			EnableShake(true, 15f);
		}

		/// <summary>
		/// A neighbour qualifies only when its slot exists and is unlocked, and it holds an element
		/// block or a BTY_CHANGE_TO_MYBLOCK block that can detonate and is in place; off-board
		/// coordinates give a null slot and are rejected here.
		/// </summary>
		protected bool CanApplyMatchStreak(Slot slot)
		{
			if( null == slot || slot.isLocked )
				return false;
			
			Block block = slot.block;
			
			if(null == block )
				return false;

			if (!StageLogic.IsElementBlockId (block.Id) && block.Type != BlockType.BTY_CHANGE_TO_MYBLOCK) {
				return false;
			}
			
			if(!block.CanDetonate)
				return false;
			
			if(!block.IsInPlace)
				return false;
			
			return true;
		}

		public override void OnRelease ()
		{
			Detonator.Detonate (Slot, 0f);
		}

		private void AddBonusToSlots( )
		{
			// Visits the six hex neighbours of this bomb's slot.
			for( int i = 0; i < 6; ++i )
			{
				HexCoord hc = HexUtils.GetNeighbour( Slot.hc, i );
				
				Slot slot = Stage.Current.Board.GetSlot( hc );
				if (!CanApplyMatchStreak (slot)) {
					continue;
				}
				slot.block.AddMatchStreakBonus( GetLoadAmount( ), true, true );
			}
		}

		/// <summary>
		/// 블록 Type 별 로드 양 다름. 
		/// </summary>
		/// <returns>The load amount.</returns>
		int GetLoadAmount( ) {
			switch (Id) {
			case BlockId.BBS_LOAD_BOMB:
				return (int)GameDefinitions.DEF_BLOCK_LOAD_BOMB_LOAD_AMT;
				
			case BlockId.BBS_LOAD_SUPER_BOMB:
				return (int)GameDefinitions.DEF_BLOCK_LOAD_SUPER_BOMB_LOAD_AMT;
				
			case BlockId.BBS_LOAD_ULTRA_BOMB:
				return (int)GameDefinitions.DEF_BLOCK_LOAD_ULTRA_BOMB_LOAD_AMT;
				
			case BlockId.BBS_LOAD_MIRACLE_BOMB:
				return (int)GameDefinitions.DEF_BLOCK_LOAD_MIRACLE_BOMB_LOAD_AMT;
				
			case BlockId.BBS_LOAD_LEGEND_BOMB:
				return (int)GameDefinitions.DEF_BLOCK_LOAD_LEGEND_BOMB_LOAD_AMT;

			// Any other Id yields 0, so neighbours are still visited but get a zero bonus.
			default:
				return 0;
			}
		}
	}
}
