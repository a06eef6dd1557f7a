using System;
using System.Collections.Generic;
using TelreVo;
using UnityEngine;

/// <summary>
/// Manages target for targeted spells.
/// </summary>
public class TargetingManager
{
	/// <summary>
	/// Maximum candidates of islands. Should be large enough to accomodate rainbow.
	/// </summary>
	private const int Size = 10;

	/// <summary>
	/// List of islands.
	/// </summary>
	private List<Island> blockIsland = new List<Island>(Size);

	/// <summary>
	/// A list of game stage characters that were candidates
	/// </summary>
	private List<StageCharacter> FixedTargets = new List<StageCharacter>(1);

	/// <summary>
	/// Setup.
	/// Should be called once during level start.
	/// </summary>
	public void Initialize()
	{
		Reset ();
		FixedTargets.Clear ();
		// FindMonsters returns this list itself when slot 0 is set, so it must always hold exactly
		// one entry; null in slot 0 means no fixed target.
		FixedTargets.Add (null);	// objects in First index will be regarded FixedTarget.
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// Each island is cleared before the list is dropped so no slot or monster references
		// survive into the next round.
		for( int i=0; i<blockIsland.Count; ++i )
			blockIsland[i].Clear();

		blockIsland.Clear ();
	}

	/// <summary>
	/// Sets the fixed target.
	/// </summary>
	/// <param name="target">Target.</param>
	public void SetFixedTarget( StageCharacter target )
	{
		// Callers of FindMonsters get this same list back, so changing slot 0 also changes any
		// list already handed out.
		FixedTargets [0] = target;
	}

	/// <summary>
	/// Gets the fixed target.
	/// </summary>
	public StageCharacter GetFixedTarget()
	{
		return FixedTargets [0];
	}

	/// <summary>
	/// Gets all the monsters.
	/// </summary>
	/// <returns>All monsters.</returns>
	public List<StageCharacter> AllMonsters()
	{
		List<StageCharacter> monsters = new List<StageCharacter>();
		for( int i=0; i<Stage.Current.Monsters.Count; ++i )
		{
			StageMonster monster = Stage.Current.Monsters[i];
			if( monster.IsDead || monster.IsCollected )
				continue;

			monsters.Add( monster );
		}

		return monsters;
	}

	/// <summary>
	/// Find located monsters for the given holy blow coordinate.
	/// </summary>
	/// <returns>The holy blow monsters.</returns>
	public List<StageCharacter> FindMonsters( HexCoord hc )
	{
		// If it has fixed target, do NOT attack to the monster.
		if( FixedTargets [0] != null )
			return FixedTargets;

		// Collect hits
		for( int i=0; i<blockIsland.Count; ++i )
		{
			// The first island that holds the coordinate wins; its monster list is returned
			// directly, not copied.
			if( blockIsland[i].Contains(hc) )
				return blockIsland[i].monsters;
		}

		// Null means the coordinate is in no locked island and there is no fixed target.
		return null;
	}

	/// <summary>
	/// Return the monsters of a randomly chosen island.
	/// </summary>
	/// <returns>The random monsters.</returns>
	public List<StageCharacter> FindRandomMonsters()
	{
		// Throws when no island is locked, because Range(0,0) returns 0 and index 0 is out of
		// range.
		return blockIsland[UnityEngine.Random.Range(0,blockIsland.Count)].monsters;
	}

	public List<StageFriendPic> FindMultiplayerFriends( HexCoord hc )
	{
		List<StageFriendPic> slotList = new List<StageFriendPic>();
		StageFriendPic picSlot = Stage.Current.GetMultiplayerFriendPicBySlot(hc.q,hc.r);
		if( picSlot != null )
			slotList.Add( picSlot );
		return slotList;
	}
	/// <summary>
	/// Release enemy with corresponding group.
	/// </summary>
	/// <param name="group">Group.</param>
	public void ReleaseEnemyInGroup( Group group )
	{
		// Only the first neighbouring island is touched; a group next to two islands is removed
		// from the first one found.
		var island = FindConnectedIsland (group);
		if (island != null)
			island.Remove (group);
	}

	/// <summary>
	/// Lock group candidates with given group.
	/// In order to keep integrity of synergy/bitchslap job,
	/// the string should be removed manually be ReleaseEnemyInGroup.
	/// </summary>
	/// <param name="group">Group.</param>
	public void LockEnemyInGroup( Group group )
	{
		var island = FindConnectedIsland (group);
		if (island == null)
		{
			// A group with no neighbouring island starts a new one, so islands grow by adjacency
			// as groups are locked.
			island = new Island ();
			blockIsland.Add (island);
		}

		island.AddGroup (group);
	}

	/// <summary>
	/// Finds the island neighbouring the given group.
	/// </summary>
	/// <returns>The connected island, or null.</returns>
	/// <param name="group">Group.</param>
	private Island FindConnectedIsland( Group group )
	{
		for( int i=0; i<blockIsland.Count; ++i )
		{
			if( blockIsland[i].IsNeighbour(group) )
				return blockIsland[i];
		}

		return null;
	}

