/*
 * Deals percentage damage to the monsters with the most health, one every half second in random
 * order, with input disabled throughout. ActivateFunction sorts a copy of the monster list by
 * health, keeps up to count of them and shuffles their indices into generated. TickFunction hits
 * the next monster as the owner's hero, shakes the camera and spawns fall and hit effects scaled
 * by rank. Deactivate turns input back on.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
	public class Skill_SPP_CHAR_DMG : Skill
	{
		private float dmgPercent;

		private int count;

		private int completeCount;

		private int rank;

		private float delayToExit;

		private DamageMetadata meta;

		public List<StageMonster> toDamage = new List<StageMonster>();

		public List<int> generated = new List<int>();

		private const float DelayBetweenBlocks = 0.5f;

		private float delayTimer = DelayBetweenBlocks;
		 public Skill_SPP_CHAR_DMG(SkillProperties props, int level) : base(props, level)
		{
		}

		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);
			// Stops here if the base tick left the skill inactive.
			if(!IsActive)
			{
				return;
			}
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
			delayTimer = DelayBetweenBlocks;

			var idx = this.generated[this.completeCount];
			var m = this.toDamage[idx];
			var hero = CharacterPool.Instance.heroTemplates[SkillOwnerBlockId][0];
			// Example: Health 400, HealthPercent 0.5 and dmgPercent 0.3 give (400 / 0.5) * 0.3 =
			// 240 damage.
			m.OnDamage(hero, (m.Health / m.HealthPercent) * this.dmgPercent, m.transform.position, meta);
			
			BoardVfx.Instance.cameraShake.Shake(50, 0.5f);

			var vfx = PlayCharFallVisual(hero, m.transform.position, rank);
			var skillVfx = vfx.GetComponent<SkillVfx>();
			var tween = skillVfx.vfxParticle.GetComponent<ParticleScaler>();
			// The pooled effect gets a ParticleScaler only the first time; later uses find the
			// existing one.
			if (null == tween)
			{
				tween = skillVfx.vfxParticle.gameObject.AddComponent<ParticleScaler>();
				tween.particleSystems = skillVfx.vfxParticle.GetComponentsInChildren<ParticleSystem>();
			}
			// Width grows with rank: rank 1 gives 1, rank 3 gives 2.
			tween.transform.localScale = new Vector3((rank + 1) / 2f, 1.0f, 1.0f);

			completeCount++;

			PlayTargetVisual(rank, m);
			// Rank 1 spawns one hit effect and rank 3 spawns five, each up to 100 units off the
			// monster in x and y.
			var bloodVfxCount = (rank * 2) - 1;
			var pos = m.Position;
			pos.z = UIDepthDefinition.SkillScreenVfx;
			for (int i = 0; i < bloodVfxCount; i++)
			{
				var offsetX = UnityEngine.Random.Range(-100.0f, 100.0f);
				var offsetY = UnityEngine.Random.Range(-100.0f, 100.0f);

				Vector3 hitPos = pos + new Vector3(offsetX, offsetY);
				ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxHitMid, hitPos);
			}

			if (completeCount >= this.generated.Count)
			{
				delayToExit = DelayBetweenBlocks;
			}
		}

		protected override void ActivateFunction()
		{
			base.ActivateFunction();
			InputManager.Instance.Enabled = false;
			meta = new DamageMetadata
			{
				Id = Guid.NewGuid().ToString(),
				Source = DamageSource.SKILL,
				AttackGroup = new Group()
			};
			this.toDamage.Clear();
			this.generated.Clear();

			this.rank = Rank;
			this.count = GetParam(this.rank, 0).GetInt();
			// A parameter of 30 becomes 0.3.
			this.dmgPercent = GetParam(this.rank, 1).GetInt() / 100.0f;
			var monsters = new List<StageMonster>(Stage.Current.Monsters);
			// Highest health first; the difference is cast to int before comparing.
			monsters.Sort((m1, m2) => (int)(m2.Health - m1.Health));
			for (int i = 0; i < monsters.Count; i++)
			{
				var m = monsters[i];
				if (m.IsDead && m.IsCollected)
				{
					continue;
				}
				this.toDamage.Add(m);
				this.count--;
				if (this.count <= 0)
				{
					break;
				}
			}
			if(this.toDamage.Count == 0)
			{
				this.delayToExit = DelayBetweenBlocks;
				return;
			}
			System.Random generator = new System.Random();
			int index;
			for (int i = 0; i < this.toDamage.Count; i++)
			{
				do
				{
					index = generator.Next(0, this.toDamage.Count);
				} while (generated.Exists(val => val == index));

				this.generated.Add(index);
			}

			this.completeCount = 0;
			delayToExit = 0.0f;
		}

		protected override void Deactivate()
		{
			InputManager.Instance.Enabled = true;
			base.Deactivate();
		}
	}

	
}
