/*
 * Moves one parallax layer according to an anchor x, either by shifting its transform with
 * wrap-around or by scrolling its material's texture offset. Both are scaled by depth. Awake
 * stores the default position, uses -z as the scale (negated for reverse layers) and takes the
 * width from the texture, or from the sprite if there is one.
 */
using UnityEngine;

public class UIResult_ParallaxBackgroundItem : MonoBehaviour 
{
    public bool isReverseMovement; // front layer would move to reverse direction
    private Vector3 defaultPos;    // for safe-resolume
    private float scale; 
    private ex3DSprite sprite;
    private Material mat;
    private float width;
    
    private void Awake()
    {
        defaultPos = transform.localPosition;
        scale = transform.localPosition.z * -1f; // camera -> obj
        if (isReverseMovement) { scale = -scale; }
        
        // texture scroll
        if (renderer != null)
        {
            mat = renderer.material;
            width = mat.mainTexture.width;
        }
        
        // anchor
        sprite = GetComponent<ex3DSprite>();
        if (sprite != null)
        {
            width = sprite.width;
        }
    }
    
    public void SetPosition(float x)
    {
        // Layers without a clip are never moved.
        if (sprite.clip == null)
        {
            return;
        }
    
        Vector3 pos = defaultPos;
        pos.x += x * scale;
        
        // loop
        float safeWidth = (width + sprite.clip.width) / 2f;
        while (pos.x < -safeWidth) { pos.x += safeWidth * 2f; }
        while (pos.x > safeWidth) { pos.x += -safeWidth * 2f; }
        
        transform.localPosition = pos;
    }
    
    public void SetTexUV(float u)
    {
        if (mat == null)
        {
            return;
        }
        
        Vector2 fUV = Vector2.zero;
        // Deeper layers (larger scale) scroll faster, in the direction opposite to u.
        fUV.x = -u * scale / 950f; // 950 : magic number

        mat.mainTextureOffset = fUV;
    }
}
