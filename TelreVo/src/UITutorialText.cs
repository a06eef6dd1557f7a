/*
 * Holds the upper, main and description text meshes, sets all three in one call, and on Show plays
 * the attached Animation's default clip.
 */
using UnityEngine;

//Manages the text attached to interactive overlay
public class UITutorialText : MonoBehaviour
{
    public UITextMeshShadow upperText;
    public UITextMeshShadow mainText;
    public UITextMeshShadow descriptionText;

    public Animation anim;

    void Start()
    {
    }

    public void SetText(string upper, string main, string desc)
    {
        upperText.SetText(upper);
        mainText.SetText(main);
        descriptionText.SetText(desc);
    }

    public void Show()
    {
        anim.Play();
    }
}
