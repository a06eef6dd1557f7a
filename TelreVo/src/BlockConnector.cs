/*
 * Draws one connector between blocks, with a normal or cracked look, a separate fill sprite that
 * can be shown or hidden, and a coroutine that fades the main sprite's alpha from 0 to 1.
 */
using UnityEngine;
using System.Collections;

public class BlockConnector : MonoBehaviour
{
	public SpriteRenderer sprite;
	public SpriteRenderer fillSprite;
	public Sprite spriteTex;
	public Sprite crackedSpriteTex;
	public Sprite fillSpriteTex;
	public Sprite crackedFillSpriteTex;
	public ParticleSystem sparkles;

	/// <summary>
	/// Remembered so that ShowCR also fades the fill sprite, but only while the fill is shown.
	/// </summary>
	bool showFill;

	// Desaturates the input color by the given percentage.
	// 0% = Greyscale, 100% = Full color
	private Color Desaturate(Color c, float saturation)
	{
		// Weighted luminance: pure red (1,0,0) gives a grey of 0.299.
		float greyscale = c.r * 0.299f +
						  c.g * 0.587f +
						  c.b * 0.114f;
		return Color.Lerp(new Color(greyscale, greyscale, greyscale, c.a), c, saturation);
	}

	public void ShowCrack(bool show)
	{
		sprite.sprite = show ? crackedSpriteTex : spriteTex;
		fillSprite.sprite = show ? crackedFillSpriteTex : fillSpriteTex;
	}

	public void Show(bool show)
	{
		// Unchanged visibility returns early; otherwise the fill takes the main sprite's current
		// color before the toggle.
		if (sprite.enabled == show) return;
		fillSprite.color = sprite.color;
		sprite.enabled = show;
	}

	public void ShowFill(bool show)
	{
		showFill = show;
		fillSprite.enabled = show;
	}

	IEnumerator ShowCR(float duration)
	{
		float dt = 0;
		Color c = sprite.color;
		while (dt < 1)
		{
			// Progress runs from 0 to 1 over duration seconds; with duration 0.5 it reaches 1
			// after half a second.
			dt += Time.deltaTime / duration;
			c.a = Mathf.Lerp(0, 1, dt);
			sprite.color = c;
			if (showFill)
				fillSprite.color = c;
			yield return null;
		}
	}
}
