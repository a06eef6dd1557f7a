/*
 * Wraps the object's Animation component and a shadowed text. It plays or stops the animation and
 * reports whether it is running and its clip length.
 */
using UnityEngine;

public class UISkillActivateText : MonoBehaviour {
    public UITextMeshShadow text;

    public bool isPlaying {
        get {
            return animation.isPlaying;
        }
    }

    public float length {
        get {
            return animation.clip.length;
        }
    }

    public void SetText(string str) {
        text.SetText(str);
    }

    public void Play() {
        animation.Play();
    }

    public void Stop() {
        animation.Stop();
    }
}
