using UnityEngine;

/**
 * Use this script to make a sprite blink
 */
public class UIBlinking : MonoBehaviour {
	public ex3DSprite sprite;
	public float offset;
	public float frequency = 1.0f;
	public bool updateScale = true; // make it throb
	public float minAlpha = 0.3f;

	void Update () {
		
		// Zero to one
		float blinkAlpha = Mathf.Clamp01( Mathf.Sin( ( Time.timeSinceLevelLoad * frequency + offset ) * Mathf.PI * 2.0f ) * 0.5f + 0.5f );
		
		Color c = sprite.color;
		// Alpha runs from minAlpha to 1. With minAlpha 0.3 it swings between 0.3 and 1.0.
		c.a = blinkAlpha * (1-minAlpha) + minAlpha;
		sprite.color = c;
		
		if( updateScale ) {
			// The scale pulses between 0.6 and 1.2.
			float scale = ( blinkAlpha * 0.5f + 0.5f ) * 1.2f;
			sprite.transform.localScale = new Vector3( scale, scale, scale );
		}
	}
}
