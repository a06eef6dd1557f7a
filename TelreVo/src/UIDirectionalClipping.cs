using UnityEngine;

/// <summary>
/// Sets a clipping amount on the sprite's material; width writes the material's _Clipping float.
/// </summary>
public class UIDirectionalClipping : MonoBehaviour
{
    public ex3DSprite sprite; //this should be the sprite that will be adjusted to occupy the screen.
    private Material clippingMaterial;
    private float mWidth;
    public float width
    {
        get
        {
            return mWidth;
        }
        set
        {
            mWidth = value;
            // Writes made before Start are only stored.
            if (clippingMaterial == null)
                return;
            clippingMaterial.SetFloat("_Clipping", mWidth);
        }
    }

    private void Start()
    {
        if (sprite == null)
        {
            return;
        }        
        // renderer.material gives this renderer its own material instance, so clipping affects
        // this sprite only.
        clippingMaterial = sprite.renderer.material;
        width = 0;
    }
}
