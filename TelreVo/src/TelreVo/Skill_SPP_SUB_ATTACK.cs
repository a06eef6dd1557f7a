/*
 * Launches a set number of temporary sub heroes, one every 0.3 seconds, each attacking its own
 * copy of the same list of the highest-health monsters. Activation reads the sub count, the target
 * count and an attack multiplier from the rank parameters. It sorts and trims the targets and
 * creates one shared attack group. TickFunction advances every SubControl, drops finished ones,
 * spawns the next sub with a visual when the delay is over, and deactivates once all subs are
 * spawned and done. Each sub rises from the sub icon, joins the stage heroes and attacks, and is
 * done once its hero is no longer active.
 */
namespace TelreVo {
	using UnityEngine;
	using System.Collections.Generic;
	using TelreVo.Game.Shared;

	//< Skill ------------------------------------------------------------------------------------------------------------<//
	public class Skill_SPP_SUB_ATTACK : Skill {
		private const float delayPerSub = 0.3f;

		private int subCount = 0;
		private int targetCount = 0;
		private int multiplier = 0;

		/// <summary>
		/// Drives one sub hero through its states, with one Tick per skill tick.
		/// </summary>
		private class SubControl {
			private enum State {
				Spawn,
				Jump,
				Homing,
				HitTarget,
				Done
			}

			public StageHero hero;
			public List<StageCharacter> targetList;
			private Vector3 sourcePos;
			private Vector3 targetPos;
			private Vector3 sourceScale;
			private Vector3 targetScale;

			private float targetTime;
			private float targetDuration;
			private DamageMetadata meta;

			private Group group;

			private State state;

			public void Init(BlockId blockId, List<StageCharacter> targets, int multiplier, Group _group) {
				hero = CharacterPool.Instance.AllocateHero(blockId, CharacterRole.Sub);
				// Copied so that each sub works on its own list, separate from the skill's
				// targets.
				targetList = new List<StageCharacter>(targets);
				hero.Position = Hud.Instance.characterSubIcon.transform.position + Vector3.forward * UIDepthDefinition.SkillScreenVfx;
				// Scales the allocated hero's base multiplier; for example, a multiplier of 3
				// turns 1 into 3.
				hero.BaseAttackMultiplier *= multiplier;
				group = _group;
				state = State.Spawn;

				// A new Guid per sub gives each one its own damage metadata id.
				meta = new DamageMetadata() { Id = System.Guid.NewGuid().ToString(), Source = DamageSource.SKILL, AttackGroup = group };
			}

			public void Tick(float dt) {
				switch(state) {
				case State.Spawn:
					TickSpawn(dt);
					break;
				case State.Jump:
					TickJump(dt);
					break;
				case State.Homing:
					TickHoming(dt);
					break;
				case State.HitTarget:
					TickHitTarget(dt);
					break;
				}
			}

			/// <summary>
			/// Only prepares the jump and moves on: a 200 unit rise from the current position, with
			/// x and y scale doubled, over one second.
			/// </summary>
			private void TickSpawn(float dt) {
				state = State.Jump;
				sourcePos = targetPos = hero.Position;
				targetPos.y += 200f;
				sourceScale = targetScale = hero.transform.localScale;
				targetScale.x *= 2f;
				targetScale.y *= 2f;
				targetTime = 0f;
				targetDuration = 1f;
				AudioUtils.FireCustomEvent("TutorialCharFlies00");
			}

			private void TickJump(float dt) {
				// After the rise, the hero joins Stage.Current.Heroes and starts its attack on the
				// whole target list.
				if(TickMovement(dt)) {
					state = State.Homing;
					Stage.Current.Heroes.Add(hero);
					hero.SetAttackParameters(0f, 2f, 0, 0, null);
					hero.Attack(targetList, group, false);
					hero.additionalAttackAudio = "AttackCriticalHit";
				}
			}

			private void TickHoming(float dt) {
				// Homing ends once the hero is gone or inactive.
				if(hero == null || !hero.isActiveAndEnabled) state = State.Done;
			}

