/*
 * Sets the renderer to the sprite at the given index; out-of-range indexes are ignored.
 */
using UnityEngine;

public class UIMultiStateSprite : MonoBehaviour {

    public SpriteRenderer mainRenderer;
    public Sprite[] sprites;

    public void SetState(int state_idx)
    {
        if (state_idx < 0 || state_idx >= sprites.Length)
            return;

        mainRenderer.sprite = sprites[state_idx];
    }
}
