/*
 * Shows a splash sequence while the "Boot" scene loads additively, then hands control to the
 * Bootloader. Awake derives an orthographic camera size for each orientation from the logo's
 * texture width and the camera aspect, and Update reapplies the matching size whenever
 * Screen.orientation changes. Start begins the async load and runs FadeInText. It fades the
 * background from black to white and plays the start sound unless music or sound is muted. It then
 * fades the logo in, holds it, and fades both back out. Finally it waits for the Bootloader object
 * to exist and the sound to end before calling Run.
 */
using UnityEngine;
using System.Collections;

public class MicroBootstrap : MonoBehaviour {

	public Camera fadeCamera;
	public AudioSource startAudio;
	public SpriteRenderer logo;
	public AnimationCurve logoScaleOut;
    private ScreenOrientation lastOrientation;

    private int PortraitTextureFitSize;
    private int LandscapeTextureFitSize;

    private void Awake() {
        Application.targetFrameRate = 60;
        Debug.Log(logo.sprite.textureRect.height);
        // Aspect below 1 means taller than wide; with width 512 and aspect 0.5, the landscape size
        // is 256 and the portrait size is 512.
        if (fadeCamera.aspect < 1)
        {
            LandscapeTextureFitSize = (int)(logo.sprite.textureRect.width * fadeCamera.aspect);
            PortraitTextureFitSize = (int)(logo.sprite.textureRect.width);
        }
        else
        {
            LandscapeTextureFitSize = (int)(logo.sprite.textureRect.width / fadeCamera.aspect);
            PortraitTextureFitSize = (int)(logo.sprite.textureRect.width);
        }
        // Unknown differs from any real orientation, so the first call applies a size unless the
        // screen also reports Unknown.
        lastOrientation = ScreenOrientation.Unknown;
        UpdateOrientation(CheckOrientation());
	}

	// Use this for initialization
	void Start () {
		Application.LoadLevelAdditiveAsync("Boot");
		StartCoroutine (FadeInText ());
	}

    void Update()
    {
        UpdateOrientation(CheckOrientation());
    }

    ScreenOrientation CheckOrientation()
    {
        return Screen.orientation;
    }

    void UpdateOrientation(ScreenOrientation orientation)
    {
        if (lastOrientation == orientation)
        {
            return;
        }
        lastOrientation = orientation;

        switch (lastOrientation)
        {
            case ScreenOrientation.LandscapeLeft:
            case ScreenOrientation.LandscapeRight:
                {
                    fadeCamera.orthographicSize = LandscapeTextureFitSize;
                }
                break;
            case ScreenOrientation.Portrait:
            case ScreenOrientation.PortraitUpsideDown:
                {
                    fadeCamera.orthographicSize = PortraitTextureFitSize;
                }
                break;
            default:
                break;
        }
        // Unless AndroidNative reports auto-rotation as set, the detected orientation is written
        // back to lock it.
        if (!AndroidNative.didSetAutoRotation())
        {
            Screen.orientation = lastOrientation;
        }
    }

	IEnumerator FadeInText()
	{
		Color clear = Color.white;
		clear.a = 0.0f;
		float timer = 0.0f;
		while (timer <= 1.0f) {
			timer += Time.deltaTime;
			fadeCamera.backgroundColor = Color.Lerp(Color.black, Color.white, timer);
			yield return new WaitForEndOfFrame();
		}
		bool musicMuted = false;
		// A missing or unparsable preference counts as not muted.
		if (!bool.TryParse(PlayerPreference.Get(PlayerPreference.ePreferences.musicMuted), out musicMuted))
		{
			musicMuted = false;
		}
		bool soundMuted = false;
		if (!bool.TryParse(PlayerPreference.Get(PlayerPreference.ePreferences.soundMuted), out soundMuted))
		{
			soundMuted = false;
		}
		// Either mute flag alone silences the start sound.
		if (!(musicMuted || soundMuted))
		{
			startAudio.Play();
		}
		
		// Lerp clamps t, so a timer overshooting 1 just holds the final colour.
		timer = 0.0f;
		while (timer <= 1.0f) {
			timer += Time.deltaTime;
			logo.color = Color.Lerp(clear, Color.white, timer);
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForSeconds(0.8f);
        timer = 0.0f;
        while (timer < 1.0f)
        {
            timer += Time.deltaTime;
            logo.color = Color.Lerp(Color.white, clear, timer);
            fadeCamera.backgroundColor = Color.Lerp(Color.white, Color.black, timer);
            yield return new WaitForEndOfFrame();
        }
		GameObject bootObj = GameObject.Find ("Bootloader");
		// Find returns null until the Boot scene has created the Bootloader, so this polls once
		// per frame.
		while (bootObj == null) {
			bootObj = GameObject.Find ("Bootloader");
			yield return new WaitForEndOfFrame();
		}
		while (startAudio.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}
		bootObj.GetComponent<Bootloader> ().Run ();
		yield return null;
	}
}
