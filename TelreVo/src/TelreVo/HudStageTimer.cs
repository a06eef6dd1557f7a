using System;
using System.Collections;
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// The elixir bottle of the HUD: its fill shows the stage's remaining play time. It flashes on
	/// time bonuses, shakes when time runs out and shatters on defeat; in multiplayer it can show
	/// the rescue bar instead of the time.
	/// </summary>
	public class HudStageTimer : MonoBehaviour
	{
		public enum State
		{
			Normal,
			RescueBarIndicator
		}

		const float ShatterDuration = 1f;
		const float MoveDuration = 0.5f;

		public GameObject bottle;
		public Transform fill;
		public Transform rescueFill;
		public SpriteRenderer flash;
		public Animation animator;

		float flashTimer;
		float flashDuration;
		Color flashColor = Color.white;
		float shakeTimer;
		float shatterTimer = -1f;
		Vector3 restLocalPosition;
		bool restPositionSet;

		public State CurrentState { get; private set; }
		/// <summary>Set while a script animates the bottle; the fill then stays where it is.</summary>
		public bool CoroutineLock { get; set; }
		public bool IsShakeDone { get { return shakeTimer <= 0f; } }
		public bool IsShatterDone { get { return shatterTimer == 0f; } }

		void Awake()
		{
			restLocalPosition = transform.localPosition;
			restPositionSet = true;
		}

		public void Initialize()
		{
			CurrentState = State.Normal;
			CoroutineLock = false;
			flashTimer = 0f;
			shakeTimer = 0f;
			shatterTimer = -1f;
			if (bottle != null)
				bottle.SetActive(true);
			if (rescueFill != null)
				rescueFill.gameObject.SetActive(false);
			OnTimeChanged(0f);
		}

		public void Tick(float dt)
		{
			if (!CoroutineLock)
				OnTimeChanged(0f);

			if (flashTimer > 0f)
			{
				flashTimer = Mathf.Max(0f, flashTimer - dt);
				if (flash != null)
				{
					Color c = flashColor;
					c.a = flashDuration > 0f ? flashTimer / flashDuration : 0f;
					flash.color = c;
					flash.gameObject.SetActive(flashTimer > 0f);
				}
			}

			if (shakeTimer > 0f)
			{
				shakeTimer = Mathf.Max(0f, shakeTimer - dt);
				Vector3 offset = shakeTimer > 0f ? new Vector3(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), 0f) : Vector3.zero;
				transform.localPosition = restLocalPosition + offset;
			}

			if (shatterTimer > 0f)
			{
				shatterTimer = Mathf.Max(0f, shatterTimer - dt);
				if (shatterTimer == 0f && bottle != null)
					bottle.SetActive(false);
			}
		}

		/// <summary>Shows the stage's remaining play time (delta is the change that caused the call).</summary>
		public void OnTimeChanged(float delta)
		{
			Stage stage = Stage.Current;
			if (stage == null || CurrentState != State.Normal)
				return;
			float duration = stage.PlayTimer.Duration;
			float fillRatio = duration > 0f ? Mathf.Clamp01(stage.PlayTimer.TimeLeft / duration) : 0f;
			if (fill != null)
				fill.localScale = new Vector3(1f, fillRatio, 1f);
			if (delta > 0f)
				Flash(1f);
		}

		public void Flash(float duration)
		{
			flashColor = Color.white;
			flashDuration = flashTimer = duration;
		}

		public void FlashRed()
		{
			flashColor = Color.red;
			flashDuration = flashTimer = 0.5f;
		}

		public void Shake(float duration)
		{
			if (!restPositionSet)
				restLocalPosition = transform.localPosition;
			shakeTimer = duration;
		}

		public void StopShake()
		{
			shakeTimer = 0f;
			transform.localPosition = restLocalPosition;
		}

		/// <summary>Breaks the bottle; IsShatterDone turns true once the break has played.</summary>
		public void Shatter()
		{
			StopShake();
			shatterTimer = ShatterDuration;
			if (animator != null)
				animator.Play();
		}

		/// <summary>A block was selected while the bottle is being consumed.</summary>
		public void OnBlockSelect()
		{
			if (CurrentState == State.Normal)
				OnTimeChanged(0f);
		}

		/// <summary>The stage stopped consuming time (a match ended).</summary>
		public void OnConsumeEnd()
		{
			OnTimeChanged(0f);
		}

		/// <summary>Shows how far a rescue has come instead of the time; a full bar returns to the time.</summary>
		public void SetRescueBarPercentage(int current, int max, StageFriendPic healer)
		{
			float ratio = max > 0 ? Mathf.Clamp01((float)current / max) : 0f;
			CurrentState = ratio < 1f ? State.RescueBarIndicator : State.Normal;
			if (rescueFill != null)
			{
				rescueFill.gameObject.SetActive(CurrentState == State.RescueBarIndicator);
				rescueFill.localScale = new Vector3(1f, ratio, 1f);
			}
			if (CurrentState == State.Normal)
				OnTimeChanged(0f);
		}

		public IEnumerator AnimateToScreenCentre(bool instant, float scale, Action onDone)
		{
			Vector3 from = transform.position;
			Vector3 to = new Vector3(0f, 0f, from.z);
			Vector3 fromScale = transform.localScale;
			Vector3 toScale = Vector3.one * scale;
			float t = instant ? MoveDuration : 0f;
			while (t < MoveDuration)
			{
				float n = Spline.Ease(t / MoveDuration, EasingType.Quadratic);
				transform.position = Vector3.Lerp(from, to, n);
				transform.localScale = Vector3.Lerp(fromScale, toScale, n);
				yield return null;
				t += Time.deltaTime;
			}
			transform.position = to;
			transform.localScale = toScale;
			if (onDone != null)
				onDone();
		}

		public IEnumerator AnimateFromScreenCenter(Action onDone)
		{
			Vector3 from = transform.localPosition;
			Vector3 fromScale = transform.localScale;
			float t = 0f;
			while (t < MoveDuration)
			{
				float n = Spline.Ease(t / MoveDuration, EasingType.Quadratic);
				transform.localPosition = Vector3.Lerp(from, restLocalPosition, n);
				transform.localScale = Vector3.Lerp(fromScale, Vector3.one, n);
				yield return null;
				t += Time.deltaTime;
			}
			transform.localPosition = restLocalPosition;
			transform.localScale = Vector3.one;
			if (onDone != null)
				onDone();
		}
	}
}
