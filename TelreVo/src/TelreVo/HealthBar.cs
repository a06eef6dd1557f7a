using TelreVo.Game.Shared;
using System;
using System.Collections;
using UnityEngine;

namespace TelreVo
{
	public partial class HealthBar : MonoBehaviour
	{
		private enum eState
		{
			Idle,
			Animate
		}

		private const float MIN_WIDTH = 80f;
		private const float ADD_WIDTH = 10f;

		private const float TIME_TO_DEDUCT = 1f;

		private const float TIME_TO_DEDUCT_DMG = 0.8f;

		private const float SCALE = 0.15f;

		public ex3DSprite bar;

		public ex3DSprite barOutline;

		public ex3DSprite outline;

		public ex3DSprite background;

		public ex3DSprite flash;

		public ex3DSprite bg;

		public Transform animator;

		private float barWidth;

		private float maxHealth;

		private float PreviousHealth;

		private float CurrentHealth;

		public AnimationCurve tween;

		private float EndHealth;

		private bool autoHide;

		public bool animateScale { get; set; }

		public bool IsAnimating
		{
			get
			{
				return this.redState == eState.Animate;
			}
		}

		/// <summary>
		/// Initialize Healthbar with Type
		/// </summary>
		/// <param name="maxHealth">Maximum Health</param>
		/// <param name="autoHide">If TRUE, Healthbar Will Hide After a period of no action</param>
		/// <param name="yOffset">Start point where healthbar will be drawn</param>
		/// <param name="type">Healthbar Type</param>
		/// <param name="follow">Healthbar will follow the specified targets position</param>
		/// <returns>void</returns>
		public void Initialize(float maxHealth, bool autoHide = false, float yOffset = 0f, eElementTypeId type = eElementTypeId.NULL, Transform follow = null, bool shiftY = true)
		{
			if (this.barWidth == 0f)
			{
				this.barWidth = this.bar.width;
			}
			this.maxHealth = maxHealth;
			this.autoHide = autoHide;

			animateScale = true;
			targetRedWidth = 0f;
			startRedWidth = 0f;
			redAnimateTimer = 0f;
			redAnimateDelay = 0f;

			if ( shiftY )
			{
				Vector3 localPosition = base.transform.localPosition;
				localPosition.y = yOffset;
				base.transform.localPosition = localPosition;
			}

			if (follow != null)
			{
				followTarget = follow;
				followOffset = this.transform.position - follow.position;
			}
			this.SetHealth(maxHealth);
			redState = eState.Idle;
		}


		public void Enable(bool enable)
		{
			this.enabled = enable;
		}


		void Update() { Tick(Time.deltaTime); }
		public void Tick(float dt)
		{
			switch (redState)
			{
				case eState.Animate: TickRed(dt); break;
			}

			TickFollow(dt);
		}


		void TickFollow(float dt)
		{
			if (followTarget == null) return;
			transform.position = followOffset + followTarget.position;
		}

		void TickRed(float dt)
		{
			// While the delay is still counting down, the outline stays put. CommitDamage sets it
			// to TIME_TO_DEDUCT_DMG so the shrink starts after the flash and bounce finish.
			if (redAnimateDelay >= 0f)
			{
				redAnimateDelay -= dt;
				return;
			}

			if ( redAnimateTimer >= TIME_TO_DEDUCT )
			{
				return;
			}

			redAnimateTimer += dt;
			var m = tween.Evaluate(redAnimateTimer / TIME_TO_DEDUCT);
			barOutline.width = Mathf.Lerp(startRedWidth, targetRedWidth, m);

			// On the last step the outline snaps to its exact EndHealth width. This stops the
			// tween curve's final value from leaving it slightly off.
			if (redAnimateTimer >= TIME_TO_DEDUCT)
			{
				// Widths at or below MIN_WIDTH hide the outline entirely. RecoverHealth turns it
				// back on.
				if (barOutline.width <= MIN_WIDTH)
				{
					barOutline.gameObject.SetActive(false);
				}

				Vector3 localScale;
				float barWidth;
				CalculateSettings(EndHealth, out barWidth, out localScale);
				barOutline.gameObject.transform.localScale = localScale;
				barOutline.width = barWidth;

				redState = eState.Idle;
			}
		}

		private void Hide()
		{
			this.enabled = false;
		}

		public void AddDamage(float health, bool animateDamage)
		{
			this.enabled = true;
			CurrentHealth = Mathf.Max(health, 0f);

			Vector3 localScale;
			float barWidth;
			// The raw health is used here, not the clamped CurrentHealth, so a negative value is
			// passed to CalculateSettings as is.
			CalculateSettings(health, out barWidth, out localScale);
			this.bar.transform.localScale = localScale;
			this.bar.width = barWidth;

			// Always stop damage animation when we add damage
			StopCoroutine(AnimateDamage());
			if (animateDamage)
			{
				StartCoroutine(AnimateDamage());
			}
		}


		IEnumerator AnimateDamage()
		{
			float t = 0;
			flash.gameObject.SetActive(true);

			Color flashTrans = Color.white;
			flashTrans.a = 0;

			while (t < TIME_TO_DEDUCT_DMG)
			{
				t += Time.deltaTime;
				var nt = Mathf.Clamp01(t / TIME_TO_DEDUCT_DMG);

				if (animateScale)
					gameObject.transform.localScale = (Vector3.one * SCALE) * CurveHelper.Instance.UIHealthbarBounce.Evaluate(nt);

				flash.color = Color.Lerp(Color.white, flashTrans, nt);
				yield return new WaitForEndOfFrame();
			}

			gameObject.transform.localScale = SCALE * Vector3.one;
			flash.gameObject.SetActive(false);
			yield return null;
		}