			private void TickHitTarget(float dt) {
				targetList[0].OnDamage(null, hero.CalculateAttackPower(targetList[0]), targetList[0].Position, meta);
				targetList.RemoveAt(0);
				if(targetList.Count > 0) {
					state = State.Homing;
					sourcePos = targetPos;
					targetPos = targetList[0].Position;
					targetTime = 0f;
					targetDuration = 0.5f;
				} else {
					GameObject.Destroy(hero.gameObject);
					state = State.Done;
				}
			}

			private bool TickMovement(float dt) {
				targetTime += dt;
				// Clamping makes the last step land exactly on the target. Example: dt 0.25 with a
				// duration of 1 gives coef 0.25, which means 50 units up and 1.25 times the scale.
				if(targetTime > targetDuration) targetTime = targetDuration;
				float coef = targetTime / targetDuration;
				hero.Position = Vector3.Lerp(sourcePos, targetPos, coef);
				hero.transform.localScale = Vector3.Lerp(sourceScale, targetScale, coef);
				// Turns the hero so its up axis points along the path.
				hero.transform.rotation = Quaternion.LookRotation(Vector3.forward, targetPos - sourcePos);
				return targetTime >= targetDuration;
			}

			public bool IsDone() { return state == State.Done; }
		}
		List<SubControl> subHeroes = new List<SubControl>();
		List<StageCharacter> targets = new List<StageCharacter>();
		
		public Skill_SPP_SUB_ATTACK (SkillProperties props, int level) : base (props, level) {
		}

		protected override void ActivateFunction () {
			base.ActivateFunction();
			subHeroes.Clear();
			targets.Clear();

			subCount = GetParam(Rank, 0).GetInt();
			targetCount = GetParam(Rank, 1).GetInt();
			multiplier = GetParam(Rank, 2).GetInt();

			attackGroup = new Group();
			attackGroup.AllowMultipleTargetAttack = true;
			attackGroup.isEnabled = true;

			for(int i = 0; i < Stage.Current.Monsters.Count; ++i) {
				targets.Add(Stage.Current.Monsters[i]);
			}
			// Sorts by descending health: comparing 500 with 300 returns -200, so the monster with
			// 500 comes first.
			targets.Sort((m1, m2) => (int)(m2.Health - m1.Health));
			
			if(targets.Count > targetCount) {
				targets.RemoveRange(targetCount, targets.Count - targetCount);
			}
			Hud.Instance.darkField.gameObject.SetActive(false);
			// The first sub appears after 0.3 seconds.
			delayTimer = delayPerSub;

			ActiveScreenVfx.transform.parent = Hud.Instance.myBlockGroup.transform;
			ActiveScreenVfx.transform.localPosition = Vector3.zero;
		}

		Group attackGroup;
		protected override void Deactivate () {
			// Disables the shared group and destroys any subs still in flight.
			if(attackGroup != null) attackGroup.isEnabled = false;
			for(int i = subHeroes.Count - 1; i >= 0; --i) {
				GameObject.Destroy(subHeroes[i].hero.gameObject);
			}
			subHeroes.Clear();
			base.Deactivate();
		}

		private float delayTimer = 0f;
		public override void TickFunction (float dt) {
			base.TickFunction(dt);
			// Runs backwards so RemoveAt does not skip a sub.
			for(int i = subHeroes.Count - 1; i >= 0; --i) {
				subHeroes[i].Tick(dt);
				if(subHeroes[i].IsDone()) subHeroes.RemoveAt(i);
			}
			// Once all subs are spawned, the skill waits until every sub has finished.
			if(subCount <= 0) {
				if(subHeroes.Count <= 0) Deactivate();
				return;
			}
			if(delayTimer > 0f) {
				delayTimer -= dt;
				return;
			}


			SubControl sub = new SubControl();
			sub.Init(SkillOwnerBlockId, targets, multiplier, attackGroup);
			subHeroes.Add(sub);
			GameObject visual = SpawnBlockVisual(Rank);
			visual.transform.parent = sub.hero.transform;
			visual.transform.localPosition = Vector3.zero;
			visual.transform.localRotation = Quaternion.identity;
			visual.transform.localScale = Vector3.one;
			subCount--;
			// Example: a subCount of 3 spawns subs at about 0.3, 0.6 and 0.9 seconds.
			delayTimer = delayPerSub;
		}
	}
}
