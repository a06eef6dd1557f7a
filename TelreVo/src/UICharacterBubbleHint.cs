/*
 * Shows a help icon with a text bubble that appears while the icon is pressed. The caller first
 * picks one of three prebuilt bubble and text pairs with SetBubbleAnchor and tints the icon with
 * SetHelpColor. SetBubble then sizes the chosen bubble around its text and hides it again; OnDown
 * shows it and OnUp hides it. The SetBubble overloads that take a label also start a coroutine
 * that, at end of frame, moves the whole hint to just right of that label. SetBubbleAnchor must
 * run before any SetBubble call, because bubble and textBubble stay null until then.
 */
using System.Collections;
using UnityEngine;

public class UICharacterBubbleHint : UIEntity
{
    // hint icon to display
    public ex3DSprite helpIcon;

    // bubbles
    public ex3DSprite bubbleMiddle;
    public ex3DSprite bubbleRight;
    public ex3DSprite bubbleLeft;

    // texts
    public UITextMeshShadow textBubbleMiddle;
    public UITextMeshShadow textBubbleRight;
    public UITextMeshShadow textBubbleLeft;

    public BoxCollider2D helpIconCollider;

    // member variables
    public ex3DSprite bubble { get; private set; }
    public UITextMeshShadow textBubble { get; private set; }

    /// <summary>
    /// True once SetBubble has sized a bubble. OnDown shows the bubble only when this is set, and
    /// SetBubble skips rebuilding when it is set and the text is unchanged.
    /// </summary>
    public bool IsBubbleSet { get; private set; }

    // bubble anchor
    public enum eBubbleAnchor
    {
        MIDDLE = 0,
        RIGHT,
        LEFT
    }

    public enum eHelpColor
    {
        ORANGE = 0,
        GOLD,
        BROWN
    }

    /// <summary>
    /// Starts from white, so alpha stays 1 and any value outside the three cases returns plain
    /// white.
    /// </summary>
    public Color GetHelpColor(eHelpColor helpColor)
    {
        Color color = Color.white;
        switch (helpColor)
        {
            case eHelpColor.ORANGE:
                color.r = 1.0f;
                color.g = 0.471f;
                color.b = 0.0f;
                break;

            case eHelpColor.GOLD:
                color.r = 1.0f;
                color.g = 0.78f;
                color.b = 0.15f;
                break;

            case eHelpColor.BROWN:
                color.r = 0.349f;
                color.g = 0.204f;
                color.b = 0.18f;
                break;
        }

        return color;
    }

    public void Initialize(eBubbleAnchor anchor, eHelpColor helpColor, string hintText)
    {
        // Cleared first so that the SetBubble below always rebuilds, even when the text is
        // unchanged.
        IsBubbleSet = false;
        SetBubbleAnchor(anchor);
        SetHelpColor(helpColor);
        SetBubble(hintText);
    }

    public void SetBubbleAnchor(eBubbleAnchor anchor)
    {
        // Any value other than MIDDLE and RIGHT falls through to the left pair.
        if (anchor == eBubbleAnchor.MIDDLE)
        {
            bubble = bubbleMiddle;
            textBubble = textBubbleMiddle;
        }
        else if (anchor == eBubbleAnchor.RIGHT)
        {
            bubble = bubbleRight;
            textBubble = textBubbleRight;
        }
        else
        {
            bubble = bubbleLeft;
            textBubble = textBubbleLeft;
        }
    }

    public void SetHelpColor(eHelpColor helpColor)
    {
        Color color = GetHelpColor(helpColor);

        if (helpIcon.color != color)
            helpIcon.color = color;
    }

    /// <summary>
    /// Waits until end of frame so the label's text is laid out before its size is read. The size
    /// is divided by the hint's world scale to give local units. For example, a label at x 10 that
    /// is 200 wide at scale 1, with an icon 40 wide, gives x 10 + 200 + 20 = 230, so the icon sits
    /// just right of the label.
    /// </summary>
    IEnumerator SetIconPosition(UITextIcon text)
    {
        yield return new WaitForEndOfFrame();

        Vector3 worldScale = transform.lossyScale;

        // calculate sprite's size
        Vector3 size = text.GetSize();
        size.x *= 1.0f / worldScale.x;
        size.y *= 1.0f / worldScale.y;

        // move icon by text's offset and size
        Vector3 tempPos = transform.localPosition;
        tempPos.x = text.transform.localPosition.x + size.x + helpIcon.width / 2;

        // A label at y 0 leaves the hint's own y unchanged.
        if (text.transform.localPosition.y != 0)            
            tempPos.y = text.transform.localPosition.y;

        transform.localPosition = tempPos;

        // Repeats the bottom-right text anchor rule from SetBubble after the wait.
        if (bubble.anchor == Anchor.BotRight && textBubble._anchor != TextAnchor.MiddleRight)
            textBubble._anchor = TextAnchor.MiddleRight;
    }

