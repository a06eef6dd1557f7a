/*
 * Adds stage time in proportion to how much health all monsters still have, fed in gradually.
 * Activate sums each monster's remaining health and derives its maximum, then sets refillAmount =
 * timer duration × rank percent × remaining/maximum. Tick adds a slice each frame until the amount
 * runs out, then releases the screen effect and deactivates after 0.5 s.
 */
using UnityEngine;
using System;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class Skill_SPP_TIME_ADD_ENEMY_REMAIN_HEALTH_PERCENT : Skill
	{
		float refillAmount = 0f;
		float actualRefillAmount = 0f;
		float delayToExit = 0f;
		readonly float refillSpeed = 0.5f;

		float screenVfxDelay = 1f;

		bool specialHandlingChecked = false;

		public Skill_SPP_TIME_ADD_ENEMY_REMAIN_HEALTH_PERCENT(SkillProperties props, int level) : base(props, level) {}

		/// <summary>
		/// Runs once per skill instance. For any owner hero other than the id checked below, it
		/// plays the reload visual of a fixed skill id.
		/// </summary>
		void SpecialHandling()
		{
			if(specialHandlingChecked == true)
				return;
			specialHandlingChecked = true;

			var m = CharacterPool.Instance.GetHeroTemplate(SkillOwnerBlockId, CharacterRole.Main);
			if(m.characterId.ToString() == "CBS_CHAR_FOOD_HERO_010") // pikon
			{
				return;
			}

			eSkillId skillId = (eSkillId)Enum.Parse(typeof(eSkillId), "SBS_SKILL00_CHAR_FOOD_HERO_010");

			SpecialReloadVisual(skillId);
		}

		public override void Tick(float dt)
		{
			base.Tick(dt);

			if(delayToExit > 0f)
			{
				delayToExit -= dt;
				if(delayToExit <= 0f)
				{
					Deactivate();
				}
				return;
			}

			if((ActiveScreenVfx != null) && (ActiveScreenVfx.particleSystem.isPlaying == false))
			{
				screenVfxDelay -= dt;
				if(screenVfxDelay <= 0f)
				{
					ActiveScreenVfx.SetActive(true);
					ActiveScreenVfx.particleSystem.Play();
				}
			}

			// The slice scales with the fixed total, so the refill always takes about
			// 1/refillSpeed = 2 s; a 30 s total adds 15 s per second of dt.
			var delta = refillSpeed * dt * actualRefillAmount;
			if(refillAmount > delta)
			{
				refillAmount -= delta;
				Stage.Current.Logic.AddTime(delta);
			}
			else
			{
				// The final partial slice adds exactly what is left, so the sum equals the
				// computed total.
				Stage.Current.Logic.AddTime(refillAmount);
					
				ObjectPool.Instance.ReleaseObject(ActiveScreenVfx);
				ActiveScreenVfx = null;

				delayToExit = 0.5f;
			}
		}
		
		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			if (IsActive)
				return;

			SpecialHandling();
			base.Activate(rank, lastBlockHc);

			var percent = GetParam(rank, 0).GetInt() / 100f;

			var maxHealthTotal = 0f;
			var remainHealthTotal = 0f;
			for(int i = 0; i < Stage.Current.Monsters.Count; ++i)
			{
				var remainHealth = Stage.Current.Monsters[i].Health;
				// Derives the maximum from the current health and ratio; health 40 with
				// HealthPercent 0.4 gives 100.
				var maxHealth = remainHealth / Stage.Current.Monsters[i].HealthPercent;
				remainHealthTotal += remainHealth;
				maxHealthTotal += maxHealth;
			}

			Timer timer = Stage.Current.PlayTimer; // seconds

			// With a 60 s duration, param 20 (0.2) and monsters at half health overall: 60 × 0.2 ×
			// 0.5 = 6 s.
			refillAmount = timer.Duration * percent * (remainHealthTotal / maxHealthTotal);
			actualRefillAmount = refillAmount;

			Hud.Instance.stageTimer.Flash(2f);

			delayToExit = 0f;
			screenVfxDelay = 0.5f;
		}
	}
}
