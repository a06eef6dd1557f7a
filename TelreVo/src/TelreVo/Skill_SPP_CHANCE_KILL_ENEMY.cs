/*
 * Gives each of up to count living monsters, in random order, a percentage chance to be killed
 * outright. ActivateFunction collects the monsters, shuffles their indices into generated, darkens
 * the background and schedules the first pick. TickFunction then alternates between marking and
 * freezing a target and, 2.2 seconds later, rolling for the kill and unfreezing it. After the last
 * roll the skill exits half a second later, and Deactivate restores the white tint.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Game.Shared;


namespace TelreVo
{
	public class Skill_SPP_CHANCE_KILL_ENEMY : Skill
	{
		private float chancePercent;

		private int count;

		private int completeCount;

		private StageMonster targetMonster;

		private float delayToExit;

		private DamageMetadata meta;

		private List<StageMonster> toDamage = new List<StageMonster>();
		private List<int> generated = new List<int>();

		private const float DelayBetweenBlocks = 1.5f;
		private float delayTimer = DelayBetweenBlocks;
		 public Skill_SPP_CHANCE_KILL_ENEMY(SkillProperties props, int level) : base(props, level)
		{
		}

		private static readonly UnityEngine.Color dark = new Color(0.1f, 0.1f, 0.1f, 1.0f);
		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);

			if (this.delayToExit > 0.0f)
			{
				delayToExit -= dt;
				if (delayToExit <= 0.0f)
				{
					Deactivate();
				}
				return;
			}

			if (delayTimer > 0.0f)
			{
				delayTimer -= dt;
				return;
			}

			// First half of a step: choose and freeze the target and show its marker with the
			// owner's face.
			if (null == targetMonster)
			{
				var idx = this.generated[this.completeCount];
				this.targetMonster = this.toDamage[idx];
				this.targetMonster.Freeze(true);

				var fxObj = PlayTargetVisual(Rank, this.targetMonster);
				var icon = fxObj.GetComponent<UICharacterIcon>();
				icon.sprite.sprite = SkillOwner.face.sprite;

				delayTimer = 2.2f;
			}
			else
			{
				var l = GameData.Instance.Localization;

				// Range yields 0 to 99; with chancePercent 30, rolls 0 through 30 pass. A passing
				// roll still fails if the monster does not accept damage.
				int per = UnityEngine.Random.Range(0, 100);
				bool success = per <= this.chancePercent;
				if (success)
				{
					success = this.targetMonster.TryEnableTakeDamage();
				}
				if (success)
				{
					// Deals damage equal to the monster's current health, tagged with this
					// activation's metadata.
					this.targetMonster.OnDamage(null, this.targetMonster.Health, Vector3.zero, meta);
					Hud.Instance.SpawnFloatingText(l.Get(eLocalizationId.SKILL_CHANCE_KILL_SUCCESS_ALERT), this.targetMonster.Position, Color.yellow, 1f);
				}
				else
				{
					Hud.Instance.SpawnFloatingText(l.Get(eLocalizationId.SKILL_CHANCE_KILL_FAIL_ALERT), this.targetMonster.Position, Color.yellow, 1f);
					AudioUtils.FireCustomEvent("ShieldHit");
				}
				this.targetMonster.Freeze(false);
				this.targetMonster = null;

				delayTimer = DelayBetweenBlocks;
				completeCount++;
				if (this.completeCount >= this.generated.Count)
				{
					delayToExit = 0.5f;
				}
			}
		}

		private void RemoveScreenVfx()
		{
			// Does nothing when no screen effect is active.
			if (null == this.ActiveScreenVfx)
			{
				return;
			}
			ObjectPool.Instance.ReleaseObject(this.ActiveScreenVfx);
			this.ActiveScreenVfx = null;
		}
		protected override void ActivateFunction()
		{
			toDamage.Clear();
			generated.Clear();

			base.ActivateFunction();
			meta = new DamageMetadata
			{
				Id = Guid.NewGuid().ToString(),
				Source = DamageSource.SKILL
			};

			this.chancePercent = GetParam(Rank, 0).GetInt();
			this.count = GetParam(Rank, 1).GetInt();

			for (int i = 0; i < Stage.Current.Monsters.Count; i++)
			{
				var m = Stage.Current.Monsters[i];
				if (m.IsDead)
				{
					continue;
				}

				this.toDamage.Add(m);
				// Takes the first count living monsters in stage order.
				if (this.toDamage.Count >= this.count)
				{
					break;
				}
			}

			if (this.toDamage.Count == 0)
			{
				this.delayToExit = 0.5f;
				return;
			}
			System.Random generator = new System.Random();
			int index;
			for (int i = 0; i < this.toDamage.Count; i++)
			{
				// Draws again until it finds an index not yet used, so generated ends as a
				// permutation of 0 to toDamage.Count - 1.
				do
				{
					index = generator.Next(0, this.toDamage.Count);
				} while (generated.Exists(val => val == index));

				this.generated.Add(index);
			}

			TintBackground(dark);
			Hud.Instance.darkField.gameObject.SetActive(false);

			this.completeCount = 0;
			// The first pick comes one second after activation; later picks wait 1.5 seconds after
			// each roll.
			delayTimer = DelayBetweenBlocks - 0.5f;
			delayToExit = 0.0f;
		}

		protected override void Deactivate()
		{
			TintBackground(Color.white);
			base.Deactivate();
		}
	}
}
