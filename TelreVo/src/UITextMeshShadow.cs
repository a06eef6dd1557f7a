/*
 * Drives a TextMesh label's text, size and color. Text can be set directly, wrapped to a width, or
 * animated as a counting number. Size comes from inspector fields and a per-font size table, and
 * color comes from a named skin preset. Awake finds the TextMesh, resolves the skin into a color
 * and shadow index, derives hasShadow from that index, swaps the font once, and pushes the
 * inspector fields into the mesh; Start then applies the color and any localized label. For SDF
 * fonts ApplyColor packs the shadow index into the two low bits of the alpha byte, while other
 * fonts get a plain color. Clipping swaps the renderer's shared material for a clipped one and
 * restores a font or SDF material when removed.
 */
using UnityEngine;
using System.Collections;
using TelreVo;
using TelreVo.Game.Shared;

[RequireComponent(typeof(TextMesh))]
public class UITextMeshShadow : MonoBehaviour
{
	/// <summary>
	/// GetSkinColor resolves each preset into an RGB color and a shadow index from -1 to 3; names
	/// ending in NoShadow get -1.
	/// </summary>
	public enum SkinColor
    {
		Null,
		Dark,
		Yellow,
        White,
        GrayNoShadow,
        DarkBrown,
        LightGreen,
        BrownNoShadow,
        Black,
        Orange,
        LightOrange,
        Gold,
        Elixir,
        Diamond,
        LightGold,
        Green,
        Gray,
        Red,
        WhiteNoShadow,
        RedNoShadow,
        RedWithWhiteShadow,
        DarkRed,
        DarkRedNoShadow,
        WhiteRedShadow,
        YellowWithRedShadow,
        YellowNoShadow,
        WorldOrangeNoShadow,
        Insufficient,
        OrangeSeaBuckthorn,
        RedAmaranth,
        RedWithYellowShadow,
        RedStrongNoShadow,
        DarkOrangeNoShadow,
        DeepTurquoiseNoShadow,
        DarkBlueWithWhiteShadow,
        BlueWithNoShadow,
        LightOrangeWithWhiteShadow,
        CameoNoShadow,      // 위키 바둑이 글씨 색
        MuesliNoShadow,     // 비밀노트 총 획득량 글씨 색
        GoldNoShadow,
        CheckboxNoShadow,
        TonysPinkNoShadow,  // 이벤트 타이머 색
        OldRoseNoShadow,    // 래빗쿠션 추가 제한 시간 글씨 색
        CharacterLevelNoShadow,   //캐릭터 레벨 색상
        PuzzleTimerBlue,    //비밀노트 퍼즐 타이머 색상
        TutorialOrange,     //튜토리얼 툴팁 텍스트 색상
        TutorialYellow,     //튜토리얼 툴팁(강조) 텍스트 색상
        SkillActivateBlueNoShadow,      //스킬 발동 후 스킬 설명 팝업 텍스트 색
        SkillActivateBlueWithWhiteShadow,   //스킬 발동 후 스킬 설명 팝업 텍스트 색
        FlashTextNoShadow,  // 공통된 경고창 텍스트 색상
        GreenWithBrownOutline, // 초록색에 갈색 아웃라인
        BrownWithWhiteShadow,   // 갈색에 흰색 그림자
        PurpleWithWhiteShadow,  // 자주색에 흰색 그림자
    }
    /// <summary>
    /// Holds the last text written by SetText_, after any wrapping, so it can contain inserted line
    /// breaks; GetText, Refresh, AppendText and the number animation read it back.
    /// </summary>
    string mainText;
    /// <summary>
    /// Set in Awake; many methods return early while it is null, so those calls do nothing before
    /// Awake.
    /// </summary>
    TextMesh mainTextMesh;

    /// <summary>
    /// A dynamic font takes the plain-color branch of ApplyColor and skips the SDF material when
    /// clipping is removed. It is also passed to the font swap and the wrapping helper.
    /// </summary>
    public bool UseDynamicFont = false;

    public TextAlignment _alignment = TextAlignment.Left;
    public TextAnchor _anchor;

    /// <summary>
    /// UpdateTextMesh turns this into a font-size bucket and a TextMesh.characterSize; values below
    /// 1 are raised to 1 in the field itself.
    /// </summary>
    public float _characterSize = 32.0f;

