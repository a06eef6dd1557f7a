/*
 * A button that shows a rank number over an element-coloured background, with a locked state that
 * darkens the background and disables the button.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UIInfo_RankButton : UIButton
{
    public UIElementIcon eleBg;
    public UITextMeshShadow rankTxt;

    /// <summary>
    /// A half-transparent black tint used for locked backgrounds.
    /// </summary>
    static readonly Color lockedColor = new Color(0f, 0f, 0f, .5f);

    public void Set(eElementTypeId eleType, int rank, bool is_locked)
    {
        rankTxt.SetText(rank.ToString());

        eleBg.SetBackground(eleType, is_locked);
        if (is_locked)
        {
            eleBg.background.color = lockedColor;
        }

        // `isEnabled` doubles as the lock state that `SelectBackgroud` reads later, so `Set` must
        // be called first.
        isEnabled = !is_locked;
    }

    public void SelectBackgroud(bool is_selected)
    {
        if (is_selected)
        {
            rankTxt.SetColor(Color.white);
        }
        else
        {
            // When unselected and unlocked, the text is the element colour at half brightness. The
            // alpha is reset to 1 because multiplying the Color halves it too. Example: (1, 0.6,
            // 0.2, 1) becomes (0.5, 0.3, 0.1, 1).
            Color c = ElementColor.GetElementColor(eleBg.elementType);

            if (isEnabled)
            {
                c *= 0.5f;
                c.a = 1;
            }
            else
            {
                // Locked buttons get white text, faded to half alpha just below.
                c = Color.white;
            }

            rankTxt.SetColor(c);

            if (this.isEnabled == false)
            {
                rankTxt.SetAlpha(0.5f);
            }
        }
    }
}
