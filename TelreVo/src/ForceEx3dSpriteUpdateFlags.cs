/*
 * Copies the configured exUpdateFlags onto the sibling ex3DSprite updateRate times per second.
 */
using UnityEngine;

public class ForceEx3dSpriteUpdateFlags : MonoBehaviour {
    public exUpdateFlags updateFlags;

    ex3DSprite sprite;
    [Range(1, 30)]
    public float updateRate = 1.0f;

    void Start()
    {
        sprite = GetComponent<ex3DSprite>();

        if (sprite != null)
        {
            // With updateRate 2 the first call comes after 0.5 s and repeats every 0.5 s. Without
            // a sprite nothing is scheduled.
            InvokeRepeating("UpdateFlags", 1.0f / updateRate, 1.0f / updateRate);
        }
    }

    void UpdateFlags()
    {
        sprite.updateFlags = updateFlags;
    }
}