    /// <summary>
    /// UpdateTextMesh pushes this into the mesh, so SetText_ keeps it in step; otherwise a later
    /// UpdateTextMesh would restore an older string.
    /// </summary>
    [Multiline]
    public string _text;
    public SkinColor skinColor = SkinColor.Null;

    [UIEnumSearchBox]
    public string locId;

    /// <summary>
    /// With UseDynamicFont false, this selects the SDF path, where the shadow index travels in the
    /// alpha byte.
    /// </summary>
    private bool UseSDFFont = true;


    /// <summary>
    /// Computed once in Awake from the skin's shadow index (false only for -1), then passed to the
    /// font swap and the SDF material lookup.
    /// </summary>
    bool hasShadow = true;

    /// <summary>
    /// Holds the final string of a running number animation. A non-null value means the animation
    /// has not finished, so OnEnable can jump to it if the object was disabled mid-way.
    /// </summary>
    string targetText = null;

    /// <summary>
    /// SetText(text, width) remembers this width, and the other SetText overloads reuse it; any
    /// value of 0 or less turns wrapping off.
    /// </summary>
    public float textWrapWidth = -1.0f;

    /// <summary>
    /// Four entries, matching the largest shadow index GetSkinColor assigns (3) and the two alpha
    /// bits ApplyColor stores it in.
    /// </summary>
    static public Color[] allShadowColors = new Color[]
    {
        new Color(0.37647f, 0.22353f, 0.0745f),
        Color.white,
        // Red
        new Color(0.8667f, 0.051f, 0f),
        // Yellow
        new Color(1f, 0.921f, 0f),
    };

    /// <summary>
    /// -1 means no shadow, 0 to 3 come from GetSkinColor; re-resolving the skin overwrites it.
    /// </summary>
    int shadowIndex = -1;
    Color color = Color.white;

    public bool dropShadow = true;

    exClipping clip_;

    /// <summary>
    /// Builds the clip's material from the current shader and main texture, then re-resolves the
    /// skin, so a color from SetColor is replaced by the skin color. A repeat or null clip is
    /// ignored, and before Awake clip_ stays unset so a later call can retry.
    /// </summary>
    public void OnAddClipping(exClipping clip)
    {
        if (clip_ == clip || clip == null)
            return;

        if (mainTextMesh == null)
            return;

        clip_ = clip;

        Material orgMaterial = mainTextMesh.renderer.sharedMaterial;
        Material mtr = clip_.GetClippedMaterial(orgMaterial.shader, orgMaterial.mainTexture);
        mainTextMesh.renderer.sharedMaterial = mtr;
        SetSkinColor();
        ApplyColor();
    }

    /// <summary>
    /// If the clip is being destroyed, only the reference is dropped and the material is left as
    /// is. Otherwise the font's own material comes back. SDF fonts instead get the material
    /// ResourcesManager returns for that font material, the current language and both shadow flags.
    /// The skin color is then reapplied.
    /// </summary>
    public void OnRemoveClipping(bool clipDestroyed)
    {
        if (clip_ == null)
            return;

        clip_ = null;

        if (clipDestroyed)
            return;

        // restore orginal material
        Material mat = mainTextMesh.font.material;
        if (!UseDynamicFont && UseSDFFont)
        {
            string _lang = GameData.Instance.Localization.LanguageStr;
            Material sdfMat = ResourcesManager.Instance.GetSDFFontMaterial(
                mat, _lang, hasShadow, dropShadow);

            mainTextMesh.renderer.sharedMaterial = sdfMat;
        }
        else
        {
            mainTextMesh.renderer.sharedMaterial = mat;
        }

        SetSkinColor();
        ApplyColor();
    }

    /// <summary>
    /// Resolves and applies the preset at once; hasShadow and the font material are not recomputed.
    /// </summary>
    public void SetSkinColor(SkinColor c)
    {
        skinColor = c;
        SetSkinColor();
        ApplyColor();
    }

    public string GetText()
    {
        return mainText;
    }

    /// <summary>
    /// The width also becomes the remembered wrap width.
    /// </summary>
    public void SetText(eLocalizationId textId, float width, System.Collections.Hashtable dict = null)
    {
        var loc = GameData.Instance.Localization;
        SetText(loc.Get(textId), width, dict);
    }

    public void SetText(eLocalizationId textId)
    {
        var loc = GameData.Instance.Localization;
        SetText(loc.Get(textId));
    }