	/// <summary>
	/// An island class for find and effects on targeting system.
	/// By perform Synergy or BitchSlap on a group, it and all related groups have to destroyed.
	/// Island object is where groups are destroyed under synergy/bitchslap.
	/// </summary>
	class Island
	{
		/// <summary>
		/// List of monsters located in this island.
		/// </summary>
		public List<StageCharacter> monsters;

		/// <summary>
		/// All slots defined in game for island.
		/// </summary>
		public Slot[][] slots;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Island()
		{
			// Slots are indexed [r][q], so hc.r must be below MaxRows and hc.q below Columns.
			slots = new Slot[HexUtils.MaxRows][];
			for (int r = 0; r < HexUtils.MaxRows; r++)
				slots [r] = new Slot[HexUtils.Columns];

			monsters = new List<StageCharacter>();
		}

		/// <summary>
		/// Clear all stored data.
		/// </summary>
		public void Clear()
		{
			for (int r = 0; r < HexUtils.MaxRows; r++)
				for (int c = 0; c < HexUtils.Columns; c++)
					slots [r] [c] = null;

			monsters.Clear ();
		}

		/// <summary>
		/// Check if this island contains the given HexCoord.
		/// </summary>
		/// <returns><c>true</c> if this instance contains the specified hc; otherwise, <c>false</c>.</returns>
		/// <param name="hc">Hc.</param>
		public bool Contains( HexCoord hc )
		{
			// Indexes by [r][q] with no bounds check; a coordinate outside the grid throws.
			return slots[hc.r][hc.q] != null;
		}

		/// <summary>
		/// Remove entry related on the given group.
		/// </summary>
		/// <param name="group">Group.</param>
		public int Remove( Group group )
		{
			int releaseCount = 0;
			for (int b = 0; b < group.blocks.Count; b++) {
				var block = group.blocks [b].block;
				// Blocks that are gone or have left their slot are skipped, so their slots stay
				// marked in the island.
				if (null == block || block.Slot == null)
					continue;

				// check slots candidate release?
				if (slots [block.Slot.hc.r] [block.Slot.hc.q] != null) {
					releaseCount++;
					slots [block.Slot.hc.r] [block.Slot.hc.q] = null;
				}

				if (block.Characters != null) {
					for (int k = 0; k < block.Characters.Count; ++k)
						monsters.Remove (block.Characters[k]);
				}
			}

			// The count of slots actually freed; slots that were never marked are not counted.
			return releaseCount;
		}

		/// <summary>
		/// Adds the group to be candidate to be destroyed.
		/// </summary>
		/// <param name="group">Group.</param>
		public void AddGroup( Group group )
		{
			Stage stage = Stage.Current;
			for( int index = 0; index<group.blocks.Count; index++ )
			{
				var holder = group.blocks[ index ];
				// A slot already marked is skipped, so a monster on it is not targeted again.
				if( slots[holder.hc.r][holder.hc.q] != null ) // slot is already in the candidate
					continue;

				if( null == holder.block )
					continue;

				slots[holder.hc.r][holder.hc.q] = holder.block.Slot;

				var monster = stage.Logic.FindMonsterByHexCoord( holder.hc ) as StageCharacter;
				// A monster is only added once, and only if it can take damage and is not
				// collected; OnTargeted fires once per island.
				if( null != monster && monster.TakeDamageEnabled && !monster.IsCollected && !monsters.Contains(monster) )
				{
					monster.OnTargeted();
					monsters.Add( monster );
				}

				StageFriendPic picSlot = stage.GetMultiplayerFriendPicBySlot(holder.hc.q, holder.hc.r);
				if( null != picSlot && picSlot.NeedRescue )
					picSlot.OnTargeted();
			}
		}

		/// <summary>
		/// Determines whether this instance is neighbour with the specified group.
		/// </summary>
		/// <returns><c>true</c> if this instance is neighbour with the specified group; otherwise, <c>false</c>.</returns>
		/// <param name="group">Group.</param>
		public bool IsNeighbour( Group group )
		{
			for (int index = 0; index < group.blocks.Count; index++) {
				var holder = group.blocks [index];
				if (Contains(holder.hc))
					return true; // this group overlaps the island
				// Six neighbours per hex; neighbours off the board have no slot and are skipped
				// before indexing.
				for (int n = 0; n < HexUtils.MaxNeighbours; n++) { // for all neighbours
					HexCoord hc = HexUtils.GetNeighbour( holder.hc.q, holder.hc.r, n );
					Slot slot = TelreVo.Stage.Current.Board.GetSlot (hc);
					if (slot == null)
						continue;

					// Matches slots next to the group; overlapping slots are checked above.
					if (slots [hc.r] [hc.q] != null)
						return true; // this group is in the island
				}
			}

			return false;
		}
	}
}
