/*
 * Draws a number or short numeric string as a row of atlas sprites, one sprite per glyph.
 * SetNumberType fills a fixed table of fourteen texture slots, the digits 0 to 9 followed by plus,
 * comma, colon and percent, using names built from a per-style prefix. A null slot means that
 * style has no such glyph. Both SetNumber overloads reuse a growing pool of child sprites, hide
 * the unused ones, total the width with padding, then place the sprites leftward according to the
 * alignment. The timed overload runs a coroutine that counts toward a target with a scale pulse
 * and ends on the exact value.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Text.RegularExpressions;

public class UIGraphicNumber : MonoBehaviour
{
    public enum NumberType
    {
        Attack,
        Block,
        Load,
        Score,
        Chain,
        ClassUp,
        NewHighScore,
        Shop,
        WaveCount,
        Elixir,
        SimpleBrown,
        Countdown,
        Append,
    }

    /// <summary>
    /// Slot indices that follow the ten digit slots; totalTexInfo sizes the table.
    /// </summary>
    const int Plus = 10,
           Comma = 11,
           Colon = 12,
           PercentUp = 13,
           totalTexInfo = 14;
    public exAtlas atlas;
    public ex3DSprite item;
    public TextAlignment _alignment = TextAlignment.Center;
    public NumberType type = NumberType.Attack;
    /// <summary>
    /// Holds the last string shown through SetNumber(string); the integer overload resets it to
    /// null.
    /// </summary>
    public string valueText { get; private set; }
    public int value;
    public float padding;
    /// <summary>
    /// Total row width from the last SetNumber call, padding included.
    /// </summary>
    public float width { get; set; }
    /// <summary>
    /// Pool of instantiated glyph sprites; it only grows, and surplus entries are deactivated
    /// rather than destroyed.
    /// </summary>
    List<ex3DSprite> valueSprites;
    exTextureInfo[] texInfo;
    /// <summary>
    /// The running count-up coroutine, kept so that a new timed call can stop it.
    /// </summary>
    IEnumerator numJumpAnim;
    bool isInitialized = false;
    Color baseColor;

    void Initialize()
    {
        // Lets the public setters call this before Awake has run, for example while the object is
        // inactive, without rebuilding the table or pool.
        if (isInitialized) return;
        isInitialized = true;
        baseColor = Color.white;
        texInfo = new exTextureInfo[totalTexInfo];
        valueSprites = new List<ex3DSprite>();
        // forceUpdate is required because type already equals the serialized field, which would
        // otherwise return early and leave the table empty.
        SetNumberType(type, true);
    }

    void Awake()
    {
        Initialize();
        SetNumber(value);
    }

    void AddSprite()
    {
        // New sprites sit at this object's local origin and take the current base colour, so
        // earlier SetColor or SetAlpha calls also apply to them.
        ex3DSprite sprite = (ex3DSprite)UnityEngine.Object.Instantiate(item);
        sprite.transform.parent = transform;
        sprite.transform.localPosition = Vector3.zero;
        sprite.color = baseColor;
        valueSprites.Add(sprite);
    }

    /// <summary>
    /// Counts base-ten digits by repeated division: 1234 gives 4, and 0 or any negative number
    /// gives 1 because the loop never runs.
    /// </summary>
    int GetDigitCount(int num)
    {
        int i = 0;
        while (num > 0)
        {
            num /= 10;
            ++i;
        }
        if (i == 0) i = 1;
        return i;
    }

    /// <summary>
    /// Place 0 is the ones digit: ExtractDigit(1234, 2) divides by 100 to get 12, then 12 % 10
    /// gives 2.
    /// </summary>
    int ExtractDigit(int num, int place)
    {
        int div = (int)Mathf.Pow(10, place);
        return (num / div) % 10;
    }

    public void SetNumberType(NumberType _type, bool forceUpdate = false)
    {
        if (!forceUpdate && type == _type) return;
        type = _type;
        string prefix = string.Empty;
        switch (_type)
        {
            case NumberType.Attack:
                prefix = "Puzzle_layout_ATTACK_";
                break;
            case NumberType.Block:
                prefix = "Puzzle_layout_BLOCK_";
                break;
            case NumberType.Load:
                prefix = "Puzzle_layout_LOAD_";
                break;
            case NumberType.Score:
                prefix = "Puzzle_layout_SCORE_";
                break;
            case NumberType.Chain:
                prefix = "Puzzle_layout_CHAIN-NUMBERS_";
                break;
            case NumberType.ClassUp:
                prefix = "RESULTS_CLASS-UP_";
                break;
            case NumberType.NewHighScore:
                prefix = "RESULTS_HIGHSCORE_";
                break;
            case NumberType.Shop:
                prefix = "puzzle_shop_number_";
                break;
            case NumberType.WaveCount:
                prefix = "Text_Wave_";
                break;
            case NumberType.Elixir:
                prefix = "SimpleElixir_";
                break;
            case NumberType.SimpleBrown:
                prefix = "SimpleBrown_";
                break;
            case NumberType.Countdown:
                prefix = "Text_TimesUp_";
                break;
            case NumberType.Append:
                prefix = "Text_Append_";
                break;
        }
        for (int i = 0; i < Plus; ++i)
        {
            // Each digit slot looks up the prefix plus the digit, so slot 7 uses prefix + "7".
            texInfo[i] = atlas.GetTextureInfoByName(prefix + i);
        }
        texInfo[Plus] = atlas.GetTextureInfoByName(prefix + "+");
        texInfo[Comma] = atlas.GetTextureInfoByName(prefix + "comma");
        texInfo[Colon] = atlas.GetTextureInfoByName(prefix + "colon");
        texInfo[PercentUp] = atlas.GetTextureInfoByName(prefix + "%UP");
    }

    public void SetNumber(string text)
    {
        Initialize();
        valueText = text;
        // Builds a character class from the symbols this style can draw; plus is included only
        // when the text actually contains one.
        string targetChars = ((texInfo[Plus] != null && text.Contains("+")) ? "+" : string.Empty) +
                             ((texInfo[Comma] == null) ? string.Empty : ",") +
                             ((texInfo[Colon] == null) ? string.Empty : ":") +
                             ((texInfo[PercentUp] == null) ? string.Empty : "%");
        // With comma and colon glyphs only, the pattern becomes \d*[,:]*.
        targetChars = string.IsNullOrEmpty(targetChars) ? string.Empty : "[" + targetChars + "]*";
        string str = @"\d*" + targetChars;

        string parseText = string.Empty;
        // Concatenating all matches drops every character outside the digits and allowed symbols,
        // so "x12:30" yields "12:30".
        MatchCollection mc = Regex.Matches(text, str);
        for (int i = 0; i < mc.Count; ++i)
        {
            parseText += mc[i].Value;
        }

        //Setting value sprites
        float width = 0;
        int length = parseText.Length;
        int[] charList = new int[length];
        // j starts at the parsed length so that the loop below hides every pooled sprite beyond
        // the string.
        int j = length;
        for (int i = 0; i < length; ++i)
        {
            int index = -1;
            switch (parseText[i])
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    int.TryParse(parseText[i].ToString(), out index);
                    break;
                case '+':
                    index = Plus;
                    break;
                case ',':
                    index = Comma;
                    break;
                case ':':
                    index = Colon;
                    break;
                case '%':
                    index = PercentUp;
                    break;
            }

            charList[i] = index;
            // Characters without a glyph keep index -1 in charList and are skipped again in the
            // placement loop.
            if (index == -1 || index > texInfo.Length || texInfo[index] == null) continue;

            //Adding sprite
            if (valueSprites.Count <= i) AddSprite();

            valueSprites[i].gameObject.SetActive(true);
            valueSprites[i].textureInfo = texInfo[index];
            width += valueSprites[i].textureInfo.width;
            // Padding is counted only between glyphs, not after the last one.
            if (i < length - 1) width += padding;
        }
        for (; j < valueSprites.Count; ++j)
        {
            valueSprites[j].gameObject.SetActive(false);
        }

        this.width = width;
        float advance;
       
        // Placement moves leftward from advance: Left starts at width so the row spans 0 to width,
        // Right starts at 0 so the row ends at the origin, and the default centres it.
        if (_alignment == TextAlignment.Left)
        {
            advance = width;
        }
        else if (_alignment == TextAlignment.Right)
        {
                advance = 0;
        }
        else
        {
            advance = width / 2;
        }

        Vector3 offset = new Vector3(advance, 0, 0);

        // Goes from the last character to the first while moving left, so the string reads on
        // screen in its original order.
        for (int i = length - 1; i >= 0; --i)
        {
            int index = charList[i];
            if (index == -1 || texInfo[index] == null) continue;
            // Each sprite is positioned by its centre: step half its width, place it, then step
            // the other half plus the padding.
            float textureWidth = valueSprites[i].textureInfo.width / 2;
            offset.x -= textureWidth;
            valueSprites[i].transform.localPosition = offset;
            valueSprites[i].transform.localScale = Vector3.one;
            offset.x -= textureWidth + padding;
        }
    }

    public void SetNumber(int num)
    {
        Initialize();
        value = num;
        valueText = null;
        int digitCount = GetDigitCount(num);
        int i = 0;
        float width = 0;
        // Commas are planned only when the style has a comma glyph and the number has at least
        // three digits.
        int precomma = texInfo[Comma] != null ? (digitCount / 3) : 0;
        int extra = 0;
        // Sprites are filled from the ones digit upward; extra counts the commas already inserted,
        // which shifts later digits one pool slot along.
        for (i = 0; i < digitCount; ++i)
        {
            int digit = ExtractDigit(num, i);
            if (digit < 0 || digit > texInfo.Length || texInfo[digit] == null) continue;

            //Adding sprite
            if (valueSprites.Count <= i + extra) AddSprite();

            // Inserts a comma before every third digit, so 1234567 fills the slots as 7, 6, 5,
            // comma, 4, 3, 2, comma, 1, and extra ends at 2.
            if (precomma > 0 && i % 3 == 0 && i != 0)
            {
                valueSprites[i + extra].gameObject.SetActive(true);
                valueSprites[i + extra].textureInfo = texInfo[Comma];
                width += valueSprites[i + extra].textureInfo.width;
                width += padding;
                ++extra;
                if (valueSprites.Count <= i + extra) AddSprite();
            }

            valueSprites[i + extra].gameObject.SetActive(true);
            valueSprites[i + extra].textureInfo = texInfo[digit];
            width += valueSprites[i + extra].textureInfo.width;
            if (i < digitCount - 1) width += padding;
        }
        // Hiding starts after the last digit and comma slot that was used.
        i += extra;
        for (; i < valueSprites.Count; ++i)
        {
            valueSprites[i].gameObject.SetActive(false);
        }

        this.width = width;
        float advance;
        if (_alignment == TextAlignment.Left)
        {
            advance = width;
        }
        else if (_alignment == TextAlignment.Right)
        {
            advance = 0;
        }
        else
        {
            advance = width / 2;
        }

        Vector3 offset = new Vector3(advance, 0, 0);
        // Commas are moved vertically by half the height difference between the comma and zero
        // textures.
        float offsetY = extra > 0 ? (texInfo[Comma].height - texInfo[0].height) / 2 : 0;
        for (i = 0; i < digitCount + extra; ++i)
        {
            int digit = ExtractDigit(num, i);
            if (digit < 0 || digit >= texInfo.Length || texInfo[digit] == null)
                continue;
            if (extra > 0 && valueSprites[i].textureInfo == texInfo[Comma])
            {
                offset.y = offsetY;
            }
            else
            {
                offset.y = 0;
            }
            float textureWidth = valueSprites[i].textureInfo.width / 2;
            offset.x -= textureWidth;
            valueSprites[i].transform.localPosition = offset;
            valueSprites[i].transform.localScale = Vector3.one;
            offset.x -= textureWidth + padding;
        }
    }

    public void SetNumber(int num, float duration, string prefixStr = null)
    {
        // Stopping the previous coroutine keeps two animations from writing to the display at
        // once.
        if (numJumpAnim != null)
        {
            StopCoroutine(numJumpAnim);
        }
        if (prefixStr != null)
        {
            // Starts from value, which SetNumber(int) updates on every frame, so an interrupted
            // count continues from the number currently shown.
            numJumpAnim = SetNumberCR(value, num, duration, prefixStr);
        }
        else
        {
            numJumpAnim = SetNumberCR(value, num, duration);
        }
        StartCoroutine(numJumpAnim);
    }

    IEnumerator SetNumberCR(int start, int target, float duration, string prefixStr = null)
    {
        float time = 0;
        while (time < duration)
        {
            // Mathf.Lerp followed by the int cast truncates, so the exact target appears only
            // after the loop ends.
            float mid = time / duration;

            int value = (int)Mathf.Lerp(start, target, mid);
            SetNumber(value);

            // The first term stays at 0.5 until 3·cos drops below 1, near 78% of the duration,
            // then falls to 0; the second adds a ±0.0666 wobble over 2.5 cycles, so the scale
            // moves from about 1.567 to about 0.933.
            transform.localScale = Vector3.one * (1f + Mathf.Clamp01(3f * Mathf.Cos((Mathf.PI / 2f) * mid)) * 0.5f + 0.0666f * Mathf.Cos(5f * Mathf.PI * mid));

            yield return new WaitForEndOfFrame();
            // Time advances only after the frame yield, so the first frame always shows the start
            // value.
            time += Time.deltaTime;
        }

        this.value = target;

        // Guarantee the int value display
        if (prefixStr != null)
        {
            string textValue = this.value.ToString();
            // With a prefix, the final frame goes through the string overload, which keeps only
            // the digits and symbols that this style supports.
            SetNumber(prefixStr + textValue);
        }
        else
        {
            SetNumber(this.value);
        }

        transform.localScale = Vector3.one;
    }

    public void SetActive(bool b)
    {
        if (gameObject.activeSelf != b)
        {
            gameObject.SetActive(b);
        }
    }

    public void SetAlpha(float a)
    {
        // Only the alpha changes; the RGB stays as last set by SetColor.
        baseColor.a = a;
        for (int i = 0; i < valueSprites.Count; ++i)
        {
            valueSprites[i].color = baseColor;
        }
    }

    public void SetColor(Color c)
    {
        baseColor = c;
        for (int i = 0; i < valueSprites.Count; ++i)
        {
            valueSprites[i].color = baseColor;
        }
    }
}