    /// <summary>
    /// Scales the requested spacing by the lineSpacing of the font's FontSizeMapping entry, or by 1
    /// without one; e.g. 1.2 with an entry of 0.8 gives 0.96.
    /// </summary>
    public void SetLineSpacing(float lineSpace)
    {
        if (mainTextMesh == null) return;

        FontSizeElement el = null;
        float scale = 1;
        GameData.Instance.FontSizeMapping.TryGetValue(mainTextMesh.font.name, out el);
        if (el != null)
        {
            scale = el.lineSpacing;
        }

        mainTextMesh.lineSpacing = lineSpace * scale;
    }

    /// <summary>
    /// gui 기획에서 작업자가 UITextMeshShadow 의 위치를 정할때 
    /// 기준 좌표 위치는 String의 중앙에 오도록 정할 수 있다. 이렇게 기준 위치 (string의 중앙)을 정한 후 
    /// 1. 가운데 정렬은 그대로 가셔도 되지만 왼쪽 정렬을 할 때는 기준좌표~string 왼쪽 끝 정렬해야 하며
    /// 2. 오른쪽 정렬을 할 경우 기준좌표~string 오른쪽 끝 정렬을 해야한다.
    /// </summary>
    public void SetAlignedTextPosition(UITextMeshShadow nextText, float additionPos = -10.0f)
    {
        // Puts nextText to the right of this text, offset by additionPos. Only MiddleLeft and
        // MiddleCenter anchors move it; other anchors write back its position unchanged. With
        // MiddleLeft, x = 20, width 100 and the default offset, nextText lands at 20 + 100 - 10 =
        // 110, or 105 under eLanguages.ko.
        if (mainTextMesh == null) return;

        eLanguages language = GameData.Instance.currentLanguage;
        if (language == eLanguages.ko)// 빈칸 간격을 통한 조절이 불가능하므로 위치 조정을통해 맞춰줌.
        {
            additionPos -= 5.0f;
        }

        Vector3 curSize = GetSize();
        Vector3 curPos = mainTextMesh.transform.localPosition;
        Vector3 nextPos = nextText.transform.localPosition;

        if (mainTextMesh.anchor == TextAnchor.MiddleLeft)
        {
            // curPos is a local copy, so this feeds the calculation without moving this text.
            curPos.x += curSize.x;
            nextPos.x = curPos.x + additionPos;
        }
        else if (mainTextMesh.anchor == TextAnchor.MiddleCenter)
        {
            // With curPos.x = 20 and width 100, nextText lands at 20 + 50 + 100 + additionPos.
            float length = curSize.x / 2.0f;
            float addition = curPos.x + length + curSize.x;
            nextPos.x = addition + additionPos;
        }

        nextText.transform.localPosition = nextPos;
    }

    /// <summary>
    /// Needs a non-empty locId and a loaded GameData with Localization; otherwise the current text
    /// stays.
    /// </summary>
    public void SetLabelFromLocId()
    {
        if (mainTextMesh == null) return;
        if (string.IsNullOrEmpty(locId))
            return;

        if (GameData.Instance != null)
        {
            var loc = GameData.Instance.Localization;
            if (loc != null)
            {
                SetText(loc.Get(locId));
            }
        }
    }

    /// <summary>
    /// Counts the shown number up or down to target over duration seconds. The start value is
    /// parsed from the current text: a failed parse counts as 0, and the cast truncates, so "12.7"
    /// starts at 12. Nothing happens on an inactive object, because Unity cannot start a coroutine
    /// there. Nothing happens either when the text is non-empty and already equals target; empty
    /// text with target 0 still animates.
    /// </summary>
    public void SetText(int target, float duration = 1, bool comma = false) {
        if (!gameObject.activeInHierarchy)
            return;

        var currentValueText = GetText();
        decimal currentValue;
        decimal.TryParse(currentValueText, out currentValue);
        var current = (int)currentValue;
        if (!string.IsNullOrEmpty(currentValueText) && current == target)
            return;

        // Set before starting so OnEnable can show the final value if deactivation stops the
        // coroutine early.
        targetText = comma ? string.Format("{0:#,##0}", target) : target.ToString();
        // Stops an earlier count so that two animations cannot write the text at once; it stops
        // every coroutine on this component.
        StopAllCoroutines();
        StartCoroutine(SetTextCR(current, target, duration, comma));
    }

