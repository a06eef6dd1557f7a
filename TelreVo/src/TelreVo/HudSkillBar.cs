/*
 * Displays the skill gauge as a circular fill driven by a material angle, with rank buttons whose
 * bar widths feed that fill. Initialize wires the first rank button to the last entry of the
 * stage's skill ranks and spawns the skill-name text. Update runs the shake and text timers. Then,
 * unless a gem-activation animation or the text is playing, it lets one rank button at a time
 * animate its bar, serving buttons that are still filling first. Gem activation and meter
 * depletion run as coroutines that write the fill directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace TelreVo
{
	public class HudSkillBar : MonoBehaviour
	{
		public HudSkillRankBar[] rankButtons;
		private float shakeTime;
		private float myblockShowTime;
		private UISkillActivateText skillActivateText;
		public static float totalBarWidth = 180f;

		public ex3DSprite progressSprite;
		private Material circleClippingMaterial;

		public bool usingTransparentStyle { get; set; }

		public void Initialize(Skill skill)
		{
			circleClippingMaterial = progressSprite.renderer.material;
			UpdateProgress(0f);

			List<SkillRank> ranks = Stage.Current.SkillBar.Ranks;
			// The highest rank, which is last in the list, goes to the first button.
			SkillRank rank = ranks[ranks.Count - 1];
			rankButtons[0].Initialize(rank, skill, this);
			rankButtons[0].UnlockTriggered = OnUnlockTriggered;

			OnSkillChanged(0f, true);

			// Placed 250 units along -z and 333 units down (3 × 111).
			skillActivateText = ObjectPool.Instance.SpawnObject(Resources.Load<UISkillActivateText>("UI/SkillActivateText").gameObject,
										                        Vector3.zero - Vector3.forward * 250f - Vector3.up * (4 - 1) * 111f,
										                        null).GetComponent<UISkillActivateText>();
			skillActivateText.gameObject.SetActive(false);
			isAnimatingProgress = false;
		}

		public void SetActive(bool enable)
		{
			if (gameObject.activeSelf == enable)
				return;

			gameObject.SetActive(enable);
		}
		
		private void OnUnlockTriggered()
		{
			for (int i = 0; i < rankButtons.Length; i++)
			{
				if (rankButtons[i].Unlocked)
				{
					rankButtons[i].UpdateLock();
				}
			}
		}
		
		private void UnlockRanks()
		{
			// When the stage was started offline, every rank stays locked.
			if (Connection.Instance.StartStageOffline)
				return;
			
			for (int i = 0; i < rankButtons.Length; ++i)
			{
				rankButtons[i].Unlock();
			}
		}
		
		public void UpdateProgress(float p)
		{
			// The fill is inverted into the clip angle: p 0 gives π, p 1 gives 0, and p 0.25 gives
			// 0.75π.
			float clamped_p = Mathf.Clamp01(1f-p);
			float angle = clamped_p * Mathf.PI;
			circleClippingMaterial.SetFloat("_Angle", angle);
		}
		
		public void ActivateSkillByDia(HudSkillRankBar rank_bar)
		{
			StartCoroutine(TickActivateSkillByDia(rank_bar));
		}
		
		private IEnumerator TickActivateSkillByDia(HudSkillRankBar rank_bar)
		{
			// Set before the first frame so that Update stops per-button bar animation while this
			// coroutine drives the fill.
			isAnimatingProgress = true;
			yield return StartCoroutine(AnimateProgressByDia(true, 0.3f, rank_bar));
			// Activation sits between the two animations: the fill rises to the button's full span
			// over 0.3 s, then falls back over 0.4 s.
			rank_bar.Rank.UseGems = true;
			Stage.Current.SkillBar.Activate(rank_bar.Rank);
			yield return StartCoroutine(AnimateProgressByDia(false, 0.4f, rank_bar));
			isAnimatingProgress = false;
		}
		
		private IEnumerator AnimateProgressByDia(bool is_charging, float total_time, HudSkillRankBar rank_bar)
		{
			float total_width = HudSkillBar.totalBarWidth;
			float start_p = 0f;
			// The target is the button's full span as a fraction of totalBarWidth, e.g. 180 / 180
			// = 1. The start is the sum of current bar widths, e.g. 90 / 180 = 0.5.
			float target_p = rank_bar.totalBarWidth/total_width;
			 
			start_p = 0f;
			for (int i = 0; i < rankButtons.Length; ++i)
			{
				start_p += rankButtons[i].currentBarWidth;
			}
			start_p	/= total_width;

			// Discharging swaps the ends, so the fill runs from the full span back to the fraction
			// it had before charging.
			if (!is_charging)
			{
				float tmp = target_p;
				target_p = start_p;
				start_p = tmp;
			}
			
			float cur_t = 0f;
			float p = 0f;
			while (cur_t < total_time)
			{
				p = Mathf.Lerp(start_p, target_p, Mathf.Clamp01(cur_t/total_time));
				UpdateProgress(p);
				cur_t += Time.deltaTime;
				yield return null;
			}
			// The loop can stop before reaching the end value, so the end value is written once
			// more.
			UpdateProgress(target_p);
		}
		
		
		public void Shake()
		{
			shakeTime = 1f;
		}

		public void MyBlockFlyout(int rank, System.Action callback)
		{
			myblockShowTime = 2f;
			// The flyout starts at the first button's position. The rank argument picks the skill
			// name and must be 1 or more.
			Hud.Instance.myBlockGroup.PlaySkillActivate(rankButtons[0].transform.position, callback);
			Skill skill = Stage.Current.SkillBar.Skill;
			PlaySkillText(skill, rank);
		}

		public void PlaySkillText(Skill skill, int rank)
		{
			myblockShowTime = 2f;
			skillActivateText.gameObject.SetActive(true);

			// Names are indexed from zero, while ranks start at 1.
			skillActivateText.SetText(GameData.Instance.Localization.Get(skill.Props.Names[rank - 1]));
			skillActivateText.Play();
		}
		
		public void Shutdown()
		{
			for (int i = 0; i < rankButtons.Length; i++)
			{
				// Clears the callbacks installed by Initialize, so the buttons no longer call back
				// into this bar.
				rankButtons[i].UnlockTriggered = null;
			}
		}

		public bool isAnimatingProgress{ get; private set; }

		private void Update()
		{
			float dt = Time.deltaTime;
			
			// The activate text is stopped and hidden only after its 2 s window has run out.
			if (myblockShowTime > 0)
			{
				myblockShowTime -= dt;
			}
			else if (skillActivateText && skillActivateText.isPlaying)
			{
				skillActivateText.Stop();
				skillActivateText.gameObject.SetActive(false);
			}
			
			if (shakeTime > 0)
			{
				shakeTime -= Time.deltaTime / 0.25f;
				shakeTime = Mathf.Max(shakeTime, 0);
				this.transform.localScale = Vector3.one * (1 + Mathf.Sin(shakeTime * Mathf.PI * 4) * 0.05f);
			}

			// Bar animation waits while a coroutine is driving the fill or the skill text is
			// playing.
			if (isAnimatingProgress || (skillActivateText && skillActivateText.isPlaying))
				return;

			if (updateRank != null)
			{
				// The chosen button keeps animating until it reaches its targets, and only then is
				// another button picked.
				if (updateRank.UpdateChargeBars(dt))
					return;

				updateRank = null;
			}

			// Buttons still filling (current width below target) are served first, from the lowest
			// index up. Buttons that must shrink are served next, from the last index down.
			for (int i = 0; i < rankButtons.Length; i++)
			{
				if (rankButtons[i].DeltaWidth < 0)
				{
					updateRank = rankButtons[i];
					return;
				}
			}

			for (int i = rankButtons.Length - 1; i >= 0; i--)
			{
				if (rankButtons[i].DeltaWidth > 0)
				{
					updateRank = rankButtons[i];
					return;
				}
			}
		}
		
		public int GetChargeLevel()
		{
			// Returns one more than the index of the highest full rank. With three buttons where
			// only index 1 is full, it returns 2. With none full, it returns 0.
			for(int i=rankButtons.Length-1; i >= 0; --i)
			{
				if(rankButtons[i].Rank.NormalizedPower >= 1.0f)
				{
					return i+1;
				}
			}
			return 0;
		}
		
		public void DepleteMeter(float duration)
		{
			// Stops any running gem activation as well; isAnimatingProgress is cleared.
			StopAllCoroutines();
			isAnimatingProgress = false;
			StartCoroutine(AnimateDepleteMeter(duration));
		}
		
		private IEnumerator AnimateDepleteMeter(float duration)
		{
			float timer = 0f;
			float total_width = HudSkillBar.totalBarWidth;
			float start_p = 0f;
			for(int i=0; i<rankButtons.Length; ++i)
			{
				start_p += rankButtons[i].currentBarWidth;
				// The glow covers are hidden once, before the fill starts draining.
				rankButtons[i].glowingCover.SetActive(false);
			}
			start_p	/= total_width;
			
			while (timer < duration)
			{
				// Drains linearly from the summed bar fraction to zero. t is read before the timer
				// advances, and the final 0 is written after the loop.
				float lerp = Mathf.Lerp(start_p,0f,(timer/duration));
				timer += Time.deltaTime;
				UpdateProgress(lerp);				
				yield return new WaitForEndOfFrame();
			}
			UpdateProgress(0f);
		}

		public void OnSkillChanged(float speed, bool isCharging)
		{
			foreach (HudSkillRankBar rank in rankButtons)
			{
				rank.OnSkillChanged(speed);
			}
		}

		private HudSkillRankBar updateRank;

		public void OnOrientationChanged()
	    {
	    }
	}
}
