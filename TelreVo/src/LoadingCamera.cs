/*
 * Shows a loading screen whose camera zoom follows screen orientation and which cycles through
 * seven hero characters, showing each one's face, name and description. Awake derives the two zoom
 * sizes from the background sprite and applies the current orientation; Update then re-checks
 * orientation every frame and turns screen taps into character steps. On the "SplashLoader" scene
 * it also shows a language-specific logo and starts the loading music unless the saved music-muted
 * preference says otherwise.
 */
using System;
using TelreVo.Game.Shared;
using UnityEngine;

public class LoadingCamera : MonoBehaviour
{
	public Camera loadingCamera;
	public AudioSource loadingAudio;

	public SpriteRenderer sprite;
	public SpriteRenderer logo_en;
	public SpriteRenderer logo_ja;

	public SpriteRenderer charSprite;
	public UITextMeshShadow[] charNames;
	public UITextMeshShadow[] charDescs;

	private ScreenOrientation lastOrientation;
	private int PortraitTextureFitSize;
	private int LandscapeTextureFitSize;

	private int charIndex;

	private eCharacterId[] characters = new[]
	{
		eCharacterId.CBS_CHAR_FOOD_HERO_001,
		eCharacterId.CBS_CHAR_FOOD_HERO_002,
		eCharacterId.CBS_CHAR_FOOD_HERO_003,
		eCharacterId.CBS_CHAR_FOOD_HERO_004,
		eCharacterId.CBS_CHAR_FOOD_HERO_005,
		eCharacterId.CBS_CHAR_FOOD_HERO_006,
		eCharacterId.CBS_CHAR_FOOD_HERO_007
	};

	/// <summary>
	/// Steps back one character, wrapping from index 0 to the last one (6 for the seven heroes).
	/// </summary>
	private void OnLeftSwipe()
	{
		--charIndex;
		if (charIndex < 0) charIndex = characters.Length - 1;
		SetCharacter(charIndex);
	}

	/// <summary>
	/// Steps forward one character, wrapping from the last index (6) back to 0.
	/// </summary>
	private void OnRightSwipe()
	{
		++charIndex;
		if (charIndex == characters.Length) charIndex = 0;
		SetCharacter(charIndex);
	}

	private void SetCharacter(int index)
	{
		var id = characters[index];
		// Builds enum member names such as "MSG_NAME_" plus the character id's name; Enum.Parse
		// throws if no matching localization id exists.
		var localNameId = (eLocalizationId)Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + id);
		var localDescId = (eLocalizationId)Enum.Parse(typeof(eLocalizationId), "MSG_DESC_" + id);

		string formatPath = "Characters/{0}/Images/Face_{1}.png";
		// For example, the third hero gives "Characters/CBS_CHAR_FOOD_HERO_003/Images/Face_1.png".
		string path = string.Format(formatPath, characters[index], 1);
		var sprite = ResourcesManager.Load<Sprite>(path);
		charSprite.sprite = sprite;

		for (int i = 0; i < charNames.Length; i++) {
			charNames[i].SetText(GameData.Instance.Localization.Get(localNameId));
			charDescs[i].SetText(GameData.Instance.Localization.Get(localDescId));
		}				
	}

	private void Start()
	{
		charIndex = UnityEngine.Random.Range(0, characters.Length);
		SetCharacter(charIndex);
	}

	private void Awake()
	{
		// Computes both zoom sizes from the sprite's pixel rect. For example, a 1024-wide sprite
		// gives 1024 / 2 * 0.5 = 256 at aspect 0.5, and 1024 / 2 / 2 = 256 at aspect 2. Portrait
		// size is half the height either way.
		if (loadingCamera.aspect < 1)
		{
			LandscapeTextureFitSize = (int)(sprite.sprite.textureRect.width / 2 * loadingCamera.aspect);
			PortraitTextureFitSize  = (int)(sprite.sprite.textureRect.height / 2);
		}
		else
		{
			LandscapeTextureFitSize = (int)(sprite.sprite.textureRect.width / 2 / loadingCamera.aspect);
			PortraitTextureFitSize  = (int)(sprite.sprite.textureRect.height / 2);
		}
		
		// Resetting to Unknown makes the first UpdateOrientation call apply a size unless the
		// screen itself reports Unknown.
		lastOrientation = ScreenOrientation.Unknown;	
		UpdateOrientation(CheckOrientation());
			
		if (Application.loadedLevelName == "SplashLoader")
		{
			if (Application.systemLanguage == SystemLanguage.Japanese)
			{
				logo_ja.gameObject.SetActive(true);
			}
			else
			{
				logo_en.gameObject.SetActive(true);
			}

			bool isMute;

			// An unparsable preference counts as not muted.
			if (!bool.TryParse(PlayerPreference.Get(PlayerPreference.ePreferences.musicMuted), out isMute))
			{
				// couldn't parse
				isMute = false;
			}

			// An AudioListener is added only when the scene has none and sound is on, so the music
			// can be heard.
			if (UnityEngine.Object.FindObjectsOfType<AudioListener>().Length == 0 && !isMute)
			{
				loadingCamera.gameObject.AddComponent<AudioListener>();
			}

			if (!isMute)
			{
				loadingAudio.Play();
			}
		}
	}

	private void Update()
	{
		UpdateOrientation(CheckOrientation());

		// A press on the left half of the screen steps back and one on the right half steps
		// forward.
		if (Input.GetMouseButtonDown(0))
		{
			if (Input.mousePosition.x < Screen.width / 2)
			{
				OnLeftSwipe();
			} else {
				OnRightSwipe();
			}
		}
	}

	private ScreenOrientation CheckOrientation()
	{	
		return Screen.orientation;
	}
		
	private void UpdateOrientation(ScreenOrientation orientation)
	{			
		// Since we call this function in the update loop we need to check the orientation difference to prevent overhead		
		if (lastOrientation == orientation) return;
		
		lastOrientation = orientation;
	
		// Orientations other than the four listed keep the current zoom.
		switch (lastOrientation)
		{
			case ScreenOrientation.LandscapeRight:
			case ScreenOrientation.LandscapeLeft:
				loadingCamera.orthographicSize = LandscapeTextureFitSize;
			break;

			case ScreenOrientation.Portrait:
			case ScreenOrientation.PortraitUpsideDown:
				loadingCamera.orthographicSize = PortraitTextureFitSize;
			break;
		}
	}
}
