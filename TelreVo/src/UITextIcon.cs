/*
 * Turns a string with embedded `^FONTPIC_...^` markers into a row of text meshes and inline icon
 * sprites, and shows a hint bubble when an icon is pressed. `SetText` sets things up once through
 * `Initialize`, destroys the previous pieces in `Clear`, and splits the text in `ParseText` into
 * per-line items. `StitchText` then lays those items out left to right and calls `AnchorText`,
 * which measures them with `CalculateBounds`, aligns each line with `AlignText`, moves the shared
 * anchor child and sizes the collider. Icon textures and descriptions come from `RetreiveTexInfo`,
 * which caches them in static arrays shared by every instance. `OnDown` and `OnUp` show and hide
 * the hint bubble.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class UITextIcon : UIEntity
{
    /// <summary>
    /// One size unit for the whole layout: it is the text size, the icon height, the line step
    /// (times `lineSpacing`), and a quarter of it is the gap placed before each icon.
    /// </summary>
    public float _characterSize = 32;
    public bool dropShadow = true;
    private bool UseDynamicFont;
    /// <summary>
    /// Passed to the hidden parse helper before each parse, so a positive width lets it break long
    /// text into extra lines. A positive width also changes the hint text of a non-white bubble
    /// when the hint is built.
    /// </summary>
    public float textWrapWidth = -1;
    /// <summary>
    /// Each line's y is `-lineId * _characterSize * lineSpacing`, so with size 32 and 1.15 the
    /// second line sits at y = -36.8.
    /// </summary>
    public float lineSpacing = 1.15f;
    public TextAlignment _alignment;
    public TextAnchor _anchor;
    public string _text;
    public UITextMeshShadow.SkinColor skinColor;

    /// <summary>
    /// Read by `SetLabelFromLocId` on `Start` and passed to the localization lookup by its string
    /// form.
    /// </summary>
    [UIEnumSearchBox]
    public string locId;

    public exAtlas atlas;
    /// <summary>
    /// Read only in the one-time `Initialize`, so changing it after the first `SetText` has no
    /// effect.
    /// </summary>
    public bool useCollider = true;

    /// <summary>
    /// Guards the one-time setup in `Initialize`. Later `SetText` calls reuse the anchor, helper,
    /// lists and hint made on the first call.
    /// </summary>
    private bool isInitialized = false;
    private static readonly char escapeEnter = '\n';
    /// <summary>
    /// `textMeshes` and `icons` hold the created objects so `Clear` can destroy them. `textIcons`
    /// holds both kinds in reading order, and that order is what layout and alignment walk.
    /// </summary>
    private List<UITextMeshShadow> textMeshes;
    private List<ex3DSprite> icons;
    private List<UITextIconItem> textIcons;
    /// <summary>
    /// Marker bodies in the order the regex found them. `ParseText` hands them out one by one, one
    /// per `^^` split point.
    /// </summary>
    private List<string> iconStrs = new List<string>();
    
    private BoxCollider2D boxCollider;
    /// <summary>
    /// Union of all item bounds in the anchor's layout space, filled by `CalculateBounds`;
    /// `GetSize` scales it to world size.
    /// </summary>
    private Bounds _bounds = new Bounds();
    /// <summary>
    /// Child that parents every text and icon piece; its local position is what `AnchorText` shifts
    /// to apply `_anchor`.
    /// </summary>
    private Transform anchorObject;
    /// <summary>
    /// Hidden text mesh that gets the marker-replaced text. Its `GetText` result is what is split
    /// on newlines, so any line breaks it adds become separate lines.
    /// </summary>
    private UITextMeshShadow parseHelper;

    //hint
    private ex3DSprite hintBubble;
    private UITextMeshShadow hintText;

    //calculated bound
    private float maxLineWidth = 0;

    /// <summary>
    /// Static caches indexed by `(int)IconType`, shared by all instances. Any instance's
    /// `OnDestroy` clears them, and the next `Initialize` recreates them empty.
    /// </summary>
    private static exTextureInfo[] texInfo = null;
    private static string[] texDesc = null;

    /// <summary>
    /// Marker names must match these member names exactly, because `RetreiveTexInfo` parses the
    /// marker body with `Enum.Parse`. `COUNT` sizes the cache arrays.
    /// </summary>
    public enum IconType
    {
        FONTPIC_CTY_CHAR_FOOD_HERO,
        FONTPIC_CTY_CHAR_CANDY_MONSTER,

        FONTPIC_ITY_COIN,
        FONTPIC_ITY_DIAMOND,
        FONTPIC_ITY_ELIXIR,
        FONTPIC_ITY_MEDAL,

        FONTPIC_ETY_WATER,
        FONTPIC_ETY_TREE,
        FONTPIC_ETY_FIRE,
        FONTPIC_ETY_DARK,
        FONTPIC_ETY_LIGHT,

        FONTPIC_STAGE_STARSTICK,
        FONTPIC_STAGE_TREASUREBOX,
        FONTPIC_STAGE_FLAG,

        FONTPIC_UI_SKILL,
        FONTPIC_UI_CHAR_LV,
        FONTPIC_UI_CHAR_ATT,
        FONTPIC_UI_SCORE,
        FONTPIC_UI_LUNCH_BOX,
        FONTPIC_UI_INBOX,
        FONTPIC_UI_LEADER_ABILITY,

        FONTPIC_ICON_WHITE_ARROW,

        FONTPIC_ITY_TICKET_HERO_WHITEOUTLINE,
        FONTPIC_ITY_TICKET_MONSTER_WHITEOUTLINE,

        FONTPIC_ITY_COINELIXIR,

        FONTPIC_UI_HELP_CHAR_SCORE,
        FONTPIC_UI_HELP_CHAR_ATTACK_POWER,

        FONTPIC_ITY_CANDY,
        FONTPIC_ITY_TICKET_HERO_GACHA,
        FONTPIC_ITY_TICKET_MONSTER_GACHA,
        FONTPIC_ITY_CANDY_TICKET,

        COUNT
    }

    public enum eHintBubble
    {
        WHITE_BUBBLE,
        ORANGE_BUBBLE,
    }

    /// <summary>
    /// Set only on the first `Initialize`. It picks the bubble image and the hint text colour.
    /// </summary>
    private eHintBubble hintBubbleType = eHintBubble.WHITE_BUBBLE;
    private string hintImageName = null;

    /// <summary>
    /// One laid-out piece, a text segment or an icon, with the source line it came from and its
    /// bounds in layout space.
    /// </summary>
    private class UITextIconItem
    {
        public Transform reference;
        public bool isIcon;
        public string description;
        /// <summary>
        /// Zero-based line index after wrapping. Items are appended line by line, so lineIds never
        /// go down along `textIcons`.
        /// </summary>
        public int lineId;

        /// <summary>
        /// `Bounds` is a struct, so `Bound` hands out a copy; only the two methods below change the
        /// stored value.
        /// </summary>
        private Bounds _bound = new Bounds();

        public UITextIconItem(Transform _reference, bool _isIcon, string _description = "")
        {
            reference = _reference;
            isIcon = _isIcon;
            description = _description;
        }

        public Bounds Bound { get { return _bound; } }

        /// <summary>
        /// An icon takes its sprite width and height and a text segment takes `GetSize()`. If the
        /// expected component is absent, the size stays at its previous value, zero for a new item.
        /// </summary>
        public void CalculateBoundSize()
        {
            if (isIcon)
            {
                ex3DSprite sprite = reference.GetComponent<ex3DSprite>();
                if (sprite == null)
                    return;

                _bound.size = new Vector3(sprite.width, sprite.height, 1);

            }
            else
            {
                UITextMeshShadow textMesh = reference.GetComponent<UITextMeshShadow>();
                if (textMesh == null)
                    return;

                _bound.size = textMesh.GetSize();
            }
        }

        /// <summary>
        /// Treats `pos` as the item's corner and centres the box from it. For example, pos (10,
        /// -36.8) and size (32, 32) give a centre of (26, -20.8).
        /// </summary>
        public void UpdateBoundCenter(Vector3 pos)
        {
            _bound.center =
                new Vector3(pos.x + _bound.size.x / 2, pos.y + _bound.size.y / 2, pos.z);
        }
    }

    /// <summary>
    /// Forwarded only to the text meshes; icons and the hint bubble are not clipped here. Nothing
    /// happens before the first `SetText` creates the list.
    /// </summary>
    public void OnAddClipping(exClipping clip)
    {
        if (textMeshes == null)
            return;

        for (int i = 0; i < textMeshes.Count; ++i)
        {
            textMeshes[i].OnAddClipping(clip);
        }        
    }

    public void OnRemoveClipping(bool clipDestroyed)
    {
        if (textMeshes == null)
            return;
        
        for (int i = 0; i < textMeshes.Count; ++i)
        {
            textMeshes[i].OnRemoveClipping(clipDestroyed);
        }
    }

    /// <summary>
    /// The colour is stored even before initialization, so text meshes created later start with it
    /// via `CreateTextMeshShadow`.
    /// </summary>
    public void SetSkinColor(UITextMeshShadow.SkinColor c)
    {
        if (skinColor == c)
            return;

        skinColor = c;

        if (textMeshes == null)
            return;

        for (int i = 0; i < textMeshes.Count; ++i)
        {
            textMeshes[i].SetSkinColor(c);
        }
    }

    /// <summary>
    /// `index` counts text segments only, in creation order; icons are not counted. An index out of
    /// range is ignored.
    /// </summary>
    public void SetSkinColor(UITextMeshShadow.SkinColor c, int index)
    {
        if (textMeshes == null)
            return;

        if (index < 0 || index >= textMeshes.Count)
            return;

        UITextMeshShadow textMesh = textMeshes[index];
        if (textMesh.skinColor == c)
            return;

        textMesh.SetSkinColor(c);
    }

    /// <summary>
    /// Null or empty text returns before the width is stored, so the old wrap width stays in place.
    /// </summary>
    public void SetText(string text, float width, eHintBubble bubbleType = eHintBubble.WHITE_BUBBLE)
    {
        if (string.IsNullOrEmpty(text))
            return;

        textWrapWidth = width;

        SetText(text, bubbleType);
    }

    /// <summary>
    /// Null or empty text leaves the current content shown. `bubbleType` only matters on the first
    /// call, because `Initialize` returns early afterwards.
    /// </summary>
    public void SetText(string text, eHintBubble bubbleType = eHintBubble.WHITE_BUBBLE)
    {
        if (string.IsNullOrEmpty(text))
            return;

        Initialize(bubbleType);
        Clear();
        ParseText(text);
        StitchText();
    }

    public void SetText(TelreVo.Game.Shared.eLocalizationId locId, eHintBubble bubbleType = eHintBubble.WHITE_BUBBLE)
    {
        TelreVo.Localization loc = GameData.Instance.Localization;

        SetText(loc.Get(locId), bubbleType);
    }

    /// <summary>
    /// Each marker from `^FONTPIC` to the next caret becomes `^^`, and its inner name is queued.
    /// For example, "Get ^FONTPIC_ITY_COIN^ now" becomes "Get ^^ now" and queues
    /// "FONTPIC_ITY_COIN".
    /// </summary>
    private void ParseText(string text)
    {
        iconStrs.Clear();

        // Without `GameData` there is no substitution and no wrapping. The raw text is split as
        // is, and no names are queued.
        if (GameData.Instance != null)
        {
            parseHelper.textWrapWidth = textWrapWidth;
            string parsedText = Regex.Replace(text, "\\^FONTPIC[^\\^]*\\^", (match) =>
            {
                string str = match.ToString();
                int length = str.Length;
                iconStrs.Add(str.Substring(1, length - 2));
                return "^^";
            });
            parseHelper.SetText(parsedText);

            text = parseHelper.GetText();
        }

        int iconStrIdx = 0;

        string[] lines = text.Split(escapeEnter);
        for (int line = 0; line < lines.Length; ++line)
        {
            string lineStr = lines[line];

            int strIdx = 0;
            while (strIdx < lineStr.Length)
            {
                // Each `^^` closes the text before it as one segment and then takes the next
                // queued icon name. For example, "a^^b^^" gives text a, icon 1, text b, icon 2.
                int escapeTxtIdx = lineStr.IndexOf("^^", strIdx);
                if (escapeTxtIdx == -1)
                    break;

                string subStr = lineStr.Substring(strIdx, escapeTxtIdx - strIdx);
                ProcessTextStr(subStr, line);

                // If there are more split points than queued names, the extra `^^` only splits the
                // text.
                if (iconStrIdx < iconStrs.Count)
                {
                    ProcessIconStr(iconStrs[iconStrIdx], line);

                    ++iconStrIdx;
                }

                strIdx = escapeTxtIdx + 2;
            }

            // Text after the last split point; an empty remainder is dropped by `ProcessTextStr`.
            string lastStr = lineStr.Substring(strIdx);
            ProcessTextStr(lastStr, line);
        }
    }

    /// <summary>
    /// Empty pieces create no item, so a blank line adds nothing to `textIcons`. Later lines still
    /// keep their own line index, which leaves a vertical gap.
    /// </summary>
    private void ProcessTextStr(string str, int line_idx)
    {
        if (string.IsNullOrEmpty(str)) return;

        UITextMeshShadow textMesh = CreateTextMeshShadow(str);
        textMeshes.Add(textMesh);
        UITextIconItem item = new UITextIconItem(textMesh.transform, false);
        item.lineId = line_idx;
        item.CalculateBoundSize();
        textIcons.Add(item);
    }

    /// <summary>
    /// Hyphens and newlines are removed from the name before lookup; a name that ends up empty adds
    /// no icon.
    /// </summary>
    private void ProcessIconStr(string str, int line_idx)
    {
        str = str.Replace("-", string.Empty).Replace("\n", string.Empty);

        if (string.IsNullOrEmpty(str))
            return;

        string description = string.Empty;
        // A sprite is created even when the lookup fails. It then has no texture and is square, as
        // `CreateIcon` handles a null texture.
        ex3DSprite sprite = CreateIcon(str, out description);
        icons.Add(sprite);
        UITextIconItem item = new UITextIconItem(sprite.transform, true, description);
        item.lineId = line_idx;
        item.CalculateBoundSize();
        textIcons.Add(item);
    }

    /// <summary>
    /// Places items left to right on their line. Each icon advances the pen by its width plus a
    /// quarter character and is drawn a quarter character to the right. With size 32, a 32-wide
    /// icon advances 40 and starts 8 in.
    /// </summary>
    private void StitchText()
    {
        Vector3 localPos = Vector3.zero;
        int curLineIndex = -1;
        maxLineWidth = 0;
        for (int i = 0; i < textIcons.Count; ++i)
        {
            float offset = textIcons[i].Bound.size.x;
            if (textIcons[i].isIcon)
                offset += _characterSize / 4f;

            // A change in lineId starts a new row. This works because lineIds only go up along the
            // list.
            bool newLine = (textIcons[i].lineId != curLineIndex);
            if (newLine)
                curLineIndex = textIcons[i].lineId;

            if (newLine)
            {
                // Saves the finished row's width before the pen returns to x = 0.
                if (localPos.x > maxLineWidth)
                    maxLineWidth = localPos.x;

                localPos.x = 0;
                // Uses the lineId itself rather than a count of rows seen, so blank source lines
                // still take up vertical space.
                localPos.y = -textIcons[i].lineId * _characterSize * lineSpacing;
            }
            // Pieces are created at the root and moved under the anchor only here, with scale
            // reset to one so layout units are local units.
            textIcons[i].reference.parent = anchorObject;
            if (textIcons[i].isIcon)
            {
                Vector3 newPos = localPos + new Vector3(_characterSize / 4f, 0);
                textIcons[i].reference.localPosition = newPos;
            }
            else
            {
                textIcons[i].reference.localPosition = localPos;
            }
            textIcons[i].reference.localScale = Vector3.one;
            textIcons[i].UpdateBoundCenter(localPos);

            localPos.x += offset;
        }

        // The loop only saves a row's width when the next row starts, so the last row is checked
        // here.
        if(localPos.x > maxLineWidth)
            maxLineWidth = localPos.x;

        // Maps each of the nine anchors to a horizontal value (-1 left, 0 centre, 1 right) and a
        // vertical value (-1 lower, 0 middle, 1 upper).
        switch (_anchor)
        {
            case TextAnchor.LowerLeft:
                AnchorText(-1, -1);
                break;
            case TextAnchor.LowerCenter:
                AnchorText(0, -1);
                break;
            case TextAnchor.LowerRight:
                AnchorText(1, -1);
                break;
            case TextAnchor.MiddleLeft:
                AnchorText(-1, 0);
                break;
            case TextAnchor.MiddleCenter:
                AnchorText(0, 0);
                break;
            case TextAnchor.MiddleRight:
                AnchorText(1, 0);
                break;

            case TextAnchor.UpperLeft:
                AnchorText(-1, 1);
                break;
            case TextAnchor.UpperCenter:
                AnchorText(0, 1);
                break;
            case TextAnchor.UpperRight:
                AnchorText(1, 1);
                break;
        }

    }

    /// <summary>
    /// The anchor is detached while bounds are measured and lines aligned, then put back under its
    /// original parent and moved. For MiddleCenter with size (200, 73.6), the anchor goes to (-100,
    /// 36.8) and the collider centre to (0, 0).
    /// </summary>
    private void AnchorText(int horizontal, int vertical)
    {
        Transform parent = anchorObject.parent;
        anchorObject.parent = null;
        _bounds = CalculateBounds();

        Vector3 size = _bounds.size;
        Vector3 pos = Vector3.zero;
        Vector3 center = _bounds.center;

        // Alignment runs after the bounds are measured and uses `maxLineWidth` from `StitchText`,
        // so it must come after stitching.
        AlignText();

        switch (horizontal)
        {
            case -1:
                pos.x = 0;
                center.x = size.x / 2;
                break;
            case 0:
                pos.x = -size.x / 2;
                center.x = 0;
                break;
            case 1:
                pos.x = -size.x;
                center.x = -size.x / 2;
                break;
        }
        switch (vertical)
        {
            case -1:
                pos.y = size.y;
                center.y = size.y / 2;
                break;
            case 0:
                pos.y = size.y / 2;
                center.y = 0;
                break;
            case 1:
                pos.y = 0;
                center.y = -size.y / 2;
                break;
        }

        // The anchor's old parent is restored before `localPosition` is set, so the offset is in
        // this object's space.
        anchorObject.parent = parent;
        anchorObject.localPosition = pos;

        pos.x /= transform.lossyScale.x;
        pos.y /= transform.lossyScale.y;

        // The collider exists only if `useCollider` was true at initialization. It gets the layout
        // size and the centre chosen for the anchor.
        if (boxCollider != null)
        {
            boxCollider.size = size;
            boxCollider.center = center;
        }
    }

    /// <summary>
    /// Left alignment needs no shift. Otherwise the loop walks consecutive runs of the same lineId
    /// and shifts each run. When lineIds skip a value (blank line), `curLineIndex` is still stepped
    /// by one, so an empty range is passed, which moves nothing.
    /// </summary>
    private void AlignText()
    {
        if (_alignment == TextAlignment.Left)
        {
            return;
        }

        int curLineIndex = 0;
        int pointerLastLine = 0;

        int i = 0;
        while (i < textIcons.Count)
        {
            if (textIcons[i].lineId == curLineIndex)
            {
                ++i;
                continue;
            }

            AlignText2(ref pointerLastLine, ref i);

            pointerLastLine = i;
            ++curLineIndex;
        }

        // The loop only handles a run when the next run begins, so the last line is aligned here.
        AlignText2(ref pointerLastLine, ref i);
    }

    /// <summary>
    /// Measures the run [startPointer, endPointer) the same way `StitchText` does, then shifts it
    /// by the gap to `maxLineWidth`. With max 200 and a run of 120, Right shifts by 80 and Center
    /// by 40. The ref values are not changed.
    /// </summary>
    private void AlignText2(ref int startPointer, ref int endPointer)
    {
        float offset = 0;
        for (int i = startPointer; i < endPointer; ++i)
        {
            offset += textIcons[i].Bound.size.x;
            if (textIcons[i].isIcon)
                offset += _characterSize / 4f;
        }

        float diff = maxLineWidth - offset;

        if (_alignment == TextAlignment.Center)
            diff *= 0.5f;

        Vector3 pos = Vector3.zero;
        for (int i = startPointer; i < endPointer; ++i)
        {
            pos = textIcons[i].reference.localPosition;
            pos.x += diff;
            textIcons[i].reference.localPosition = pos;
        }
    }

    /// <summary>
    /// Does nothing without a `locId`, `GameData` or localization. The white bubble is passed, but
    /// it only counts if this is the first `SetText`.
    /// </summary>
    public void SetLabelFromLocId()
    {
        if (string.IsNullOrEmpty(locId))
            return;

        if (GameData.Instance != null)
        {
            TelreVo.Localization loc = GameData.Instance.Localization;
            if (loc != null)
            {
                SetText(loc.Get(locId), eHintBubble.WHITE_BUBBLE);
            }
        }
    }

    /// <summary>
    /// Only text segments change alpha; icons keep theirs. `textMeshes` exists only after the first
    /// `SetText` has run `Initialize`.
    /// </summary>
    public void SetAlpha(float a)
    {
        for (int i = 0; i < textMeshes.Count; ++i)
        {
            textMeshes[i].SetAlpha(a);
        }
    }

    /// <summary>
    /// The static caches are recreated before the `isInitialized` check. This way an instance that
    /// is already set up still gets fresh arrays after another instance's `OnDestroy` has cleared
    /// them.
    /// </summary>
    private void Initialize(eHintBubble bubbleType)
    {
        if (texInfo == null)
        {
            texInfo = new exTextureInfo[(int)IconType.COUNT];
        }

        if (texDesc == null)
        {
            texDesc = new string[(int)IconType.COUNT];
        }

        if (isInitialized)
            return;

        isInitialized = true;


        if (useCollider)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }

        // All pieces hang under this child so anchoring moves them together.
        anchorObject = new GameObject("anchor").transform;
        anchorObject.parent = transform;
        anchorObject.localPosition = Vector3.zero;
        anchorObject.localScale = Vector3.one;

        // A single-space helper kept inactive under the anchor. It is only used to process text in
        // `ParseText`.
        parseHelper = CreateTextMeshShadow(" ");
        parseHelper.transform.parent = anchorObject;
        parseHelper.transform.localPosition = Vector3.zero;
        parseHelper.SetActive(false);

        textMeshes = new List<UITextMeshShadow>();
        icons = new List<ex3DSprite>();
        textIcons = new List<UITextIconItem>();

        // The bubble image and hint colour are fixed here for the instance's lifetime.
        hintImageName = (bubbleType == eHintBubble.WHITE_BUBBLE) ? "bg_bubble03" : "bg_ScratchCard_Hint";
        hintBubbleType = bubbleType;
        CreateHint();
    }
    /// <summary>
    /// Clears the caches shared by every instance, so any remaining instances look textures and
    /// descriptions up again on their next use.
    /// </summary>
    private void OnDestroy()
    {
        texInfo = null;
        texDesc = null;
    }

    private void OnEnable()
    {
    }

    public override void Start()
    {
        SetLabelFromLocId();
    }

    /// <summary>
    /// Converts the press with each GUI camera and tests every icon's world rectangle. Each hit
    /// calls `UpdateHint`, so the last matching icon wins. Returning false leaves the event for
    /// other handlers.
    /// </summary>
    public override bool OnDown(Vector2 pos)
    {
        Vector2 worldPos = Vector2.zero;
        foreach (var cam in GuiManager.Instance.cameras)
        {
            worldPos = cam.ScreenToWorldPoint(pos);
            for (int i = 0; i < textIcons.Count; ++i)
            {
                if (textIcons[i].isIcon == false) continue;

                if (textIcons[i].reference.GetComponent<ex3DSprite>().GetWorldAABoundingRect().Contains(worldPos))
                {
                    UpdateHint(textIcons[i]);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Hides the hint on any release. The bubble exists only after `Initialize`.
    /// </summary>
    public override bool OnUp(Vector2 pos, bool cancel, Vector2 delta)
    {
        hintBubble.gameObject.SetActive(false);
        return false;
    }
    /// <summary>
    /// Puts the bubble 1.5 icon heights above the icon and half an icon width to the right. Its
    /// width is the hint text width in local units plus one character size. For example, text 96
    /// wide at scale 1 with size 32 gives 128.
    /// </summary>
    private void UpdateHint(UITextIconItem item)
    {
        ex3DSprite icon = item.reference.GetComponent<ex3DSprite>();
        Vector3 pos = item.reference.position;
        pos.y += icon.height * 1.5f;
        pos.x += icon.width / 2;

        hintBubble.transform.position = pos;
        hintBubble.gameObject.SetActive(true);

        hintText.SetText(item.description);

        hintBubble.width = hintText.GetSize().x / hintText.transform.lossyScale.x + _characterSize;
    }

    /// <summary>
    /// Destroys the previous text and icon objects but keeps the hint, the parse helper and the
    /// anchor for reuse.
    /// </summary>
    private void Clear()
    {
        textIcons.Clear();
        iconStrs.Clear();
        for (int i = 0; i < textMeshes.Count; ++i)
        {
            GameObject.Destroy(textMeshes[i].gameObject);
        }
        textMeshes.Clear();

        for (int i = 0; i < icons.Count; ++i)
        {
            GameObject.Destroy(icons[i].gameObject);
        }
        icons.Clear();
    }

    /// <summary>
    /// Only text segments are tinted; icons keep their colour.
    /// </summary>
    public void SetColor(Color c)
    {
        for (int i = 0; i < textMeshes.Count; ++i)
        {
            textMeshes[i].SetColor(c);
        }
    }

    /// <summary>
    /// With no items, the last stored bounds are returned unchanged. Otherwise the box starts as a
    /// zero-size box at the first item's centre and grows to cover every item.
    /// </summary>
    public Bounds CalculateBounds()
    {
        if (textIcons == null || textIcons.Count == 0)
            return _bounds;

        _bounds.size = Vector3.zero;
        _bounds.center = textIcons[0].Bound.center;

        for (int i = 0; i < textIcons.Count; ++i)
        {
            _bounds.Encapsulate(textIcons[i].Bound);
        }

        return _bounds;
    }

    /// <summary>
    /// Bounds measured in layout units, scaled by this object's world scale.
    /// </summary>
    public Vector3 GetSize()
    {
        return Vector3.Scale(_bounds.size, transform.lossyScale);
    }

    /// <summary>
    /// Highest lineId plus one, so inner blank lines count, while blank lines with no items after
    /// them do not. With no items it returns 1.
    /// </summary>
    public int GetLineCount()
    {
        int lineCount = 0;
        for (int i = 0; i < textIcons.Count; ++i)
        {
            if (textIcons[i].lineId > lineCount)
                lineCount = textIcons[i].lineId;
        }
        return lineCount + 1;
    }

    /// <summary>
    /// Settings are set while the object is inactive, and the text is set only after it is
    /// activated. Every segment is forced to left alignment and a lower-left anchor, whatever this
    /// component's own `_alignment` and `_anchor` are.
    /// </summary>
    private UITextMeshShadow CreateTextMeshShadow(string text)
    {
        GameObject spriteObj = new GameObject("textMeshShadow");
        spriteObj.SetActive(false);
        spriteObj.layer = gameObject.layer;
        UITextMeshShadow tm = spriteObj.AddComponent<UITextMeshShadow>();
        tm.UseDynamicFont = UseDynamicFont;
        tm.skinColor = skinColor;
        tm._alignment = TextAlignment.Left;
        tm._anchor = TextAnchor.LowerLeft;
        tm._characterSize = _characterSize;
        tm.dropShadow = dropShadow;
        spriteObj.SetActive(true);

        tm.SetText(text);

        return tm;
    }

    /// <summary>
    /// Height is one character size and width follows the texture's aspect, rounded. A 64x48
    /// texture at size 32 gives width round(42.67) = 43. With no texture, the icon is square.
    /// </summary>
    private ex3DSprite CreateIcon(string str, out string description)
    {
        exTextureInfo texInfo = RetreiveTexInfo(str, out description);

        GameObject spriteObj = new GameObject("textIcon");
        spriteObj.SetActive(false);
        spriteObj.layer = gameObject.layer;
        ex3DSprite icon = spriteObj.AddComponent<ex3DSprite>();
        icon.textureInfo = texInfo;

        float texAspectRatio = texInfo != null ? (float)texInfo.width / (float)texInfo.height : 1;

        icon.height = _characterSize;
        icon.width = Mathf.Round(_characterSize * texAspectRatio);
        icon.anchor = Anchor.TopLeft;
        spriteObj.SetActive(true);

        return icon;
    }

    /// <summary>
    /// The bubble is sliced, so the width set later by `UpdateHint` stretches it without distorting
    /// the edges. It starts three characters tall and twice that wide, and stays hidden until an
    /// icon is pressed.
    /// </summary>
    private void CreateHint()
    {
        exTextureInfo texInfo = atlas.GetTextureInfoByName(hintImageName);
        GameObject spriteObj = new GameObject("hintBubble");
        spriteObj.SetActive(false);
        spriteObj.layer = gameObject.layer;
        hintBubble = spriteObj.AddComponent<ex3DSprite>();
        hintBubble.textureInfo = texInfo;
        hintBubble.height = _characterSize * 3;
        hintBubble.width = hintBubble.height * 2;
        hintBubble.anchor = Anchor.MidCenter;
        hintBubble.spriteType = exSpriteType.Sliced;
        spriteObj.SetActive(true);

        spriteObj = new GameObject("hintText");
        spriteObj.SetActive(false);
        spriteObj.layer = gameObject.layer;
        hintText = spriteObj.AddComponent<UITextMeshShadow>();
        hintText.UseDynamicFont = UseDynamicFont;
        hintText.skinColor = (hintBubbleType == eHintBubble.WHITE_BUBBLE) ? 
            UITextMeshShadow.SkinColor.BrownNoShadow : 
            UITextMeshShadow.SkinColor.WhiteNoShadow;
        hintText._alignment = TextAlignment.Center;
        hintText._anchor = TextAnchor.MiddleCenter;
        hintText._characterSize = _characterSize;

        // Only a non-white bubble with a positive wrap width wraps its hint text and uses a size
        // ten units smaller.
        if (textWrapWidth > 0 && hintBubbleType != eHintBubble.WHITE_BUBBLE)
        {
            hintText.textWrapWidth = textWrapWidth;
            hintText._characterSize = _characterSize - 10;
        }

        hintText.dropShadow = dropShadow;
        spriteObj.SetActive(true);
        // Placeholder text; `UpdateHint` replaces it with the pressed icon's description.
        hintText.SetText("Coin");

        hintText.transform.parent = hintBubble.transform;
        hintText.transform.localPosition = Vector3.back;
        hintText.transform.localScale = Vector3.one;

        hintBubble.transform.parent = transform;
        hintBubble.transform.localPosition = Vector3.zero;
        hintBubble.transform.localScale = Vector3.one;
        hintBubble.gameObject.SetActive(false);
    }

    /// <summary>
    /// Parses the marker name into an `IconType` and returns the cached texture and description. On
    /// the first use of each type it looks them up in the atlas and localization. An unknown name
    /// makes `Enum.Parse` throw `ArgumentException`, which is caught and returns null.
    /// </summary>
    private exTextureInfo RetreiveTexInfo(string str, out string description)
    {
        description = string.Empty;
        try
        {
            if (GameData.Instance == null)
                return null;

            TelreVo.Localization loc = GameData.Instance.Localization;
            IconType iconType = (IconType)System.Enum.Parse(typeof(IconType), str);
            // A numeric string such as "99" parses to an undeclared value, fails `IsDefined`, and
            // returns null.
            if (System.Enum.IsDefined(typeof(IconType), iconType) || iconType.ToString().Contains(","))
            {
                // The lunch box is looked up again on every use, because its image depends on the
                // player's current selection.
                if (texInfo[(int)iconType] == null || iconType == IconType.FONTPIC_UI_LUNCH_BOX)
                {

                    exTextureInfo bgInfo = null;

                    switch (iconType)
                    {
                        case IconType.FONTPIC_CTY_CHAR_FOOD_HERO:
                            bgInfo = atlas.GetTextureInfoByName("tab_hero");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.CityBRewardTabHero);
                            break;
                        case IconType.FONTPIC_CTY_CHAR_CANDY_MONSTER:
                            bgInfo = atlas.GetTextureInfoByName("tab_monster");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.CityBRewardTabMonster);
                            break;
                        case IconType.FONTPIC_ITY_COIN:
                            bgInfo = atlas.GetTextureInfoByName("icon_coin");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ShopCoin);
                            break;
                        case IconType.FONTPIC_ITY_DIAMOND:
                            bgInfo = atlas.GetTextureInfoByName("icon_dia");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ShopJewel);
                            break;
                        case IconType.FONTPIC_ITY_ELIXIR:
                            bgInfo = atlas.GetTextureInfoByName("icon_elixir_teardrop_outline");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ShopElixir);
                            break;
                        case IconType.FONTPIC_ITY_MEDAL:
                            bgInfo = atlas.GetTextureInfoByName("icon_medalshop");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ShopMedal);
                            break;
                        case IconType.FONTPIC_ETY_WATER:
                            bgInfo = atlas.GetTextureInfoByName("icon_blue_shadow");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ElementWater);
                            break;
                        case IconType.FONTPIC_ETY_TREE:
                            bgInfo = atlas.GetTextureInfoByName("icon_green_shadow");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ElementGrass);
                            break;
                        case IconType.FONTPIC_ETY_FIRE:
                            bgInfo = atlas.GetTextureInfoByName("icon_red_shadow");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ElementFire);
                            break;
                        case IconType.FONTPIC_ETY_DARK:
                            bgInfo = atlas.GetTextureInfoByName("icon_purple_shadow");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ElementDark);
                            break;
                        case IconType.FONTPIC_ETY_LIGHT:
                            bgInfo = atlas.GetTextureInfoByName("icon_orange_shadow");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ElementLight);
                            break;
                        case IconType.FONTPIC_STAGE_STARSTICK:
                            bgInfo = atlas.GetTextureInfoByName("icon_full_star00");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ShopStarstick);
                            break;
                        case IconType.FONTPIC_STAGE_TREASUREBOX:
                            bgInfo = atlas.GetTextureInfoByName("icon_full_treasure00");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ComboBonusTreasureBox);
                            break;
                        case IconType.FONTPIC_STAGE_FLAG:
                            bgInfo = atlas.GetTextureInfoByName("icon_full_allclear00");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ComboBonusHisScore);
                            break;
                        case IconType.FONTPIC_UI_SKILL:
                            bgInfo = atlas.GetTextureInfoByName("icon_skill");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.CetTooltipSkill);
                            break;
                        case IconType.FONTPIC_UI_CHAR_LV:
                            bgInfo = atlas.GetTextureInfoByName("icon_levelup");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.CetTooltipRarity);
                            break;
                        case IconType.FONTPIC_UI_CHAR_ATT:
                            bgInfo = atlas.GetTextureInfoByName("icon_attack");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ComboAttackPower);
                            break;
                        case IconType.FONTPIC_UI_SCORE:
                            bgInfo = atlas.GetTextureInfoByName("icon_score");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ComboTooltipScore);
                            break;
                        case IconType.FONTPIC_UI_INBOX:
                            bgInfo = atlas.GetTextureInfoByName("icon_inbox00");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.CguiTitleInbox);
                            break;
                        case IconType.FONTPIC_UI_LUNCH_BOX:
                            // Uses the first selected lunch box item. An element not handled below
                            // leaves `bgInfo` null, so nothing is cached and null is returned.
                            TelreVo.Game.ServiceModel.Dtos.LunchBoxItemDto selectedLunchBoxSkill = Player.Instance.UserState.Dto.LunchBoxSelection[0];

                            switch (selectedLunchBoxSkill.ElementType)
                            {
                                case TelreVo.Game.Shared.eElementTypeId.ETY_FIRE:
                                    bgInfo = atlas.GetTextureInfoByName("icon_bento_red");
                                    break;
                                case TelreVo.Game.Shared.eElementTypeId.ETY_LIGHT:
                                    bgInfo = atlas.GetTextureInfoByName("icon_bento_blue");
                                    break;
                                case TelreVo.Game.Shared.eElementTypeId.ETY_TREE:
                                    bgInfo = atlas.GetTextureInfoByName("icon_bento_green");
                                    break;
                                case TelreVo.Game.Shared.eElementTypeId.ETY_DARK:
                                    bgInfo = atlas.GetTextureInfoByName("icon_bento_purple");
                                    break;
                                case TelreVo.Game.Shared.eElementTypeId.ETY_WATER:
                                    bgInfo = atlas.GetTextureInfoByName("icon_bento_yellow");
                                    break;
                            }
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ComboLunchBox);
                            break;
                        case IconType.FONTPIC_UI_LEADER_ABILITY:
                            bgInfo = atlas.GetTextureInfoByName("icon_leaderability");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.ComboTooltipLeaderSkill);
                            break;
                        // The arrow has no description, so pressing it shows an empty hint.
                        case IconType.FONTPIC_ICON_WHITE_ARROW:
                            bgInfo = atlas.GetTextureInfoByName("icon_whitearrow");
                            description = string.Empty;
                            break;
                        // The outline and gacha variants share one texture and one description.
                        case IconType.FONTPIC_ITY_TICKET_HERO_WHITEOUTLINE:
                        case IconType.FONTPIC_ITY_TICKET_HERO_GACHA:
                            bgInfo = atlas.GetTextureInfoByName("icon_ticket_hero_whiteoutline");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.InGameItmComboTicket);
                            break;
                        case IconType.FONTPIC_ITY_TICKET_MONSTER_WHITEOUTLINE:
                        case IconType.FONTPIC_ITY_TICKET_MONSTER_GACHA:
                            bgInfo = atlas.GetTextureInfoByName("icon_ticket_monster_whiteoutline");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.InGameItmLevelUpTicket);
                            break;
                        case IconType.FONTPIC_ITY_COINELIXIR:
                            bgInfo = atlas.GetTextureInfoByName("icon_elixir_gold_teardrop");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.UiTxtMeltingElixirDisplayName);
                            break;
                        case IconType.FONTPIC_UI_HELP_CHAR_SCORE:
                            bgInfo = atlas.GetTextureInfoByName("icon_help");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.HelpRarityDesc);
                            break;
                        case IconType.FONTPIC_UI_HELP_CHAR_ATTACK_POWER:
                            bgInfo = atlas.GetTextureInfoByName("icon_help");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.HelpPowerDesc);
                            break;
                        case IconType.FONTPIC_ITY_CANDY:
                            bgInfo = atlas.GetTextureInfoByName("Icon_CandySmall");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.CommonCanDesc);
                            break;
                        case IconType.FONTPIC_ITY_CANDY_TICKET:
                            bgInfo = atlas.GetTextureInfoByName("Icon_CandyTicketSmall");
                            description = loc.Get(TelreVo.Game.Shared.eLocalizationId.CommonCanTicketDesc);
                            break;

                        default:
                            break;
                    }

                    // A failed atlas lookup, including the default case, caches nothing and
                    // returns null. `description` keeps whatever the case set.
                    if (bgInfo == null)
                        return null;

                    texInfo[(int)iconType] = bgInfo;
                    texDesc[(int)iconType] = description;
                }
                description = texDesc[(int)iconType];
                return texInfo[(int)iconType];
            }

        }
        catch (System.ArgumentException)
        {
            return null;
        }

        return null;
    }
}