		/// <summary>
		/// Sets the healthbar health. Used when initializing.
		/// </summary>
		/// <param name="health">Current Health</param>
		public void SetHealth(float health)
		{
			this.enabled = true;
			// EndHealth adds 1% of maxHealth, so the outline sits slightly past the bar. With
			// maxHealth 200 and health 50, EndHealth is 52.
			EndHealth = health + maxHealth * 0.01f;
			// Resetting PreviousHealth here means a following CommitDamage is a no-op until
			// AddDamage changes CurrentHealth.
			PreviousHealth = CurrentHealth = health;

			Vector3 localScale;
			float barWidth;
			CalculateSettings(EndHealth, out barWidth, out localScale);
			barOutline.gameObject.transform.localScale = localScale;
			barOutline.width = barWidth;

			CalculateSettings(CurrentHealth, out barWidth, out localScale);
			bar.gameObject.transform.localScale = localScale;
			bar.width = barWidth;

			if (autoHide)
			{
				// Each update restarts the 2.5 s hide countdown, so the bar only hides after 2.5 s
				// with no changes.
				CancelInvoke();
				Invoke("Hide", 2.5f);
			}
		}

		/// <summary>
		/// Recovers health to the target health value. Only the outline bar is updated.
		/// It is usually used to simulate health recovery which is different to deducing hp bar.
		/// </summary>
		/// <param name="health">Health.</param>
		public void RecoverHealth(float health)
		{
			EndHealth = health + maxHealth * 0.01f;
			PreviousHealth = CurrentHealth = health;

			if (barOutline.gameObject.activeSelf == false)
			{
				barOutline.gameObject.SetActive(true);
			}

			if (barOutline.enabled == false)
			{
				barOutline.enabled = true;
			}

			Vector3 localScale;
			float barWidth;
			CalculateSettings(EndHealth, out barWidth, out localScale);
			barOutline.gameObject.transform.localScale = localScale;
			barOutline.width = barWidth;
		}

		/// <summary>
		/// Adds the damage from the previous known health to the
		/// health value specified. Used to commit damage.
		/// Previous health variable will then be updated.
		/// </summary>
		public void CommitDamage()
		{
			// Repeated commits without new damage return early and leave any running outline
			// animation alone.
			if (PreviousHealth == CurrentHealth)
			{
				return;
			}
			EndHealth = CurrentHealth + maxHealth * 0.01f;
			PreviousHealth = CurrentHealth;
			transform.localScale = Vector3.one * SCALE;

			Vector3 localScale;
			float barWidth;
			CalculateSettings(EndHealth, out barWidth, out localScale);
			// An inactive object gets no Update calls, so the outline is set straight to its final
			// width rather than animated.
			if (gameObject.activeInHierarchy)
			{
				this.bar.width = barWidth;

				targetRedWidth = barWidth;
				// The shrink starts from the outline's current width, so a commit during an
				// animation continues smoothly from where it was.
				startRedWidth = barOutline.width;
				redAnimateTimer = 0f;
				redState = eState.Animate;

				redAnimateDelay = TIME_TO_DEDUCT_DMG;
			}
			else
			{
				barOutline.gameObject.transform.localScale = localScale;
				barOutline.width = barWidth;
			}

			if (autoHide)
			{
				CancelInvoke();
				Invoke("Hide", 2.5f);
			}
		}

		private float targetRedWidth;

		private float startRedWidth;

		private float redAnimateTimer;

		private float redAnimateDelay;

		private eState redState;

		/// <summary>
		/// Adds the specified health value to the current health
		/// of the bar.
		/// </summary>
		/// <param name="health">Health. This can be positive/negative</param>
		public void AddHealth(float health)
		{
			var newHealth = CurrentHealth + health;
			SetHealth(newHealth);
		}

		private Vector3 followOffset;
		private Transform followTarget;

		/// <summary>
		/// Width of a bar showing health, out of the full width. A sprite cannot be narrower than
		/// MIN_WIDTH, so below it the width stays MIN_WIDTH and the x scale shrinks instead.
		/// </summary>
		private void CalculateSettings(float health, out float width, out Vector3 localScale)
		{
			float ratio = maxHealth > 0f ? Mathf.Clamp01(health / maxHealth) : 0f;
			width = barWidth * ratio;
			localScale = Vector3.one;
			if (width < MIN_WIDTH)
			{
				localScale.x = width / MIN_WIDTH;
				width = MIN_WIDTH;
			}
		}

		void OnDisable()
		{
			// Stopping coroutines can leave the flash visible and the widths mid-tween. These are
			// settled below so re-enabling starts from a consistent state.
			StopAllCoroutines();
			
			if (IsAnimating)
			{
				Vector3 localScale;
				float barWidth;
				CalculateSettings(EndHealth, out barWidth, out localScale);
				bar.width = barWidth;
				barOutline.width = barWidth;
				flash.gameObject.SetActive(false);
				redState = eState.Idle;
			}
		}

		/// <summary>
		/// This hides MonoBehaviour.enabled, so assignments through this type toggle only the
		/// sprites; Update keeps running, and follow tracking continues while hidden.
		/// </summary>
		public bool enabled
		{
			get
			{
				return this.bar.enabled;
			}
			set
			{
				if (this.bg)
				{
					this.bg.enabled = value;
				}
				if (this.flash)
				{
					this.flash.enabled = value;
				}
				// Visibility is read back from bar.enabled alone. bg and flash are optional and
				// skipped when not assigned.
				this.bar.enabled = (this.barOutline.enabled = (this.outline.enabled = (this.background.enabled = value)));
			}
		}
	}
}
