/*
 * Scene references for one character's XP display: the bar, level and XP texts, and the max-level
 * lock icon.
 */
using UnityEngine;
public class UICharacterLevelUpItemProgressGroup : MonoBehaviour {
    public UIProgressBar        bar;
    public UITextMeshShadow     levelText;
    public ex3DSprite           lockIcon;
    public GameObject           barAnchor;	
    public UITextMeshShadow     currentXP;
    public UITextMeshShadow     maxXP;
    public UITextMeshShadow     levelTitleText;
    public UITextMeshShadow     maxText;
}
