/*
 * Shows the fever-time gauge as a bar whose width follows the stage's normalized charge, plus a
 * charge line that slides vertically between the chargeBGMin and chargeBGMax markers. Initialize
 * must run before any events arrive, because it caches the full width and subscribes to the stage
 * logic's gauge-change, start and end events. Shutdown removes the same handlers. The handlers
 * only set targets and timers, and Update animates the shake pulse, a start delay and the
 * charge-line slide each frame.
 */
using UnityEngine;

namespace TelreVo
{
	public class HudFeverBar : MonoBehaviour
	{
		public ex3DSprite bar;
		public ex3DSprite barBg;
		private float barWidth;
		private float shakeTime;
		private float barMinSize;
		public ex3DSprite feverText;
		
		public GameObject barGlowing;
		public Transform chargeBGMin;
		public Transform chargeBGMax;
		public GameObject chargeLine;
		public ex3DSprite skillBg;
		private float chargeLineTimer;
		private float chargeYStart;
		private float chargeYTarget;
		private float delayTimer;
		private bool feverOn;
		private float bgColorRecoverTimer;
		
		public void Initialize()
		{
			barWidth = barBg.width;
			bar.width = 0f;
			// A sliced sprite can't shrink below the sum of its left and right borders, so
			// OnChanged scales it instead below that size.
			barMinSize = bar.textureInfo.borderLeft + bar.textureInfo.borderRight;
			barGlowing.SetActive(false);

			chargeLineTimer = 0;
			chargeYStart = chargeYTarget = 0;

			Stage.Current.Logic.FeverTimeGaugeChangeEvent += OnChanged;
			Stage.Current.Logic.FeverTimeStartedEvent += OnStarted;
			Stage.Current.Logic.FeverTimeEndedEvent += OnEnded;
		}

		public void Shutdown()
		{
			Stage.Current.Logic.FeverTimeGaugeChangeEvent -= OnChanged;
			Stage.Current.Logic.FeverTimeStartedEvent -= OnStarted;
			Stage.Current.Logic.FeverTimeEndedEvent -= OnEnded;
		}

		private void Shake()
		{
			shakeTime = 1f;
		}
		
		public void SetVisible(bool visible)
		{
			chargeLine.gameObject.SetActive(visible);
		}
		
		private void Update()
		{
			if (shakeTime > 0f)
			{
				// shakeTime runs from 1 to 0 over 0.25 s. sin(shakeTime·4π) gives two full
				// oscillations of ±10% scale and ends at exactly 1.
				shakeTime -= Time.deltaTime / 0.25f;
				shakeTime = Mathf.Max(shakeTime, 0f);
				transform.localScale = Vector3.one * (1f + Mathf.Sin(shakeTime * Mathf.PI * 4f) * 0.1f);
			}

			// While the delay runs, the charge-line slide and the background timer are paused, but
			// the shake above keeps running.
			if (delayTimer > 0)
			{
				delayTimer -= Time.deltaTime;
				return;
			}

			if (chargeLineTimer > 0)
			{
				chargeLineTimer -= Time.deltaTime;
				// Progress is measured against 0.8 s whatever the timer started at. A 0.2 s slide
				// therefore begins 75% of the way along, and a 0.5 s slide begins 37.5% along.
				float pos = Mathf.Lerp(chargeYStart, chargeYTarget, Mathf.Clamp01((0.8f - chargeLineTimer) / 0.8f));
				Vector3 chargePos = chargeLine.transform.position;
				chargePos.y = pos;
				chargeLine.transform.position = chargePos;
			}

			if (bgColorRecoverTimer > 0)
			{
				bgColorRecoverTimer -= Time.deltaTime;
			}
		}

		public void OnStarted()
		{
			barGlowing.SetActive(true);
			feverOn = true;
			// Cancels any slide in progress and snaps the line to the top marker for the duration
			// of fever.
			chargeLineTimer = 0;
			Vector3 chargePos = chargeLine.transform.position;
			chargePos.y = chargeBGMax.position.y;
			chargeLine.transform.position = chargePos;
			bgColorRecoverTimer = 0;
			Hud.Instance.StageBackground.GetComponent<SpriteRenderer>().color = Color.black;
		}

		public void OnEnded()
		{
			barGlowing.SetActive(false);
			feverOn = false;
			chargeYStart = chargeLine.transform.position.y;
			chargeYTarget = chargeBGMin.position.y;
			// Starts a slide from the line's current height back down to the bottom marker.
			chargeLineTimer = 0.5f;
			bgColorRecoverTimer = 1f;
			Hud.Instance.StageBackground.GetComponent<SpriteRenderer>().color = Color.white;
		}

		public void OnChanged(int delta)
		{
			Stage stage = Stage.Current;
			if (stage == null) return;
			FeverTime feverTime = stage.FeverTime;
			// Example: barWidth 200 with NormalizedCharge 0.25 gives width 50. The clamp keeps
			// charges outside 0–1 within the bar.
			float width = Mathf.Clamp(barWidth * feverTime.NormalizedCharge, 0f, barWidth);
			if (delta > 0)
			{
				Shake();
			}

			// Retries the border sum when it was zero at Initialize.
			if (barMinSize == 0f)
			{
				barMinSize = bar.textureInfo.borderLeft + bar.textureInfo.borderRight;
			}

			if (width <= barMinSize)
			{
				// Example: a border sum of 20 and width 10 give scale 0.5 horizontally and 0.75
				// vertically. Width 0 collapses both axes.
				float scale = width / barMinSize;
				bar.transform.localScale = new Vector3(scale, Mathf.Clamp01(scale * 1.5f), 1f);
				bar.width = barMinSize;
			}
			else
			{
				bar.transform.localScale = Vector3.one;
				bar.width = width;
			}

			// Outside fever, a change waits 1 s before its 0.8 s slide. During fever, the line
			// slides within 0.2 s with no new delay.
			if (!feverOn)
			{
				chargeYStart = chargeLine.transform.position.y;
				chargeYTarget = Mathf.Lerp(chargeBGMin.position.y, chargeBGMax.position.y, feverTime.NormalizedCharge);
				chargeLineTimer = 0.8f;
				delayTimer = 1f;
			}
			else
			{
				chargeYStart = chargeLine.transform.position.y;
				chargeYTarget = Mathf.Lerp(chargeBGMin.position.y, chargeBGMax.position.y, feverTime.NormalizedCharge);
				chargeLineTimer = 0.2f;
			}
		}
	}
}