    /// <summary>
    /// Same steps as the UITextIcon overload, for a UITextMeshShadow label.
    /// </summary>
    IEnumerator SetIconPosition(UITextMeshShadow text)
    {
        yield return new WaitForEndOfFrame();

        Vector3 worldScale = transform.lossyScale;

        // calculate sprite's size
        Vector3 size = text.GetSize();
        size.x *= 1.0f / worldScale.x;
        size.y *= 1.0f / worldScale.y;

        // move icon by text's offset and size
        Vector3 tempPos = transform.localPosition;
        tempPos.x = text.transform.localPosition.x + size.x + helpIcon.width / 2;

        if (text.transform.localPosition.y != 0)
            tempPos.y = text.transform.localPosition.y;

        transform.localPosition = tempPos;

        if (bubble.anchor == Anchor.BotRight && textBubble._anchor != TextAnchor.MiddleRight)
            textBubble._anchor = TextAnchor.MiddleRight;
    }

    public void SetBubble(string text)
    {
        // Does nothing when the bubble is already set with identical text. Needs bubble and
        // textBubble, which SetBubbleAnchor assigns.
        if (!IsBubbleSet || textBubble.GetText() != text)
        {
            // Active only while the bubble is measured and sized. It is hidden again below, so the
            // bubble only appears through OnDown.
            bubble.gameObject.SetActive(true);

            // Counts newline characters, so text with one newline gives 1, which selects the
            // taller 130 height below.
            int lineCount = text.Split('\n').Length - 1;

            // set text begining as middle right for lonely text (except multiline texts)
            if (bubble.anchor == Anchor.BotRight && 
                textBubble._anchor != TextAnchor.MiddleRight)
            {
                textBubble._anchor = TextAnchor.MiddleRight;
            }

            // set text
            textBubble.SetText(text);

            // adjust bubble's size
            bool isLandscapeMode = FluidUICamera.GetFluidUICamera().currentOrientation == DeviceOrientation.LandscapeLeft ||
                FluidUICamera.GetFluidUICamera().currentOrientation == DeviceOrientation.LandscapeRight;

            float padding = 120f;
            if (isLandscapeMode)
            {
                padding = 140f;
            }

            bubble.customSize = true;
            bubble.height = lineCount >= 1 ? 130f : 100f;
            // Width is the text width plus one character size plus padding. For example, text 300
            // wide at size 40 in portrait gives 300 + 40 + 120 = 460.
            bubble.width = textBubble.GetSize().x + textBubble._characterSize + padding; // increment padding will affect bubble's size

            bubble.gameObject.SetActive(false);

            // adjust text's position
            Vector3 textPos = textBubble.transform.localPosition;
            
            // for female ver of my cook, coz some text
            // has no enough space for offset
            textPos.y = bubble.height / 2 + 5f;
            // The text sits at half the bubble height plus 5: 55 for a one-line bubble and 70 for
            // a multiline one. The text is set again only when it actually moves.
            if (textBubble.transform.localPosition.y != textPos.y)
            {
                textBubble.transform.localPosition = textPos;
                textBubble.SetText(text);
            }

            IsBubbleSet = true;
        }
    }

    /// <summary>
    /// The coroutine starts first but repositions only at end of frame, after the SetBubble call
    /// below has run.
    /// </summary>
    public void SetBubble(string text, UITextIcon textMesh)
    {
        StartCoroutine(SetIconPosition(textMesh));
        SetBubble(text);
    }

    public void SetBubble(string text, UITextMeshShadow textMesh)
    {
        StartCoroutine(SetIconPosition(textMesh));
        SetBubble(text);
    }

    public void ToggleBubble(bool isShow)
    {
        if (bubble != null)
            bubble.gameObject.SetActive(isShow);
    }

    /// <summary>
    /// Any release hides an open bubble.
    /// </summary>
    public override bool OnUp(Vector2 pos, bool cancel, Vector2 delta)
    {
        if (bubble != null && bubble.gameObject.activeSelf)
            ToggleBubble(false);

        return true;
    }

    public override bool OnDown(Vector2 pos)
    {
        if (bubble != null && IsBubbleSet)
            ToggleBubble(true);

        return false;
    }
}
