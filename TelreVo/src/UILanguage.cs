/*
 * A language picker. `Awake` creates one button per supported language, capped at the number of
 * buttons, and gives each a cloned flag sprite. It highlights the current language and dims the
 * rest. `OnPreShow` fills in the labels, and clicking a button moves the highlight and
 * `currentIndex`. Confirm opens the confirmation panel with the highlighted button and language.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UILanguage : UIPanel {

	public UIButton btnConfirm;
	public UITextMeshShadow textTitle;
	public UITextMeshShadow textDescription;
	public exTextureInfo language_jp;
	public exTextureInfo language_en;
	public exTextureInfo language_zh_tw;
	public exTextureInfo language_zh_cn;
	public exTextureInfo language_ko;

	public exTextureInfo tex_button_white;
	public exTextureInfo tex_button_orange;

	public UIButton[] btnLanguageArray;
	public ex3DSprite[] spriteButtonArray;
	public ex3DSprite[] flagSpriteArray;
	public ex3DSprite flag_sprite;
	/// <summary>
	/// Index of the highlighted button; it points into `btnLanguageArray`, `eLanguageArray`,
	/// `spriteButtonArray` and `flagSpriteArray`.
	/// </summary>
	private int currentIndex;

    [SerializeField]
    eLanguages[] eLanguageArray;


    [SerializeField]
    eLanguages[] eLangSupportedArray = new eLanguages[] { eLanguages.en, eLanguages.ja };

	[SerializeField]
	string[] languageStringArray; 

	[SerializeField]
	int flagWidth = 165;
	[SerializeField]
	int flagHeight = 120;
		
	private float alphaValue = 0.6f;


	public UILanguage () {}
	
    public override void Awake()
    {
		base.Awake();

        // Languages beyond the number of buttons are dropped.
        int imax = eLangSupportedArray.Length;

        if (imax > btnLanguageArray.Length)
            imax = btnLanguageArray.Length;
        
        flagSpriteArray = new ex3DSprite[imax];


        // setup eLanguageArray
        eLanguageArray = new eLanguages[imax];
        for (int i = 0; i < imax; i++)
            eLanguageArray[i] = eLangSupportedArray[i];


        // setup strings
        languageStringArray = new string[imax];

		eLanguages currLanguage = GameData.Instance.currentLanguage;

		for (int i = 0; i < eLanguageArray.Length; i++)
		{
			eLanguages eLang = eLanguageArray[i];
			exTextureInfo texFlag = getFlag(eLang);
			// The template receives each flag texture before it is cloned, so every clone carries
			// its own flag. The size is only fixed the first time.
			flag_sprite.textureInfo = texFlag;
			if(!flag_sprite.customSize) {
				flag_sprite.customSize = true;
				flag_sprite.width = flagWidth;
				flag_sprite.height = flagHeight;
			}

			// Prototype Hack to adjust font 
			// to kanji
			// 
			// 2016 05 07 : for jp only
			// further language remains arial
			if(currLanguage != eLanguages.ja)
			{
				// The Japanese button switches to a dynamic font only when another language is
				// active.
				if(eLang == eLanguages.ja)
				{
					btnLanguageArray[i].label.UseDynamicFont = true;
				}
			}

			btnLanguageArray[i].SetActive(true);

			languageStringArray[i] = Languages.GetLanguage(eLang);

			// Clones the template under the button at x -11, keeping the template's y and z.
			ex3DSprite spriteFlag = UnityEngine.Object.Instantiate(flag_sprite) as ex3DSprite;
			spriteFlag.gameObject.transform.parent = btnLanguageArray[i].transform;
			spriteFlag.gameObject.transform.localPosition = new Vector3(-11, flag_sprite.transform.localPosition.y, flag_sprite.transform.localPosition.z);
			flagSpriteArray[i] = spriteFlag;

            // If the current language is not in the list, no button turns orange and
            // `currentIndex` stays 0.
            if (currLanguage == eLang)
            {
				spriteButtonArray[i].textureInfo = tex_button_orange;
				currentIndex = i;
			}
			else 
			{
				spriteButtonArray[i].textureInfo = tex_button_white;
				SetTransparency(btnLanguageArray[i],flagSpriteArray[i], alphaValue);
			}
		}


		// The template is hidden once all clones exist.
		flag_sprite.gameObject.SetActive(false);
	}


	private exTextureInfo getFlag(eLanguages eLang)
	{
		exTextureInfo texFlag;

		switch(eLang)
		{
			
		case eLanguages.en:
			texFlag = language_en;
			break;
		case eLanguages.ja:
			texFlag = language_jp;
			break;
		case eLanguages.ko:
			texFlag = language_ko;
			break;
		case eLanguages.zh_cn:
			texFlag = language_zh_cn;
			break;
		// English, Japanese, Korean and Simplified Chinese have their own flags; every other
		// language falls back to the English flag.
		default:
			texFlag = language_en;
			break;
		}

		return texFlag;
	}

	public override void OnPushed()
	{
		base.OnPushed();
		btnConfirm.AddUniqueEventHandler(onBtnChangeClick);
		for(int i = 0;i<btnLanguageArray.Length;i++) {
			btnLanguageArray[i].AddUniqueEventHandler(onBtnSelectLanguageClick);
		}
	}

	public override void OnPreShow()
	{
		base.OnPreShow();
		// Loops over the supported languages, not all buttons, so extra buttons keep their
		// existing labels.
		for(int i =0;i<languageStringArray.Length;i++) {
			btnLanguageArray[i].label.SetText(languageStringArray[i]);
		}
		textTitle.SetText(eLocalizationId.MSG_SELECT_LANGUAGE, 500, null);
		textDescription.SetText(eLocalizationId.MSG_LANGUAGE_OPTION_DESCRIPTION, 860, null);
	}

	public override void OnPopped()
	{
		base.OnPopped();
		btnConfirm.evClick -= onBtnChangeClick;
		for(int i = 0;i<btnLanguageArray.Length;i++) {
			btnLanguageArray[i].evClick -= onBtnSelectLanguageClick;
		}
	}

	void onBtnChangeClick(UIButton src) {

        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_LANGUAGE_CONFIRMATION, eGUI_Control.GUI_NORMAL,
            (GUI) =>
            {
                UILanguageConfirmation popup = (UILanguageConfirmation)GUI;
                // Passes the highlighted button, which the confirmation panel clones as its
                // preview.
                popup.Initialize(btnLanguageArray[currentIndex].gameObject, eLanguageArray[currentIndex]);
            }
        );
	}

	private void SetTransparency(UIButton button, ex3DSprite flagSprite, float alpha) {
		button.SetSpriteColor(new Color(button.buttonSprite.color.r, button.buttonSprite.color.g, button.buttonSprite.color.b, alpha));
		button.label.SetAlpha(alpha);
		flagSprite.color = new Color(flagSprite.color.r, flagSprite.color.g, flagSprite.color.b, alpha);
	}

	void onBtnSelectLanguageClick(UIButton src) {
		// The old highlight is cleared first. If no name matches, everything stays dimmed while
		// `currentIndex` keeps its old value.
		spriteButtonArray[currentIndex].textureInfo = tex_button_white;
		SetTransparency(btnLanguageArray[currentIndex], flagSpriteArray[currentIndex], alphaValue);


        for (int i = 0; i < btnLanguageArray.Length; i++)
        {
            // Matches by GameObject name, so the button names must be unique.
            if (src.name == btnLanguageArray[i].name) {
				spriteButtonArray[i].textureInfo = tex_button_orange;
				SetTransparency(btnLanguageArray[i], flagSpriteArray[i], 1.0f);
				currentIndex = i;
				break;
			}
		}
	}
}
