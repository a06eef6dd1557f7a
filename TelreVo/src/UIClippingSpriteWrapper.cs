/*
 * Lets a SpriteRenderer enter and leave an exClipping region by swapping its shared material. On
 * add, the current material is kept and either registered with the clip (if its shader name
 * contains "(clipping)") or replaced by the clip's material. On remove, it is restored.
 */
using UnityEngine;

public class UIClippingSpriteWrapper : MonoBehaviour {
	public SpriteRenderer sprite;
	
	protected exClipping clip_;
	protected Material previousMaterial_;
	
	public void OnAddClipping(exClipping clip)
	{
		// Ignoring a repeat add keeps previousMaterial_ from being overwritten with the clipped
		// material.
		if (clip_ == clip || null == clip) return;
		if (null == sprite || null == sprite.sprite) return;

		clip_ = clip;
		previousMaterial_ = sprite.sharedMaterial;
		
		if(previousMaterial_.shader.name.ToLower().Contains("(clipping)"))
		{
			clip.AddClippedMaterial(previousMaterial_, sprite.sprite.texture);			
		}
		else
		{
			Material material = clip_.GetClippedMaterial(previousMaterial_.shader, sprite.sprite.texture);
			sprite.sharedMaterial = material;
		}
	}

	public void OnRemoveClipping(bool clipDestroyed)
	{
		if (null == clip_) { return; }

		clip_ = null;
		
		// When the clip itself was destroyed, the wrapper only forgets it and leaves the material
		// alone.
		if (clipDestroyed) return;
		// Parent clip destroyed
		if (null == sprite || null == sprite.sprite) return;
		
		if (null != previousMaterial_) {
			sprite.sharedMaterial = previousMaterial_;
		}
	}
}
