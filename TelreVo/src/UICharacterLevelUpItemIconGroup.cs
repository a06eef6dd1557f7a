/*
 * Scene references for a character's break-count text, backdrop and disabled marker.
 */
using UnityEngine;
public class UICharacterLevelUpItemIconGroup : MonoBehaviour {
    public GameObject disableIcon;
    public UITextMeshShadow breakText;
    public ex3DSprite countBg;
}