    /// <summary>
    /// Each frame t grows by deltaTime/duration, and the value is the smoothstepped lerp rounded
    /// up, e.g. 0 to 100 over 1 s shows 50 at t = 0.5. The scale is 1.5 with a ±0.0666 wobble of
    /// 2.5 cycles until 3·cos(πt/2) drops below 1 near t ≈ 0.78. It then falls to about 0.93 at t =
    /// 1.
    /// </summary>
    private IEnumerator SetTextCR(int current, int target, float duration, bool comma) {
        var t = 0.0f;
        var val = current;
        while (t < 1.0f) {
            t += Time.deltaTime / duration;
            val = Mathf.CeilToInt(Mathf.Lerp(current, target, Mathf.SmoothStep(0, 1, t)));
            transform.localScale = Vector3.one * (1 + Mathf.Clamp01(3 * Mathf.Cos(Mathf.PI * 0.5f * t)) * 0.5f + 0.0666f * Mathf.Cos(Mathf.PI * 5.0f * t));
            if (comma)
                SetText(string.Format("{0:#,##0}", val));
            else
                SetText(val.ToString());
            yield return null;
        }
        // On the loop's last frame t ≥ 1 and SmoothStep clamps, so the number already equals
        // target; this resets scale and writes the exact formatted target.
        transform.localScale = Vector3.one;
        if (comma)
            SetText(string.Format("{0:#,##0}", target));
        else
            SetText(target.ToString());
        targetText = null;
    }

    #region Packing

    /// <summary>
    /// [ R ][ G ][ B ] == >  [ R ][ R ][ R ][ G ][ G ][ G ][ B ][ B ]
    /// </summary>
    void PackColorTo2Bytes(Color32 C, out byte b1, out byte b2)
    {
        // b1 holds red's top 5 bits over green's top 3 bits, and b2 holds blue's top 5 bits over
        // green's bits 4–2; white (255,255,255) gives 0xFF, 0xFF.
        b1 = (byte)(C.r & 0xF8);
        b2 = (byte)(C.b & 0xF8);

        b1 |= (byte)((C.g & 0xE0) >> 5);
        b2 |= (byte)((C.g & 0x1c) >> 2);
    }

    byte PackColorTo1Byte(Color32 C)
    {
        // Red's top 3 bits go to bits 7–5, green's top 3 to bits 4–2 and blue's top 2 to bits 1–0;
        // e.g. (255,128,64) gives 0xE0 | 0x10 | 0x01 = 0xF1.
        byte r = (byte)(C.r & 0xE0);
        byte g = (byte)((C.g & 0xE0) >> 3);
        byte b = (byte)((C.b & 0xC0) >> 6);

        return (byte)(r | g | b);
    }
    #endregion

    /// <summary>
    /// Kept in a field so later color or skin changes reuse it.
    /// </summary>
    public void SetAlpha(float a)
    {
        alpha = Mathf.Clamp01(a);
        ApplyColor();
    }

    float alpha = 1.0f;
    Color setter;
    /// <summary>
    /// Does nothing before Awake. On the SDF path alpha is scaled to 0–255 and its two low bits are
    /// replaced by shadowIndex, so alpha 1 with index 2 gives 252 + 2 = 254. A negative index adds
    /// nothing. Other fonts get the color with the float alpha.
    /// </summary>
    void ApplyColor()
    {
        if (mainTextMesh == null) return;
        if (!UseDynamicFont && UseSDFFont)
        {
            Color32 c = color;

            byte alphaCode = (byte)(Mathf.Clamp01(alpha) * 255.0f);
            // Clearing the low bits first means indices 0–3 cannot carry into the visible alpha.
            alphaCode &= 0xFC;
            byte shInd = 0;
            if (shadowIndex >= 0)
            {
                shInd = (byte)shadowIndex;
                alphaCode += shInd;
            }

            c.a = alphaCode;
            mainTextMesh.color = c;
        }
        else
        {
            setter = color;
            setter.a = alpha;
            mainTextMesh.color = setter;
        }
    }

    /// <summary>
    /// hasShadow must be derived after the skin sets shadowIndex, and before ChangeFont passes it
    /// on. Color is not applied here; Start does that, and it then replaces the inspector text with
    /// any localized label.
    /// </summary>
    void Awake()
    {
        mainTextMesh = GetComponent<TextMesh>();
        SetSkinColor();
        hasShadow = shadowIndex == -1 ? false : true;

        ChangeFont();

        UpdateTextMesh(mainTextMesh);
    }

