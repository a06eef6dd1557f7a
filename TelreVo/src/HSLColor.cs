/*
 * Stores a color as hue in degrees (0 up to 360) plus saturation, lightness and alpha in 0–1.
 * Implicit operators convert it to and from Unity's Color.
 */
using UnityEngine;

public struct HSLColor
{
	public float h;
	public float s;
	public float l;
	public float a;
	
	public HSLColor (float h, float s, float l, float a)
	{
		this.h = h;
		this.s = s;
		this.l = l;
		this.a = a;
	}

	public HSLColor (float h, float s, float l)
	{
		this.h = h;
		this.s = s;
		this.l = l;
		this.a = 1f;
	}
	
	public HSLColor(Color c)
	{
		HSLColor hsl = FromRGBA (c);
		h = hsl.h;
		s = hsl.s;
		l = hsl.l;
		a = hsl.a;
	}

	/// <summary>
	/// Pure red (1,0,0) gives l 0.5, range 1, s 1 and hue 0. A gray, where min equals max, gets s
	/// and h of 0.
	/// </summary>
	public static HSLColor FromRGBA (Color c)
	{
		float h, s, l,
				r = c.r,
				g = c.g,
				b = c.b,
				a = c.a,
				min = Mathf.Min (Mathf.Min (c.r,c.g), c.b),
				max = Mathf.Max (Mathf.Max (c.r,c.g), c.b);
				
		l = (min + max) / 2f;
		if(min == max)
		{
			s = 0f;
			h = 0f;
		} 
		else 
		{
			float range = max - min;
			s = l <= .5f ? range / (max + min) : range / (2f - (max + min));
			h = 0f;
			if(r == max)
				h = (g - b) / range;
			else if(g == max)
				h = 2f + (b - r) / range;
			else if(b == max)
				h = 4f + (r - g) / range;
			h = Mathf.Repeat(h * 60f, 360f);
		}
		
		return new HSLColor(h,s,l,a);
	}
	
	public Color ToRGBA ()
	{
		float r, g, b;
		
		float a = this.a;
		// Red samples the hue 120° ahead and blue 120° behind. Red at h 0, s 1, l 0.5 yields sat2
		// 1 and sat1 0, which converts back to (1,0,0).
		float sat2 = l <= .5f ? l * (1f + s) : l + s - l * s;
		float sat1 = 2f * l - sat2;
		
		if(s == 0f)
		{
			float result = l;
			r = result;
			g = result;
			b = result;
		} else {
			r = Value(sat1, sat2, h + 120f);
			g = Value(sat1, sat2, h);
			b = Value(sat1, sat2, h - 120f);
		}
		
		return new Color(r,g,b,a);
	}
	
	/// <summary>
	/// Hue ramp: rises from n1 to n2 over 0–60°, holds n2 up to 180°, falls back to n1 by 240°,
	/// then stays at n1.
	/// </summary>
	private static float Value (float n1, float n2, float hue)
	{
		hue = Mathf.Repeat (hue, 360f);
		if(hue < 60f) {
			return n1 + (n2 - n1) * hue / 60f;
		} else if(hue < 180f) {
			return n2;
		} else if(hue < 240f) {
			return n1 + (n2 - n1) * (240f - hue) / 60f;
		} else {
			return n1;
		}
	}

	public static implicit operator HSLColor(Color src)
	{
		return FromRGBA(src);
	}
	
	public static implicit operator Color(HSLColor src)
	{
		return src.ToRGBA();
	}
	
	
}
