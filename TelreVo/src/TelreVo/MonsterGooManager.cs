/*
 * Clusters block groups on the board into MonsterGoo objects tied to a monster hovering over them,
 * and rebuilds that binding every tick. Initialize subscribes to the stage logic's group-removed
 * event and enables the manager, while Shutdown unsubscribes and resets, so the two calls must be
 * paired. While enabled, each Tick first ticks every goo and then runs a rebuild pass. In that
 * pass every goo is opened with BeginAddGroups, fed the board groups and the groups of recently
 * started removers, closed with EndAddGroups, and dropped if it is left empty. When a group leaves
 * play, the first goo connected to it is shut down and discarded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo {
	/// <summary>
	/// Manages binding (cluster) of monster and block group.
	/// </summary>
	public class MonsterGooManager {
		/// <summary>
		/// Live clusters. AddGroup creates a goo when a group with a monster over it touches no
		/// existing goo; a goo is dropped when it is empty or when a connected group is removed.
		/// </summary>
		private List<MonsterGoo> goos = new List<MonsterGoo> ();

		public bool IsEnable { get; private set; }

		public void Initialize() {
			Stage.Current.Logic.GroupRemovedEvent += this.OnGroupRemoved;
			Enable (true);
		}

		public void Shutdown() {
			Stage.Current.Logic.GroupRemovedEvent -= this.OnGroupRemoved;
			Reset ();
		}

		public void Reset() {
			for (int i = 0; i < goos.Count; ++i) {
				MonsterGoo goo = goos [i];
				goo.Reset ();
			}
			goos.Clear ();
		}

		/// <summary>
		/// Disabling also resets, which resets and discards every goo. After re-enabling, the list
		/// starts empty and is refilled on the next Tick.
		/// </summary>
		public void Enable( bool enable ) {
			IsEnable = enable;
			if( !IsEnable ) {
				Reset ();
			}
		}

		public void Tick( float dt ) {
			if( !IsEnable )
				return;

			UpdateGoo( dt );
		}

		private void UpdateGoo( float dt ) {
			for (int i = 0; i < goos.Count; ++i) {
				MonsterGoo goo = goos [i];
				goo.Tick (dt);
			}

			RefreshGoo ();
		}

		/// <summary>
		/// The begin/add/end calls bracket one full pass, so each goo receives all of this tick's
		/// groups together. Empty goos are removed only after EndAddGroups, and landing animations
		/// are updated for every goo before any trigger is cleared.
		/// </summary>
		private void RefreshGoo() {
			BeginAddGroups ();
			AddGroups ();
			EndAddGroups ();

			// Remove empty goo.
			goos.RemoveAll (g => g.IsEmpty);

			for (int i = 0; i < goos.Count; ++i) {
				MonsterGoo goo = goos [i];
				goo.UpdateMonsterLandingAnim ();
			}

			for (int i = 0; i < goos.Count; ++i) {
				MonsterGoo goo = goos [i];
				goo.ClearMonsterLandingAnimTrigger ();
			}
		}

		private void BeginAddGroups() {
			for (int i = 0; i < goos.Count; ++i) {
				MonsterGoo goo = goos [i];
				goo.BeginAddGroups ();
			}
		}

		private void EndAddGroups() {
			for (int i = 0; i < goos.Count; ++i) {
				MonsterGoo goo = goos [i];
				goo.EndAddGroups ();
			}
		}

		private void AddGroups() {
			Stage stage = Stage.Current;
			Board board = stage.Board;

			var groups = board.BoardGroups;
			for (int i = 0; i < groups.Count; ++i) {
				Group group = groups [i];
				AddGroup (group);
			}

			// A remover's groups count only while its activeTimer is below 0.5. For example, a
			// remover at 0.3 still feeds its groups in, and one at 0.6 does not.
			if (board.removerList.dragGroupRemover != null) {
				if (board.removerList.dragGroupRemover.activeTimer < 0.5f) {
					AddRemoverGroups (board.removerList.dragGroupRemover);
				}
			}

			var removers = board.removerList.removers;
			for (int i = 0; i < removers.Count; ++i) {
				BlockRemover remover = removers [i];
				if (remover.activeTimer < 0.5f) {
					AddRemoverGroups (remover);
				}
			}
		}

		private void AddRemoverGroups(BlockRemover remover) {
			for (int g = 0; g < remover.groups.Count; ++g) {
				AddGroup (remover.groups [g]);
			}
		}

		/// <summary>
		/// A group with no monster over it can only join goos that are connected to a jet. A group
		/// with a monster joins the first connected goo, or else seeds a new goo initialized with
		/// that monster.
		/// </summary>
		private void AddGroup(Group group) {
			if (group == null || group.blocks.Count == 0)
				return;

			StageMonster monster = null;

			if (!HasMonster (group, out monster)) {
				AddNoMonsterGroup (group);
				return;
			}

			MonsterGoo goo = FindConnectedGoo (group);

			if (goo == null) {
				goo = new MonsterGoo ();
				goo.Initialize (monster);
				goos.Add (goo);
			}

			goo.AddGroup (group);
		}

		/// <summary>
		/// Returns true on every path, including empty groups and groups with no connected goo.
		/// Only the first connected goo is shut down and removed.
		/// </summary>
		private bool OnGroupRemoved( Group group ) {
			if( group.blocks.Count == 0 )
				return true;

			MonsterGoo goo = FindConnectedGoo (group);
			if (goo == null)
				return true;

			goo.Shutdown ();
			goos.Remove (goo);

			return true;
		}

		private MonsterGoo FindConnectedGoo( Group group ) {
			for (int i = 0; i < goos.Count; ++i) {
				if (goos [i].IsConnected (group))
					return goos [i];
			}
			return null;
		}

		/// <summary>
		/// Check if the block group has a monster in any block.
		/// </summary>
		/// <returns><c>true</c> if the group has a monster, <c>false</c> otherwise.</returns>
		/// <param name="group">Group.</param>
		private bool HasMonster(Group group, out StageMonster monster) {
			// Scans monsters in stage order and skips bosses and any monster not Idle or
			// DeadToCollect. The first remaining monster whose radius around its hex covers any
			// block of the group is returned.
			monster = null;

			List<BlockInfo> blocks = group.blocks;
			List<StageMonster> monsters = Stage.Current.Monsters;

			for (int i = 0; i < monsters.Count; ++i) {
				monster = monsters[i];

				// Only check monsters in air.
				if (monster.state != StageMonster.State.Idle &&
				    monster.state != StageMonster.State.DeadToCollect) {
					continue;
				}

				// We do NOT support Boss monster.
				if (monster.isBoss)
					continue;

				HexCoord monsterHexCoord = HexUtils.WorldToHex (monster.Position);

				for (int j = 0; j < blocks.Count; ++j) {
					BlockInfo info = blocks [j];

					if (HexUtils.IsInRadius (monsterHexCoord, monster.Radius, info.hc))
						return true;
				}
			}

			return false;
		}

		private void AddNoMonsterGroup( Group group ) {
			// Groups smaller than the valid match count for their id are ignored. A qualifying
			// group is added to every goo connected to a jet, so one group can join several goos.
			if (group.blocks.Count < Stage.Current.Logic.ValidMatchCountForId (group.id))
				return;

			for (int i = 0; i < goos.Count; ++i) {
				MonsterGoo goo = goos [i];
				if (goo.IsConnectedToJet (group)) {
					goo.AddGroup (group);
				}
			}
		}

	}

}