    /// <summary>
    /// Finishes a number animation cut off by deactivation by showing its final text and restoring
    /// the scale; on the first enable targetText is null.
    /// </summary>
    void OnEnable()
    {
        if (targetText != null)
        {
            SetText_(targetText);
            transform.localScale = Vector3.one;
            targetText = null;
        }
    }

    void Start()
    {
        ApplyColor();
        SetLabelFromLocId();
    }


    bool isChangeFont = false;
    /// <summary>
    /// Runs the font swap once. While GameData.Instance is null it returns without setting the
    /// flag, so a later call retries.
    /// </summary>
    public void ChangeFont()
    {
        if (isChangeFont) return;
        if (GameData.Instance != null)
        {
            GameUtils.ChangeFont(gameObject, UseDynamicFont, UseSDFFont, hasShadow, dropShadow);
            isChangeFont = true;
        }
    }

    /// <summary>
    /// Re-applies mainText with the current wrap width; mainText already holds any line breaks
    /// added by earlier wrapping.
    /// </summary>
    public void Refresh()
    {
        SetText(mainText);
    }

    public void SetText(string text)
    {
        SetText(text, textWrapWidth, null);
    }

    /// <summary>
    /// The new text is in place before SetAlignedTextPosition measures it with GetSize.
    /// </summary>
    public void SetText(string text, UITextMeshShadow nextText, float additionPos = -10.0f)
    {
        SetText(text, textWrapWidth, null);
        SetAlignedTextPosition(nextText, additionPos);
    }

    /// <summary>
    /// 일반 텍스트에서 width를 넘어갈 때 
    /// width가 넘어가는 문자 앞에 \n 글자를 추가하여 줄 바꿈
    /// </summary>
    public void SetText(string text, float width, Hashtable dict = null)
    {
        // A width above 0 is stored and applied through StringUtils.StringWrap, with cutOnly when
        // the localization language is eLanguages.ko. Any other width is stored too, and the text
        // is set unwrapped.
        if (mainTextMesh == null) return;

        textWrapWidth = width;
        bool cutOnly = false;

        if (width > 0)
        {
            if (GameData.Instance != null && GameData.Instance.Localization.Language == eLanguages.ko)
            {
                cutOnly = true;
            }
            SetText_(StringUtils.StringWrap(mainTextMesh, text, width, cutOnly, UseDynamicFont));
        }
        else
        {
            SetText_(text);
        }
    }

    /// <summary>
    /// This color lasts until the skin is resolved again, as SetSkinColor(c) and the clipping
    /// handlers do.
    /// </summary>
    public void SetColor(Color c)
    {
        color = c;
        ApplyColor();
    }

    void SetSkinColor()
    {
        GetSkinColor(skinColor, ref color, ref shadowIndex);
    }

