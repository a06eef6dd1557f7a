/*
 * Puts monsters to sleep for a number of MatchGroupsJet events. Activation visits the living
 * monsters in random order; it freezes each one it keeps, turns off its movement and skills,
 * attaches a visual and records a countdown in deactiveDur. Each MatchGroupsJet event lowers every
 * countdown and wakes the monsters that reach zero, and a killed monster is dropped from the list
 * at once. The event handlers are tied to construction and Shutdown rather than to each
 * activation.
 */
namespace TelreVo {
	using UnityEngine;
	using System.Collections.Generic;
	using TelreVo.Game.Shared;

	//< Skill ------------------------------------------------------------------------------------------------------------<//
	public class Skill_SPP_SLEEP : Skill {

		/// <summary>
		/// Turns per activation, read from the rank's first parameter and added to each affected
		/// monster's countdown.
		/// </summary>
		private int count = 0;
		private class DeactiveDuration {
			public StageMonster monster = null;
			public int count = 0;
			public GameObject vfx = null;
		}
		/// <summary>
		/// One entry per sleeping monster; ActivateFunction looks up existing entries, so a monster
		/// never gets two.
		/// </summary>
		private List<DeactiveDuration> deactiveDur = new List<DeactiveDuration>();

		public Skill_SPP_SLEEP (SkillProperties props, int level) : base (props, level) {
			Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;
			Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamaged;
		}

		public override void Shutdown() {
			base.Shutdown();
			Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
			Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
		}

		private void OnMatchGroupsJet(List<Group> groups) {
			// Runs backwards so RemoveAt does not skip the next entry. Example: a countdown of 2
			// wakes the monster on the second event.
			for(int i = deactiveDur.Count - 1; i >= 0; --i) {
				deactiveDur[i].count--;
				if(deactiveDur[i].count <= 0) {
					if(deactiveDur[i].monster != null && !deactiveDur[i].monster.IsDead) {
						deactiveDur[i].monster.Freeze(false);
						deactiveDur[i].monster.MovementDisabled = false;
						deactiveDur[i].monster.SetMovementActive(true);
						deactiveDur[i].monster.skillTrigger.SkillDisabled = false;
					}
					ObjectPool.Instance.ReleaseObject(deactiveDur[i].vfx);
					deactiveDur.RemoveAt(i);
				}
			}
		}

		private void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta) {
			// Only a hit that leaves health at or below zero ends sleep early, releasing the
			// visual that is parented to the monster.
			if(deactiveDur.Count == 0 || monster.Health > 0f) return;
			for(int i = deactiveDur.Count - 1; i>= 0; --i) {
				if(monster == deactiveDur[i].monster) {
					deactiveDur[i].monster.Freeze(false);
					deactiveDur[i].monster.MovementDisabled = false;
					deactiveDur[i].monster.skillTrigger.SkillDisabled = false;
					ObjectPool.Instance.ReleaseObject(deactiveDur[i].vfx);
					deactiveDur.RemoveAt(i);
				}
			}
		}

		public override void TickFunction (float dt) {
			base.TickFunction(dt);

			if(delayToExit > 0f) {
				delayToExit -= dt;
				if(delayToExit <= 0f) {
					Deactivate();
				}
				return;
			}
		}


		private float delayToExit = 0f;

		protected override void ActivateFunction () {
			base.ActivateFunction();
			count = GetParam(Rank, 0).GetInt();
			List<StageMonster> monsters = new List<StageMonster>(Stage.Current.Monsters);
			// Each pass takes a random monster from the copy and removes it, so every monster is
			// visited once in random order.
			for(int i = monsters.Count - 1; i >= 0; --i) {
				StageMonster sm = monsters[Random.Range(0, monsters.Count)];
				monsters.Remove(sm);
				if(sm.IsDead) continue;
				// Monsters for which TryEnableTakeDamage returns false stay awake.
				bool result = sm.TryEnableTakeDamage();
				if(!result) continue;
				DeactiveDuration dd = deactiveDur.Find(a => a.monster == sm);
				if(dd == null) {
					dd = new DeactiveDuration();
					sm.MovementDisabled = true;
					sm.SetMovementActive(false);
					sm.skillTrigger.SkillDisabled = true;
					sm.Freeze(true);
					dd.monster = sm;
					dd.vfx = PlayTargetVisual(Rank, sm);
					dd.vfx.transform.parent = sm.transform;
					dd.vfx.particleSystem.Play();
					deactiveDur.Add(dd);
				}
				// Casting again on a sleeping monster extends its sleep: a countdown of 2 plus a
				// count of 3 gives 5.
				dd.count += count;
			}
			AudioUtils.FireCustomEvent("SkillSleep");
			Hud.Instance.darkField.gameObject.SetActive(false);
			// Deactivate runs once TickFunction has counted this second down.
			delayToExit = 1f;
		}
	}
}
