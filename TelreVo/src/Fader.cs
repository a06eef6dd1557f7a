/*
 * Fades a full-screen ex3DSprite to a colour or back to transparent, either instantly or over half
 * a second. FadeToColor and FadeIn set the start and target colours, reset the shared timer, stop
 * any running fade and start Animate. Animate lerps the colour each frame and calls the stored
 * callback once the target is reached. FadeToDarken and FadeToBlack pass preset colours to
 * FadeToColor.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ex3DSprite))]
public class Fader : MonoBehaviour {
	public delegate void DlgOnComplete();
	private DlgOnComplete OnComplete;
	
	public ex3DSprite fullScreenSprite;

	private const float fadeDuration = 0.5f;
	private float fadeTimer = fadeDuration;

	private Color mFadeStartColor;
	private Color mFadeToColor;

	public void FadeToColor(DlgOnComplete callback, Color color, bool instant)
	{
		if (instant)
		{
			// The instant path applies the colour passed in straight away.
			fullScreenSprite.color = color;
			fullScreenSprite.gameObject.renderer.enabled = true;
			if (callback != null)
			{
				callback();
			}
		}
		else
		{
			// Start and target share the same RGB and the start has zero alpha, so only opacity
			// animates; for darken, alpha goes from 0 to 0.5.
			mFadeStartColor = mFadeToColor = color;
			mFadeStartColor.a = 0.0f;
			fullScreenSprite.color = mFadeStartColor;
			fullScreenSprite.gameObject.renderer.enabled = true;
			
			OnComplete = callback;
			
			fadeTimer = 0.0f;
			
			StopAllCoroutines();
			
			StartCoroutine(Animate());
		}
	}
	
	IEnumerator Animate()
	{
		while (fadeTimer <= fadeDuration) {
			yield return new WaitForEndOfFrame();
			// t is taken before the timer advances, so the first frame draws the start colour
			// exactly.
			float t = Mathf.Clamp01(fadeTimer / fadeDuration);
			fadeTimer += Time.deltaTime;
			fullScreenSprite.color = Color.Lerp(mFadeStartColor, mFadeToColor, t);
			if (fadeTimer >= fadeDuration)
			{
				fullScreenSprite.color = mFadeToColor;
				// Only a fully transparent target hides the renderer, so FadeIn ends with the
				// sprite disabled while dark fades leave it drawn.
				if (fullScreenSprite.color.a == 0.0f)
				{
					fullScreenSprite.gameObject.renderer.enabled = false;
				}
				yield return new WaitForEndOfFrame();
				if (OnComplete != null)
				{
					OnComplete();
				}
			}
		}
		yield return null;
	}
	
	public void FadeToDarken(DlgOnComplete callback, bool instant = false)
	{
		Color darken = Color.black;
		darken.a = 0.5f;
		FadeToColor(callback, darken, instant);
	}

	public void FadeToBlack(DlgOnComplete callback, bool instant = false)
	{
		FadeToColor(callback, Color.black, instant);
	}
	
	public void FadeIn(DlgOnComplete callback, bool instant = false)
	{
		if (instant)
		{
			fullScreenSprite.gameObject.renderer.enabled = false;
			if (callback != null)
			{
				callback();
			}
		}
		else
		{
			// Starts from the colour shown now, so fading in works after either darken or black.
			mFadeStartColor = fullScreenSprite.color;	
			mFadeToColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			fadeTimer = 0.0f;
			
			OnComplete = callback;
			StopAllCoroutines();
			StartCoroutine(Animate());
		}
	}
}