    /// <summary>
    /// Writes through the ref parameters only. Most presets set r, g and b and keep the incoming
    /// alpha, which ApplyColor replaces anyway. With no default case, a value outside the enum
    /// leaves both outputs unchanged.
    /// </summary>
    public void GetSkinColor(SkinColor skin, ref Color color, ref int shadowIndex)
    {
        switch (skin)
        {
			// Null and White resolve the same: white with shadow index 0.
			case SkinColor.Null:
				{
					color = Color.white;
					shadowIndex = 0;
				}
				break;

			case SkinColor.Dark:
				{
					color.r = 0.203f;
					color.g = 0.176f;
					color.b = 0.062f;
					shadowIndex = -1;
				}
				break;

			case SkinColor.Yellow:
				{
					color.r = 1.0f;
					color.g = 0.921f;
					color.b = 0.0f;
					shadowIndex = 0;
				}
				break;

            case SkinColor.White:
                {
                    color = Color.white;
                    shadowIndex = 0;
                }
                break;

            case SkinColor.GrayNoShadow:
                {
                    color.r = 0.576f;
                    color.g = 0.541f;
                    color.b = 0.431f;
                    shadowIndex = -1;
                }
                break;

            case SkinColor.DarkBrown:
                {
                    color.r = 0.302f;
                    color.g = 0.1647f;
                    color.b = 0.047f;
                    shadowIndex = 1;
                }
                break;

            case SkinColor.LightGreen:
                {
                    color.r = 0.633f;
                    color.g = 0.796f;
                    color.b = 0.266f;
                    shadowIndex = -1;
                }
                break;

            case SkinColor.BrownNoShadow:
                {
                    color.r = 0.349f;
                    color.g = 0.204f;
                    color.b = 0.18f;
                    shadowIndex = -1;
                }
                break;

            case SkinColor.Black:
                {
                    color = Color.black;
                    shadowIndex = -1;
                }
                break;

            case SkinColor.Orange:
                {
                    color.r = 1.0f;
                    color.g = 0.6314f;
                    color.b = 0.102f;
                    shadowIndex = 0;
                }
                break;

            case SkinColor.LightOrange:
                {
                    color.r = 0.968f;
                    color.g = 0.58f;
                    color.b = 0.113f;
                    shadowIndex = 0;
                }
                break;

            case SkinColor.Gold:
                {
                    color.r = 1.0f;
                    color.g = 0.78f;
                    color.b = 0.15f;
                    shadowIndex = 0;
                }
                break;

            case SkinColor.Elixir:
                {
                    color.r = 0.792f;
                    color.g = 1.0f;
                    color.b = 0.862f;
                    shadowIndex = 0;
                }
                break;

            case SkinColor.LightGold:
                {
                    color.r = 1.0f;
                    color.g = 0.984f;
                    color.b = 0.772f;
                    shadowIndex = 0;
                }
                break;

            case SkinColor.Diamond:
                {
                    color.r = 0.149f;
                    color.g = 0.47f;
                    color.b = 0.6157f;
                    shadowIndex = 0;
                }
                break;

            case SkinColor.Green:
                {
                    color.r = 0.545f;
                    color.g = 0.863f;
                    color.b = 0.106f;
                    shadowIndex = -1;
                }
                break;

            case SkinColor.Gray:
                {
                    color.r = 0.5f;
                    color.g = 0.5f;
                    color.b = 0.5f;
                    shadowIndex = -1;
                }
                break;

            case SkinColor.Red:
                {
                    color.r = 0.929f;
                    color.g = 0.109f;
                    color.b = 0.141f;
                    shadowIndex = 0;
                }
                break;

            case SkinColor.WhiteNoShadow:
                {
                    color = Color.white;
                    shadowIndex = -1;
                }
                break;
            // Same RGB as Red; the three red presets differ only in shadow index (0, -1, 1).
            case SkinColor.RedNoShadow:
                {
                    color.r = 0.929f;
                    color.g = 0.109f;
                    color.b = 0.141f;
                    shadowIndex = -1;
                }
                break;
            case SkinColor.RedWithWhiteShadow:
                {
                    color.r = 0.929f;
                    color.g = 0.109f;
                    color.b = 0.141f;
                    shadowIndex = 1;
                }
                break;
            case SkinColor.DarkRed:
                {
                    color.r = 0.563f;
                    color.g = 0.109f;
                    color.b = 0.141f;
                    shadowIndex = 1;
                    break;
                }
            case SkinColor.DarkRedNoShadow:
                {
                    color.r = 0.563f;
                    color.g = 0.0f;
                    color.b = 0.0f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.WhiteRedShadow:
                {
                    color = Color.white;
                    shadowIndex = 2;
                    break;
                }

            case SkinColor.YellowWithRedShadow:
                {
                    color.r = 1.0f;
                    color.g = 0.921f;
                    color.b = 0.0f;
                    shadowIndex = 2;
                    break;
                }
            case SkinColor.YellowNoShadow:
                {
                    color.r = 1.0f;
                    color.g = 0.921f;
                    color.b = 0.0f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.WorldOrangeNoShadow:
                {
                    color.r = 0.925f;
                    color.g = 0.639f;
                    color.b = 0.109f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.Insufficient:
                {
                    color.r = 1.0f;
                    color.g = 0.0f;
                    color.b = 0.0f;
                    shadowIndex = 0;
                    break;
                }

            case SkinColor.OrangeSeaBuckthorn:
                {
                    color.r = 0.918f;
                    color.g = 0.612f;
                    color.b = 0.329f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.RedAmaranth:
                {
                    color.r = 0.906f;
                    color.g = 0.165f;
                    color.b = 0.259f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.RedWithYellowShadow:
                {
                    // Same RGB as DarkRedNoShadow, with shadow index 3.
                    color.r = 0.563f;
                    color.g = 0.0f;
                    color.b = 0.0f;
                    shadowIndex = 3;
                    break;
                }
            case SkinColor.RedStrongNoShadow:
                {
                    color.r = 0.824f;
                    color.g = 0.0f;
                    color.b = 0.031f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.DarkOrangeNoShadow:
                {
                    color.r = 0.816f;
                    color.g = 0.376f;
                    color.b = 0.016f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.DeepTurquoiseNoShadow:
                {
                    color.r = 0.0f;
                    color.g = 0.302f;
                    color.b = 0.329f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.DarkBlueWithWhiteShadow:
                {
                    // Same RGB as Diamond, with shadow index 1 instead of 0.
                    color.r = 0.149f;
                    color.g = 0.47f;
                    color.b = 0.6157f;
                    shadowIndex = 1;
                    break;
                }
            case SkinColor.BlueWithNoShadow:
                {
                    color.r = 0.055f;
                    color.g = 0.298f;
                    color.b = 0.698f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.LightOrangeWithWhiteShadow:
                {
                    color.r = 0.968f;
                    color.g = 0.58f;
                    color.b = 0.113f;
                    shadowIndex = 1;
                    break;
                }

            case SkinColor.CameoNoShadow:
                {
                    color.r = 0.812f;
                    color.g = 0.635f;
                    color.b = 0.502f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.MuesliNoShadow:
                {
                    color.r = 0.69f;
                    color.g = 0.518f;
                    color.b = 0.404f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.GoldNoShadow:
                {
                    color.r = 1.0f;
                    color.g = 0.78f;
                    color.b = 0.15f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.CheckboxNoShadow:
                {
                    color.r = 0.941f;
                    color.g = 0.776f;
                    color.b = 0.635f;

                    shadowIndex = -1;
                    break;
                }
            case SkinColor.TonysPinkNoShadow:
                {
                    color.r = 0.902f;
                    color.g = 0.647f;
                    color.b = 0.545f;
                    shadowIndex = -1;
                    break;
                }
            case SkinColor.OldRoseNoShadow:
                {
                    color.r = 0.757f;
                    color.g = 0.533f;
                    color.b = 0.478f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.CharacterLevelNoShadow:
                {
                    color.r = 1.0f;
                    color.g = 0.792f;
                    color.b = 0.203f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.PuzzleTimerBlue:
                {
                    color.r = 0.619f;
                    color.g = 0.886f;
                    color.b = 0.996f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.TutorialOrange:
                {
                    color.r = 0.957f;
                    color.g = 0.4f;
                    color.b = 0.271f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.TutorialYellow:
                {
                    color.r = 0.96f;
                    color.g = 0.615f;
                    color.b = 0.18f;
                    shadowIndex = -1;
                    break;
                }

            case SkinColor.SkillActivateBlueNoShadow:
                {
                    color.r = 0.0f;
                    color.g = 0.207f;
                    color.b = 0.545f;
                    shadowIndex = -1;
                }
                break;

            case SkinColor.SkillActivateBlueWithWhiteShadow:
                {
                    color.r = 0.0f;
                    color.g = 0.207f;
                    color.b = 0.545f;
                    shadowIndex = 1;
                }
                break;

            case SkinColor.FlashTextNoShadow:
                {
                    color.r = 0.961f;
                    color.g = 0.403f;
                    color.b = 0.275f;
                    shadowIndex = -1;
                }
                break;

            case SkinColor.GreenWithBrownOutline:
                {
                    // Same RGB as Green, but with shadow index 0.
                    color.r = 0.545f;
                    color.g = 0.863f;
                    color.b = 0.106f;
                    shadowIndex = 0;
                }
                break;
            case SkinColor.BrownWithWhiteShadow:
                {
                    color.r = 0.545f;
                    color.g = 0.18f;
                    color.b = 0.0f;
                    shadowIndex = 1;
                }
                break;

            case SkinColor.PurpleWithWhiteShadow:
                {
                    color.r = 0.451f;
                    color.g = 0.196f;
                    color.b = 0.886f;
                    shadowIndex = 1;
                }
                break;
        }
    }

    /// <summary>
    /// Sets the color by resource.
    /// </summary>
    /// <param name='itemType'> 
    /// Item type.
    /// </param>
    /// <param name='amt'> 
    /// Amt.
    /// </param>
    public void SetColorByResource(eItemTypeId itemType, int amt)
    {
        // The label becomes Insufficient when InventoryHelper.CanAdd rejects adding -amt to the
        // player's inventory. Otherwise Coin, Elixir and Diamond map to their presets.
        var needChange = true;

        if (!InventoryHelper.CanAdd(Player.Instance.UserState.Dto.Inventory, itemType, -amt))
        {
            SetSkinColor(SkinColor.Insufficient);
        }
        else
        {
            switch (itemType)
            {
                case eItemTypeId.Coin:
                    {
                        SetSkinColor(SkinColor.Gold);
                    }
                    break;
                case eItemTypeId.Elixir:
                    {
                        SetSkinColor(SkinColor.Elixir);
                    }
                    break;
                case eItemTypeId.Diamond:
                    {
                        SetSkinColor(SkinColor.Diamond);
                    }
                    break;
                default:
                    // Other item types keep their current skin, and the final ApplyColor is
                    // skipped.
                    needChange = false;
                    break;
            }
        }

        if (needChange == true)
            ApplyColor();
    }



    #region Text Edit

    /// <summary>
    /// Bypasses wrapping. Null becomes empty, and the text goes to mainText, the mesh and _text
    /// together. It reads mainTextMesh without a check, so Awake must have run.
    /// </summary>
    public void SetText_(string text)
    {
        if (text == null) text = string.Empty;

        mainText = text;
        mainTextMesh.text = mainText;
        _text = text;
    }

    /// <summary>
    /// Goes through SetText, so the joined string is wrapped again with the remembered width.
    /// </summary>
    public void AppendText(string text)
    {
        SetText(mainText + text);
    }

    /// <summary>
    /// Size of the renderer's world-space bounds, or zero before Awake.
    /// </summary>
    public Vector3 GetSize()
    {
        if (mainTextMesh == null)
        {
            return Vector3.zero;
        }

        return mainTextMesh.renderer.bounds.size;
    }

    #endregion


    public void SetActive(bool b)
    {
        if (gameObject.activeSelf != b)
        {
            gameObject.SetActive(b);
        }

    }

    public void Move(float x, float y)
    {
        var v = transform.position;
        v.x += x;
        v.y += y;

        transform.position = v;
    }

    public TextMesh MainTextMesh
    {
        get { return mainTextMesh; }
    }

    public bool activeSelf()
    {
        return gameObject.activeSelf;
    }

    public void SetCharacterSize(float size)
    {
        _characterSize = size;
        UpdateTextMesh(mainTextMesh);
    }

    /// <summary>
    /// Copies alignment, anchor and text into the mesh, writing only values that differ. In play
    /// mode, a FontSizeMapping entry for the font supplies size and scale, with zero fields keeping
    /// 16 and 1, and the mesh's fontSize is left alone. Otherwise _characterSize picks a font size
    /// of 16, 24 or 48 at the 16 and 32 limits. characterSize = _characterSize × 10 / font_size ×
    /// scale, so the default 32 gives 320 / 24 ≈ 13.33.
    /// </summary>
    public void UpdateTextMesh(TextMesh text_mesh)
    {
        if (text_mesh == null)
            return;

        if (text_mesh.alignment != _alignment)
            text_mesh.alignment = _alignment;

        if (text_mesh.anchor != _anchor)
            text_mesh.anchor = _anchor;

        if (text_mesh.text != _text)
            text_mesh.text = _text;

        int font_size = 16;
        float character_size = 1.0f;

        if (_characterSize < 1.0f)
            _characterSize = 1.0f;

        // 스크립트로 스스로 폰트 사이즈를 바꾸는 경우 vs 그렇지 않는 경우 (데이터로 관리하면 주로 그 경우에 해당)

        bool setFontSize = true;
        float sizeScale = 1;

        if (Application.isPlaying)
        {
            FontSizeElement el = null;
            if (GameData.Instance.FontSizeMapping.TryGetValue(text_mesh.font.name, out el))
            {
                if (el.scale != 0)
                    sizeScale = el.scale;

                if (el.size != 0)
                    font_size = el.size;

                setFontSize = false;
            }
        }

        if (setFontSize)
        {
            if (_characterSize <= 16.0f)
            {
                font_size = 16;
            }
            else if (_characterSize <= 32.0f)
            {
                font_size = 24;
            }
            else
            {
                font_size = 48;
            }
            if (text_mesh.fontSize != font_size)
                text_mesh.fontSize = font_size;
        }

        character_size = (_characterSize * 10.0f / font_size) * sizeScale;
        if (text_mesh.characterSize != character_size)
            text_mesh.characterSize = character_size;
    }
}
