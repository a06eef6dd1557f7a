/*
 * Fans one horizontal anchor out to every parallax layer: setting AnchorX repositions the moving
 * layers and shifts the texture offset of the scrolling layers. On Start it clips its own
 * ex3DSprite with the exClipping on the same object.
 */
using UnityEngine;

public class UIResult_ParallaxBackground : MonoBehaviour
{
    public UIResult_ParallaxBackgroundItem[] movingSprites; // anchor
    public UIResult_ParallaxBackgroundItem[] scrollingSprites; // texutre scroll

    private exClipping clipper;
    private float anchorX = 0f;
    public float AnchorX
    {
        get { return anchorX; }
        set 
        { 
            anchorX = value;
            foreach (UIResult_ParallaxBackgroundItem item in movingSprites)
            {
                item.SetPosition(anchorX);
            }
            
            foreach (UIResult_ParallaxBackgroundItem item in scrollingSprites)
            {
                item.SetTexUV(anchorX);
            }
        }
    }
    
    private void Start()
    {
        clipper = GetComponent<exClipping>();
        GetComponent<ex3DSprite>().SetClip(clipper);
    }
}
