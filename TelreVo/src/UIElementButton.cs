/*
 * A button that shows an element type icon, an optional "new" count badge, and a leader marker.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UIElementButton : UIButton
{
    public UIElementIcon icon;
    public eElementTypeId elementType {get; set;}
    public UITextMeshShadow newText;
    public ex3DSprite mainFlag;

    public void SetElementType(eElementTypeId ele_type, bool is_selected)
    {
        elementType = ele_type;
        icon.Set(ele_type, is_selected);
    }

    public void SetNewText(int new_count)
    {
        // The badge is optional; buttons without one ignore the count.
        if ( newText == null )
            return;

        if ( new_count == 0)
        {
            // Toggles the parent object so the badge background hides with the text. Only zero
            // hides it; any other value, negative included, is shown.
            newText.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            newText.transform.parent.gameObject.SetActive(true);
            newText.SetText(new_count.ToString());
        }
    }

    // leader 별 표시
    public void SetMainFlag(bool is_leader_element)
    {
        // Calls `SetActive` only when the state actually changes.
        if (is_leader_element)
        {
            if (!mainFlag.gameObject.activeSelf)
                mainFlag.gameObject.SetActive(true);				
        }
        else
        {
            if (mainFlag.gameObject.activeSelf)
                mainFlag.gameObject.SetActive(false);
        }
    }
    

}
