/*
 * Scales a transform uniformly between startScale and endScale by curValue, optionally starting
 * from the last UI position that GuiManager reports.
 */
using UnityEngine;

public class UITransitionScale : UITransition 
{
    public Transform scaleTransform;
    public float startScale = 1;
    public float endScale = 80;
	protected Vector3 setter;
	
    public bool useLastUIPosOnCreate = true;

    public override void OnCreated()
    {
        if (useLastUIPosOnCreate)
        {

            Vector3 pos = GuiManager.Instance.GetUILastPosition();

            // Keeps the object's own depth and takes only x and y from the stored position.
            pos.z = transform.localPosition.z;
            transform.localPosition = pos;
        }
        
        if (scaleTransform == null)
            scaleTransform = transform;
    }
    
    public override void OnTransition ()
    {
        // With the defaults of 1 and 80, curValue 0.5 gives a scale of 40.5.
        float scale = Mathf.Lerp(startScale, endScale, Mathf.Clamp01(curValue));
        
        if (scaleTransform == null)
            return;
            
        setter.Set(scale, scale, scale);
        
        scaleTransform.localScale = setter;
    }
    public void SetColor(Color c)
    {
        ex3DSprite[] sprites = GetComponentsInChildren<ex3DSprite>(true);
        if (sprites.Length > 0)
        {
            // Only the first sprite found, active or not, is coloured; if there is none, nothing
            // changes.
            sprites[0].color = c;
            
        }
    }
}
