/*
 * Drives a slot's sprites; time advances only when the owner calls Tick. Show sets the alpha the
 * highlight fades toward over FadeDuration (or takes at once). FlashOverlay starts an overlay
 * whose alpha falls linearly to zero over FlashDuration. Unassigned renderers are skipped.
 */
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// What a slot shows: its background hex, a highlight drawn while the slot's block is in a
	/// group (faded in and out unless shown at once), a radial progress and a short overlay flash.
	/// </summary>
	public class SlotVisual : MonoBehaviour
	{
		const float FadeDuration = 0.15f;
		const float FlashDuration = 0.3f;

		public SpriteRenderer bg;
		public SpriteRenderer highlight;
		public SpriteRenderer overlay;
		public SpriteRenderer radialProgress;

		Color highlightColor = Color.white;
		float alpha;
		float targetAlpha;
		float flashTimer;

		public void Show(bool show, bool immediate)
		{
			targetAlpha = show ? 1f : 0f;
			if (immediate)
				alpha = targetAlpha;
			if (!show && radialProgress != null)
				radialProgress.gameObject.SetActive(false);
			ApplyHighlight();
		}

		public void ShowBg(bool show)
		{
			if (bg != null)
				bg.gameObject.SetActive(show);
		}

		public void SetColor(Color color)
		{
			highlightColor = color;
			ApplyHighlight();
		}

		public void SetScale(Vector3 scale)
		{
			if (highlight != null)
				highlight.transform.localScale = scale;
		}

		public void SetRadialProgress(float normalized)
		{
			if (radialProgress == null)
				return;
			// Hidden at 0 or below. The value also sets the x and y scale, so 0.5 draws at half
			// size.
			radialProgress.gameObject.SetActive(normalized > 0f);
			radialProgress.transform.localScale = new Vector3(normalized, normalized, 1f);
		}

		public void FlashOverlay()
		{
			flashTimer = FlashDuration;
			ApplyOverlay();
		}

		public void ClearOverlay()
		{
			flashTimer = 0f;
			ApplyOverlay();
		}

		public void Tick(float dt)
		{
			if (alpha != targetAlpha)
			{
				// The step is dt / 0.15 per call: with dt 0.05, alpha moves by a third, so a full
				// fade takes three such ticks.
				alpha = Mathf.MoveTowards(alpha, targetAlpha, dt / FadeDuration);
				ApplyHighlight();
			}
			if (flashTimer > 0f)
			{
				flashTimer = Mathf.Max(0f, flashTimer - dt);
				ApplyOverlay();
			}
		}

		void ApplyHighlight()
		{
			if (highlight == null)
				return;
			Color c = highlightColor;
			// Scales the colour's own alpha, so a half-transparent SetColor value peaks at half
			// opacity; at alpha 0 the object is switched off.
			c.a *= alpha;
			highlight.color = c;
			highlight.gameObject.SetActive(alpha > 0f);
		}

		void ApplyOverlay()
		{
			if (overlay == null)
				return;
			Color c = overlay.color;
			// Alpha follows the time left: 0.15 s remaining of 0.3 gives 0.5.
			c.a = flashTimer / FlashDuration;
			overlay.color = c;
			overlay.gameObject.SetActive(flashTimer > 0f);
		}
	}
}
